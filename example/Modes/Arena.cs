using System.Collections.Generic;
using System.Linq;
using BrunoMikoski.AnimationSequencer;
using DralaLio.BallComponent;
using DralaLio.CameraComponents;
using UnityEngine;

/// <summary>
/// Arena: a free-for-all on a level that holds every level object. Kills and balls sunk in the
/// corner holes both score for the last player who hit them, and every player's kicks have aim
/// assist (bent toward the open holes). At the south end two flippers swing when any player
/// presses Third, launching what they hit up the field a tier faster; a player pinned against the
/// south wall by a flipper's underside (its FlippKill strip) is crushed. On the field: a speed pad,
/// a directional pad that pushes balls north, three destructibles (a crate that takes two hits, a
/// glass pane that only a High ball breaks, a barrel that breaks with a rebound and leaves rubble),
/// a moving obstacle, a floor button pressed by fast balls and rolling players, with a player
/// detector around it, an LED panel in the north wall, a holographic west wall, a gap in the east
/// wall over the edge of the stage with the kill plane below, and the camera with its punch.
/// </summary>
public class Arena : ModeSetup
{
    public const float SizeX = 24f;
    public const float SizeZ = 16f;
    private const float WallHeight = 2f;
    private const float Thickness = 1f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.Ffa;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        mode.pointSystem = PointSystem.onKillAndGoal;
        mode.ballCountAsScore = true;
        mode.scoringSystem = ScoringSystem.counted;
        mode.endCondition = EndCondition.onePlayerLeft;
        mode.maxScore = 5;
        mode.playerCanRespawn = true;
        mode.playerHasLives = true;
        mode.playerMaxLives = 2;
        mode.sameModeForTieBreaker = true;
        UsePoolPresets(game, mode, 1, 2, 3);
        foreach (var setup in game.gameGeneralData.playerSetupDatas)
            setup.aimAssist = true;
        AddBallPool(game, "Ball", PreSpawnBallType.None);
    }

    public override void BuildLevel(int bodies)
    {
        // The flippers come first: contacts are reported in the order their colliders were made, and
        // a player pinned between a FlippKill strip and a wall dies only when the strip's contact
        // is handled before the wall's.
        Flipper(0, new Vector3(-6f, 0.5f, -6f), 110f, 60f);
        Flipper(1, new Vector3(6f, 0.5f, -6f), 250f, 300f);

        List<Hole> holes = SceneKit.CornerHoles(SizeX, SizeZ, 1.2f, false);
        SceneKit.Floor(SizeX, SizeZ, holes.ToArray());
        // Each hole's trigger rises over its gap up to the height of a ball's centre, narrowed by a
        // ball's radius: what drops in is what has its centre over the gap, and the aim assist's
        // casts across the floor meet it.
        foreach (Hole hole in holes)
        {
            BoxCollider space = (BoxCollider)hole.mySpace;
            space.center = new Vector3(0f, 0.5f, 0f);
            space.size = new Vector3(space.size.x - 1f, 3f, space.size.z - 1f);
        }
        // The stage bound lies at the height of the floor's surface, within the hole triggers, so
        // that its random points can be told inside or outside a hole.
        BoxCollider bound = Object.FindAnyObjectByType<StageBound>().GetComponent<BoxCollider>();
        bound.center = new Vector3(0f, -0.25f, 0f);
        bound.size = new Vector3(SizeX, 0.5f, SizeZ);

        Walls();
        Destructibles();
        Pads();
        Obstacle();
        Button();

        // The trace first: it must see what falls before the kill plane takes it away. The plane
        // is wide enough for what flies out of the gap during its fall.
        GameObject killPlane = SceneKit.TriggerBox("KillPlane", new Vector3(0f, SceneKit.KillPlaneY, 0f), new Vector3(200f, 2f, 200f));
        killPlane.AddComponent<ArenaTrace>().Label = "KillPlane";
        killPlane.AddComponent<KillPlane>();

        // The camera rig: the punch moves the camera inside its mount.
        GameObject mount = SceneKit.Make("CameraMount", new Vector3(0f, 18f, -12f));
        mount.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        GameObject camera = SceneKit.Make("Camera", mount.transform.position, mount.transform);
        CameraPunch punch = camera.AddComponent<CameraPunch>();
        punch.shakeStats = ScriptableObject.CreateInstance<CameraShakeStats>();
        punch.shakeStats.impactShakeRegular = 0.2f;
        // One multiplier per speed state: none for a nudge at rest.
        punch.shakeStats.impactShakesMult = new[] { 0f, 0.5f, 1f, 1.5f, 2f, 0f, 0f, 0f };

        SceneKit.PlayerSpawns(9f, 2.5f);

        // New balls wait on the flippers.
        SceneKit.BallSpawn(new Vector3(-3.85f, 0.5f, -5.9f), 0.6f);
        SceneKit.BallSpawn(new Vector3(3.85f, 0.5f, -5.9f), 0.6f);

        SceneKit.Make("ArenaWatch", Vector3.zero).AddComponent<ArenaWatch>();
    }

    /// <summary>
    /// A flipper pivoting at pivot, 3 m long along its local z, at rest at restYaw and swung to
    /// swungYaw (degrees about y; both on the same side of 0, as the flipper blends the two angle
    /// triples). It bounces with the Bouncer on it, and its underside, the side toward the south
    /// wall, carries a FlippKill strip just inside its surface.
    /// </summary>
    public static Flipper Flipper(byte id, Vector3 pivot, float restYaw, float swungYaw)
    {
        GameObject go = SceneKit.Make("Flipper" + id, pivot);
        go.transform.rotation = Quaternion.Euler(0f, restYaw, 0f);
        go.layer = SceneKit.WallLayer;
        go.tag = "Flipper";
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0f, 1.5f);
        box.size = new Vector3(0.4f, 1f, 3f);
        go.AddComponent<SoundPlayer>();
        Bouncer bouncer = go.AddComponent<Bouncer>();
        SceneKit.Set(bouncer, "bounce", go.AddComponent<AnimationSequencerController>());
        Flipper flipper = go.AddComponent<Flipper>();
        flipper.Id = id;
        flipper.timeToFlip = 0.12f;
        flipper.timeToReset = 0.3f;
        flipper.wantedRot = new Vector3(0f, swungYaw, 0f);

        // The underside is local +x when the flipper swings toward -yaw, local -x otherwise.
        float side = swungYaw < restYaw ? 1f : -1f;
        GameObject strip = SceneKit.Make("FlippKill", pivot, go.transform);
        strip.transform.localRotation = Quaternion.identity;
        strip.layer = SceneKit.WallLayer;
        strip.tag = "FlippKill";
        BoxCollider stripBox = strip.AddComponent<BoxCollider>();
        stripBox.center = new Vector3(side * 0.17f, 0f, 1.5f);
        stripBox.size = new Vector3(0.05f, 1f, 3f);
        return flipper;
    }

    /// <summary>
    /// South wall; north wall with the LED panel in its middle; the holographic west wall; the east
    /// wall with a 3 m gap at its middle over the stage's edge.
    /// </summary>
    private static void Walls()
    {
        float y = WallHeight / 2f;
        float halfX = SizeX / 2f;
        float halfZ = SizeZ / 2f;
        SceneKit.Wall(new Vector3(0f, y, -halfZ - Thickness / 2f), new Vector3(SizeX + 2f * Thickness, WallHeight, Thickness));

        float panel = 8f;
        float side = (SizeX + 2f * Thickness - panel) / 2f;
        SceneKit.Wall(new Vector3(-(panel + side) / 2f, y, halfZ + Thickness / 2f), new Vector3(side, WallHeight, Thickness));
        SceneKit.Wall(new Vector3((panel + side) / 2f, y, halfZ + Thickness / 2f), new Vector3(side, WallHeight, Thickness));
        GameObject led = SceneKit.Wall(new Vector3(0f, y, halfZ + Thickness / 2f), new Vector3(panel, WallHeight, Thickness));
        led.name = "LedPanel";
        led.tag = "LEDWalls";
        led.AddComponent<LedPanelGroupServer>().Id = 0;

        GameObject holo = SceneKit.Wall(new Vector3(-halfX - Thickness / 2f, y, 0f), new Vector3(Thickness, WallHeight, SizeZ));
        holo.name = "HoloWall";
        holo.AddComponent<ArenaTrace>().Label = "HoloWall";
        HoloWallImpactController effect = SceneKit.Make("HoloWallEffect", holo.transform.position, holo.transform).AddComponent<HoloWallImpactController>();
        SceneKit.Set(holo.AddComponent<WallColliderCallback>(), "holoWallImpactController", effect);

        float gap = 3f;
        float length = (SizeZ - gap) / 2f;
        SceneKit.Wall(new Vector3(halfX + Thickness / 2f, y, (gap + length) / 2f), new Vector3(Thickness, WallHeight, length));
        SceneKit.Wall(new Vector3(halfX + Thickness / 2f, y, -(gap + length) / 2f), new Vector3(Thickness, WallHeight, length));
    }

    private static Destructible Destructible(string name, Vector3 position)
    {
        GameObject go = SceneKit.Make(name, position);
        go.layer = SceneKit.WallLayer;
        go.tag = "Destructible";
        go.AddComponent<ArenaTrace>().Label = name;
        go.AddComponent<BoxCollider>().size = new Vector3(1.5f, WallHeight, 1.5f);
        go.AddComponent<MeshRenderer>().material = new Material { name = name + "Material" };
        return go.AddComponent<Destructible>();
    }

    private static void Destructibles()
    {
        // Two points of durability, one a contact's hit: the second contact breaks it and the
        // ball goes through.
        Destructible crate = Destructible("Crate", new Vector3(-3.5f, 1f, 5f));
        crate.durability = 2;

        // Only a hit of High priority or more breaks it; weaker ones bounce off.
        Destructible glass = Destructible("Glass", new Vector3(3.5f, 1f, 5f));
        glass.useMaxPriorityToBreak = true;
        glass.maxPriorityToBreak = (int)SpeedState.High;

        // Durability worn by the hit's priority; what breaks it rebounds first, and rubble in the
        // barrel's own material takes its place.
        Destructible barrel = Destructible("Barrel", new Vector3(0f, 1f, 4f));
        barrel.durability = 2;
        barrel.useImpactForce = true;
        barrel.shouldReboundFirst = true;
        barrel.shouldSpawnDestoyedVersion = true;
        barrel.useParentScale = true;
        barrel.giveCurrentMaterial = true;
        barrel.DestroyedVersions = new[] { Rubble() };
    }

    private static GameObject rubble;

    /// <summary>
    /// The barrel's broken version: a prefab of a few pieces.
    /// </summary>
    private static GameObject Rubble()
    {
        if (rubble == null)
        {
            rubble = Prefabs.Root("Rubble");
            for (int i = 0; i < 3; i++)
                SceneKit.Make("Piece" + i, new Vector3(i * 0.3f, 0f, 0f), rubble.transform).AddComponent<MeshRenderer>();
        }
        return rubble;
    }

    /// <summary>
    /// A 2 m square pad's trigger, traced for the balls it acts on.
    /// </summary>
    private static GameObject Pad(string name, Vector3 position)
    {
        GameObject pad = SceneKit.TriggerBox(name, position, new Vector3(2f, 1f, 2f));
        ArenaTrace trace = pad.AddComponent<ArenaTrace>();
        trace.Label = name;
        trace.BallsOnly = true;
        return pad;
    }

    private static void Pads()
    {
        Pad("SpeedBoost", new Vector3(-6f, 0.5f, 0f)).AddComponent<SpeedBoost>();

        // A conveyor: it pushes balls along its right, north, and adds no tier.
        GameObject conveyor = Pad("SpeedBoostDirectionel", new Vector3(6f, 0.5f, 0f));
        conveyor.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
        SpeedBoostDirectionel push = conveyor.AddComponent<SpeedBoostDirectionel>();
        push.force = 30;
        push.addSpeedState = false;
    }

    private static void Obstacle()
    {
        GameObject go = SceneKit.Wall(new Vector3(0f, WallHeight / 2f, -1.5f), new Vector3(2f, WallHeight, 0.5f));
        go.name = "MovingObstacle";
        go.AddComponent<ArenaTrace>().Label = "MovingObstacle";
        go.AddComponent<MovingObstacle>();
        ObstacleTrack track = go.AddComponent<ObstacleTrack>();
        track.Amplitude = new Vector3(3f, 0f, 0f);
        track.Period = 4f;
    }

    /// <summary>
    /// A plate flush with the floor: fast balls and rolling players that touch it press it. Its
    /// own collider is the detector, off for the press; a player detector watches the ground
    /// around it.
    /// </summary>
    private static void Button()
    {
        GameObject go = SceneKit.Make("Button", new Vector3(8f, -0.05f, -3f));
        BoxCollider plate = go.AddComponent<BoxCollider>();
        plate.size = new Vector3(1.5f, 0.1f, 1.5f);
        ButtonController button = go.AddComponent<ButtonController>();
        button.Id = 0;
        SceneKit.Set(button, "delayBetween", 0.5f);
        SceneKit.Set(button, "detector", plate);

        GameObject zone = SceneKit.Make("PlayerDetector", new Vector3(8f, 0.5f, -3f));
        SphereCollider sphere = zone.AddComponent<SphereCollider>();
        sphere.radius = 2.5f;
        sphere.isTrigger = true;
        zone.AddComponent<PlayerDetector>();
    }
}

