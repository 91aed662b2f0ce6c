using DralaLio.SpecialRules;
using UnityEngine;

/// <summary>
/// Football: two teams, one ball kicked off from the centre, a goal at each end. A ball in a goal
/// scores for the team attacking it; then FootSpecialRules puts the players back on their starts
/// and kicks a new ball off (rocketLeague). When time is up the match ends, or plays extra time on
/// a one-goal gap, or a golden goal (with a golden ball from the spawn tube) on a tie.
/// </summary>
public class Football : TeamGoalMode
{
    public override MultiplayerGameMode GameMode => MultiplayerGameMode.Football;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        FillTeamMatch(game, mode, 60f, 20f);
        FootSpecialRules rules = ScriptableObject.CreateInstance<FootSpecialRules>();
        rules.rocketLeague = true;
        mode.specialRules.Add(rules);
        AddPool<BallPool>(game, "Football", PreSpawnBallType.Football, false);
        AddPool<BallPool>(game, "GoldenBall", PreSpawnBallType.GoldenBall, false);
    }

    public override void BuildLevel(int bodies)
    {
        Field(4f, 3f);
        SideSpawns(5f, 2.5f);
        Tube(0, 0f, true, Team.NotDefined);
    }

    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.ballSpawnPoint = new Vector3(0f, 0.5f, 0f);
        return data;
    }
}
