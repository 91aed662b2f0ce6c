/*
 * Sumo rule set. After spawn every player grows. At activation every player loses the kick ability
 * and has gravity set to 90. At start the floor-fall event is raised. The other hooks do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaLio.SpecialRules
{
    [CreateAssetMenu(fileName = "SumoSpecialRulesData", menuName = "DralaLio/Game/SumoSpecialRules_Data")]
    public class SumoSpecialRules : SpecialRulesData
    {
        public IServiceMode_Sumo Sender { get; private set; }
        public IServiceModeListener_Sumo Listener { get; private set; }

        public override void OnInit(SpecialRulesManager specialRulesManager, LevelManagerServer levelManager)
        {
            base.OnInit(specialRulesManager, levelManager);
        }

        public override void OnSpawnCompleted()
        {
            SizeUp();
        }

        public override void OnPlayerActivated()
        {
            DisableKick();
        }

        public override void OnStart()
        {
            DralaLioEvent.Trigger(DralaLioEventTypes.OnStartFloorFall);
        }

        public override void OnTick()
        {
        }

        public override void OnEnd()
        {
            
        }

        public override void OnTimeOut()
        {

        }

        public override void OnTimeOutExtraTime()
        {
            
        }

        public void DisableKick()
        {
            List<PlayerItem> players = levelManager.PlayersItem;
            for (int i = 0; i < players.Count; i++)
            {
                players[i].GetPlayerKick().PermitAbility(false);
                // Gravity is set here, together with the kick ban, at activation time rather than
                // at spawn.
                players[i].ItemController.Gravity = 90f;
            }
        }

        public void SizeUp()
        {
            List<PlayerItem> players = levelManager.PlayersItem;
            for (int i = 0; i < players.Count; i++)
            {
                players[i].BallSize.Grow(false);
            }
        }
    }
}