/// <summary>
/// Stands in for the moving obstacle's animation clip (played by Unity's Animator in a scene):
/// back and forth by Amplitude around where it starts, once per Period.
/// </summary>
public class ObstacleTrack : MonoBehaviour
{
    public Vector3 Amplitude;
    public float Period = 1f;
    private Vector3 start;
    private float startTime;

    private void Start()
    {
        start = transform.position;
        startTime = Time.time;
    }

    private void Update()
    {
        transform.position = start + Amplitude * Mathf.Sin(2f * Mathf.PI * (Time.time - startTime) / Period);
    }
}

/// <summary>
/// The host's note of what touches a level object (as a trigger or a collider): each ball or
/// player that touches it is reported once per frame, with what became of it, as "[Arena]" lines.
/// </summary>
public class ArenaTrace : MonoBehaviour
{
    public string Label;
    /// <summary>Notes balls only (the object acts on nothing else).</summary>
    public bool BallsOnly;
    private readonly List<ComponentManager> touched = new List<ComponentManager>();

    private void Note(Collider other)
    {
        ComponentManager item = other == null ? null : other.GetComponentInParent<ComponentManager>();
        if (item != null && !touched.Contains(item) && (item is BallItem || !BallsOnly))
            touched.Add(item);
    }

    private void OnTriggerEnter(Collider other) => Note(other);

