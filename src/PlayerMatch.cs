/*
 * Holds the server's record of one player in a match: id, name, input, setup, stats, team and
 * alive flag, plus the PlayerItem in the scene when one exists. Client inputs are buffered by tick
 * id in Inputs. Tick passes the call on to the PlayerItem, and GetPlayerItemState refreshes and
 * returns one reused state object.
 */
using System.Collections.Generic;
using DralaLio.Config.Settings;
using UnityEngine;

public class PlayerMatch : IPlayerMatch
{
    public byte PlayerId { get; set; }
    public string Name { get; set; }
    public PlayerItem PlayerItem { get; set; }
    public PlayerInput PlayerInput { get; set; }
    public PlayerSetupData SetupData { get; set; }
    public PlayerStats PlayerStats { get; set; }
    public Team Team { get; set; }
    public bool IsAlive { get; set; }

    public Dictionary<uint, TickInput> Inputs = new Dictionary<uint, TickInput>();
    
    public TickInput ThisTickInput { get; set; }
    
    public bool isBot;
    public bool isReplacementBot;
    
    /// <summary>
    /// State used for the compression
    /// </summary>
    private PlayerItemState playerItemState = new PlayerItemState();
    
    public PlayerMatch(byte playerId, string playerName, PlayerSetupData playerSetupData, bool isBot = false, bool isReplacementBot = false)
    {
        PlayerId = playerId;
        Name = playerName;
        PlayerInput = new PlayerInput(playerId);
        SetupData = playerSetupData;
        PlayerStats = new PlayerStats(this);
        this.isBot = isBot;
        this.isReplacementBot = isReplacementBot;
    }

    public void SetTeam(Team newTeam)
    {
        Team = newTeam;
    }

    public void Tick(int PlayerId)
    {
        PlayerItem?.Tick(PlayerId);
    }
    
    public void UpdateFrame()
    {
    }

    public PlayerItemState GetPlayerItemState()
    {
        // Without a PlayerItem, the state object is returned unchanged from the last time it was
        // filled.
        if(PlayerItem != null) PlayerItem.GetState(ref playerItemState);
        
        // The same instance is returned every time, so the next call overwrites what the caller
        // holds.
        return playerItemState;
    }
    
    // Tick Input
    public uint LastStateReceived { get; private set; }
    
    // Server Side
    public void ReceiveInput(uint tickId, TickInput input, uint lastStateTickId)
    {
        // A single input replaces any input already stored for that tick.
        Inputs[tickId] = input;
        LastStateReceived = lastStateTickId;
    }

    public void ReceiveInputs(uint tickId, TickInput[] inputs, uint processedTickId)
    {
        // inputs[i] belongs to tick tickId - i. For example, tickId 100 with 3 inputs covers ticks
        // 100, 99 and 98, and LastStateReceived becomes 97. The lastStateTickId argument is not
        // used.
        uint firstId = tickId - (uint) inputs.Length;
        LastStateReceived = firstId;

        for (int i = 0; i < inputs.Length; i++)
        {
            TickInput input = inputs[i];

            uint tickIdThis = (uint)(tickId - i);
            // Ticks older than processedTickId are ignored, and a tick already stored is kept, so
            // repeated copies in later packets do not replace the first one.
            if (tickIdThis >= processedTickId && !Inputs.ContainsKey(tickIdThis))
                Inputs[tickIdThis] = input;
        }
    }
}
