using DralaLio.SpecialRules;
using UnityEngine;

/// <summary>
/// MatchPoint (tennis): two teams, each in its own half, one ball at a time served through the
/// spawn tubes to each team in turn (TennisBallPool); a ball in the goal behind a half scores a
/// point for the other team. When time is up TennisSpecialRules ends the match, or plays extra
/// time on a one-point gap, or a golden goal with a golden ball from a tube on a tie.
/// </summary>
public class MatchPoint : TeamGoalMode
{
    public override MultiplayerGameMode GameMode => MultiplayerGameMode.MatchPoint;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        FillTeamMatch(game, mode, 60f, 20f);
        mode.specialRules.Add(ScriptableObject.CreateInstance<TennisSpecialRules>());
        // One ball on the court at a time, served a second after the last one is gone.
        foreach (PoolPresetData preset in UsePoolPresets(game, mode, 1, 1, 1))
            preset.minDelayBetweenSpawn = 1f;
        AddPool<TennisBallPool>(game, "TennisBall", PreSpawnBallType.None, true);
        AddPool<BallPool>(game, "GoldenBall", PreSpawnBallType.GoldenBall, false);
    }

    public override void BuildLevel(int bodies)
    {
        Field(10f, 3f);
        SideSpawns(5f, 2.5f);
        // A serving tube on each side of each half.
        Tube(0, -5f, true, Team.Red);
        Tube(1, -5f, false, Team.Red);
        Tube(2, 5f, true, Team.Blue);
        Tube(3, 5f, false, Team.Blue);
    }

    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.shouldUseTube = true;
        return data;
    }
}
