/*
 * Tutorial rules with no match flow: every overridden hook is empty, so time-outs neither end nor
 * extend the game through this class. OnInit keeps the base setup and stores the level's
 * HolesManager. PlayersMatch is a list of PlayerMatch entries that starts out empty and is kept on
 * the asset.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace DralaLio.SpecialRules
{
    [CreateAssetMenu(fileName = "SpecialRulesData", menuName = "DralaLio/Game/SpecialRules_Data")]
    public class TutorialSpecialRules : SpecialRulesData
    {
        private HolesManager holesManager;

        public List<PlayerMatch> PlayersMatch = new List<PlayerMatch>();

        public override void OnInit(SpecialRulesManager specialRulesManager, LevelManagerServer levelManager)
        {
            base.OnInit(specialRulesManager, levelManager);

            holesManager = levelManager.HolesManager;
        }

        public override void OnStart() { }
        public override void OnSpawnCompleted() { }
        public override void OnTick() { }
        public override void OnEnd() { }
        public override void OnPlayerActivated() { }

        public override void OnTimeOut() { }
        public override void OnTimeOutExtraTime() { }

        private void OnHoleAvtivated(bool isActive) { }
    }
}