    private void OnCollisionEnter(Collision collision) => Note(collision.collider);

    private void LateUpdate()
    {
        foreach (ComponentManager item in touched)
        {
            string what = item.gameObject.activeInHierarchy ? "" : item is BallItem ? ": despawned" : ": out";
            Debug.Log("[Arena] " + ArenaWatch.Name(item) + " touches the " + Label + what);
        }
        touched.Clear();
    }
}

/// <summary>
/// The host's view of the arena's objects after each frame, reported as "[Arena]" lines: flippers
/// swinging, tiers raised by a flipper or a pad, destructibles worn and broken, the button's
/// events, the player detector's count, aimed kicks and the camera's punches.
/// </summary>
public class ArenaWatch : MonoBehaviour
{
    private readonly Dictionary<ComponentManager, SpeedState> tiers = new Dictionary<ComponentManager, SpeedState>();
    private readonly Dictionary<ComponentManager, Vector3> velocities = new Dictionary<ComponentManager, Vector3>();
    private readonly Dictionary<Flipper, Vector3> rests = new Dictionary<Flipper, Vector3>();
    private readonly Dictionary<Flipper, bool> atRests = new Dictionary<Flipper, bool>();
    private readonly Dictionary<Destructible, (int Durability, bool Broken)> destructibles = new Dictionary<Destructible, (int, bool)>();
    private readonly Dictionary<PlayerItem, (byte State, bool HitHole)> kicks = new Dictionary<PlayerItem, (byte, bool)>();
    private List<PlayerItem> detected = new List<PlayerItem>();
    private float punches;

