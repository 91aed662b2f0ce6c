/*
 * Tracks the ball and player modifiers held by one player, along with their ammo counts and
 * remaining durations, and reports adds and removals through the game server sender. AddModifier
 * routes by isBallModifier. Both kinds go through AddModifierBis, which applies exclusions,
 * records the modifier and adds its complementary ones; player modifiers also get a Modifier
 * component on modifierScriptsHolder. Tick counts durations down and UpdateShotLeft counts ammo
 * down, and both end a modifier through RemoveModifier, which disables matching components instead
 * of destroying them. Init must run before any add or remove, since those use the sender and the
 * player id.
 */
using System;
using System.Collections.Generic;
using DralaLio.Modifiers;
using System.Linq;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    public class PlayerModifierManager : MonoBehaviour
    {
        #region Variables
        private PlayerItem playerItem;
        /// <summary>
        /// Fetched from LevelManagerServer in Init; every add and remove path sends client and
        /// canvas messages through it.
        /// </summary>
        private IServiceGameServer sender;

        public delegate void BallEvent(ComponentManager ball);
        public delegate void PlayerEvent(PlayerItem player);
        /// <summary>
        /// Held ball modifiers; GetModifiersToAddToBall hands out copies of this list.
        /// </summary>
        public List<ModifierData> currentBallModifiers;
        public List<ModifierData> currentPlayerModifiers;
        /// <summary>
        /// Modifier components created for player modifiers. Removed modifiers keep their component
        /// here, only disabled. It is read through GetCurrentPlayerModifiersScript, which creates
        /// the list on first use.
        /// </summary>
        private List<Modifier> currentPlayerModifiersScript;

        public GameObject modifierScriptsHolder;

        /// <summary>
        /// Remaining ammo per ammo-using modifier, set to maxAmmo when it is first added and
        /// lowered by UpdateShotLeft.
        /// </summary>
        private Dictionary<ModifierData, int> shotsLeft = new Dictionary<ModifierData, int>();
        /// <summary>
        /// Remaining time per timed modifier, set to duration when it is first added and reduced by
        /// TimeData.TickRate on each Tick.
        /// </summary>
        private Dictionary<ModifierData, float> modifiersToRemoveAfterDelay = new Dictionary<ModifierData, float>();

        public PlayerEvent OnKick;
        public PlayerEvent OnKickPlayer;
        public PlayerEvent OnStunPlayer;
        public PlayerEvent OnQueuRelease;

        public BallEvent AfterKick;

        [SerializeField]
        public ModifierData testData;


        #endregion

        #region INIT
        public void Init(PlayerItem playerItem)
        {
            this.playerItem = playerItem;
            sender = LevelManagerServer.Instance.Sender;
        }

        [ContextMenu("TESTADD")]
        public void AddModifierTest()
        {
            AddModifier(testData);
        }


        #endregion

        #region Modifiers
        /// <summary>
        /// A player modifier reaches AddModifierScript even when it is already held, so adding it
        /// again re-initializes its component without resetting its duration or ammo.
        /// </summary>
        public void AddModifier(ModifierData data)
        {
            if(data.isBallModifier)
            {
                AddModifierBis(data, ref currentBallModifiers);
            }
            else
            {
                AddModifierBis(data, ref currentPlayerModifiers);
                AddModifierScript(data);
            }
        }
        
        /// <summary>
        /// A modifier whose pmType already has a component only re-initializes that component, so
        /// adding it again never stacks a second component; the components of the other held
        /// modifiers are left as they are. Types that ModifierFactory cannot map are skipped.
        /// </summary>
        private void AddModifierScript(ModifierData data)
        {
            // Collects held player modifiers whose pmType has no component yet, and only these get
            // one below. A held modifier that the factory could not map is therefore tried again
            // on every later add.
            List<ModifierData> currentPlayerModifiersListTemp = new List<ModifierData>();

            for (int i = 0; i < currentPlayerModifiers.Count; i++)
            {
                bool already = false;

                for (int j = 0; j < GetCurrentPlayerModifiersScript().Count; j++)
                {
                    if(currentPlayerModifiers[i].pmType == GetCurrentPlayerModifiersScript()[j].data.pmType)
                    {
                        if (data.pmType == currentPlayerModifiers[i].pmType)
                        {
                            GetCurrentPlayerModifiersScript()[j].Initialize();
                        }
                        already = true;
                    }
                }

                if(!already)
                {
                    currentPlayerModifiersListTemp.Add(currentPlayerModifiers[i]);   
                } 
            }


            for (int i = 0; i < currentPlayerModifiersListTemp.Count; i++)
            {
                if (ModifierFactory.GetModifierType(currentPlayerModifiersListTemp[i].Type) != null)
                {
                    var modifier = modifierScriptsHolder.AddComponent(ModifierFactory.GetModifierType(currentPlayerModifiersListTemp[i].Type)) as Modifier;
                    modifier.data = currentPlayerModifiersListTemp[i];
                    modifier.Initialize();
                    GetCurrentPlayerModifiersScript().Add(modifier);
                }
            }
        }


        /// <summary>
        /// Works on a copy so that excluded entries can be dropped while the loop still walks the
        /// original, then writes the copy back through ref, replacing the caller's field. A
        /// modifier already in the list is not re-added or re-announced, and its timer and ammo are
        /// kept, but its exclusions and complementary modifiers are applied again.
        /// </summary>
        public void AddModifierBis(ModifierData data, ref List<ModifierData> currentModifiers)
        {
            List<ModifierData> currentModifiersListTemp = currentModifiers.ToList();

            for (int i = 0; i < data.excludedModifier.Count; i++)
            {
                for (int j = 0; j < currentModifiers.Count; j++)
                {
                    ModifierData currentMod = currentModifiers[j];
                    if (data.excludedModifier[i] == currentMod)
                    {
                        // RemoveModifierBis also drops the excluded modifier's timer and ammo
                        // entries.
                        RemoveModifierBis(currentMod, ref currentModifiersListTemp);

                        // An excluded player modifier's component is disabled, as in RemoveModifier.
                        foreach (Modifier script in GetCurrentPlayerModifiersScript())
                        {
                            if (!currentMod.isBallModifier && script.data.pmType == currentMod.pmType)
                            {
                                script.SetModifierEnabled(false);
                            }
                        }

                        if(data.modifierIcon != null)
                        {
                            // The client removal event depends on the incoming modifier's icon,
                            // while the canvas message below is always sent.
                            sender.DralaLioModifierEvent_RemoveModifier(currentMod.Type, playerItem.Id);
                        }
                        sender.PlayerModifierCanvas_ModifierMessage(playerItem.Id, currentMod.Type, false);
                    }
                }
            }


            currentModifiers = currentModifiersListTemp;

            if(!currentModifiers.Contains(data))
            {
                currentModifiers.Add(data);

                if (data.hasDuration)
                {
                    modifiersToRemoveAfterDelay[data] = data.duration;
                }
                if (data.hasAmmo)
                {
                    shotsLeft[data] = data.maxAmmo;
                }

                if(data.modifierIcon != null)
                {
                    sender.DralaLioModifierEvent_AddModifier(data.Type, playerItem.Id);
                }
                sender.PlayerModifierCanvas_ModifierMessage(playerItem.Id, data.Type, true);
            }


            // Complementary modifiers go through AddModifier, so each is routed by its own
            // isBallModifier flag and can pull in further modifiers.
            for (int i = 0; i < data.complementaryModifier.Count; i++)
            {
                AddModifier(data.complementaryModifier[i]);
            }
        }


        /// <summary>
        /// Each call takes TimeData.TickRate off every timer. For example, a duration of 1 with a
        /// tick rate of 0.25 leaves 0.75, 0.5 and 0.25, and on the fourth call the value reaches 0
        /// and the modifier is removed.
        /// </summary>
        public void Tick()
        {
            if (modifiersToRemoveAfterDelay.Count == 0)
            {
                return;
            }

            // Iterates a snapshot of the keys, because RemoveModifier and the write-back below
            // both change the dictionary, which would break a live enumeration.
            var keys = modifiersToRemoveAfterDelay.Keys.ToList();
            foreach (var key in keys)
            {

                float remainingTime = modifiersToRemoveAfterDelay[key];
                remainingTime -= TimeData.TickRate;

                if (remainingTime <= 0)
                {
                    // The entry is removed before RemoveModifier runs, so its own cleanup finds
                    // nothing left to remove.
                    modifiersToRemoveAfterDelay.Remove(key);
                    RemoveModifier(key);
                }
                else
                {
                    modifiersToRemoveAfterDelay[key] = remainingTime;
                }
            }
        }


        /// <summary>
        /// Disables every component whose pmType matches the removed modifier.
        /// </summary>
        public void RemoveModifier(ModifierData data)
        {
            if(data.isBallModifier)
            {
                RemoveModifierBis(data, ref currentBallModifiers);
            }
            else
            {
                RemoveModifierBis(data, ref currentPlayerModifiers);


                var modifierScripts = GetCurrentPlayerModifiersScript();

                for (int i = 0; i < modifierScripts.Count; i++)
                {
                    if (modifierScripts[i].data.pmType == data.pmType)
                    {
                        modifierScripts[i].SetModifierEnabled(false);
                    }
                }
            }

            // The client event (for a modifier with an icon, as when it was added) and the canvas
            // message are sent even when the modifier was not in the list.
            if(data.modifierIcon != null)
            {
                sender.DralaLioModifierEvent_RemoveModifier(data.Type, playerItem.Id);
            }
            sender.PlayerModifierCanvas_ModifierMessage(playerItem.Id, data.Type, false);
        }

        /// <summary>
        /// Removing a modifier that is not held does nothing here: each step checks for presence
        /// first, and the ammo and timer entries are dropped only for modifiers flagged as having
        /// them.
        /// </summary>
        private void RemoveModifierBis(ModifierData data, ref List<ModifierData> currentModifiers)
        {
            if (currentModifiers.Contains(data))
            {
                currentModifiers.Remove(data);
            }


            if (data.hasAmmo && shotsLeft.Keys.Contains(data))
            {
                shotsLeft.Remove(data);
            }

            if (data.hasDuration && modifiersToRemoveAfterDelay.Keys.Contains(data))
            {
                modifiersToRemoveAfterDelay.Remove(data);
            }
        }


        public List<ModifierData> GetModifiersToAddToBall()
        {
            // Returns a copy, so callers cannot change the held list.
            return new List<ModifierData>(currentBallModifiers);
        }

        #endregion

        #region Getters and setters
        /// <summary>
        /// Expects the modifier to have an ammo entry, meaning it was added with hasAmmo and not
        /// removed since; the dictionary indexer throws KeyNotFoundException otherwise. With
        /// maxAmmo 3, the third call reaches 0 and removes the modifier, which also drops its
        /// entry.
        /// </summary>
        public void UpdateShotLeft(ModifierData modifier)
        {
            if (shotsLeft != null)
            {
                shotsLeft[modifier]--;

                if (shotsLeft[modifier] <= 0)
                {
                    RemoveModifier(modifier);
                }
            }
        }

        private List<Modifier> GetCurrentPlayerModifiersScript()
        {
            if(currentPlayerModifiersScript == null)
            {
                currentPlayerModifiersScript = new List<Modifier>();
            }

            return currentPlayerModifiersScript;
        }
        #endregion

        #region Invokes

        /// <summary>
        /// OnKick handlers receive null as their player argument.
        /// </summary>
        public void InvokeOnKick()
        {
            if(OnKick != null)
            {
                OnKick.Invoke(null);
            }
        }

        public void InvokeOnKickPlayer(PlayerItem player)
        {
            if (OnKickPlayer != null)
            {
                OnKickPlayer.Invoke(player);
            }
        }

        public void InvokeOnLoosingImpact(PlayerItem vsPlayer)
        {

        }

        public void InvokeOnGettingKick(PlayerItem vsPlayer)
        {

        }

        public void InvokeOnStunPlayer(PlayerItem player)
        {
            if (OnStunPlayer != null)
            {
                OnStunPlayer.Invoke(player);
            }
        }


        public void InvokeOnQueuRelease(PlayerItem player)
        {
            if (OnQueuRelease != null)
            {
                OnQueuRelease.Invoke(player);
            }
        }

        public void InvokeAfterKick(ComponentManager ball)
        {
            if (AfterKick != null)
            {
                AfterKick.Invoke(ball);
            }
        }



        #endregion
    }
}
