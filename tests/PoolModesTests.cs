using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DralaLio.PlayerComponents;
using Xunit;

/// <summary>
/// Issue 12: BilliardBattle and Discoball from the start command (MatchHost), read from what they
/// print and from the bots' brains.
/// </summary>
[Collection("Engine")]
public class PoolModesTests
{
    private static readonly Regex Spawn = new Regex(@"^\[Sender\] SpawnerBallSpawn\(\d+, Rainbow, (\d+)\)$");
    private static readonly Regex PocketBall = new Regex(@"^\[Level\] Pocket \d+: ball \d+ of player (\d+), last hit by (?:player (\d+)|nobody)$");
    private static readonly Regex PocketPlayer = new Regex(@"^\[Level\] Pocket \d+: player (\d+), last hit by (?:player (\d+)|nobody)$");
    private static readonly Regex Bounce = new Regex(@"^\[Level\] Bounce: (ball|player) .* off Bouncer\d, tier (\w+) -> (\w+)$");
    private static readonly Regex Goal = new Regex(@"^\[Sender\] PlayerActionType\((\d+), Goal\)$");

    private static List<string> Running(MatchResult result, int round = 0)
    {
        List<string> lines = result.Lines;
        int from = Enumerable.Range(0, lines.Count).Where(i => lines[i] == "[Room] Running").ElementAt(round);
        int to = lines.FindIndex(from, l => l == "[Room] Finished");
        // The highlights the detectors send between an action's lines are left out.
        return lines.GetRange(from, (to < 0 ? lines.Count : to + 1) - from).Where(l => !l.StartsWith("[Sender] ActionEventData(")).ToList();
    }

