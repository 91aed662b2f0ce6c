/// <summary>
/// How the round's points are given at the end of a match.
/// </summary>
public enum ScoringSystem
{
    counted,
    DEATHORDER,
    PODIUM,
    WIN,
    SURVIVOR,
}