    public static string Name(ComponentManager item) =>
        item is PlayerItem player && player.Player is PlayerMatch match ? match.Name : (item is PlayerItem ? "Player " : "Ball ") + item.Id;

    private void Start()
    {
        foreach (Flipper flipper in FindObjectsOfType<Flipper>())
            rests[flipper] = flipper.transform.forward;
        foreach (Destructible destructible in FindObjectsOfType<Destructible>())
            destructibles[destructible] = (destructible.durability, destructible.hasBeenBrocken);
        foreach (ButtonController button in FindObjectsOfType<ButtonController>())
        {
            byte id = button.Id;
            button.onPressed.AddListener(() => Debug.Log("[Arena] Button " + id + " onPressed"));
            button.onRelease.AddListener(() => Debug.Log("[Arena] Button " + id + " onRelease"));
        }
    }

    private void LateUpdate()
    {
        LevelManagerServer level = LevelManagerServer.Instance;
        if (level == null)
            return;
        Flippers(level);
        Tiers(level);
        Destructibles();
        Detector();
        Kicks(level);
        Punches();
        foreach (ComponentManager item in Items(level))
            velocities[item] = item.ItemController.GetCurrentVelocity();
    }

    private static IEnumerable<ComponentManager> Items(LevelManagerServer level) =>
        level.Balls.Values.Cast<ComponentManager>().Concat(level.PlayersItem.Where(p => p != null)).Where(i => i.gameObject.activeInHierarchy);

    private void Flippers(LevelManagerServer level)
    {
        PlayerMatch pressing = level.PlayersMatch.FirstOrDefault(p => p.ThisTickInput.ThirdDown);
        foreach (Flipper flipper in rests.Keys.ToList())
        {
            bool atRest = Vector3.Angle(flipper.transform.forward, rests[flipper]) < 0.01f;
            if (atRests.TryGetValue(flipper, out bool was) && was && !atRest && pressing != null)
                Debug.Log("[Arena] Flipper " + flipper.Id + " swings (" + pressing.Name + " pressed Third)");
            atRests[flipper] = atRest;
        }
    }

