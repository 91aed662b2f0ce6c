/*
 * Keeps per-session tallies of achievement events: each Increment method hands a fixed name to
 * Count, which adds one to that name's entry in Counts.
 */
using System.Collections.Generic;

/// <summary>
/// Counts the achievement events of the session, by name (the Increment method without its prefix).
/// </summary>
public class AchivementsManager : SingletonMB<AchivementsManager>
{
    /// <summary>
    /// A name has no entry until its first increment, so a missing key means zero events.
    /// </summary>
    public Dictionary<string, int> Counts = new Dictionary<string, int>();

    public void IncrementTieBreaker() => Count("TieBreaker");
    public void IncrementTennis01() => Count("Tennis01");
    public void IncrementFoot71() => Count("Foot71");
    public void IncrementTuto() => Count("Tuto");
    public void IncrementPlayerKilledBySpikeBall() => Count("PlayerKilledBySpikeBall");
    public void IncrementIdolScoredPoint() => Count("IdolScoredPoint");
    public void IncrementPlayerKilledByGhost() => Count("PlayerKilledByGhost");
    public void IncrementPlayerKilledInHole() => Count("PlayerKilledInHole");
    public void IncrementPlayerKilledInTrap() => Count("PlayerKilledInTrap");
    public void IncrementFootballScoredPoint() => Count("FootballScoredPoint");
    public void IncrementTennisScoredPoint() => Count("TennisScoredPoint");
    public void IncrementPoolScoredPoint() => Count("PoolScoredPoint");
    public void IncrementPlayerKilledInSumo() => Count("PlayerKilledInSumo");

    private void Count(string achievement)
    {
        // When the name is absent, TryGetValue leaves count at 0, so the first call stores 1 and a
        // second call stores 2.
        Counts.TryGetValue(achievement, out int count);
        Counts[achievement] = count + 1;
    }
}
