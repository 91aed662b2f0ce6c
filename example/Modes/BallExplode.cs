using UnityEngine;

/// <summary>
/// BallExplode: two teams, one half each (TeamA x &lt; 0, TeamB x &gt; 0). Balls come out of two
/// spawn tubes; a ball's timer runs from its spawn and starts again each time it crosses the white
/// line, and when it runs out the ball explodes and scores a goal for the team whose half it is
/// not. A player who steps into the other half starts his own timer and explodes when it runs
/// out, then respawns at a spawn point of his half. A match ends when a team has scored
/// roundMaxScore goals; its round points are the team's goals (counted).
/// </summary>
public class BallExplode : ModeSetup
{
    private const float SizeX = 20f;
    private const float SizeZ = 12f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.BallExplode;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.teamWork;
        mode.pointSystem = PointSystem.onGoal;
        mode.scoringSystem = ScoringSystem.counted;
        mode.endCondition = EndCondition.achieveRoundGoal;
        mode.roundMaxScore = 3;
        mode.maxScore = 5;
        mode.playerCanRespawn = true;
        mode.playerHasLives = false;
        mode.respawnDelay = 1.5f;
        mode.sameModeForTieBreaker = true;
        UsePoolPresets(game, mode, 1, 2, 3);
        Teams(game, "TeamA", "TeamB");
        AddBallPool<BallPool>(game, "ExplodingBall", PreSpawnBallType.None, build: ball => ExplodeKit.Timer(ball, 5f, 2f), speedStateOnSpawn: SpeedState.Regular);
    }

    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.hasSideForTeams = true;
        data.shouldUseTube = true;
        return data;
    }

    /// <summary>
    /// Bots have no brain for BallExplode, so the scripted players make the match. This script
    /// plays from either half: it walks one way, kicks, walks back, so whichever half is not the
    /// player's own, he spends a while in it.
    /// </summary>
    public override string DefaultInput => @"# ball explode: across the floor and back, kicking, every 12 s
loop 600
0-120     -1,0           # walk west
125-130   kick
150-180   0,1
185-190   kick
300-420   1,0            # walk east
425-430   kick
450-480   0,-1
485-490   kick
";

    public override void BuildLevel(int bodies)
    {
        SceneKit.Floor(SizeX, SizeZ);
        SceneKit.Walls(SizeX, SizeZ);
        ExplodeKit.Halves(SizeX, SizeZ);

        SceneKit.TeamSpawn(new Vector3(-6f, 0.5f, -2.5f), Character.FacingDirections.East, Team.TeamA);
        SceneKit.TeamSpawn(new Vector3(-6f, 0.5f, 2.5f), Character.FacingDirections.East, Team.TeamA);
        SceneKit.TeamSpawn(new Vector3(6f, 0.5f, -2.5f), Character.FacingDirections.West, Team.TeamB);
        SceneKit.TeamSpawn(new Vector3(6f, 0.5f, 2.5f), Character.FacingDirections.West, Team.TeamB);

        // One tube in each half, in the long walls, launching across the floor.
        ExplodeKit.Tube(0, new Vector3(-4f, 0.5f, SizeZ / 2f - 1f), Vector3.back);
        ExplodeKit.Tube(1, new Vector3(4f, 0.5f, -SizeZ / 2f + 1f), Vector3.forward);
    }
}
