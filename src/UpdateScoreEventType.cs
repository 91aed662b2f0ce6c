/// <summary>
/// Why scores are sent: the initial ranking of a match, or the points of the round.
/// </summary>
public enum UpdateScoreEventType
{
    INITIALCLASSEMENT,
    RoundScore,
}
