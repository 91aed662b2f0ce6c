using System.Collections.Generic;
using DralaLio.SpecialRules;
using UnityEngine;

/// <summary>
/// Golf (GolfSpecialRules): every hole but the trap holes starts blocked; the rules open goal holes
/// over time (at most LevelData.maxActiveGoals at once, the oldest closed first), and each closes
/// at the end of its goalLifespan, blinking 1.6 s before. A ball that falls
/// into an open goal scores a goal for its owner (a rainbow ball) or else for the last player who
/// hit it; the first to roundMaxScore goals ends the match, and its round points are the goals
/// (counted). Trap doors open and close over two trap holes, which take balls and players and
/// score nothing.
/// The game names no mode of its own for golf: it runs as COEXIST, a value AIController gives no
/// brain (so bots stand) and that no other rule on this path reads.
/// </summary>
public class Golf : ModeSetup
{
    private const float SizeX = 16f;
    private const float SizeZ = 12f;
    private const float HoleHalfSize = 1.2f;

    /// <summary>
    /// Seconds a trap door stays closed, then open, in its cycle.
    /// </summary>
    public const float TrapClosedTime = 6f;
    public const float TrapOpenTime = 3f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.COEXIST;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        mode.pointSystem = PointSystem.SCORE_SPORT;
        mode.scoringSystem = ScoringSystem.counted;
        mode.endCondition = EndCondition.achieveRoundGoal;
        mode.roundMaxScore = 2;
        mode.maxScore = 4;
        mode.useGoal = true;
        mode.goalLifespan = 10f;
        mode.playerCanRespawn = true;
        mode.playerHasLives = false;
        mode.sameModeForTieBreaker = true;
        UsePoolPresets(game, mode, 3, 4, 5);
        mode.specialRules.Add(ScriptableObject.CreateInstance<GolfSpecialRules>());
        AddBallPool(game, "Ball", PreSpawnBallType.None, 3f);
        AddRainbowPool(game, "RainbowBall");
    }

    public override LevelData LevelData()
    {
        LevelData data = base.LevelData();
        data.maxActiveGoals = 3;
        return data;
    }

    public override void BuildLevel(int bodies)
    {
        // Goal holes in the corners and halfway along the long sides, trap holes left and right
        // of the centre.
        List<Hole> holes = SceneKit.CornerHoles(SizeX, SizeZ, HoleHalfSize, true, (id, x, z, halfSize) => GoalHole(id, x, z));
        foreach (float x in new[] { -4f, 4f })
        {
            holes.Add(TrapHole((byte)holes.Count, x, 0f));
        }
        SceneKit.Floor(SizeX, SizeZ, holes.ToArray());
        SceneKit.Walls(SizeX, SizeZ);
        // What drops through a trap hole whose door is closing (its trigger already off) falls
        // to the kill plane under the level, wide enough for how far it rolls on during its fall.
        SceneKit.TriggerBox("KillPlane", new Vector3(0f, SceneKit.KillPlaneY, 0f), new Vector3(200f, 2f, 200f)).AddComponent<KillPlane>();

        SceneKit.PlayerSpawn(new Vector3(-2f, 0.5f, -2.5f), Character.FacingDirections.East);
        SceneKit.PlayerSpawn(new Vector3(2f, 0.5f, 2.5f), Character.FacingDirections.West);
        SceneKit.PlayerSpawn(new Vector3(-2.5f, 0.5f, 2f), Character.FacingDirections.East);
        SceneKit.PlayerSpawn(new Vector3(2.5f, 0.5f, -2f), Character.FacingDirections.West);
        // More places to respawn than players: bots that stand keep theirs taken.
        SceneKit.PlayerSpawn(new Vector3(-6.6f, 0.5f, -2.4f), Character.FacingDirections.East);
        SceneKit.PlayerSpawn(new Vector3(6.6f, 0.5f, 2.4f), Character.FacingDirections.West);
        SceneKit.PlayerSpawn(new Vector3(0f, 0.5f, -2.2f), Character.FacingDirections.North);
        SceneKit.PlayerSpawn(new Vector3(0f, 0.5f, 2.2f), Character.FacingDirections.South);

        SceneKit.BallSpawn(new Vector3(0f, 0.5f, 0f));
        SceneKit.BallSpawn(new Vector3(-5.5f, 0.5f, -2.8f));
        SceneKit.BallSpawn(new Vector3(5.5f, 0.5f, 2.8f));
        SceneKit.BallSpawn(new Vector3(-5.2f, 0.5f, 2.4f));
        SceneKit.BallSpawn(new Vector3(5.2f, 0.5f, -2.4f));
    }

    /// <summary>
    /// A hole whose blocker is a lid level with the floor: while the hole is not an open goal
    /// (HolesManager shows the blocker), balls and players roll over it.
    /// </summary>
    public static Hole GoalHole(byte id, float x, float z)
    {
        Hole hole = SceneKit.Hole(id, x, z, HoleHalfSize);
        Lid(hole.holeBlocker, hole);
        return hole;
    }

    /// <summary>
    /// A trap hole under a trap door: the door's platform is a lid like a goal blocker. The level
    /// opens and closes the door in a cycle, as the scene's animation would.
    /// </summary>
    public static Hole TrapHole(byte id, float x, float z)
    {
        Hole hole = SceneKit.Hole(id, x, z, HoleHalfSize);
        hole.isTrap = true;
        GameObject go = SceneKit.Make("TrapDoor" + id, hole.transform.position);
        GameObject platform = SceneKit.Make("Platform", hole.transform.position, go.transform);
        Lid(platform, hole);
        platform.SetActive(false);
        TrapDoor door = go.AddComponent<TrapDoor>();
        door.Id = id;
        door.hole = hole;
        door.platform = platform;
        hole.trapDoor = door;
        TrapDoorCycle cycle = go.AddComponent<TrapDoorCycle>();
        cycle.door = door;
        cycle.closedTime = TrapClosedTime;
        cycle.openTime = TrapOpenTime;
        return hole;
    }

    /// <summary>
    /// A solid box filling the floor's gap over the hole, its top at the floor's top (y = 0).
    /// </summary>
    private static void Lid(GameObject lid, Hole hole)
    {
        BoxCollider box = lid.AddComponent<BoxCollider>();
        Vector3 size = ((BoxCollider)hole.mySpace).size;
        box.center = new Vector3(0f, -0.5f - lid.transform.position.y, 0f);
        box.size = new Vector3(size.x, 1f, size.z);
    }
}

/// <summary>
/// The scene's animation of a trap door: on the level's ticks, closed for closedTime, then open
/// for openTime (TrapDoor.StartOpening/StartClosing), over and over.
/// </summary>
public class TrapDoorCycle : MonoBehaviour
{
    public TrapDoor door;
    public float closedTime;
    public float openTime;

    private float timer;
    private bool open;

    private void Start()
    {
        SingletonMB<LevelManagerServer>.Instance.OnTick += Tick;
    }

    private void OnDestroy()
    {
        LevelManagerServer level = SingletonMB<LevelManagerServer>.Instance;
        if (level != null)
            level.OnTick -= Tick;
    }

    private void Tick()
    {
        if (SingletonMB<LevelManagerServer>.Instance.State.Value != GameState.Running)
            return;
        timer += TimeData.TickRate;
        if (timer < (open ? openTime : closedTime))
            return;
        timer = 0f;
        open = !open;
        if (open)
            door.StartOpening();
        else
            door.StartClosing();
    }
}
