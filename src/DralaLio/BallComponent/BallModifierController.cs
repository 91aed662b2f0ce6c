/*
 * Manages a ball's modifiers as two lists: currentModifiers holds the type values broadcast to
 * clients, and the scripts list holds the Modifier components that carry the behaviour.
 * AddModifier replaces the set, enabling matching scripts or adding new components from
 * ModifierFactory, while ClearModifier and SetBackToNeutral disable every script not marked
 * alwaysEnabled. The ball returns to its neutral preset when BallSpeedState raises its neutral
 * event, or when Tick finds it Neutral and not being kicked. The setToNeutral flag makes that
 * reset happen once until AddModifier or OnEnable clears it.
 */
using DralaLio.Modifiers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaLio.BallComponent
{

    public class BallModifierController : MonoBehaviour
    {
        public delegate void BallEvent();
        public delegate void BallEventWithBall(ComponentManager ball);
        public delegate void BallEventWithPlayer(PlayerItem player);

        /// <summary>
        /// Created in Init; the methods below that clear or add to it throw while it is still null.
        /// </summary>
        public List<BallModifierType> currentModifiers;
        private List<Modifier> currentModifiersScript;
        private BallItem ballItem;

        public GameObject modifierScriptsHolder;

        /// <summary>
        /// Raised by the Invoke methods, and OnRoll by Tick; nothing happens when no handler is
        /// attached.
        /// </summary>
        public BallEvent OnImpact;
        public BallEvent OnRoll;

        public BallEventWithPlayer OnImpactWithPlayer;
        public BallEventWithBall OnImpactWithBall;

        public PlayerItem linkedToPlayer;

        public BallModifierType neutralPreset;

        [SerializeField]
        private bool setToNeutral;
        /// <summary>
        /// When false, AddModifier ignores every request.
        /// </summary>
        public bool canTakeModifier;

        public void Init(BallItem ballItem)
        {
            this.ballItem = ballItem;

            currentModifiers = new List<BallModifierType>();

            // Only children flagged alwaysEnabled are registered here.
            var modifiers = GetComponentsInChildren<Modifier>();
            for (int i = 0; i < modifiers.Length; i++)
            {
                if (modifiers[i].alwaysEnabled)
                {
                    GetCurrentModifiersScripts().Add(modifiers[i]);
                }
            }

            ResetCurrentModifiers();
        }

        public void Tick()
        {
            // Speed State have fallen to Neutral
            if (ballItem.BallSpeedState.CompareSpeedState(SpeedState.Neutral) && !ballItem.IsGettingKicked())
            {
                SetBackToNeutral();
            }

            if (OnRoll != null)
                OnRoll();
        }

        public void OnEnable()
        {
            // Uses the lazy getter because Init may not have assigned ballItem yet.
            GetBallItem().BallSpeedState.OnSetSpeedStateToNeutral += SetBackToNeutral;

            // Re-arms the neutral reset for a re-enabled ball.
            setToNeutral = false;
        }

        public void OnDisable()
        {
            ballItem.BallSpeedState.OnSetSpeedStateToNeutral -= SetBackToNeutral;
        }

        public void AddModifier(List<ModifierData> modifiers, PlayerItem player)
        {
            if (!canTakeModifier) return;

            // Clearing first fires an empty list, so clients receive two updates per call.
            ClearModifier();
            linkedToPlayer = player;
            setToNeutral = false;
            for (int i = 0; i < modifiers.Count; i++)
            {
                currentModifiers.Add(modifiers[i].bmType);
            }
            // Send notif to other player !
            ballItem.Property_UpdateModel.Fire(currentModifiers);

            var modifiersScriptNotExisting = new List<ModifierData>();

            for (int i = 0; i < modifiers.Count; i++)
            {
                var modifierScriptExist = false;

                for (int j = 0; j < GetCurrentModifiersScripts().Count; j++)
                {
                    // Every script of a matching type is re-initialised and keeps its existing
                    // data; only unmatched types get new components.
                    if (modifiers[i].bmType == GetCurrentModifiersScripts()[j].data.bmType)
                    {
                        GetCurrentModifiersScripts()[j].Initialize();
                        modifierScriptExist = true;
                    }
                }

                if (!modifierScriptExist)
                {
                    modifiersScriptNotExisting.Add(modifiers[i]);
                }
            }

            // Add script that not exist
            for (int i = 0; i < modifiersScriptNotExisting.Count; i++)
            {
                var type = ModifierFactory.GetModifierType(modifiersScriptNotExisting[i].Type);

                // Types the factory doesn't map return null and are skipped, so they appear in
                // currentModifiers without any behaviour.
                if (type != null)
                {
                    Modifier mod = modifierScriptsHolder.AddComponent(type) as Modifier;
                    // Data is set before Initialize so the new script starts with its settings.
                    mod.data = modifiersScriptNotExisting[i];
                    mod.Initialize();

                    GetCurrentModifiersScripts().Add(mod);
                }
            }

            // None is never appended here, unlike SetBackToNeutral, which always adds the preset.
            if (neutralPreset != BallModifierType.None)
            {
                if (!currentModifiers.Contains(neutralPreset))
                {
                    currentModifiers.Add(neutralPreset);
                }
            }
        }

        public void InvokeOnImpact()
        {
            if (OnImpact != null)
                OnImpact();
        }

        public void InvokeOnImpactWithPlayer(PlayerItem playerComponentManager)
        {
            if (OnImpactWithPlayer != null)
                OnImpactWithPlayer(playerComponentManager);
        }

        public void InvokeOnImpactWithBall(ComponentManager componentManager)
        {
            if (OnImpactWithBall != null)
                OnImpactWithBall(componentManager);
        }

        /// <summary>
        /// Like SetBackToNeutral, but it ignores the setToNeutral guard and leaves the list empty;
        /// alwaysEnabled scripts keep running.
        /// </summary>
        public void ClearModifier()
        {
            ballItem.UnBurn();

            // reset the currentModifiers list
            currentModifiers.Clear();

            // OFF the existing modifier script
            for (int i = 0; i < GetCurrentModifiersScripts().Count; i++)
            {
                if (!GetCurrentModifiersScripts()[i].alwaysEnabled)
                    GetCurrentModifiersScripts()[i].SetModifierEnabled(false);
            }

            // send notif to other player
            ballItem.Property_UpdateModel.Fire(currentModifiers);
        }

        public void SetBackToNeutral()
        {
            // Returns early until AddModifier or OnEnable clears the flag, so repeated neutral
            // events and ticks do nothing.
            if (setToNeutral) return;

            ballItem.UnBurn();

            // reset the currentModifiers list
            currentModifiers.Clear();

            // OFF the existing modifier script
            for (int i = 0; i < GetCurrentModifiersScripts().Count; i++)
            {
                if (!GetCurrentModifiersScripts()[i].alwaysEnabled)
                    GetCurrentModifiersScripts()[i].SetModifierEnabled(false);
            }

            currentModifiers.Add(neutralPreset);
            ballItem.Property_UpdateModel.Fire(currentModifiers);
            ballItem.ItemController.shouldIgnoreCollision = false;

            setToNeutral = true;
        }

        public bool IsOnlyNeutral()
        {
            // && binds tighter than ||, so this is true for an empty list or exactly
            // [neutralPreset]; [neutralPreset, Spike] gives false.
            return currentModifiers.Count == 1 && currentModifiers[0] == neutralPreset || currentModifiers.Count == 0;
        }

        public void ResetCurrentModifiers()
        {
            var modifiers = GetComponentsInChildren<Modifier>();

            for (int i = 0; i < modifiers.Length; i++)
            {
                // Adds the type of each always-enabled child not already listed; types outside the
                // five cases are skipped.
                if (modifiers[i].alwaysEnabled && !currentModifiers.Contains(modifiers[i].data.bmType))
                {
                    switch (modifiers[i].data.bmType)
                    {
                        case BallModifierType.Spike:
                            currentModifiers.Add(BallModifierType.Spike);
                            break;
                        case BallModifierType.SpikeBall:
                            currentModifiers.Add(BallModifierType.SpikeBall);
                            break;
                        case BallModifierType.Neutral:
                            currentModifiers.Add(BallModifierType.Neutral);
                            break;
                        case BallModifierType.NeutralSpike:
                            currentModifiers.Add(BallModifierType.NeutralSpike);
                            break;
                        case BallModifierType.None:
                            currentModifiers.Add(BallModifierType.None);
                            break;
                        default:
                            break;
                    }
                }
            }

            // A ball with no always-enabled modifiers ends up with [None].
            if (currentModifiers.Count == 0)
            {
                if ( !currentModifiers.Contains(BallModifierType.None))
                {
                    currentModifiers.Add(BallModifierType.None);
                }
            }
        }

        public bool HasTypeOf(BallModifierType type)
        {
            var currentModifiersScript = GetCurrentModifiersScripts();
            for (int i = 0; i < currentModifiersScript.Count; i++)
            {
                // Counts only enabled scripts; GetSpikeBall below ignores the enabled flag.
                if (currentModifiersScript[i].data.bmType == type && currentModifiersScript[i].modifierEnabled)
                {
                    return true;
                }
            }

            return false;
        }

        public SpikeBall GetSpikeBall()
        {
            var currentModifiersScript = GetCurrentModifiersScripts();
            for (int i = 0; i < currentModifiersScript.Count; i++)
            {
                if (currentModifiersScript[i].data.bmType == BallModifierType.SpikeBall)
                {
                    // Returns null if the script of that type isn't a SpikeBall component.
                    return currentModifiersScript[i] as SpikeBall;
                }
            }

            return null;
        }

        public List<Modifier> GetCurrentModifiersScripts()
        {
            // Built on first use and seeded with a SpikeBall child if one exists, so it can be
            // non-empty before Init.
            if (currentModifiersScript == null)
            {
                currentModifiersScript = new List<Modifier>();

                var mod = GetComponentInChildren<SpikeBall>();
                if (mod != null)
                    currentModifiersScript.Add(mod);
            }
            return currentModifiersScript;
        }

        public BallItem GetBallItem()
        {
            if (ballItem == null)
            {
                ballItem = GetComponent<BallItem>();
            }
            return ballItem;
        }
    }
}
