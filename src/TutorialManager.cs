/*
 * Runs the tutorial's kick stage on the server. Each player's first kick scores a point, is sent
 * to clients and raises an event. Once every counted human has kicked, the remaining players are
 * validated too and the end sequence starts. Roll completions score once per player. The end
 * sequence tells clients the fight starts, waits 4.2 seconds, then gives living players zero lives
 * and dead ones one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : SingletonMB<TutorialManager>
{
    List<PlayerItem> kickPlayers = new List<PlayerItem>();
    List<byte> allKickPlayers = new List<byte>();
    List<PlayerItem> rollPlayers = new List<PlayerItem>();

    int playerCount;

    List<PlayerMatchInfo> players;

    public Coroutine endCoroutine;

    public bool secondStep;

	private void Start()
	{
        secondStep = false;
        allKickPlayers = new List<byte>();
        kickPlayers = new List<PlayerItem>();

        players = MatchInfoHolder.Instance.GetMatchInfo().PlayersInfos;

        playerCount = 0;

        for (int i = 0; i < players.Count; i++)
        {
            // In a tie breaker only the tied players play (LevelManagerServer gives no body to the others).
            if (SingletonMB<GameManager>.Instance.isTieBreaker && SingletonMB<GameManager>.Instance.scores[players[i].PlayerId] < SingletonMB<GameManager>.Instance.gameType.originalGameModeData.maxScore)
                continue;
            // Only human players count toward the kicks needed to end the stage.
            if (!players[i].isReplacementBot && !players[i].isBot)
                playerCount++;
        }
    }

	public void AddKickPlayer(PlayerItem player)
    {
        // Kicks are ignored after the end sequence has begun, or when the player is null.
        if (secondStep || player == null)
            return;

        // allKickPlayers holds every validated Id, bots included, so a player scores for a kick
        // only once.
        if (!allKickPlayers.Contains(player.Id))
        {
            if(!player.isBot)
                kickPlayers.Add(player);

            allKickPlayers.Add(player.Id);

            player.PlayerAddScore(1, true, true, false, null, null, true, true);
            LevelManagerServer.Instance.Sender.ValidateTutoKick(player.Id);
            DralaLioEvent.Trigger(DralaLioEventTypes.AddKickPlayerTuto, new object[] {player.Id});

            // E.g. with two humans and a bot, the bot's kick is recorded but only the second
            // human's kick ends the stage; with no counted humans the first kick does.
            if (kickPlayers.Count == playerCount)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    if (!allKickPlayers.Contains(players[i].PlayerId))
                    {
                        allKickPlayers.Add(players[i].PlayerId);
                        LevelManagerServer.Instance.Sender.ValidateTutoKick(players[i].PlayerId);
                        DralaLioEvent.Trigger(DralaLioEventTypes.AddKickPlayerTuto, new object[] { players[i].PlayerId });
                    }
                }
                StartEnd();
            }
        }
    }
    
    public void AddRollPlayer(PlayerItem player)
    {
        // Unlike kicks, rolls are still accepted after the end starts and count bots as well.
        if (!rollPlayers.Contains(player))
        {
            rollPlayers.Add(player);
            LevelManagerServer.Instance.Sender.ValidateTutoRoll(player.Id);
            player.PlayerAddScore(1, true, true, false, null, null, false, true);
        }
    }

    public void StartEnd()
    {
        // endCoroutine keeps the end sequence from starting twice, and secondStep blocks further
        // kicks.
        if(endCoroutine == null)
        {
            secondStep = true;
            endCoroutine = StartCoroutine(StartEndOfRound());
        }
    }

    public IEnumerator StartEndOfRound()
    {
        LevelManagerServer.Instance.Sender.StartTutoFight();
        DralaLioEvent.Trigger(DralaLioEventTypes.OnTutoEndRound);

        yield return new WaitForSeconds(4.2f);
        // start last round

        foreach(var player in LevelManagerServer.Instance.PlayersMatch)
        {
            // Players without a body in this match (outside a tie breaker's tied players) get no life.
            if (player.PlayerItem == null)
                continue;
            if(player.IsAlive)
            {
                player.PlayerStats.SetLives(0);
            }
            else
            {
                player.PlayerStats.SetLives(1);
            }
        }
    }
}
