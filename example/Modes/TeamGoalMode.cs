using UnityEngine;

/// <summary>
/// What the two-team goal modes (Football, MatchPoint) share: the two teams, a field split at
/// x = 0 with team Red's side at x &lt; 0 and Blue's at x &gt; 0, a goal hole at each end that
/// scores for the team attacking it, the side spawn points, and the spawn tubes the golden ball
/// (and the tennis serves) come through. A match is played against the clock; the team that
/// wins it takes the podium's top points, which end the game.
/// </summary>
public abstract class TeamGoalMode : ModeSetup
{
    protected const float SizeX = 20f;
    protected const float SizeZ = 12f;

    /// <summary>
    /// A team match on goals: teams dealt on the level's sides, the team's goals summed on a team
    /// score panel, a podium at the end of time (the winners 3, the others 2) and a game over at 3.
    /// The rules decide the end of time, so neither the level manager's time-out nor its golden
    /// goal is used.
    /// </summary>
    protected static void FillTeamMatch(GameType game, MultiplayerModeData mode, float duration, float extraTime)
    {
        mode.multiplayerType = MultiplayerType.teamWork;
        mode.pointSystem = PointSystem.onGoal;
        mode.scoringSystem = ScoringSystem.PODIUM;
        mode.displayTeamScorePanel = true;
        mode.maxScore = 3;
        mode.gameDuration = duration;
        mode.extraTimeDuration = extraTime;
        mode.playerCanRespawn = true;
        mode.playerHasLives = false;
        mode.respawnDelay = 2f;
        Teams(game, "Red", "Blue");
    }

