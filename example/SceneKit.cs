using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DralaLio.ActionEvent;
using DralaLio.SpecialRules;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.PlayerLoop;

/// <summary>
/// What a match scene holds, built in code: the layers, the level (floor, walls, holes, spawn
/// points) and the scene's managers. Modes call these with their own sizes and places.
/// </summary>
public static class SceneKit
{
    public const int WallLayer = 8;
    public const int BallLayer = 9;
    public const int PlayerLayer = 10;
    public const int HoleLayer = 11;
    public const int PickupLayer = 12;

    /// <summary>
    /// The height of a kill plane under a stage that a player can leave: a rolling player falls
    /// fastest, at most 20 m/s (the game's gravity of 40 reaches it after 5 m), so in a respawn's
    /// 2 s of invincibility he drops 35 m and reaches a plane lower than that no longer
    /// invincible.
    /// </summary>
    public const float KillPlaneY = -41f;

    public static void DefineLayers()
    {
        EngineLoop.DefineLayer(0, "Default");
        EngineLoop.DefineLayer(WallLayer, "Wall");
        EngineLoop.DefineLayer(BallLayer, "Ball");
        EngineLoop.DefineLayer(PlayerLayer, "Player");
        EngineLoop.DefineLayer(HoleLayer, "Hole");
        EngineLoop.DefineLayer(PickupLayer, "Pickup");
    }

