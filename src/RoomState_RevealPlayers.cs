/*
 * Reveals players one at a time in ascending Id order before the countdown. The constructor
 * prepares the room, initialises the GameManager, raises GameBegin and broadcasts the ready state.
 * Tick then waits 400 ms, plays a spawn effect at the next player's position, spawns that player
 * 100 ms later and waits again. One second after the last player appears, the room moves to
 * RoomState_Countdown.
 */
using MoreMountains.TopDownEngine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class RoomState_RevealPlayers : RoomStateBase
{
    public RoomState_RevealPlayers(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.RevealPlayersReady;
        room.isTieBreaker = SingletonMB<GameManager>.Instance.isTieBreaker;
        room.RevealPlayersState();
        playersSorted = new List<PlayerItem>(room.PlayersItem);
        playersSorted.Sort((x, y) => x.Id.CompareTo(y.Id));
        for (int i = 0; i < playersSorted.Count; i++)
        {
            revealCounters[playersSorted[i].Id] = 0;
        }
        room.GameManager.Initialization(room);
        DralaLioEvent.Trigger(DralaLioEventTypes.GameBegin);
        room.Sender.UpdateState(GameState.RevealPlayersReady);
        spawnWaitCounterMS = 400;
    }

    /// <summary>
    /// Signed, so counting down past zero gives a negative value instead of wrapping around.
    /// </summary>
    int spawnWaitCounterMS = 0;
    uint nextStateCounterMS = 0;
    List<PlayerItem> playersSorted;

    Dictionary<int, uint> revealCounters = new Dictionary<int, uint>();
    public override void Tick()
    {
        if (spawnWaitCounterMS > 0)
        {
            spawnWaitCounterMS -= (int)TimeData.TickRateMs;
            return;
        }
        if (playersSorted.Count > 0)
        {
            PlayerItem player = playersSorted[0];
            uint counter = revealCounters[player.Id];
            // The stored counter is 0 only on a player's first tick, so the effect plays once per
            // player; with a 20 ms tick the player spawns on the fifth tick, counting the one that
            // played the effect.
            if (counter == 0)
            {
                room.Sender.PlayPlayerSpawnFx(player.transform.position);
                
            }
            counter += TimeData.TickRateMs;
            
            if (counter >= 100)
            {
                playersSorted.RemoveAt(0);
                revealCounters.Remove(player.Id);
                room.SpawnPlayer(player, player.transform.position, false);
                room.Sender.SpawnPlayer(player.Id, player.transform.position);
                spawnWaitCounterMS = 400;
                return;
            }
            revealCounters[player.Id] = counter;
        }
        else
        {
            nextStateCounterMS += TimeData.TickRateMs;

            if (nextStateCounterMS >= 1000)
            {
                room.RoomState = new RoomState_Countdown(room);
            }
            return;
        }
    }
}
