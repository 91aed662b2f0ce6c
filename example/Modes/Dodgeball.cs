using UnityEngine;

/// <summary>
/// Dodgeball: two teams, one half each (TeamA x &lt; 0, TeamB x &gt; 0). The balls are dodge
/// balls: spiked while they fly, they kill a player of the other team than the one who last hit
/// them, and retract once they roll slowly. A player who stays in the other half explodes when his
/// timer runs out. Nobody respawns: a match ends when one team is left, and its round points are
/// the team's kills (counted).
/// </summary>
public class Dodgeball : ModeSetup
{
    private const float SizeX = 14f;
    private const float SizeZ = 9f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.Dodgeball;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.teamWork;
        mode.pointSystem = PointSystem.onKill;
        mode.scoringSystem = ScoringSystem.counted;
        mode.maxScore = 3;
        mode.playerCanRespawn = false;
        mode.sameModeForTieBreaker = true;
        UsePoolPresets(game, mode, 2, 4, 4);
        Teams(game, "TeamA", "TeamB");
        AddBallPool<BallPool>(game, "DodgeBall", PreSpawnBallType.None, preset: BallModifierType.SpikeBall,
            build: ball => ExplodeKit.Spikes(ball, true), speedStateOnSpawn: SpeedState.Neutral);
    }

    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.hasSideForTeams = true;
        return data;
    }

    /// <summary>
    /// Bots have no brain for Dodgeball, so the scripted players make the match. This script
    /// plays from either half: kick the ball at your feet at the other team, walk to the other
    /// lane, then step towards each side and kick there (the kick towards your own wall is lost).
    /// </summary>
    public override string DefaultInput => @"# dodgeball: kick, change lanes, kick both ways, every 8 s
loop 400
10-15     kick           # kick the ball at your feet, straight ahead
40-64     0,1            # walk to the other lane
80-85     1,0            # a step east
90-95     kick
110-115   -1,0           # a step west
120-125   kick
160-184   0,-1           # back to the first lane
200-205   1,0
210-215   kick
230-235   -1,0
240-245   kick
";

    public override void BuildLevel(int bodies)
    {
        SceneKit.Floor(SizeX, SizeZ);
        SceneKit.Walls(SizeX, SizeZ);

        // Two lanes. A team's first player (the lowest id) starts in the south lane, its second
        // further back in the north lane; each faces the centre line with a ball in front.
        SceneKit.TeamSpawn(new Vector3(-2.5f, 0.5f, -1.5f), Character.FacingDirections.East, Team.TeamA);
        SceneKit.TeamSpawn(new Vector3(2.5f, 0.5f, -1.5f), Character.FacingDirections.West, Team.TeamB);
        SceneKit.TeamSpawn(new Vector3(-4.5f, 0.5f, 1.5f), Character.FacingDirections.East, Team.TeamA);
        SceneKit.TeamSpawn(new Vector3(4.5f, 0.5f, 1.5f), Character.FacingDirections.West, Team.TeamB);
        foreach (float z in new[] { -1.5f, 1.5f })
        {
            SceneKit.PreSpawnedBall(new Vector3(-1.2f, 0.5f, z), PreSpawnBallType.None);
            SceneKit.PreSpawnedBall(new Vector3(1.2f, 0.5f, z), PreSpawnBallType.None);
        }

        // More balls come on the centre line.
        SceneKit.BallSpawn(new Vector3(0f, 0.5f, -3.5f));
        SceneKit.BallSpawn(new Vector3(0f, 0.5f, 3.5f));
    }
}
