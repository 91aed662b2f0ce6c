/*
 * Rule assets that look at one player action and, when their condition holds, send a server event
 * naming a player. Each subclass is given the action and the acting player through Evaluate.
 * AssistEventData credits the last toucher of a scoring ball. LongShotEventData flags long
 * attacks. KillStreakEventData keeps recent attacks per player in killFeed, on the asset itself,
 * so everything evaluated through the same asset shares that dictionary. A Death action clears the
 * player's streak.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace DralaLio.ActionEvent
{
    [CreateAssetMenu(fileName = "ActionEventData", menuName = "DralaLio/ActionEvent/ActionEventData")]
    public abstract class ActionEventData : ScriptableObject
    {
        /// <summary>
        /// Of the shown rules, only KillStreakEventData reads this; it is the window allowed
        /// between the first and second kill.
        /// </summary>
        public float eventLifeSpan;

        public abstract void Evaluate(PlayerActions action, PlayerMatch player);
    }

    [CreateAssetMenu(fileName = "AssistEventData", menuName = "DralaLio/ActionEvent/AssistEventData")]
    public class AssistEventData : ActionEventData
    {
        /// <summary>
        /// Only Score actions count. The assist goes to the owner of the impact before the scoring
        /// one, and only if that owner is on the scorer's team and is not the scorer's own
        /// PlayerItem.
        /// </summary>
        public override void Evaluate(PlayerActions action, PlayerMatch player)
        {
            if (action.playerActionType != PlayerActionType.Score)
                return;
            
            var ballImpact = action.previousImpact;

            var possiblePlayer = ballImpact.owner;

            if (possiblePlayer != null && possiblePlayer.Team == player.Team && possiblePlayer != player.PlayerItem)
            {
                SingletonMB<LevelManagerServer>.Instance.Sender.ActionEventData(possiblePlayer.Id, EventDataType.Assist);
            }
        }
    }

    [CreateAssetMenu(fileName = "KillStreakEventData", menuName = "DralaLio/ActionEvent/KillStreakEventData")]
    public class KillStreakEventData : ActionEventData
    {
        public float thirdKillSpan;
        /// <summary>
        /// Holds the attacks in each player's current streak, oldest first. An entry is null after
        /// a death, and an empty list never occurs.
        /// </summary>
        public Dictionary<PlayerMatch, List<PlayerActions>> killFeed = new Dictionary<PlayerMatch, List<PlayerActions>>();

        /// <summary>
        /// Trace: a kill at t=10 is stored. A second kill at t=12 with eventLifeSpan 3 keeps the
        /// first (12-10 &lt; 3), giving two actions and a DoubleKill. A third kill is then checked
        /// against thirdKillSpan and gives a TripleKill.
        /// </summary>
        public override void Evaluate(PlayerActions action, PlayerMatch player)
        {
            if (action.playerActionType == PlayerActionType.Death)
            {
                RemoveKillFeed(player);
                return;
            }
            
            if(action.playerActionType != PlayerActionType.Attack)
                return;
            
            if (killFeed.ContainsKey(player) && killFeed[player] != null)
            {
                // With one stored kill the window is eventLifeSpan, and with two it is
                // thirdKillSpan. After a triple, three entries leave span at 0, so the stored
                // kills normally fail and the streak restarts with this action.
                float span = 0;
                if (killFeed[player].Count == 1)
                {
                    span = eventLifeSpan;
                }
                else if (killFeed[player].Count == 2)
                {
                    span = thirdKillSpan;
                }

                List<PlayerActions> actions = new List<PlayerActions>();
                for (int i = 0; i < killFeed[player].Count; i++)
                {
                    if (Time.time - killFeed[player][i].endTime < span)
                    {
                        actions.Add(killFeed[player][i]);
                    }
                    else
                    {
                        // One stored kill outside the window is enough to drop the whole streak,
                        // and the new action becomes its only entry.
                        RemoveKillFeed(player);
                        AddKillFeed(action, player);
                        return;
                    }
                }
                actions.Add(action);

                if(actions.Count == 2)
                {
                    SingletonMB<LevelManagerServer>.Instance.Sender.ActionEventData(player.PlayerId,EventDataType.DoubleKill);
                }else if(actions.Count == 3)
                {
                    SingletonMB<LevelManagerServer>.Instance.Sender.ActionEventData(player.PlayerId, EventDataType.TripleKill);
                }
                // Replaces the stored list with the kept actions plus this one, so the count grows
                // by one per kill inside the window.
                AddKillFeed(actions, player);
                return;
            }

            AddKillFeed(action, player);
        }

        public void AddKillFeed(PlayerActions action, PlayerMatch player)
        {
            List<PlayerActions> actions = new List<PlayerActions>();
            actions.Add(action);
            if (!killFeed.ContainsKey(player))
            {
                killFeed.Add(player, actions);
            }
            else
            {
                killFeed[player] = actions;
            }
        }

        public void AddKillFeed(List<PlayerActions> actions, PlayerMatch player)
        {
            if (!killFeed.ContainsKey(player))
            {
                killFeed.Add(player, actions);
            }
            else
            {
                killFeed[player] = actions;
            }
        }

        public void RemoveKillFeed(PlayerMatch player)
        {
            // The key stays with a null value. Evaluate treats null like a missing key and starts
            // a fresh list.
            if(killFeed.ContainsKey(player))
                killFeed[player] = null;
        }
    }

    [CreateAssetMenu(fileName = "LongShotEventData", menuName = "DralaLio/ActionEvent/LongShotEventData")]
    public class LongShotEventData : ActionEventData
    {
        public float minDistForLongShot;
        public override void Evaluate(PlayerActions action, PlayerMatch player)
        {
            if(action.playerActionType != PlayerActionType.Attack)
                return;

            // The comparison is inclusive, so a distance exactly equal to minDistForLongShot
            // counts.
            if (action.distance >= minDistForLongShot)
            {
                SingletonMB<LevelManagerServer>.Instance.Sender.ActionEventData(player.PlayerId, EventDataType.LongShot);
            }
        }
    }
}
