/// <summary>
/// Difficulty level of the bots in a match; each level has its own AIDifficultyData per mode.
/// </summary>
public enum BotLevel
{
    Easy,
    Medium,
    Hard
}