    public static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// A trigger box of the given size (a kill plane, the stage bound, a team's half, a pad).
    /// </summary>
    public static GameObject TriggerBox(string name, Vector3 position, Vector3 size)
    {
        GameObject go = Make(name, position);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    /// <summary>
    /// Sets a field or property the way the editor's inspector would, private serialized ones
    /// included.
    /// </summary>
    public static void Set(object target, string name, object value)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(name, flags);
            if (field != null) { field.SetValue(target, value); return; }
            PropertyInfo property = t.GetProperty(name, flags);
            if (property != null && property.CanWrite) { property.SetValue(target, value); return; }
        }
        throw new System.MissingMemberException(target.GetType().Name, name);
    }

    /// <summary>
    /// A flat floor whose top is at y = 0, size x by z, open where the holes are (a square gap
    /// around each), and the stage bound over it that the bots pick their positions in.
    /// </summary>
    public static void Floor(float sizeX, float sizeZ, params Hole[] holes)
    {
        List<float> xs = new List<float> { -sizeX / 2f, sizeX / 2f };
        List<float> zs = new List<float> { -sizeZ / 2f, sizeZ / 2f };
        foreach (Hole hole in holes)
        {
            float r = ((BoxCollider)hole.mySpace).size.x / 2f;
            Vector3 p = hole.transform.position;
            xs.AddRange(new[] { p.x - r, p.x + r });
            zs.AddRange(new[] { p.z - r, p.z + r });
        }
        xs = xs.Where(x => x >= -sizeX / 2f && x <= sizeX / 2f).Distinct().OrderBy(x => x).ToList();
        zs = zs.Where(z => z >= -sizeZ / 2f && z <= sizeZ / 2f).Distinct().OrderBy(z => z).ToList();
        bool Open(float x, float z) => holes.Any(h => Mathf.Abs(h.transform.position.x - x) < ((BoxCollider)h.mySpace).size.x / 2f
            && Mathf.Abs(h.transform.position.z - z) < ((BoxCollider)h.mySpace).size.x / 2f);

        // One box per run of floor cells along x in each strip of z.
        for (int j = 0; j + 1 < zs.Count; j++)
        {
            float zMid = (zs[j] + zs[j + 1]) / 2f;
            for (int i = 0; i + 1 < xs.Count; i++)
            {
                if (Open((xs[i] + xs[i + 1]) / 2f, zMid))
                    continue;
                int end = i + 1;
                while (end + 1 < xs.Count && !Open((xs[end] + xs[end + 1]) / 2f, zMid))
                    end++;
                GameObject tile = Make("Floor", new Vector3((xs[i] + xs[end]) / 2f, -0.5f, zMid));
                tile.AddComponent<BoxCollider>().size = new Vector3(xs[end] - xs[i], 1f, zs[j + 1] - zs[j]);
                i = end - 1;
            }
        }

        StageBound(sizeX, sizeZ);
    }

    /// <summary>
    /// The stage bound, a trigger sizeX by sizeZ under y = 0 that the bots pick their positions in.
    /// </summary>
    public static void StageBound(float sizeX, float sizeZ)
    {
        TriggerBox("StageBound", new Vector3(0f, -0.5f, 0f), new Vector3(sizeX, 1f, sizeZ)).AddComponent<global::StageBound>();
    }

    /// <summary>
    /// Four walls on the wall layer around a sizeX by sizeZ floor.
    /// </summary>
    public static void Walls(float sizeX, float sizeZ)
    {
        const float height = 2f;
        const float thickness = 1f;
        Wall(new Vector3(0f, height / 2f, sizeZ / 2f + thickness / 2f), new Vector3(sizeX + 2f * thickness, height, thickness));
        Wall(new Vector3(0f, height / 2f, -sizeZ / 2f - thickness / 2f), new Vector3(sizeX + 2f * thickness, height, thickness));
        Wall(new Vector3(sizeX / 2f + thickness / 2f, height / 2f, 0f), new Vector3(thickness, height, sizeZ));
        Wall(new Vector3(-sizeX / 2f - thickness / 2f, height / 2f, 0f), new Vector3(thickness, height, sizeZ));
    }

    public static GameObject Wall(Vector3 center, Vector3 size)
    {
        GameObject wall = Make("Wall", center);
        wall.layer = WallLayer;
        wall.tag = "Wall";
        wall.AddComponent<BoxCollider>().size = size;
        return wall;
    }

    /// <summary>
    /// A square hole of side 2 * halfSize at x, z: its trigger fills the floor's gap below the
    /// surface, so what falls in (and only that) drops over dropTime.
    /// </summary>
    public static Hole Hole(byte id, float x, float z, float halfSize)
    {
        Vector3 position = new Vector3(x, -1.5f, z);
        GameObject go = Make("Hole" + id, position);
        go.layer = HoleLayer;
        go.tag = "Hole";
        BoxCollider space = go.AddComponent<BoxCollider>();
        space.size = new Vector3(2f * halfSize, 2f, 2f * halfSize);
        space.isTrigger = true;
        Hole hole = go.AddComponent<Hole>();
        hole.Id = id;
        hole.myCollider = space;
        hole.mySpace = space;
        hole.dropTime = 0.5f;
        hole.distanceCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        hole.heightCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, -2f));
        hole.holeBlocker = Make("Blocker", position, go.transform);
        hole.holeBlocker.SetActive(false);
        hole.eventInidicator = Make("EventIndicator", position, go.transform);
        hole.eventInidicator.SetActive(false);
        hole.holeHighlight = Make("Highlight", position, go.transform).transform;
        hole.holeHighlight.gameObject.SetActive(false);
        return hole;
    }

    /// <summary>
    /// Holes of halfSize in the corners of a sizeX by sizeZ floor, each in from the walls by its
    /// half size, and with middles one more halfway along each long side; numbered from 0 along
    /// x, then z. make builds each hole (Hole when none is given).
    /// </summary>
    public static List<Hole> CornerHoles(float sizeX, float sizeZ, float halfSize, bool middles, Func<byte, float, float, float, Hole> make = null)
    {
        make = make ?? Hole;
        float[] xs = middles ? new[] { -sizeX / 2f + halfSize, 0f, sizeX / 2f - halfSize } : new[] { -sizeX / 2f + halfSize, sizeX / 2f - halfSize };
        List<Hole> holes = new List<Hole>();
        foreach (float x in xs)
        {
            foreach (float z in new[] { -sizeZ / 2f + halfSize, sizeZ / 2f - halfSize })
                holes.Add(make((byte)holes.Count, x, z, halfSize));
        }
        return holes;
    }

    /// <summary>
    /// A player spawn point: where a player starts (tagged OriginalSpawnPoint) and respawns, free
    /// while no ball or player is within 1 m.
    /// </summary>
    public static PlayerSpawnPoint PlayerSpawn(Vector3 position, Character.FacingDirections facing)
    {
        GameObject go = Make("PlayerSpawnPoint", position);
        go.tag = "OriginalSpawnPoint";
        go.AddComponent<SphereCollider>().isTrigger = true;
        BallSpawnPoint area = go.AddComponent<BallSpawnPoint>();
        area.radius = 1f;
        area.PlayerSpawnPoint = true;
        PlayerSpawnPoint spawn = go.AddComponent<PlayerSpawnPoint>();
        spawn.FacingDirection = facing;
        return spawn;
    }

    /// <summary>
    /// A team's player spawn point: where its players start and respawn.
    /// </summary>
    public static PlayerSpawnPoint TeamSpawn(Vector3 position, Character.FacingDirections facing, Team team)
    {
        PlayerSpawnPoint spawn = PlayerSpawn(position, facing);
        spawn.teamAssigned = team;
        return spawn;
    }

    /// <summary>
    /// Four player spawn points at (±x, ±z), those at -x facing east and those at +x west: two
    /// on one diagonal first (the first two players start face to face), then the other.
    /// </summary>
    public static void PlayerSpawns(float x, float z)
    {
        PlayerSpawn(new Vector3(-x, 0.5f, -z), Character.FacingDirections.East);
        PlayerSpawn(new Vector3(x, 0.5f, z), Character.FacingDirections.West);
        PlayerSpawn(new Vector3(-x, 0.5f, z), Character.FacingDirections.East);
        PlayerSpawn(new Vector3(x, 0.5f, -z), Character.FacingDirections.West);
    }

    public static BallSpawnPoint BallSpawn(Vector3 position, float radius = 1f)
    {
        GameObject go = Make("BallSpawnPoint", position);
        go.AddComponent<SphereCollider>().isTrigger = true;
        BallSpawnPoint point = go.AddComponent<BallSpawnPoint>();
        point.radius = radius;
        return point;
    }

    /// <summary>
    /// A marker where a ball of the given pool type is placed when play starts.
    /// </summary>
    public static PreSpawnedBall PreSpawnedBall(Vector3 position, PreSpawnBallType type)
    {
        global::PreSpawnedBall ball = Make("PreSpawnedBall", position).AddComponent<global::PreSpawnedBall>();
        ball.type = type;
        return ball;
    }

    /// <summary>
    /// The scene's holders and managers, LevelManagerServer last (its Awake reads the others and
    /// the stage bound), with the player prefab's key.
    /// </summary>
    public static LevelManagerServer Managers(LevelData levelData)
    {
        GameObject managers = Make("Managers", Vector3.zero);
        managers.AddComponent<LevelDataHolder>().levelData = levelData;
        managers.AddComponent<PlayerActionsManager>();
        Set(managers.AddComponent<ImpactManager>(), "wallLayer", (LayerMask)(1 << WallLayer));
        managers.AddComponent<SpecialRulesManager>();
        managers.AddComponent<BallSpawnPointManager>();
        Make("Pools", Vector3.zero).AddComponent<PoolManager>();

        LevelManagerServer lms = Make("LevelManagerServer", Vector3.zero).AddComponent<LevelManagerServer>();
        Set(lms, "_playerPrefabAssetRef", new AssetReferenceGameObject(Prefabs.PlayerKey));
        return lms;
    }
}
