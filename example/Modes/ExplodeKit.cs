using DralaLio.BallComponent;
using DralaLio.Modifiers;
using UnityEngine;

/// <summary>
/// The level pieces and balls of the team-half and tube modes (BallExplode, Dodgeball,
/// Deathmatch): the halves and their white line, spawn tubes, destructible blocks, and balls
/// that carry an explode timer or spikes.
/// </summary>
public static class ExplodeKit
{
    /// <summary>
    /// TeamA's half (x &lt; 0) and TeamB's half (x &gt; 0) of a sizeX by sizeZ floor, each a
    /// TennisSide trigger naming the team a ball exploding in it scores for (the other team), and
    /// the white line between them (a TennisWhiteLine trigger at x = 0).
    /// </summary>
    public static void Halves(float sizeX, float sizeZ)
    {
        Side("HalfTeamA", -sizeX / 4f, sizeX / 2f, sizeZ, Team.TeamB);
        Side("HalfTeamB", sizeX / 4f, sizeX / 2f, sizeZ, Team.TeamA);

        SceneKit.TriggerBox("WhiteLine", new Vector3(0f, 0.5f, 0f), new Vector3(0.1f, 1f, sizeZ)).AddComponent<TennisWhiteLine>();
    }

    private static void Side(string name, float x, float width, float sizeZ, Team scores)
    {
        SceneKit.TriggerBox(name, new Vector3(x, 0.5f, 0f), new Vector3(width, 1f, sizeZ)).AddComponent<TennisSide>().assignedTeam = scores;
    }

    /// <summary>
    /// A spawn tube whose mouth opens at exit and launches along launch (its transform's right).
    /// The ball or player waiting to come out sits at the preSpawnPoint, in a closed box behind
    /// the mouth; the tube's own trigger (radius 1) tells whether the mouth is free; its
    /// BallDetector (radius 2) holds what the BallRepealer pushes out just before a spawn.
    /// </summary>
    public static BallSpawner Tube(byte id, Vector3 exit, Vector3 launch)
    {
        launch = new Vector3(launch.x, 0f, launch.z).normalized;
        GameObject go = SceneKit.Make("Tube" + id, exit);
        go.transform.rotation = Quaternion.LookRotation(Vector3.Cross(launch, Vector3.up));
        SphereCollider area = go.AddComponent<SphereCollider>();
        area.isTrigger = true;
        area.radius = 1f;

        GameObject detectorGo = SceneKit.Make("Detector", exit, go.transform);
        SphereCollider detectorArea = detectorGo.AddComponent<SphereCollider>();
        detectorArea.isTrigger = true;
        detectorArea.radius = 2f;
        BallDetector detector = detectorGo.AddComponent<BallDetector>();

        BallRepealer repealer = SceneKit.Make("Repealer", exit - launch * 0.5f, go.transform).AddComponent<BallRepealer>();
        SceneKit.Set(repealer, "ballDetector", detector);
        SceneKit.Set(repealer, "maxDistanceToStun", 2f);
        SceneKit.Set(repealer, "maxPushForce", 8f);
        SceneKit.Set(repealer, "playerStunDuration", 0.5f);

        BallSpawner tube = go.AddComponent<BallSpawner>();
        tube.Id = id;
        tube.radius = 1f;
        tube.spawnPoint = SceneKit.Make("SpawnPoint", exit, go.transform).transform;
        Vector3 inside = exit - launch * 5f;
        tube.preSpawnPoint = SceneKit.Make("PreSpawnPoint", inside, go.transform).transform;
        tube.playerSpeedOnSpawn = 6f;
        tube.playerSpeedStateOnSpawn = SpeedState.Regular;
        SceneKit.Set(tube, "ballRepealer", repealer);

        // The inside of the tube: a floor and four walls around the preSpawnPoint, on the tube's
        // own axes (a wall's box is sized in them).
        SceneKit.Make("TubeFloor", new Vector3(inside.x, -0.5f, inside.z), go.transform).AddComponent<BoxCollider>().size = new Vector3(3f, 1f, 3f);
        foreach (Vector3 side in new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back })
        {
            GameObject wall = SceneKit.Make("TubeWall", inside + go.transform.TransformDirection(side) * 1.5f + Vector3.up, go.transform);
            wall.layer = SceneKit.WallLayer;
            wall.tag = "Wall";
            wall.AddComponent<BoxCollider>().size = side.x != 0f ? new Vector3(0.2f, 2f, 3f) : new Vector3(3f, 2f, 0.2f);
        }
        return tube;
    }

    /// <summary>
    /// A block on the wall layer tagged Destructible: it breaks after durability hits, or at once
    /// under a spike ball.
    /// </summary>
    public static Destructible Block(Vector3 center, Vector3 size, int durability)
    {
        GameObject block = SceneKit.Wall(center, size);
        block.name = "Destructible";
        block.tag = "Destructible";
        Destructible destructible = block.AddComponent<Destructible>();
        destructible.durability = durability;
        return destructible;
    }

    /// <summary>
    /// The ball's explode timer: it explodes lifeSpan seconds after spawning or crossing the white
    /// line, with a blink blinkTime seconds before.
    /// </summary>
    public static void Timer(GameObject ball, float lifeSpan, float blinkTime)
    {
        TimerExploseBall timer = ball.AddComponent<TimerExploseBall>();
        timer.lifeSpan = lifeSpan;
        timer.blinkTime = blinkTime;
    }

    /// <summary>
    /// The ball's spikes, always on (the SpikeBall modifier, or DodgeBall, which spares the last
    /// hitter's team): they kill while the ball is out of Neutral and retract once it is Neutral
    /// and slower than minVelocityToKill (3). The ball's neutral preset must be SpikeBall.
    /// </summary>
    public static void Spikes(GameObject ball, bool dodge)
    {
        GameObject holder = new GameObject(dodge ? "DodgeBall" : "SpikeBall");
        holder.transform.SetParent(ball.transform, false);
        SpikeBall spikes = dodge ? holder.AddComponent<DodgeBall>() : holder.AddComponent<SpikeBall>();
        spikes.alwaysEnabled = true;
        spikes.minVelocityToKill = 3f;
        spikes.data = ScriptableObject.CreateInstance<ModifierData>();
        spikes.data.name = holder.name;
        spikes.data.isBallModifier = true;
        spikes.data.bmType = BallModifierType.SpikeBall;
    }
}
