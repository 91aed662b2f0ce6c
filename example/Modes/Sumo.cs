using System.Collections.Generic;
using System.Linq;
using DralaLio.SpecialRules;
using UnityEngine;

/// <summary>
/// Sumo: every player for themselves on a round floor of tiles, with no balls and no kicks. The
/// players grow once spawned; a player knocked or rolling out of the ring is thrown outward and
/// stunned, and whoever falls into the void is out for the match (no respawn), the kill going to
/// the last one who hit them. Two seconds in, the floor tiles start to drop one by one from the
/// edge inward. A match ends when one player is left, who takes the round's point.
/// </summary>
public class Sumo : ModeSetup
{
    private const float RingRadius = 5.5f;
    private const float FloorRadius = 6.5f;
    private const float TileSize = 2f;

    public override MultiplayerGameMode GameMode => MultiplayerGameMode.Sumo;

    public override void FillData(GameType game, MultiplayerModeData mode)
    {
        mode.multiplayerType = MultiplayerType.freeForAll;
        mode.pointSystem = PointSystem.onKill;
        mode.scoringSystem = ScoringSystem.SURVIVOR;
        mode.endCondition = EndCondition.onePlayerLeft;
        mode.maxScore = 3;
        mode.playerCanRespawn = false;
        mode.sameModeForTieBreaker = true;
        mode.specialRules.Add(ScriptableObject.CreateInstance<SumoSpecialRules>());
    }

    public override void BuildLevel(int bodies)
    {
        // The ring: a player leaving it other than on foot (or kicking) is thrown outward.
        GameObject ring = SceneKit.Make("SumoZone", new Vector3(0f, 1f, 0f));
        CapsuleCollider zone = ring.AddComponent<CapsuleCollider>();
        zone.radius = RingRadius;
        zone.height = 4f;
        zone.isTrigger = true;
        ring.AddComponent<SumoZone>();

        // The void under the ring.
        SceneKit.TriggerBox("StageBottom", new Vector3(0f, -6f, 0f), new Vector3(60f, 2f, 60f)).AddComponent<StageBottom>().offSetY = -1f;

        // The floor: square tiles (top at y = 0) within the floor radius, listed from the edge in,
        // the order they drop.
        GameObject floor = SceneKit.Make("FloorManager", Vector3.zero);
        floor.SetActive(false);
        List<Vector3> places = new List<Vector3>();
        for (float x = -3f * TileSize; x <= 3f * TileSize; x += TileSize)
        {
            for (float z = -3f * TileSize; z <= 3f * TileSize; z += TileSize)
            {
                if (new Vector2(x, z).magnitude <= FloorRadius)
                    places.Add(new Vector3(x, -0.5f, z));
            }
        }
        List<FloorTileServer> tiles = new List<FloorTileServer>();
        foreach (Vector3 place in places.OrderByDescending(p => p.magnitude).ThenBy(p => System.MathF.Atan2(p.z, p.x)))
        {
            GameObject go = SceneKit.Make("Tile" + tiles.Count, place, floor.transform);
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(TileSize, 1f, TileSize);
            FloorTileServer tile = go.AddComponent<FloorTileServer>();
            SceneKit.Set(tile, "collider", box);
            SceneKit.Set(tile, "timeToDrop", 1f);
            SceneKit.Set(tile, "Id", (byte)tiles.Count);
            tiles.Add(tile);
        }
        FloorManagerServer manager = floor.AddComponent<FloorManagerServer>();
        manager.floorTiles = tiles;
        manager.hasFallSequence = true;
        manager.delayBeforeStartingFall = 2f;
        manager.delayBetweenFall = 0.5f;
        manager.sumoZone = zone;
        floor.SetActive(true);

        // Where the bots pick their spots: the ring.
        SceneKit.StageBound(RingRadius, RingRadius);

        // Two players start face to face, then the other diagonal.
        foreach (float degrees in new[] { 45f, 225f, 135f, 315f })
        {
            float angle = degrees * Mathf.Deg2Rad;
            Vector3 at = new Vector3(3.5f * Mathf.Cos(angle), 0.5f, 3.5f * Mathf.Sin(angle));
            SceneKit.PlayerSpawn(at, at.x < 0f ? Character.FacingDirections.East : Character.FacingDirections.West);
        }
    }
}
