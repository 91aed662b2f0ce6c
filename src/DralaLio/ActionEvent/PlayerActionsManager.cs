/*
 * Scene-wide singleton that loads the game mode's action rules in Start and hands every reported
 * action to each rule in list order. Only the first instance to wake becomes Instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaLio.ActionEvent
{
    public class PlayerActionsManager : MonoBehaviour
    {
        public static PlayerActionsManager Instance;
        
        public List<ActionEventData> actions;

        protected void Awake()
        {
            if (Instance == null)
                Instance = this;            
        }

        private void Start()
        {
            actions = new List<ActionEventData>();
            
            var eventDatas = SingletonMB<GameType>.Instance.gameModeData.playerActionEvents;

            for (int i = 0; i < eventDatas.Count; i++)
            {
                // A listed asset that is not an ActionEventData makes this cast throw an
                // InvalidCastException.
                actions.Add((ActionEventData) eventDatas[i]);
            }
        }

        public void ProcessAction(PlayerActions action, PlayerMatch player)
        {
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i].Evaluate(action, player);
            }
        }
    }
}