    /// <summary>
    /// A short BilliardBattle round (one scripted player against one bot, seed 1) up to its
    /// end: the rainbow pool, the pockets, the kills, the bouncers and the round goal.
    /// </summary>
    [Fact]
    public void BilliardBattleBallsAreOwnedPocketedAndScoredToTheirOwnersUntilTheRoundGoal()
    {
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "BilliardBattle", Players = 1, Bots = 1, Seed = 1, MaxFrames = 1600 }, line => { });
        List<string> round = Running(result);
        Assert.Equal("[Room] Finished", round.Last());

        // Each ball leaves its tube owned by the player who owns the fewest balls on the table
        // (the lowest id among equals); a pocketed ball leaves the table.
        Dictionary<int, int> owned = new Dictionary<int, int> { { 0, 0 }, { 1, 0 } };
        Dictionary<int, int> goals = new Dictionary<int, int> { { 0, 0 }, { 1, 0 } };
        int spawns = 0, scoredForAnother = 0, kills = 0;
        for (int i = 0; i < round.Count; i++)
        {
            Match m = Spawn.Match(round[i]);
            if (m.Success)
            {
                int owner = int.Parse(m.Groups[1].Value);
                Assert.Equal(owned.Where(o => o.Value == owned.Values.Min()).Min(o => o.Key), owner);
                owned[owner]++;
                spawns++;
            }
            m = PocketBall.Match(round[i]);
            if (m.Success)
            {
                // The owner scores a goal, whoever hit the ball in.
                int owner = int.Parse(m.Groups[1].Value);
                owned[owner]--;
                // (The goal that ends the round finishes it before its score is sent.)
                Assert.Equal("[Sender] PlayerActionType(" + owner + ", Goal)", round[i + 1]);
                Assert.Contains(round.Skip(i + 2).Take(3), l => l.StartsWith("[Sender] DralaLioEvent_AddScore(" + owner + ", "));
                if (m.Groups[2].Success && m.Groups[2].Value != m.Groups[1].Value)
                    scoredForAnother++;
                goals[owner]++;
                // The round ends on the goal that brings a player to the round's goal (3), not before.
                Assert.Equal(goals[owner] == 3, round.Skip(i + 1).TakeWhile(l => !l.StartsWith("[Level]")).Contains("[Room] Finished"));
            }
            m = PocketPlayer.Match(round[i]);
            if (m.Success)
            {
                // A player who falls in dies; the last one who hit him, if another, scores a kill.
                string victim = m.Groups[1].Value;
                string killer = m.Groups[2].Success ? m.Groups[2].Value : victim;
                Assert.Equal("[Sender] PlayerActionType(" + victim + ", Death)", round[i + 1]);
                Assert.Equal("[Sender] DralaLioEvent_PlayerDie(" + victim + ", " + killer + ")", round[i + 2]);
                if (killer != victim)
                {
                    Assert.Equal("[Sender] PlayerActionType(" + killer + ", Kill)", round[i + 3]);
                    kills++;
                }
            }
        }
        Assert.True(spawns >= 6);
        Assert.True(scoredForAnother > 0);
        Assert.True(kills > 0);
        Assert.Equal(3, goals.Values.Max());
        Assert.Equal(new[] { 0, 1 }, round.Select(l => Goal.Match(l)).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(id => id));

        // A bouncer sends back balls and players one speed tier up, Devestating at most.
        string[] tiers = { "Neutral", "Regular", "High", "Devestating" };
        List<Match> bounces = round.Select(l => Bounce.Match(l)).Where(m => m.Success).ToList();
        Assert.Contains(bounces, m => m.Groups[1].Value == "ball");
        Assert.Contains(bounces, m => m.Groups[1].Value == "player");
        foreach (Match m in bounces)
            Assert.Equal(tiers[System.Math.Min(System.Array.IndexOf(tiers, m.Groups[2].Value) + 1, 3)], m.Groups[3].Value);
    }

    /// <summary>
    /// A tube's ball detector drops the bodies that leave play inside it, two in the same frame
    /// included.
    /// </summary>
    [Fact]
    public void TubeDetectorDropsTheBodiesThatDieInsideIt()
    {
        LevelDriver level = LevelDriver.Running("BilliardBattle");
        BallDetector detector = UnityEngine.Object.FindObjectsOfType<BallDetector>().First();
        level.Player(0).transform.position = detector.transform.position + new UnityEngine.Vector3(0.5f, 0f, 0.5f);
        level.Player(1).transform.position = detector.transform.position + new UnityEngine.Vector3(0.5f, 0f, -0.5f);
        level.Steps(2);
        Assert.Equal(2, detector.ballsInRadius.Count);

        foreach (byte id in new byte[] { 0, 1 })
            level.Server.ProcessPlayerKilled(level.Player(id), killReason.fallHole, null, true, null);
        level.Step();
        Assert.Empty(detector.ballsInRadius);
    }

    /// <summary>
    /// A pool bot rolling before any ball is on the table (none targeted yet) stands up.
    /// </summary>
    [Fact]
    public void PoolBotRollingBeforeItHasTargetedABallStandsUp()
    {
        using LevelDriver live = LevelDriver.Running("BilliardBattle", 1, 1, 5);
        PlayerItem bot = live.Server.PlayersItem.First(p => p.isBot);
        PoolAI brain = bot.GetComponent<PoolAI>();
        Assert.Empty(live.Server.Balls);
        SceneKit.Set(brain, "randomStartDelay", 0f);
        bot.StateManager.ChangeState(PlayerState.Rolling);
        brain.Tick(false);
        Assert.Null(brain.targetBall);
        Assert.True(bot.aiController.GetInput().RollDown);
        Assert.Empty(live.Errors);
    }

    /// <summary>
    /// A pool bot that has annoyed a player (for a second here) waits out the annoy cooldown
    /// before it annoys again.
    /// </summary>
    [Fact]
    public void PoolBotWaitsOutTheAnnoyCooldownBeforeAnnoyingAgain()
    {
        using LevelDriver live = LevelDriver.Running("BilliardBattle", 1, 1, 5);
        PoolAI brain = live.Server.PlayersItem.First(p => p.isBot).GetComponent<PoolAI>();
        brain.annoyLowerBound = brain.annoyUpperBound = 1f;
        Assert.True(live.StepUntil(() => brain.strategy == Strategy.Annoy, 1000));
        Assert.True(live.StepUntil(() => brain.strategy != Strategy.Annoy, 200));
        float end = UnityEngine.Time.time;
        Assert.True(live.StepUntil(() => brain.strategy == Strategy.Annoy, 1000));
        Assert.True(UnityEngine.Time.time - end >= brain.annoyCooldownMax);
        Assert.Empty(live.Errors);
    }

    /// <summary>
    /// In a tie breaker only the tied players play, and only they are given balls.
    /// </summary>
    [Fact]
    public void BilliardBattleTieBreakerGivesBallsOnlyToTheTiedPlayers()
    {
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "BilliardBattle", Players = 1, Bots = 2, Seed = 19, MaxScore = 2, MaxFrames = 3700 }, line => { });
        int tie = result.Lines.IndexOf("[Sender] UpdateTieBreaker(true, [1,2])");
        Assert.True(tie > 0);
        List<int> owners = result.Lines.Skip(tie).Select(l => Spawn.Match(l)).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.True(owners.Count >= 4);
        Assert.All(owners, owner => Assert.Contains(owner, new[] { 1, 2 }));
    }

    /// <summary>
    /// Discoball's kick step and fight (seed 2, one scripted player, two bots): a bot whose kick
    /// is validated (EVERYONE_GET_COIN) wanders; once the scripted player's kick is validated the
    /// fight starts (DISCOBALL_INIT) and the bots switch from the pool brain to the Ffa brain.
    /// </summary>
    [Fact]
    public void DiscoballBotsWanderOnceTheirKickIsValidatedAndFightWithTheFfaBrain()
    {
        // AIController keeps the brain it ticks in a private field.
        FieldInfo current = typeof(AIController).GetField("currenAIBrain", BindingFlags.Instance | BindingFlags.NonPublic);
        Dictionary<byte, (AIBrain Brain, int PoolTicks)> atFight = new Dictionary<byte, (AIBrain, int)>();
        List<PlayerItem> bots = new List<PlayerItem>();
        // (A bot dead as the fight starts is not listening and keeps its pool brain: here both are alive.)
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "Discoball", Players = 1, Bots = 2, Seed = 2, MaxFrames = 900 }, line =>
        {
            if (line != "[Sender] StartTutoFight()")
                return;
            // Sent as the fight starts, before the bots hear of it.
            bots = LevelManagerServer.Instance.PlayersItem.Where(p => p.isBot).ToList();
            foreach (PlayerItem bot in bots)
                atFight[bot.Id] = ((AIBrain)current.GetValue(bot.aiController), bot.GetComponent<PoolAI>().tickCOunt);
        });

        List<string> round = Running(result);
        Assert.DoesNotContain("[Room] Finished", round);
        // The scripted player's kick is validated (and scored) as the ball he kicked drops in.
        int human = round.IndexOf("[Sender] ValidateTutoKick(0)");
        Assert.Equal("[Sender] DralaLioEvent_AddScore(0, 1)", round[human - 1]);
        Assert.Matches(@"^\[Level\] Pocket 0: ball \d+, last hit by player 0$", round[human - 2]);
        Assert.Contains("[Sender] ValidateTutoKick(2)", round.Take(human));
        Assert.Equal(new[] { "[Sender] ValidateTutoKick(1)", "[Sender] StartTutoFight()" }, round.Skip(human + 1).Take(2));

        Assert.Equal(2, bots.Count);
        foreach (PlayerItem bot in bots)
        {
            PoolAI pool = bot.GetComponent<PoolAI>();
            // The pool brain played the kick step and stopped at the fight; the Ffa brain plays it.
            Assert.Same(pool, atFight[bot.Id].Brain);
            Assert.True(atFight[bot.Id].PoolTicks > 0);
            Assert.Equal(atFight[bot.Id].PoolTicks, pool.tickCOunt);
            Assert.Same(bot.GetComponent<FfaAI>(), current.GetValue(bot.aiController));
            // Every bot's kick is validated by then (EVERYONE_GET_COIN): its pool brain wanders.
            Assert.Equal(Strategy.Wander, pool.strategy);
            Assert.True(pool.wanderDuration > 9000f);
        }
        // Bot 2, validated first, wandered with its pool brain until the fight.
        Assert.True(bots.Single(b => b.Id == 2).GetComponent<PoolAI>().wanderDuration < 10000f);
    }

    /// <summary>
    /// A Discoball tie breaker between two of three bots (the scripted player is out): its kick step ends
    /// on a bot's kick, its fight leaves no life to the absent player, and the game ends.
    /// </summary>
    [Fact]
    public void DiscoballTieBreakerWithoutTheScriptedPlayerPlaysToGameOver()
    {
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "Discoball", Players = 1, Bots = 3, Seed = 43, MaxScore = 2, MaxFrames = 7000 }, line => { });
        int tie = result.Lines.IndexOf("[Sender] UpdateTieBreaker(true, [1,3])");
        Assert.True(tie > 0);
        List<string> tieBreaker = result.Lines.Skip(tie).ToList();
        Assert.Contains("[Sender] StartTutoFight()", tieBreaker);
        Assert.True(result.GameOver);
        Assert.Equal("GameOver", result.States.Last());
    }
}
