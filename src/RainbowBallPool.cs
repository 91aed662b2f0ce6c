/*
 * Gives each rainbow ball to the player who currently owns the fewest balls, and keeps a list of
 * who received one most recently. GetNextPlayer works out the recipient again on every call from
 * the level manager's players and live balls, and both SpawnBall and GetColor rely on it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DralaLio.BallComponent;

public class RainbowBallPool : BallPool
{
    public PlayerMatch GetNextPlayer()
    {
        // Works on a copy so the level manager's list is left untouched; only the first
        // replacement bot found is dropped.
        List<PlayerMatch> players = new List<PlayerMatch>(SingletonMB<LevelManagerServer>.Instance.PlayersMatch);
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].isReplacementBot)
            {
                players.RemoveAt(i);
                break;
            }
        }
        // Players without a body in this match (outside a tie breaker's tied players) get no ball.
        players.RemoveAll(p => p.PlayerItem == null);
        int[] countPerPlayers = new int[players.Count];
        for (int i = 0; i < countPerPlayers.Length; i++)
        {
            countPerPlayers[i] = 0;
        }
        List<BallItem> ballItems = SingletonMB<LevelManagerServer>.Instance.Balls.Values.ToList();
        for (int i = 0;i < ballItems.Count; i++)
        {
            BallOwner ballOwner = ballItems[i].BallOwner;
            if(ballOwner  != null)
            {
                
                // Counts owned balls per candidate. An owner missing from the list (index -1) is
                // not counted.
                int index = players.IndexOf(ballOwner.GetOwner());
                if (index >= 0)
                    countPerPlayers[index]++;
            }
        }
        // Example: counts of 2, 0, 1, 0 leave the second and fourth players tied at 0, and the
        // scan below returns the second, the one earlier in the list.
        List<PlayerMatch> minBalls = new List<PlayerMatch>();
      
        // The starting minimum is above any count, so the first candidate always sets it.
        int min = int.MaxValue;
        for (int i = 0; i < countPerPlayers.Length; i++)
        {
            if (countPerPlayers[i] < min)
            {
                min = countPerPlayers[i];
                minBalls.Clear();
                minBalls.Add(players[i]);
            }
            else if (countPerPlayers[i] == min)
            {
                minBalls.Add(players[i]);
            }
        }
        
        int lowestIndex = 10;

        for (int i = 0; i < minBalls.Count; i++)
        {
            if (lowestIndex > players.IndexOf(minBalls[i]))
            {
                lowestIndex = players.IndexOf(minBalls[i]);
            }
        }

        return players[lowestIndex];
    }
    /// <summary>
    /// Players in the order they last received a rainbow ball, most recent last, with no repeats.
    /// </summary>
    public List<IPlayerMatch> pastSpawnOrder = new List<IPlayerMatch>();
    public override BallItem SpawnBall(Vector3 position, Quaternion rotation, Vector3 dirForward = default(Vector3), Transform parent = null, bool worldPositionStays = true)
    {
        GameObject newBall = null;
        // A failed TrySpawn returns null before any owner or Id is assigned.
        if (!TrySpawn(position, rotation, parent, worldPositionStays, ref newBall))
            return null;
        BallItem ballItem = newBall.GetComponent<BallItem>();

        PlayerMatch player = GetNextPlayer();

        ballItem.BallOwner.SetOwner(player);
        
        UpdatePastSpawnOrder(player);

        byte newId = BallIdGenerator.GetBallId(PreSpawnBallType.Rainbow);
        ballItem.Init(newId, this);

        return ballItem;
    }

    public void UpdatePastSpawnOrder(IPlayerMatch player)
    {
        if (pastSpawnOrder.Contains(player))
        {
            pastSpawnOrder.Remove(player);
        }
        pastSpawnOrder.Add(player);
    }

    public override void Reset()
    {
        base.Reset();
        pastSpawnOrder.Clear();
    }

    public override Color GetColor()
    {
        // Reads the colour of the player the next ball would go to; GetNextPlayer changes no
        // state, so while the balls stay the same this matches the next SpawnBall.
        return GetNextPlayer().SetupData.colorPalette.mainBodyColor;
    }
}
