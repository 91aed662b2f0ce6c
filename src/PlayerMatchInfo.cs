/// <summary>
/// One player of the match as the lobby set it up.
/// </summary>
public class PlayerMatchInfo
{
    public byte PlayerId;
    public string Name;
    public bool isBot;

    /// <summary>
    /// A bot standing in for a player who left.
    /// </summary>
    public bool isReplacementBot;

    /// <summary>
    /// The input device slot of a human player.
    /// </summary>
    public int InputId;
}
