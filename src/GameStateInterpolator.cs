/// <summary>
/// The recent snapshot history: one snapshot per processed tick, the oldest dropped once
/// HistorySize are kept, so deltas can be built against any recently confirmed tick.
/// </summary>
public class GameStateInterpolator
{
    public const int HistorySize = 64;

    private readonly GameSnapshot[] history = new GameSnapshot[HistorySize];
    private int next;

    /// <summary>
    /// A new empty snapshot, kept in the history in place of the oldest one.
    /// </summary>
    public GameSnapshot Reserve()
    {
        GameSnapshot snapshot = new GameSnapshot();
        history[next] = snapshot;
        next = (next + 1) % HistorySize;
        return snapshot;
    }

    /// <summary>
    /// The kept snapshot of that tick, or null when it is not (or no longer) in the history.
    /// </summary>
    public GameSnapshot GetByTickId(uint tickId)
    {
        // Newest first, so a tick id reserved twice answers with its latest snapshot.
        for (int i = 1; i <= HistorySize; i++)
        {
            GameSnapshot snapshot = history[(next - i + HistorySize) % HistorySize];
            if (snapshot != null && snapshot.TickId == tickId)
                return snapshot;
        }
        return null;
    }
}
