/*
 * Base for ball and player modifiers: a modifierEnabled flag that Initialize sets and
 * SetModifierEnabled toggles, virtual hooks that do nothing while disabled, and cached lookups of
 * the owning controller and ball in parent objects.
 */
using DralaLio.BallComponent;
using UnityEngine;

namespace DralaLio.Modifiers
{
    public abstract class Modifier : MonoBehaviour
    {
        public ModifierData data;
        public bool modifierEnabled;
        public BallModifierController ballModifierController;

        /// <summary>
        /// BallModifierController keeps scripts with this flag enabled through ClearModifier and
        /// SetBackToNeutral.
        /// </summary>
        public bool alwaysEnabled;

        private BallItem ballItem;

        public virtual void Start()
        {
            GetBallModifierController();
        }
        public virtual void SetModifierEnabled(bool value)
        {
            modifierEnabled = value;
        }
        public virtual void OnRolling()
        {
            if (!modifierEnabled) return;
        }
        public virtual void OnImpact()
        {
            if (!modifierEnabled) return;
        }
        /// <summary>
        /// Overrides of SetModifierEnabled also run here, so Initialize triggers their side
        /// effects.
        /// </summary>
        public virtual void Initialize()
        {
            SetModifierEnabled(true);
        }
        public BallModifierController GetBallModifierController()
        {
            if (ballModifierController == null)
            {
                ballModifierController = GetComponentInParent<BallModifierController>();
            }
            return ballModifierController;
        }
        public BallItem GetBallItem()
        {
            if (ballItem == null)
            {
                ballItem = GetComponentInParent<BallItem>();
            }
            return ballItem;
        }
    }
}
