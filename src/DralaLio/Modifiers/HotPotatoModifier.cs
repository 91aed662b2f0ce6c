/*
 * Passes the hot potato to any player the ball hits while this modifier is enabled. Start
 * subscribes through OnActivate and OnDeactivate removes the handler. Each hit looks up
 * HotPotatoSpecialRules and calls SetHotPotato with false, while JinxGhostServer passes true when
 * its ghost arrives.
 */
using UnityEngine;
using DralaLio.SpecialRules;

namespace DralaLio.Modifiers
{
    public class HotPotatoModifier : Modifier
    {
        public override void Start()
        {
            base.Start();
            OnActivate();
        }

        public void OnActivate()
        {
            ballModifierController.OnImpactWithPlayer += OnImpactWithBall;
        }

        public void OnDeactivate()
        {
            ballModifierController.OnImpactWithPlayer -= OnImpactWithBall;
        }

        public void OnImpactWithBall(PlayerItem player)
        {
            if (!modifierEnabled) return;

            var rules = (HotPotatoSpecialRules)SingletonMB<SpecialRulesManager>.Instance.GetDataFromType(typeof(HotPotatoSpecialRules));
            rules.SetHotPotato(player, false);
        }

        private HotPotatoModifierData GetData()
        {
            return data as HotPotatoModifierData;
        }
    }
}
