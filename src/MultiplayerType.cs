/// <summary>
/// Whether players play each for themselves or in teams.
/// </summary>
public enum MultiplayerType
{
    freeForAll,
    teamWork,
    // LevelManagerServer assigns teams under teamWork; GameManager scores team death order, team wins and team panels under TEAM_VS: one team mode.
    TEAM_VS = teamWork,
    // PlayerStats sums the team's points and BallSpawnPointManager respawns on the team's side under Teams, the same team mode.
    Teams = teamWork,
    // Teams exist only when assigned under teamWork; BallImpactDetection keeps teammates from stunning each other under FFA_2VS2: the team mode.
    FFA_2VS2 = teamWork,
    // PlayerKick keeps teammates out of the kick targets under N2, which needs the teams only teamWork assigns: the team mode.
    N2 = teamWork,
}
