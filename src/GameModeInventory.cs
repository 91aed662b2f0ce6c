using System.Collections.Generic;

/// <summary>
/// Every mode of the game; a mode's id is its index in MultiplayerModes.
/// </summary>
public class GameModeInventory : SingletonMB<GameModeInventory>
{
    public List<MultiplayerModeData> MultiplayerModes = new List<MultiplayerModeData>();

    public int[] GetModesIds(List<MultiplayerModeData> modes)
    {
        int[] ids = new int[modes.Count];
        for (int i = 0; i < modes.Count; i++)
        {
            ids[i] = GetIdFromMode(modes[i]);
        }
        return ids;
    }

    /// <summary>
    /// The mode's id, -1 when the mode is not in the inventory.
    /// </summary>
    public int GetIdFromMode(MultiplayerModeData mode)
    {
        return MultiplayerModes.IndexOf(mode);
    }
}
