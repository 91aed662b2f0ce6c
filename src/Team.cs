/// <summary>
/// A player's team. The playing teams are 1 and 2: team n uses GameGeneralData.teamSetupDatas[n - 1].
/// </summary>
public enum Team
{
    /// <summary>
    /// No team: free-for-all players, a ball nobody threw.
    /// </summary>
    NotDefined = 0,
    Red = 1,
    // TimerExploseBall's TeamA and TennisBallPool's Red each name the first of the two playing teams (team 1).
    TeamA = Red,
    Blue = 2,
    // TimerExploseBall's TeamB and TennisBallPool's Blue each name the second playing team (team 2).
    TeamB = Blue,
    /// <summary>
    /// Belongs to no team on purpose: a neutral hole, or no team given to the aim assist.
    /// </summary>
    Spectator = 3,
    /// <summary>
    /// No team could be found (GetLeadingTeam without team scores).
    /// </summary>
    naPME_ERROR = 4,
}
