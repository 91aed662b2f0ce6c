/*
 * Keeps one Effect per PlayerEffect type for a player, created on first use, and ticks and resets
 * those effects, with shortcuts for stun and invincibility. Init must run first, since effects are
 * created with its PlayerItem and GetState walks its cached list of enum values.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    public class PlayerEffectManager : MonoBehaviour
    {
        private PlayerItem playerItem;
        private Dictionary<PlayerEffect,Effect> effects = new Dictionary<PlayerEffect,Effect>();
        private PlayerEffect[] effectsTypes;
        
        public void Init(PlayerItem playerItem)
        {
            this.playerItem = playerItem;

            effectsTypes = System.Enum.GetValues(typeof(PlayerEffect)).Cast<PlayerEffect>().ToArray();
        }
        
        public void AddEffect(PlayerEffect type,float duration)
        {
            GetEffect(type).Activate(duration);
        }
        
        /// <summary>
        /// Charging is ignored while the player is invincible, kicking or immune after a kick.
        /// </summary>
        public void AddEffectCharging(EffectData effectData)
        {

            if (IsInvincible() || playerItem.GetPlayerKick().IsKicking() || playerItem.GetPlayerKick().IsImuneAfterKick())
                return;
            
            GetEffect(effectData.type).ActivateCharge(effectData);
        }

        /// <summary>
        /// Creates the effect through Factory on first request and caches it, so even queries like
        /// IsStunned create an inactive effect; Tick and Reset only reach effects created so far.
        /// </summary>
        private Effect GetEffect(PlayerEffect type)
        {
            if (effects.TryGetValue(type, out Effect effect))
            {
                return effect;
            }
            
            effect = Factory.CreateEffect(type);
            effect.Init(playerItem, type);
            
            effects.Add(type,effect);

            return effect;
        }

        public void Tick()
        {
            foreach (var polledEffect in effects)
                polledEffect.Value.ProcessUpdate();
            
        }

        public void Reset()
        {
            foreach (var polledEffect in effects)
                polledEffect.Value.Reset();
        }

        
        public void AddStun(float duration)
        {
            AddEffect(PlayerEffect.Stunned, duration);
        }

        public bool IsStunned()
        {
            return GetEffect(PlayerEffect.Stunned).IsActive;
        }
        
        public void AddInvincible()
        {
            float duration = SingletonMB<GameType>.Instance.gameModeData.invincibleDuration;
            AddEffect(PlayerEffect.Invincible, duration);
        }
        
        [ContextMenu("GodMode")]
        public void AddUnlimitedInvincible()
        {
            float duration = 10000;
            AddEffect(PlayerEffect.Invincible, duration);
        }
        
        [ContextMenu("StopGodMode")]
        public void StopInvincible()
        {
            GetEffect(PlayerEffect.Invincible).StopEffect();
        }
        
        public bool IsInvincible()
        {
            return GetEffect(PlayerEffect.Invincible).IsActive;
        }

        /// <summary>
        /// Packs active effects into a bitmask, setting bit n for an active effect whose enum value
        /// is n; e.g. value 2 sets 4. Only values 0 to 7 fit in the byte.
        /// </summary>
        public byte GetState()
        {
            byte state = 0;
            for(int i = 0; i < effectsTypes.Length; i++)
            {
                PlayerEffect type = effectsTypes[i];

                if (effects.TryGetValue(type, out Effect effect) && effect.IsActive)
                {
                    state |= (byte)(1 << (byte)type);
                }
                
                
            }

            return state;
        } 
    }
}