    private void Tiers(LevelManagerServer level)
    {
        foreach (ComponentManager item in Items(level).ToList())
        {
            SpeedState now = item.BallSpeedState.GetSpeedState();
            if (tiers.TryGetValue(item, out SpeedState before) && now > before && now <= SpeedState.Unstoppable)
            {
                string cause = Cause(item);
                if (cause != null)
                    Debug.Log("[Arena] " + Name(item) + " " + before + " -> " + now + " by " + cause);
            }
            tiers[item] = now;
        }
    }

    /// <summary>
    /// The flipper or speed pad an item is on or just left, if any.
    /// </summary>
    private static string Cause(ComponentManager item)
    {
        Collider[] near = new Collider[16];
        int count = Physics.OverlapSphereNonAlloc(item.transform.position, item.BallSize.Radius + 0.3f, near, ~0);
        for (int i = 0; i < count; i++)
        {
            Flipper flipper = near[i].GetComponentInParent<Flipper>();
            if (flipper != null)
                return "Flipper " + flipper.Id;
            // The pads act on balls only.
            if (item is BallItem && near[i].GetComponent<SpeedBoostDirectionel>() != null)
                return "SpeedBoostDirectionel";
            if (item is BallItem && near[i].GetComponent<SpeedBoost>() != null)
                return "SpeedBoost";
        }
        return null;
    }

    private void Destructibles()
    {
        foreach (Destructible destructible in destructibles.Keys.ToList())
        {
            var before = destructibles[destructible];
            if (destructible.durability == before.Durability && destructible.hasBeenBrocken == before.Broken)
                continue;
            destructibles[destructible] = (destructible.durability, destructible.hasBeenBrocken);
            ComponentManager hitter = velocities.Keys.Where(i => i != null && i.gameObject.activeInHierarchy)
                .OrderBy(i => Vector3.Distance(i.transform.position, destructible.transform.position)).FirstOrDefault();
            string by = hitter == null ? "" : " by " + Name(hitter);
            if (!destructible.hasBeenBrocken)
            {
                Debug.Log("[Arena] " + destructible.name + " hit" + by + ": durability " + before.Durability + " -> " + destructible.durability);
                continue;
            }
            string how = "";
            if (hitter != null && velocities.TryGetValue(hitter, out Vector3 was) && was.sqrMagnitude > 0f)
                how = Vector3.Dot(was.normalized, hitter.ItemController.GetCurrentVelocity().normalized) > 0.9f ? ", which goes through" : ", which rebounds";
            string rubble = destructible.shouldSpawnDestoyedVersion ? "; rubble left" : "";
            Debug.Log("[Arena] " + destructible.name + " broken" + by + how + rubble);
        }
    }

    private void Detector()
    {
        PlayerDetector detector = FindAnyObjectByType<PlayerDetector>();
        if (detector == null)
            return;
        List<PlayerItem> now = detector.playersInRadius.ToList();
        foreach (PlayerItem player in now.Except(detected))
            Debug.Log("[Arena] PlayerDetector: " + Name(player) + " in (" + now.Count + " inside)");
        foreach (PlayerItem player in detected.Except(now))
            Debug.Log("[Arena] PlayerDetector: " + (player == null ? "a player" : Name(player)) + " out (" + now.Count + " inside)");
        detected = now;
    }

    /// <summary>
    /// A kick released from aim while its target's aim assist had found a hole.
    /// </summary>
    private void Kicks(LevelManagerServer level)
    {
        foreach (PlayerItem player in level.PlayersItem.Where(p => p != null))
        {
            PlayerKickState state = player.playerKick.GetKickState();
            if (kicks.TryGetValue(player, out var before) && before.State == (byte)KickStateValues.aim
                && state.KickState != (byte)KickStateValues.aim && before.HitHole)
                Debug.Log("[Arena] " + Name(player) + "'s kick bent toward a hole by the aim assist");
            kicks[player] = (state.KickState, state.HitHole);
        }
    }

    private void Punches()
    {
        CameraPunch punch = CameraPunch.GetInstance();
        if (punch == null)
            return;
        float last = (float)typeof(CameraPunch).GetField("lastImpactShake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(punch);
        if (last != punches && last > 0f)
            Debug.Log("[Arena] CameraPunch: the camera punched on an impact");
        punches = last;
    }
}
