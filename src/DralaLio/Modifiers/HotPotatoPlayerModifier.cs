/*
 * Player modifier for the hot potato rule that subscribes to PlayerModifierManager events on
 * Start. While enabled, it upgrades the speed state of balls this player kicks and of the player
 * on queue release. It also passes the hot potato through HotPotatoSpecialRules to any player it
 * kicks or stuns.
 */
using DralaLio.PlayerComponents;
using DralaLio.SpecialRules;
using MoreMountains.Feedbacks;
using DralaLio.BallComponent;
using UnityEngine;

namespace DralaLio.Modifiers
{
    public class HotPotatoPlayerModifier : PlayerModifier
    {
        public override void Start()
        {
            base.Start();
            OnActivate();
        }

        public void OnActivate()
        {
            // Handlers stay subscribed when the modifier is disabled; each one checks
            // modifierEnabled instead.
            GetPlayerModifierManager().AfterKick += AfterKick;
            GetPlayerModifierManager().OnQueuRelease += OnQueuRelease;
            GetPlayerModifierManager().OnKickPlayer += GiveHotPotato;
            GetPlayerModifierManager().OnStunPlayer += GiveHotPotato;
        }

        private void PlaySound() 
        {
           
        }

        private void StopSound() 
        {
            
        }

        public override void SetModifierEnabled(bool enable)
        {
            base.SetModifierEnabled(enable);
            if (enable)
            {
                PlaySound();
            }
            else
            {
                StopSound();
            }
        }

        public void AfterKick(ComponentManager ball)
        {
            if (!modifierEnabled) return;

            ball.BallSpeedState.UpgradeSpeedState();
        }

        private void GiveHotPotato(PlayerItem player)
        {
            if (!modifierEnabled) return;

            (SingletonMB<SpecialRulesManager>.Instance.GetDataFromType(typeof(HotPotatoSpecialRules)) as HotPotatoSpecialRules).SetHotPotato(player, false);
        }

        private void OnQueuRelease(PlayerItem player)
        {
            if (!modifierEnabled) return;
            // Here the player itself is upgraded, not a ball.
            player.BallSpeedState.UpgradeSpeedState();
        }
    }
}
