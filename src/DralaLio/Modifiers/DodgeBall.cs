/*
 * A SpikeBall variant that carries a team. On top of the base subscriptions, it tracks the team of
 * the player credited with the ball's impact. It sends that team whenever the impact changes or
 * canKill toggles. Kills spare players of the stored team and add a player impact to the ball's
 * history before the kill is processed.
 */
using FMODUnity;
using UnityEngine;

namespace DralaLio.Modifiers
{
    public class DodgeBall : SpikeBall
    {
        public Team team;

        public override void OnActivate()
        {
            base.OnActivate();
            // OnSetImpact passes the newly credited player, so the team is refreshed on every
            // change of impact owner.
            GetBallItem().BallImpactDetection.OnSetImpact += UpdateImpact;
            canKill.AddEvent(CanKillChanged, this, false);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            GetBallItem().BallImpactDetection.OnSetImpact -= UpdateImpact;
            canKill.RemoveEvent(CanKillChanged);
        }

        private void UpdateImpact(PlayerItem player)
        {
            team = GetTeam(player);
            SingletonMB<LevelManagerServer>.Instance.Sender.DodgeBall_UpdateImpact(GetBallItem().Id, team);
        }

        /// <summary>
        /// When no player is given, it falls back to the impact owner. It returns NotDefined
        /// whenever the ball cannot kill or nobody is credited.
        /// </summary>
        Team GetTeam(PlayerItem player = null)
        {
            if (canKill.Value)
            {
                if (player == null)
                {
                    player = GetBallItem().BallImpactDetection.GetImpactToGive();
                }

                if(player == null)
                {
                    return Team.NotDefined;
                }
                else
                {
                    return player.Team;
                }
            }

            return Team.NotDefined;
        }

        public override void OnImpactWithBall(PlayerItem player)
        {
            if (!modifierEnabled) return;

            if (!canKill.Value)
            {
                Debug.Log("Impact with : " + player + "but can't kill :(" + "     from : " + this.gameObject.transform.parent.parent);
                return;
            }

            // Only players whose team differs from the stored team can be killed, so the credited
            // player's teammates survive.
            if (player.Player.IsAlive && !player.GetPlayerEffectManager().IsInvincible() && player.Team != team)
            {
                SingletonMB<LevelManagerServer>.Instance.Sender.PlayerKillEvent(GetBallItem().Id, player.transform.position);
                // The impact is recorded before ProcessPlayerKilled, so the history passed there
                // already includes this kill.
                GetBallItem().BallImpactDetection.impactHistory.AddImpact(transform.position, Vector3.zero, BallComponent.ImpactHistory.BallImpactType.Player);
                SingletonMB<LevelManagerServer>.Instance.ProcessPlayerKilled(player, killReason.SpikeBallKill, GetBallItem().BallImpactDetection.GetImpactToGive(), true, GetBallItem().BallImpactDetection.impactHistory);
            }
        }

        /// <summary>
        /// The argument is ignored; GetTeam reads canKill.Value itself and finds the credited
        /// player, and the result is then sent.
        /// </summary>
        protected void CanKillChanged(bool canKill)
        {
            UpdateImpact(null);
        }

    }
}
