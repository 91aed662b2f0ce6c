/// <summary>
/// What earns points in a mode: kills (a player knocked out, e.g. into a hole), goals (a ball into
/// a goal) or both.
/// </summary>
public enum PointSystem
{
    onKill,
    // LevelManagerServer credits kills under onKill; PlayerStats counts kills into the score under KillOnly.
    KillOnly = onKill,
    // HolesManager credits the kill of a player pushed into a hole under KILLS, as kills score under onKill.
    KILLS = onKill,
    // PlayerKick aims kicked players (the kill shots) at holes under C1: kills are what score.
    C1 = onKill,
    onGoal,
    // LevelManagerServer builds team goal scores under onGoal; PlayerStats counts goals into the score under GoalOnly.
    GoalOnly = onGoal,
    // HolesManager scores balls in goals under SCORE_SPORT; the tennis and foot rules read the team goal scores built under onGoal.
    SCORE_SPORT = onGoal,
    // PlayerKick aims kicked balls (the goal shots) at holes under C2: goals are what score.
    C2 = onGoal,
    onKillAndGoal,
    // PlayerStats counts kills and goals under GoalAndKill, as LevelManagerServer credits both under onKillAndGoal.
    GoalAndKill = onKillAndGoal,
    // HolesManager scores both balls sunk and players pushed into holes under SCORE_POOL: goals and kills.
    SCORE_POOL = onKillAndGoal,
    // PlayerKick aims every kick at holes under C3: both kills and goals score.
    C3 = onKillAndGoal,
}
