using System.Collections.Generic;
using System.Linq;
using DralaLio.PlayerComponents;
using DralaLio.SpecialRules;
using UnityEngine;
using Xunit;
using static LevelDriver;

/// <summary>
/// Issue 9: Sumo through the start program: a whole match, then a Sumo level driven frame by
/// frame for the ring, the void and the falling floor.
/// </summary>
public class SumoTests
{
    [Fact]
    public void SumoMatchPlaysRoundsOfOneSurvivorToGameOver()
    {
        List<string> atRunning = new List<string>();
        List<int> aliveAtFinish = new List<int>();
        List<byte> survivors = new List<byte>();
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "Sumo", Players = 1, Bots = 3, Seed = 4, MaxScore = 2 }, line =>
        {
            LevelManagerServer level = LevelManagerServer.Instance;
            if (line == "[Room] Running")
            {
                // Play starts: every player grown, without a kick and on the rule's gravity; the
                // floor whole again and the ring at its size.
                foreach (PlayerItem player in level.PlayersItem)
                {
                    if (player.transform.localScale != Vector3.one * 2f || player.GetPlayerKick().AbilityPermitted || player.ItemController.Gravity != 90f)
                        atRunning.Add("player " + player.Id + " not set up for sumo");
                }
                FloorManagerServer floor = FloorManagerServer.Instance;
                if (floor.floorTiles.Count == 0 || floor.remainingFloorTiles.Count != floor.floorTiles.Count
                    || floor.floorTiles.Any(t => !t.GetComponent<Collider>().enabled) || floor.sumoZone.radius != floor.originalSumoZoneRadius)
                    atRunning.Add("floor not whole");
            }
            if (line == "[Room] Finished")
            {
                List<PlayerItem> alive = level.PlayersItem.Where(p => p.Player.IsAlive).ToList();
                aliveAtFinish.Add(alive.Count);
                survivors.Add(alive.Count == 1 ? alive[0].Id : byte.MaxValue);
            }
        });

        Assert.True(result.GameOver);
        Assert.Empty(atRunning);
        Assert.Equal(result.Rounds.Count, result.States.Count(s => s == "Running"));
        Assert.All(aliveAtFinish, n => Assert.Equal(1, n));

        // Each round: three players fell into the void while it ran; the survivor takes the
        // round's point, the others none.
        List<string> lines = result.Lines;
        int from = 0;
        for (int round = 0; round < result.Rounds.Count; round++)
        {
            int running = lines.IndexOf("[Room] Running", from);
            int finished = lines.IndexOf("[Room] Finished", running);
            Assert.Equal(3, lines.Skip(running).Take(finished - running).Count(l => l.StartsWith("[Sender] Sumo_PlayPlayerFallFx(")));
            from = finished;
            Assert.Equal(1, result.Rounds[round].Points[survivors[round]]);
            Assert.Equal(result.Rounds[round].Points.Count - 1, result.Rounds[round].Points.Count(p => p.Value == 0));
        }
        foreach (byte id in result.Scores.Keys)
            Assert.Equal(result.Rounds.Sum(r => r.Points[id]), result.Scores[id]);
        Assert.Equal(2, result.Scores[result.FinalOrder[0]]);

        // Falls after a hit are kills for the hitter; the bots roll at each other.
        Assert.True(result.Rounds.Sum(r => r.Kills.Values.Sum()) > 0);
        Assert.True(result.Activity.Where(a => a.Key > 0).Sum(a => a.Value.Rolls) > 0);
    }

    [Fact]
    public void ARolledHitThrowsThePlayerOutOfTheRingAndTheVoidKillsHimForTheHitter()
    {
        LevelDriver level = LevelDriver.Running("Sumo", seed: 1);
        PlayerItem hit = level.Player(0), roller = level.Player(1);
        float ring = UnityEngine.Object.FindAnyObjectByType<SumoZone>().GetComponent<CapsuleCollider>().radius;
        float body = hit.BallSize.Radius;
        uint from = level.Server.TickId + 2;

        // Player 1 charges a roll for 30 ticks aimed at player 0 and lets go; player 0 stands.
        bool thrown = false;
        for (int i = 0; i < 300 && hit.Player.IsAlive; i++)
        {
            bool inside = Flat(hit.transform.position) < ring + body + 0.05f;
            level.Step((tick, id) =>
            {
                if (id != 1 || tick < from)
                    return default;
                int t = (int)(tick - from);
                Vector3 aim = hit.transform.position - roller.transform.position;
                return new TickInput { Move = new Vector2(aim.x, aim.z).normalized, RollDown = t == 0, Roll = t < 30, RollUp = t == 30 };
            });
            if (!thrown && !hit.GetPlayerMovement().AbilityPermitted)
            {
                // The hit alone knocks him without taking his control: the ring edge does, on
                // the frame he leaves it, still on the floor, sending him on outward.
                thrown = true;
                Assert.Same(roller, hit.BallImpactDetection.lastImpact);
                Assert.True(inside);
                Assert.True(Flat(hit.transform.position) > ring + body - 0.05f);
                Assert.True(hit.transform.position.y > 0.9f);
                Assert.True(hit.GetPlayerEffectManager().IsStunned());
                Assert.False(hit.GetPlayerQueue().AbilityPermitted);
                Vector3 velocity = hit.ItemController.GetCurrentVelocity();
                Vector3 outward = new Vector3(hit.transform.position.x, 0f, hit.transform.position.z).normalized;
                Assert.True(Vector3.Dot(new Vector3(velocity.x, 0f, velocity.z).normalized, outward) > 0.95f);
            }
        }

        Assert.True(thrown);
        Assert.False(hit.Player.IsAlive);
        Assert.Equal(1, roller.Stats.kills);
        List<string> sent = level.Sent.Select(s => s.Line).ToList();
        int fall = sent.FindIndex(l => l.StartsWith("[Sender] Sumo_PlayPlayerFallFx("));
        Assert.True(fall >= 0);
        Assert.Equal(new[] { "[Sender] PlayerActionType(0, Death)", "[Sender] DralaLioEvent_AddScore(1, 1)" }, sent.Skip(fall + 1).Take(2));
        // One player left: the round ends.
        for (int i = 0; i < 5; i++)
            level.Step();
        Assert.Contains("[Sender] UpdateState(Finished)", sent.Concat(level.Sent.Select(s => s.Line)));
    }

    [Fact]
    public void SumoBotWandersForTheTimeItDrew()
    {
        using LevelDriver level = LevelDriver.Running("Sumo", 1, 1, 2);
        SumoAI brain = level.Server.PlayersItem.First(p => p.isBot).GetComponent<SumoAI>();
        System.Reflection.FieldInfo strategy = typeof(SumoAI).GetField("strategy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        bool Wandering() => (Strategy)strategy.GetValue(brain) == Strategy.Wander;

        Assert.True(level.StepUntil(() => !Wandering(), 500));
        Assert.True(level.StepUntil(Wandering, 1500));
        float start = Time.time, drawn = brain.wanderDuration;
        Assert.True(level.StepUntil(() => !Wandering(), 500));
        Assert.InRange(Time.time - start, drawn - 0.05f, drawn + 0.1f);
        Assert.Empty(level.Errors);
    }

    [Fact]
    public void TilesDropFromTheEdgeInOrderOnceFallingStartsAndAPlayerOnOneFallsWithNoKiller()
    {
        LevelDriver level = LevelDriver.Running("Sumo", seed: 1);
        float start = Time.time;
        FloorManagerServer floor = FloorManagerServer.Instance;
        List<FloorTileServer> tiles = floor.floorTiles.ToList();
        PlayerItem faller = level.Player(1), other = level.Player(0);

        // Player 1 steps onto the first tile to drop, outside the ring: standing there, the ring
        // leaves him be.
        Vector3 tile = tiles[0].transform.position;
        faller.transform.position = new Vector3(tile.x, 1f, tile.z);
        for (int i = 0; i < 250 && faller.Player.IsAlive; i++)
        {
            level.Step();
            if (tiles[0].GetComponent<Collider>().enabled)
                Assert.True(faller.GetPlayerMovement().AbilityPermitted);
        }

        // The first tile is announced after delayBeforeStartingFall, the next ones every
        // delayBetweenFall, in list order; each loses its collider timeToDrop after.
        float first = level.SentAt("[Sender] Tile_StartFalling(0)") - start;
        Assert.InRange(first, floor.delayBeforeStartingFall, floor.delayBeforeStartingFall + 0.1f);
        Assert.InRange(level.SentAt("[Sender] Tile_StartFalling(1)") - start - first, floor.delayBetweenFall, floor.delayBetweenFall + 0.1f);
        Assert.InRange(level.SentAt("[Sender] Tile_Fell(0)") - start - first, 0.9f, 1.1f);
        List<string> announced = level.Sent.Select(s => s.Line).Where(l => l.StartsWith("[Sender] Tile_StartFalling(")).ToList();
        Assert.Equal(Enumerable.Range(0, announced.Count).Select(i => "[Sender] Tile_StartFalling(" + i + ")"), announced);
        Assert.False(tiles[0].GetComponent<Collider>().enabled);
        Assert.True(tiles[tiles.Count - 1].GetComponent<Collider>().enabled);

        // He fell through into the void: dead, and with nobody having hit him no one scores.
        Assert.False(faller.Player.IsAlive);
        Assert.Equal(0, other.Stats.kills);
        Assert.Equal(0, faller.Stats.kills);
        Assert.Contains(level.Sent, s => s.Line.StartsWith("[Sender] Sumo_PlayPlayerFallFx("));
        Assert.DoesNotContain(level.Sent, s => s.Line.StartsWith("[Sender] DralaLioEvent_AddScore("));
        Assert.True(other.Player.IsAlive);

        // Reset puts every tile back and the ring at its size.
        floor.Reset();
        Assert.All(tiles, t => Assert.True(t.GetComponent<Collider>().enabled));
        Assert.Equal(tiles.Count, floor.remainingFloorTiles.Count);
        Assert.Empty(floor.fallingFloorTiles);
        Assert.Equal(floor.originalSumoZoneRadius, floor.sumoZone.radius);
    }
}
