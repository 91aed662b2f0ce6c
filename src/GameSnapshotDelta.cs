using System.Collections.Generic;

/// <summary>
/// What changed between a baseline snapshot the client confirmed and the current one: the states
/// that are new or differ, and the ids that are gone. Without a baseline it holds the whole state.
/// </summary>
public class GameSnapshotDelta
{
    public uint TickId;
    public bool HasBaseline;
    public uint BaselineTickId;

    public Dictionary<byte, PlayerItemState> Players = new Dictionary<byte, PlayerItemState>();
    public Dictionary<byte, BallItemState> Balls = new Dictionary<byte, BallItemState>();
    public Dictionary<byte, PickableItemState> Pickables = new Dictionary<byte, PickableItemState>();

    public List<byte> RemovedPlayers = new List<byte>();
    public List<byte> RemovedBalls = new List<byte>();
    public List<byte> RemovedPickables = new List<byte>();

    /// <summary>
    /// The delta from baseline to current. A null baseline (unknown or too old) gives a full state.
    /// </summary>
    public static GameSnapshotDelta GetDelta(GameSnapshot baseline, GameSnapshot current)
    {
        GameSnapshotDelta delta = new GameSnapshotDelta();
        delta.TickId = current.TickId;
        delta.HasBaseline = baseline != null;
        if (baseline != null)
            delta.BaselineTickId = baseline.TickId;

        Compare(baseline?.Players, current.Players, delta.Players, delta.RemovedPlayers);
        Compare(baseline?.Balls, current.Balls, delta.Balls, delta.RemovedBalls);
        Compare(baseline?.Pickables, current.Pickables, delta.Pickables, delta.RemovedPickables);
        return delta;
    }

    private static void Compare<T>(Dictionary<byte, T> before, Dictionary<byte, T> after, Dictionary<byte, T> changed, List<byte> removed)
    {
        foreach (KeyValuePair<byte, T> entry in after)
        {
            if (before == null || !before.TryGetValue(entry.Key, out T old) || !EqualityComparer<T>.Default.Equals(old, entry.Value))
            {
                changed[entry.Key] = entry.Value;
            }
        }

        if (before == null)
            return;

        foreach (byte id in before.Keys)
        {
            if (!after.ContainsKey(id))
            {
                removed.Add(id);
            }
        }
    }
}
