/*
 * Records a player's actions in a ScriptableObject list. Each AddAction copies a ball impact
 * history into a PlayerActions entry, sums the distance between consecutive impacts and stores the
 * entry. It then hands the entry to the PlayerActionsManager and sends the action type to clients
 * through the server sender. Init must run first to empty the list and set the owner that those
 * calls use.
 */
using DralaLio;
using DralaLio.ActionEvent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PlayerLoop;
using BallComponent = DralaLio.BallComponent;

[CreateAssetMenu(fileName = "PlayerActionsData", menuName = "DralaLio/Player/PlayerActionsData")]
public class PlayerActionsData : ScriptableObject
{
    [SerializeField]
    public List<PlayerActions> actions;

    public PlayerMatch owner;

    public void Init(PlayerMatch player)
    {
        actions.Clear();
        owner = player;
    }

    public void AddAction(PlayerActionType actionType, BallComponent.ImpactHistory impactHistory, PlayerItem victime = null)
    {
        PlayerActions playerAction = null;

        if (victime == null)
        {
            playerAction = new PlayerActions(actionType, impactHistory.startingTime, impactHistory, null);
        }
        else
        {
            playerAction = new PlayerActions(actionType, impactHistory.startingTime, impactHistory, victime.Player);
        }


        float distanceTotal = 0;

        // Sums segment lengths between successive impact positions; e.g. impacts at (0,0,0),
        // (3,0,0), (3,4,0) give 3 + 4 = 7, and zero or one impact leaves 0.
        for (int nb = 0; nb < playerAction.impacts.Count; nb++)
        {
            if (nb != 0)
            {
                distanceTotal += Vector3.Distance(playerAction.impacts[nb - 1].pos, playerAction.impacts[nb].pos);
            }
        }

        playerAction.distance = distanceTotal;

        actions.Add(playerAction);
        PlayerActionsManager.Instance.ProcessAction(playerAction, owner);
        LevelManagerServer.Instance.Sender.PlayerActionType(owner.PlayerId, actionType);
    }
}

[System.Serializable]
public class PlayerActions
{
    public PlayerActionType playerActionType;
    public float startTime;
    public float endTime;
    public List<BallComponent.ImpactHistory.Impacts> impacts;

    public BallComponent.ImpactHistory previousImpact;
    public float distance;
    public IPlayerMatch killPlayer;

    public PlayerActions(PlayerActionType playerActionType, float startingTime, BallComponent.ImpactHistory impactHistory, IPlayerMatch victime)
    {
        impacts = new List<BallComponent.ImpactHistory.Impacts>();
        impacts.AddRange(impactHistory.impacts);
        previousImpact = impactHistory.previousHistory;

        this.playerActionType = playerActionType;
        startTime = startingTime;
        // The action's end time is the moment the entry is built, while its start comes from the
        // impact history.
        endTime = Time.time;

        // Only Grinder and Touch actions keep the victim as killPlayer; other types leave it null
        // even when a victim is passed.
        if (playerActionType == PlayerActionType.Grinder || playerActionType == PlayerActionType.Touch)
        {
            if (victime != null)
                killPlayer = victime;
        }
    }
}
