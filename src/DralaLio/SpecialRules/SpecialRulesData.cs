/*
 * Base for per-mode rule assets. The manager hands each asset its references through OnInit and
 * then calls the lifecycle hooks as game events arrive. Every subclass must implement each hook,
 * even as an empty method.
 */
using DralaLio;
using DralaLio.PlayerComponents;
using UnityEngine;

namespace DralaLio.SpecialRules
{
    [CreateAssetMenu(fileName = "SpecialRulesData", menuName = "DralaLio/Game/SpecialRules_Data")]
    public abstract class SpecialRulesData : ScriptableObject
    {
        protected LevelManagerServer levelManager;
        protected SpecialRulesManager specialRulesManager;

        /// <summary>
        /// Overrides must call base so that levelManager and specialRulesManager are set.
        /// </summary>
        public virtual void OnInit(SpecialRulesManager specialRulesManager, LevelManagerServer levelManager)
        {
            this.levelManager = levelManager;
            this.specialRulesManager = specialRulesManager;
        }
        public abstract void OnSpawnCompleted();
        public abstract void OnStart();
        public abstract void OnPlayerActivated();
        public abstract void OnTick();
        public abstract void OnEnd();
        public abstract void OnTimeOut();//gameplay time end

        public abstract void OnTimeOutExtraTime();//intro of the EZ30 timeout
    }
}
