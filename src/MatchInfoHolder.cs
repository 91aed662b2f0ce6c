/// <summary>
/// Holds the match setup (players, mode, scene) across scenes, and the final order for the podium.
/// </summary>
public class MatchInfoHolder : SingletonMB<MatchInfoHolder>
{
    private MatchInfoData matchInfo = new MatchInfoData();

    /// <summary>
    /// Players ids ordered by final score, set at game over for the podium.
    /// </summary>
    public byte[] FinalOrder { get; set; }

    /// <summary>
    /// The match setup; the same object every call, so changes made through it are kept.
    /// </summary>
    public MatchInfoData GetMatchInfo()
    {
        return matchInfo;
    }
}
