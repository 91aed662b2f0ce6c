using System;
using System.Collections.Generic;
using System.Linq;
using DralaLio.PlayerComponents;
using DralaLio.Props;
using DralaLio.SpecialRules;
using UnityEngine;
using Xunit;
using static LevelDriver;

/// <summary>
/// Issue 13: Exalted Idol through the start program: a whole match, then an idol level driven
/// frame by frame for the pickup and the points, the drops, the kill plane, the drift home and the
/// idol bot.
/// </summary>
public class IdolTests
{
    private static IdolServer Idol() => UnityEngine.Object.FindAnyObjectByType<IdolServer>();

    private static IdolSpecialRules Rules(LevelDriver level) => (IdolSpecialRules)level.Server.GameModeData.specialRules.Single();

    /// <summary>
    /// Player 0 walks to the idol until he has picked it up; player 1 stands.
    /// </summary>
    private static void PickUp(LevelDriver level)
    {
        PlayerItem carrier = level.Player(0);
        Assert.True(level.StepUntil(() => level.Has("[Sender] Idol_Picked_Up(0)"), 300,
            (tick, id) => id == 0 ? Toward(carrier, Idol().transform.position) : default));
    }

    [Fact]
    public void IdolMatchPlaysToGameOverOnTheCarriersPoints()
    {
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "ExaltedIdol", Players = 1, Bots = 2, Seed = 1, MaxScore = 10, MaxFrames = 10000 }, line => { });

        Assert.True(result.GameOver);
        Assert.DoesNotContain(result.Lines.SkipWhile(l => !l.StartsWith("[Scene] ")), l => l.StartsWith("Exception"));
        Assert.Contains(result.Lines, l => l.StartsWith("[Sender] Idol_Picked_Up("));
        Assert.Contains(result.Lines, l => l.StartsWith("[Sender] Idol_Droped("));

        // While a round runs, every point goes to the idol's carrier of the moment; the round ends
        // on the point that brings a carrier to the round's score (roundMaxScore 10) and no point
        // comes after it.
        string carrier = null;
        bool running = false;
        int pointsAfterEnd = 0;
        foreach (string line in result.Lines)
        {
            if (line == "[Room] Running")
                running = true;
            if (line == "[Sender] UpdateState(Finished)")
                running = false;
            if (line.StartsWith("[Sender] Idol_Picked_Up("))
                carrier = line.Substring("[Sender] Idol_Picked_Up(".Length).TrimEnd(')');
            if (line.StartsWith("[Sender] Idol_Droped("))
                carrier = null;
            if (line.StartsWith("[Sender] DralaLioEvent_AddScore("))
            {
                string[] args = line.Substring("[Sender] DralaLioEvent_AddScore(".Length).TrimEnd(')').Split(", ");
                Assert.Equal(carrier, args[0]);
                if (!running && args[1] != "10")
                    pointsAfterEnd++;
            }
        }
        Assert.Equal(0, pointsAfterEnd);
        foreach (MatchResult.Round round in result.Rounds)
        {
            Assert.Equal(10, round.Points.Values.Max());
            Assert.Single(round.Points.Values, 10);
            Assert.All(round.Kills.Values, k => Assert.Equal(0, k));
        }
        foreach (byte id in result.Scores.Keys)
            Assert.Equal(Math.Min(10, result.Rounds.Sum(r => r.Points[id])), result.Scores[id]);
        Assert.Equal(10, result.Scores[result.FinalOrder[0]]);
    }

    [Fact]
    public void TheIdolIsPickedUpAtItsSpawnCarriedAtTheCarrySpeedAndScoresEveryTimeBetweenPoint()
    {
        LevelDriver level = LevelDriver.Running("ExaltedIdol", seed: 1);
        PlayerItem carrier = level.Player(0), other = level.Player(1);
        IdolSpecialRules rules = Rules(level);

        // The rules spawned the idol from the GameDataLoader prefab at the level's ball spawn
        // point once the players were placed; it waits there, free.
        IdolServer idol = Idol();
        Assert.True(Vector3.Distance(LevelDataHolder.Instance.levelData.ballSpawnPoint, idol.originalPos) < 0.01f);
        Assert.Equal(IdolServer.IdolState.Idle, idol.GetIdolState());
        Assert.True(idol.canBePicked);
        Assert.True(carrier.GetPlayerPickable().AbilityPermitted);

        PickUp(level);
        float pickedAt = level.SentAt("[Sender] Idol_Picked_Up(0)");
        Assert.Same(carrier, idol.currentHolder);
        Assert.Equal(IdolServer.IdolState.Picked, idol.GetIdolState());
        Assert.False(carrier.GetPlayerQueue().AbilityPermitted);

        // Once lifted (pickupTime), the idol is in the world snapshot where its carrier holds it.
        level.Steps((int)(carrier.playerPickable.pickupTime / TimeData.TickRate) + 2);
        GameSnapshot snapshot = new GameSnapshot();
        level.Server.PickabalesManager.GetWorldState(ref snapshot);
        PickableItemState state = snapshot.Pickables[idol.Id];
        Assert.Equal(carrier.playerPickable.carriedHolder.position, new Vector3(state.PositionX, state.PositionY, state.PositionZ));
        Assert.True(Flat(carrier.transform.position - new Vector3(state.PositionX, 0f, state.PositionZ)) < 0.01f);

        // Both walk west for a second: the carrier at the carry speed, the other at walk speed.
        Vector3 carrierFrom = carrier.transform.position, otherFrom = other.transform.position;
        for (int i = 0; i < 50; i++)
            level.Step((tick, id) => new TickInput { Move = new Vector2(-1f, 0f), MoveX = -1f });
        float carried = Flat(carrier.transform.position - carrierFrom), walked = Flat(other.transform.position - otherFrom);
        Assert.Equal(rules.playerSpeedWhenPicked, carrier.GetPlayerMovement().MovementSpeed);
        Assert.InRange(carried / walked, rules.playerSpeedWhenPicked / other.GetPlayerMovement().WalkSpeed - 0.05f, rules.playerSpeedWhenPicked / other.GetPlayerMovement().WalkSpeed + 0.05f);

        // One point to the carrier every timeBetweenPoint (counted down by ticks) from the pickup.
        level.StepUntil(() => level.Has("[Sender] DralaLioEvent_AddScore(0, 4)"), 400);
        float[] points = Enumerable.Range(1, 4).Select(n => level.SentAt("[Sender] DralaLioEvent_AddScore(0, " + n + ")")).ToArray();
        float tick = TimeData.TickRate;
        Assert.InRange(points[0] - pickedAt, rules.timeBetweenPoint, rules.timeBetweenPoint + 3 * tick);
        for (int n = 1; n < points.Length; n++)
            Assert.InRange(points[n] - points[n - 1], rules.timeBetweenPoint, rules.timeBetweenPoint + 3 * tick);
        Assert.Equal(4, carrier.Stats.goal);
        Assert.Equal(0, other.Stats.goal);
        Assert.DoesNotContain(level.Sent, s => s.Line.StartsWith("[Sender] DralaLioEvent_AddScore(1"));
    }

    [Fact]
    public void KickTakesTheIdolFromItsCarrierAndTheKillPlanePutsItBack()
    {
        LevelDriver level = LevelDriver.Running("ExaltedIdol", seed: 1);
        PlayerItem carrier = level.Player(0), kicker = level.Player(1);
        IdolServer idol = Idol();
        PickUp(level);

        // The carrier stops 1.2 m short of the south hole's gap; the kicker comes down from the
        // north to just behind him.
        Vector3 stop = new Vector3(0f, 0.5f, -3.4f);
        Vector3[] path = { new Vector3(0f, 0.5f, 2f), new Vector3(0f, 0.5f, -2.1f) };
        int leg = 0;
        Func<uint, byte, TickInput> walk = (tick, id) =>
        {
            if (id == 0)
                return Flat(carrier.transform.position - stop) > 0.1f ? Toward(carrier, stop) : default;
            if (leg < path.Length && Flat(kicker.transform.position - path[leg]) < 0.1f)
                leg++;
            return leg < path.Length ? Toward(kicker, path[leg]) : default;
        };
        Assert.True(level.StepUntil(() => leg == path.Length && Flat(carrier.transform.position - stop) <= 0.1f, 500, walk));

        // The kick itself takes the idol from him: kicked while being kicked, he turns into a
        // strong roll, which lets go of what he carries.
        int k = 0;
        Assert.True(level.StepUntil(() => idol.currentHolder == null, 300, (tick, id) =>
        {
            if (id == 0)
                return default;
            k++;
            return new TickInput { Move = new Vector2(0f, -1f), MoveY = -1f, KickDown = k == 1, Kick = k < 10, KickUp = k == 10 };
        }));
        Assert.Equal(level.SentAt("[Sender] PlayerGettingKicked(0)"), level.SentAt("[Sender] Idol_Droped(0)"));
        Assert.Equal(IdolServer.IdolState.Dropped, idol.GetIdolState());
        Assert.Null(idol.transform.parent);
        Assert.Equal(carrier.GetPlayerMovement().WalkSpeed, carrier.GetPlayerMovement().MovementSpeed);

        // Knocked over the north hole's gap, the dropped idol falls in.
        idol.transform.position = new Vector3(0f, 0.5f, 5.8f);

        // Over the gap the idol falls straight down, below the floor, until the kill plane
        // puts it back at its spawn, where it lands on the floor.
        Vector3 droppedAt = idol.transform.position;
        bool below = false;
        Assert.True(level.StepUntil(() => Flat(idol.transform.position - idol.originalPos) < 0.01f, 200, (tick, id) =>
        {
            below |= idol.transform.position.y < -5f;
            if (Flat(idol.transform.position - idol.originalPos) > 0.01f)
                Assert.True(Flat(idol.transform.position - droppedAt) < 0.01f);
            return default;
        }));
        Assert.True(below);
        level.Steps(25);
        Assert.True(Flat(idol.transform.position - idol.originalPos) < 0.01f);
        Assert.InRange(idol.transform.position.y, 0.3f, 0.5f);
        Assert.True(idol.canBePicked);
    }

    [Fact]
    public void IdolDroppedOnTheFloorAndLeftAloneDriftsBackToItsSpawn()
    {
        LevelDriver level = LevelDriver.Running("ExaltedIdol", seed: 1);
        PlayerItem carrier = level.Player(0), other = level.Player(1);
        IdolServer idol = Idol();
        IdolSpecialRules rules = Rules(level);
        PickUp(level);
        // Once in his hands the idol turns with him as he walks off.
        Assert.True(level.StepUntil(() => idol.transform.parent != null, 100));
        Vector3 spot = new Vector3(-3f, 0.5f, 0f);
        Assert.True(level.StepUntil(() => Flat(carrier.transform.position - spot) < 0.1f, 200,
            (tick, id) => id == 0 ? Toward(carrier, spot) : default));

        // The carrier is knocked out where he stands (as a deadly hit would): he lets go of the
        // idol there, on the floor, and nobody comes near it.
        level.Server.ProcessPlayerKilled(carrier, killReason.Knockback, other);
        Assert.Contains("[Sender] Idol_Droped(0)", level.Sent.Select(s => s.Line));
        float droppedAt = Time.time;
        Vector3 dropped = idol.transform.position;
        Assert.True(Flat(dropped - spot) < 0.1f);
        Assert.True(Vector3.Angle(idol.transform.forward, Vector3.forward) > 45f);

        // It waits timeToPickUp, then drifts straight home idolSpeed a frame, and is free there.
        List<(float Time, Vector3 Position)> path = new List<(float, Vector3)>();
        Assert.True(level.StepUntil(() => idol.GetIdolState() == IdolServer.IdolState.Idle, 300, (tick, id) =>
        {
            if (id == 0)
                path.Add((Time.time, idol.transform.position));
            return default;
        }));
        float left = path.First(p => Flat(p.Position - dropped) > 0.01f).Time;
        Assert.InRange(left - droppedAt, rules.timeToPickUp, rules.timeToPickUp + 0.1f);
        Assert.InRange(idol.transform.position.y, 0.3f, 0.5f);
        List<float> distances = path.Where(p => p.Time >= left).Select(p => Flat(p.Position - idol.originalPos)).ToList();
        for (int i = 1; i < distances.Count; i++)
            Assert.InRange(distances[i - 1] - distances[i], rules.idolSpeed - 0.01f, rules.idolSpeed + 0.01f);
        Assert.True(Flat(idol.transform.position - idol.originalPos) <= 0.5f);
        Assert.True(idol.canBePicked);
        Assert.Null(idol.currentHolder);
        Assert.DoesNotContain(level.Sent, s => s.Line.StartsWith("[Sender] Idol_Picked_Up(1)"));
    }

    /// <summary>
    /// What the bot aims for now (IdolAI.SetNewTargetIdol, as its tick asks), leaving its current
    /// target as it was.
    /// </summary>
    private static (TargetType Type, Vector3 Position, PlayerItem Player) Aim(IdolAI brain)
    {
        Vector3 position = brain.targetPos;
        PlayerItem player = brain.targetPlayer;
        brain.updateBotIdolState();
        TargetType type = brain.SetNewTargetIdol();
        (TargetType, Vector3, PlayerItem) aim = (type, brain.targetPos, brain.targetPlayer);
        brain.targetPos = position;
        brain.targetPlayer = player;
        return aim;
    }

    [Fact]
    public void IdolBotRunsToTheIdolEscapesWithItAndChasesAndKicksTheThief()
    {
        // A bot against a player who stands: it runs to the free idol and takes it; holding it,
        // it aims away from the player.
        LevelDriver level = LevelDriver.Running("ExaltedIdol", 1, 1, 1);
        PlayerItem player = level.Player(0), bot = level.Player(1);
        IdolAI brain = bot.GetComponent<IdolAI>();
        IdolServer idol = Idol();
        var aim = Aim(brain);
        Assert.Equal(TargetType.Idol, aim.Type);
        Assert.Equal(idol.transform.position, aim.Position);
        float from = Flat(bot.transform.position - idol.transform.position);
        Assert.True(level.StepUntil(() => idol.currentHolder != null, 250));
        Assert.Same(bot, idol.currentHolder);
        Assert.True(from > 5f);
        aim = Aim(brain);
        Assert.Equal(TargetType.None, aim.Type);
        Assert.True(Flat(aim.Position - player.transform.position) > Flat(bot.transform.position - player.transform.position) + 5f);

        // Another bot, beaten to the idol by the player who then stands with it: it comes after
        // him, kicks him into a hole and takes the idol he lets go of.
        level = LevelDriver.Running("ExaltedIdol", 1, 1, 4);
        player = level.Player(0);
        bot = level.Player(1);
        brain = bot.GetComponent<IdolAI>();
        PickUp(level);
        aim = Aim(brain);
        Assert.Equal(TargetType.Player, aim.Type);
        Assert.Same(player, aim.Player);
        Assert.Equal(player.transform.position, aim.Position);
        float closest = float.MaxValue;
        Assert.True(level.StepUntil(() => level.Has("[Sender] Idol_Picked_Up(1)"), 800, (tick, id) =>
        {
            if (!level.Has("[Sender] PlayerGettingKicked(0)"))
                closest = Mathf.Min(closest, Flat(bot.transform.position - player.transform.position));
            return default;
        }));
        Assert.True(closest < brain.closeForKickThreshold);
        List<string> sent = level.Sent.Select(s => s.Line).ToList();
        int kicked = sent.IndexOf("[Sender] PlayerGettingKicked(0)"), dropped = sent.IndexOf("[Sender] Idol_Droped(0)");
        Assert.InRange(kicked, 0, dropped);
        Assert.Contains("[Sender] PlayerActionType(0, Death)", sent.Skip(kicked));
        Assert.Same(bot, Idol().currentHolder);
    }
}
