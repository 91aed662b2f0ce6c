/*
 * Modifier living under a player that finds its PlayerModifierManager and PlayerItem in parent
 * objects on first use and caches them; values set in the inspector skip the lookup.
 */
using DralaLio.PlayerComponents;
using UnityEngine;

namespace DralaLio.Modifiers
{
    public  class PlayerModifier : Modifier
    {
        public PlayerModifierManager playerModifierManager;
        public PlayerItem playerItem;
        
        public PlayerModifierManager GetPlayerModifierManager()
        {
            if (playerModifierManager == null)
            {
                playerModifierManager = GetComponentInParent<PlayerModifierManager>();
            }
            return playerModifierManager;
        }
        public PlayerItem GetPlayerItem()
        {
            if (playerItem == null)
            {
                playerItem = GetComponentInParent<PlayerItem>();
            }
            return playerItem;
        }
    }
}
