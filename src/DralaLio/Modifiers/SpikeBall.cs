/*
 * Makes the ball lethal while it moves fast. canKill turns on when the ball leaves the Slow speed
 * state. After the ball drops back to Slow, Update waits until the theoretical velocity falls
 * below minVelocityToKill, then turns canKill off and sends a retract message. Subscriptions are
 * added in OnEnable and removed in OnDisable through virtual OnActivate and OnDeactivate, which
 * subclasses extend. A hit while lethal kills a living, non-invincible player and counts an
 * achievement.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

namespace DralaLio.Modifiers
{
    public class SpikeBall : Modifier
    {
        /// <summary>
        /// Theoretical speed below which a ball that has dropped to Slow stops being lethal.
        /// </summary>
        public float minVelocityToKill = default;
        /// <summary>
        /// SpeedStateChangedServer arms this flag when a lethal ball drops to Slow; Update clears
        /// it after retracting once.
        /// </summary>
        public bool checkToDisable = default;

        public float deployAndRetractTime = default;
        private float currentDeploy = default;

        /// <summary>
        /// Observable flag; subscribers such as DodgeBall react to each change.
        /// </summary>
        public Property<bool> canKill = new Property<bool>();

        private void OnEnable()
        {
            OnActivate();
        }

        private void OnDisable()
        {
            OnDeactivate();
        }

        protected virtual void Update()
        {
            if (!modifierEnabled)
            {
                // canKill is written only when it is true, so it is not reassigned every frame
                // while the modifier is disabled.
                if (canKill.Value)
                {
                    canKill.Value = false;
                }

                return;
            }

            

            // Example: the ball enters Slow at a speed of 12 with minVelocityToKill at 8. It stays
            // lethal until the speed drops under 8, then retracts once and disarms.
            if(checkToDisable && ballModifierController.GetBallItem().BallController.GetTheoriticalVelocityMagnitude() < minVelocityToKill)
            {
                canKill.Value = false;
                checkToDisable = false;

                SingletonMB<LevelManagerServer>.Instance.Sender.SpikeBall_Retract(GetBallItem().Id);
            }
        }

        /// <summary>
        /// Unity also calls a method with this name when the component is reset in the editor.
        /// </summary>
        public void Reset()
        {
            canKill.Value = false;
        }

        public virtual void OnActivate()
        {
            GetBallModifierController().OnImpactWithPlayer += OnImpactWithBall;
            GetBallItem().Property_UpdateModel.AddEvent(OnModifierChanged, this, false);
            GetBallItem().BallSpeedState.Property_SpeedState.AddEvent(SpeedStateChangedServer, this, false);
        }

        public virtual void OnDeactivate()
        {
            GetBallModifierController().OnImpactWithPlayer -= OnImpactWithBall;
            GetBallItem().Property_UpdateModel.RemoveEvent(OnModifierChanged);
            GetBallItem().BallSpeedState.Property_SpeedState.RemoveEvent(SpeedStateChangedServer);
        }

        /// <summary>
        /// There are three cases. A disabled modifier that is still lethal turns off. A lethal ball
        /// that drops to Slow arms the delayed disarm. An enabled, harmless ball that leaves Slow
        /// becomes lethal and cancels any pending disarm. Any other combination changes nothing.
        /// </summary>
        private void SpeedStateChangedServer(SpeedState speedState)
        {
            if (!modifierEnabled && canKill.Value)
            {
                canKill.Value = false;
                checkToDisable = false;
                return;
            }

            if (canKill.Value && speedState == SpeedState.Slow)
            {
                checkToDisable = true;
                return;
            }
            
            if (modifierEnabled && !canKill.Value && speedState != SpeedState.Slow)
            {
                checkToDisable = false;
                canKill.Value = true;
            }
        }

        public virtual void OnImpactWithBall(PlayerItem player)
        {
            if (!modifierEnabled) return;

            if (!canKill.Value) return;

            if (player.Player.IsAlive && !player.GetPlayerEffectManager().IsInvincible())
            {
                SingletonMB<LevelManagerServer>.Instance.Sender.PlayerKillEvent(GetBallItem().Id, player.transform.position);
                SingletonMB<LevelManagerServer>.Instance.ProcessPlayerKilled(player, killReason.SpikeBallKill, GetBallItem().BallImpactDetection.GetImpactToGive(), true, GetBallItem().BallImpactDetection.impactHistory);

                AchivementsManager achivementsManager = SingletonMB<AchivementsManager>.Instance;
                if (achivementsManager != null)
                {
                    achivementsManager.IncrementPlayerKilledBySpikeBall();
                }
            }
        }

        /// <summary>
        /// This only ever enables the modifier; a list without SpikeBall does not disable it here.
        /// </summary>
        public void OnModifierChanged(List<BallModifierType> currentModifiers)
        {
            for (int i = 0; i < currentModifiers.Count; i++)
            {
                if (currentModifiers[i] == BallModifierType.SpikeBall)
                {
                    SetModifierEnabled(true);
                }
            }
        }

        
    }
}