    /// <summary>
    /// The level's data: players dealt on its sides by team.
    /// </summary>
    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.hasSideForTeams = true;
        return data;
    }

    /// <summary>
    /// The walled field, with a goal mouth of the given width in the middle of each end wall and,
    /// behind it, a walled pocket over the goal hole, out of the stage bound the bots pick their
    /// places in. The goal at x &lt; 0 (behind Red's side) scores for Blue, the one at x &gt; 0
    /// for Red.
    /// </summary>
    protected static void Field(float mouthWidth, float pocketDepth)
    {
        SceneKit.Floor(SizeX, SizeZ);
        const float height = 2f;
        const float thickness = 1f;
        SceneKit.Wall(new Vector3(0f, height / 2f, SizeZ / 2f + thickness / 2f), new Vector3(SizeX + 2f * thickness, height, thickness));
        SceneKit.Wall(new Vector3(0f, height / 2f, -SizeZ / 2f - thickness / 2f), new Vector3(SizeX + 2f * thickness, height, thickness));
        float postLength = (SizeZ - mouthWidth) / 2f;
        float postZ = (SizeZ + mouthWidth) / 4f;
        float pocketX = SizeX / 2f + pocketDepth / 2f;
        foreach (float side in new[] { -1f, 1f })
        {
            SceneKit.Wall(new Vector3(side * (SizeX / 2f + thickness / 2f), height / 2f, postZ), new Vector3(thickness, height, postLength));
            SceneKit.Wall(new Vector3(side * (SizeX / 2f + thickness / 2f), height / 2f, -postZ), new Vector3(thickness, height, postLength));
            SceneKit.Wall(new Vector3(side * (SizeX / 2f + pocketDepth + thickness / 2f), height / 2f, 0f), new Vector3(thickness, height, mouthWidth + 2f * thickness));
            SceneKit.Wall(new Vector3(side * pocketX, height / 2f, (mouthWidth + thickness) / 2f), new Vector3(pocketDepth, height, thickness));
            SceneKit.Wall(new Vector3(side * pocketX, height / 2f, -(mouthWidth + thickness) / 2f), new Vector3(pocketDepth, height, thickness));
        }
        Goal(0, -pocketX, mouthWidth, pocketDepth, Team.Blue);
        Goal(1, pocketX, mouthWidth, pocketDepth, Team.Red);
    }

    /// <summary>
    /// A goal: a hole filling the pocket, always a goal, whose balls score for the team given.
    /// </summary>
    protected static Hole Goal(byte id, float x, float width, float depth, Team scoringTeam)
    {
        Hole hole = SceneKit.Hole(id, x, 0f, depth / 2f);
        ((BoxCollider)hole.mySpace).size = new Vector3(depth, 2f, width);
        hole.isGoal = true;
        hole.assignedTeam = scoringTeam;
        hole.alwaysGiveToAssignedTeam = true;
        return hole;
    }

    /// <summary>
    /// Two start points per team, at -z and +z on its own side, x (&gt; 0) from the middle (Red
    /// at -x, Blue at +x), facing the other side.
    /// </summary>
    protected static void SideSpawns(float x, float z)
    {
        foreach (float side in new[] { -1f, 1f })
        {
            SceneKit.TeamSpawn(new Vector3(-x, 0.5f, side * z), Character.FacingDirections.East, Team.Red);
            SceneKit.TeamSpawn(new Vector3(x, 0.5f, side * z), Character.FacingDirections.West, Team.Blue);
        }
    }

    /// <summary>
    /// A spawn tube in the long wall at z = ±SizeZ/2 over x, on a team's side (or none), that
    /// launches its balls into the field: the ball waits at the pre-spawn point, below the floor
    /// behind the wall (out of the bots' sight), the repealer clears the exit, and the ball
    /// leaves the exit along the tube's right.
    /// </summary>
    protected static BallSpawner Tube(byte id, float x, bool top, Team team)
    {
        float wallZ = SizeZ / 2f * (top ? 1f : -1f);
        Vector3 exit = new Vector3(x, 0.5f, wallZ - (top ? 1f : -1f));
        Vector3 launch = top ? Vector3.back : Vector3.forward;

        GameObject go = SceneKit.Make("Tube" + id, exit);
        go.transform.rotation = Quaternion.LookRotation(Vector3.Cross(launch, Vector3.up));
        go.AddComponent<SphereCollider>().isTrigger = true;
        go.GetComponent<SphereCollider>().radius = 0.8f;
        BallSpawner tube = go.AddComponent<BallSpawner>();
        tube.radius = 0.8f;
        tube.Id = id;
        tube.teamAssigned = team;
        tube.spawnPoint = SceneKit.Make("SpawnPoint", exit, go.transform).transform;

        Vector3 waiting = new Vector3(x, -1f, wallZ + (top ? 2f : -2f));
        tube.preSpawnPoint = SceneKit.Make("PreSpawnPoint", waiting, go.transform).transform;
        GameObject pad = SceneKit.Make("TubePad", waiting + new Vector3(0f, -1f, 0f));
        pad.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);

        GameObject detector = SceneKit.Make("BallDetector", exit, go.transform);
        SphereCollider area = detector.AddComponent<SphereCollider>();
        area.isTrigger = true;
        area.radius = 1.5f;
        BallDetector ballDetector = detector.AddComponent<BallDetector>();
        BallRepealer repealer = detector.AddComponent<BallRepealer>();
        SceneKit.Set(repealer, "ballDetector", ballDetector);
        SceneKit.Set(repealer, "maxPushForce", 8f);
        SceneKit.Set(repealer, "playerStunDuration", 0.5f);
        SceneKit.Set(tube, "ballRepealer", repealer);
        return tube;
    }

    /// <summary>
    /// A ball pool of type T whose balls leave a spawn tube rolling; a pool that is not random
    /// spawns only when the rules ask (the football's kick-off, the golden ball).
    /// </summary>
    protected static void AddPool<T>(GameType game, string ballName, PreSpawnBallType type, bool random) where T : BallPool =>
        AddBallPool<T>(game, ballName, type, random: random, speedStateOnSpawn: SpeedState.Regular);
}
