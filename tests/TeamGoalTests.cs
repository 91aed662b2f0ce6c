using System;
using System.Collections.Generic;
using System.Linq;
using DralaLio.BallComponent;
using DralaLio.PlayerComponents;
using UnityEngine;
using Xunit;

/// <summary>
/// Issues 10 and 11: Football and MatchPoint team matches through the start program's MatchHost.
/// The players are scripted and idle, so the only goals are the ones a test drops into a goal:
/// a ball on the field is put over the goal hole and falls in, and the game's own code (Hole,
/// HolesManager, AddScoreToTeam, the rules, the match clock) does the rest.
/// </summary>
public class TeamGoalTests
{
    private class Match
    {
        public MatchResult Result;
        /// <summary>The player id on each team (one player a side).</summary>
        public readonly Dictionary<Team, byte> Of = new Dictionary<Team, byte>();
    }

    /// <summary>
    /// Runs a match of idle scripted players (two by default); onTick sees the level on every
    /// world tick.
    /// </summary>
    private static Match Play(string mode, float time, Action<LevelManagerServer> onTick, int frames = 6000, Action<string> onLine = null, int players = 2)
    {
        Match match = new Match();
        LevelManagerServer hooked = null;
        MatchOptions options = new MatchOptions { Mode = mode, Players = players, Bots = 0, Seed = 5, InputScript = "", Time = time, MaxFrames = frames };
        match.Result = MatchHost.Run(options, line =>
        {
            onLine?.Invoke(line);
            LevelManagerServer level = LevelManagerServer.Instance;
            if (level != null && level != hooked)
            {
                hooked = level;
                level.OnTick += () =>
                {
                    foreach (PlayerMatch player in level.PlayersMatch)
                        match.Of[player.Team] = player.PlayerId;
                    onTick(level);
                };
            }
        });
        return match;
    }

    /// <summary>
    /// The ball in play (on the field, not waiting in a tube), or null.
    /// </summary>
    private static BallItem BallInPlay(LevelManagerServer level) =>
        level.Balls.Values.FirstOrDefault(b => b.transform.position.y > 0f && b.gameObject.activeSelf);

    /// <summary>
    /// Puts the ball over the goal that scores for the team; it falls into the hole.
    /// </summary>
    private static void Sink(BallItem ball, LevelManagerServer level, Team scoringTeam)
    {
        Hole goal = level.HolesManager.Holes.Values.First(h => h.assignedTeam == scoringTeam);
        ball.ItemController.SetTheoreticalVelocity(Vector3.zero);
        ball.transform.position = goal.transform.position + new Vector3(0f, 2f, 0f);
    }

    private static byte PlayerOf(LevelManagerServer level, Team team) => level.PlayersMatch.First(p => p.Team == team).PlayerId;

    [Fact]
    public void FootballGoalScoresForTheTeamThenPlayersAndBallAreReset()
    {
        bool sunk = false;
        byte redId = 0;
        Vector3 startOfRed = default;
        Dictionary<Team, float> afterGoal = null;
        Vector3? kickOff = null;
        Vector3 redAtKickOff = default;
        Match match = Play("Football", 6f, level =>
        {
            if (level.State.Value != GameState.Running)
                return;
            PlayerItem red = level.PlayersItem.First(p => p.Team == Team.Red);
            BallItem ball = BallInPlay(level);
            if (!sunk && ball != null)
            {
                redId = red.Id;
                startOfRed = red.transform.position;
                red.transform.position += new Vector3(2f, 0f, 1f);
                Sink(ball, level, Team.Red);
                sunk = true;
            }
            else if (sunk && afterGoal == null && level.Balls.Count == 0)
                afterGoal = level.GetTeamWithScores();
            else if (afterGoal != null && kickOff == null && ball != null)
            {
                kickOff = ball.transform.position;
                redAtKickOff = red.transform.position;
            }
        }, 900);

        // The goal went to Red, credited to Red's player, and the ball left the field.
        Assert.Equal(1f, afterGoal[Team.Red]);
        Assert.Equal(0f, afterGoal[Team.Blue]);
        Assert.Contains("[Sender] DralaLioEvent_AddScore(" + redId + ", 1)", match.Result.Lines);
        // FootSpecialRules (rocketLeague) put Red back on its start and kicked a new ball off at
        // the level's ball spawn point.
        Assert.True(Vector3.Distance(new Vector3(0f, 0.5f, 0f), kickOff.Value) < 0.1f);
        Assert.True(Vector3.Distance(startOfRed, redAtKickOff) < 0.1f);
    }

    /// <summary>
    /// The ball of the given pool type in play, or null.
    /// </summary>
    private static BallItem BallInPlay(LevelManagerServer level, PreSpawnBallType type) =>
        level.Balls.Values.FirstOrDefault(b => b.transform.position.y > 0f && b.gameObject.activeSelf && b.pool.type == type);

    private static int IndexOf(Match match, string line) => match.Result.Lines.IndexOf(line);

    [Fact]
    public void FootballOneGoalAheadAtTimeUpPlaysExtraTimeThenTheLeadersWinTheGame()
    {
        bool sunk = false;
        Match match = Play("Football", 3f, level =>
        {
            BallItem ball = BallInPlay(level);
            if (!sunk && level.State.Value == GameState.Running && ball != null)
            {
                Sink(ball, level, Team.Blue);
                sunk = true;
            }
        });

        // 0-1 when time is up: extra time, which runs out without a goal, and the game ends.
        int timeOut = IndexOf(match, "[Event] TimeOut");
        int extraTime = IndexOf(match, "[Sender] LedPanel_ExtraTime()");
        int extraTimeOut = IndexOf(match, "[Event] GameEndAnnouncementStart");
        int finished = IndexOf(match, "[Room] Finished");
        Assert.True(0 < timeOut && timeOut < extraTime && extraTime < extraTimeOut && extraTimeOut < finished);
        Assert.DoesNotContain("[Sender] LedPanel_GoldenGoal()", match.Result.Lines);
        Assert.Equal(1f, match.Result.Rounds[0].TeamGoals[Team.Blue]);
        Assert.Equal(0f, match.Result.Rounds[0].TeamGoals[Team.Red]);

        // The podium gives the winners 3 and the others 2, kept per team (the team score panel):
        // Blue reaches the max score alone, so the game is over without a tie-breaker.
        Assert.True(match.Result.GameOver);
        Assert.DoesNotContain("TieBreaker", match.Result.States);
        Assert.Equal(new Dictionary<byte, int> { { match.Of[Team.Red], 2 }, { match.Of[Team.Blue], 3 } }, match.Result.Scores);
        Assert.Equal(new[] { match.Of[Team.Blue], match.Of[Team.Red] }, match.Result.FinalOrder);
    }

    [Fact]
    public void FootballTieAtTimeUpPlaysAGoldenGoalWithTheGoldenBall()
    {
        bool sunk = false;
        bool extraTimeOver = false;
        Match match = Play("Football", 3f, level =>
        {
            BallItem golden = BallInPlay(level, PreSpawnBallType.GoldenBall);
            if (!sunk && extraTimeOver && golden != null)
            {
                Sink(golden, level, Team.Red);
                sunk = true;
            }
        }, 6000, line => extraTimeOver |= line == "[Event] GameEndAnnouncementStart");

        // 0-0 when time is up: the golden goal brings the golden ball through the spawn tube
        // (requested as PreSpawnGolden, the GoldenBall pool); the clock's end of extra time leaves
        // it alone, and its goal ends the game at once.
        int timeOut = IndexOf(match, "[Event] TimeOut");
        int goldenGoal = IndexOf(match, "[Sender] LedPanel_GoldenGoal()");
        int goldenBall = IndexOf(match, "[Sender] SpawnerBallSpawn(0, GoldenBall, 255)");
        int finished = IndexOf(match, "[Room] Finished");
        Assert.True(0 < timeOut && timeOut < goldenGoal && goldenGoal < goldenBall && goldenBall < finished);
        Assert.True(sunk);
        Assert.DoesNotContain("[Sender] LedPanel_ExtraTime()", match.Result.Lines);
        Assert.Single(match.Result.Lines, "[Sender] LedPanel_GoldenGoal()");
        Assert.Equal(1f, match.Result.Rounds[0].TeamGoals[Team.Red]);
        Assert.Equal(new[] { match.Of[Team.Red], match.Of[Team.Blue] }, match.Result.FinalOrder);
    }

    /// <summary>
    /// MatchPoint bots attacking and rolling before any ball is served (none targeted yet) stand
    /// up: bots 1 and 2 play as a pair, bot 3 alone beside the scripted player.
    /// </summary>
    [Fact]
    public void MatchPointBotsRollingBeforeAnyBallIsTargetedStandUp()
    {
        using LevelDriver live = LevelDriver.Running("MatchPoint", 1, 3, 5);
        Assert.Empty(live.Server.Balls);
        Type strategy = typeof(TennisAI).GetField("strategy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).FieldType;
        foreach (PlayerItem bot in live.Server.PlayersItem.Where(p => p.isBot))
        {
            TennisAI brain = bot.GetComponent<TennisAI>();
            SceneKit.Set(brain, "strategy", Enum.Parse(strategy, "Attack"));
            SceneKit.Set(brain, "randomStartDelay", 0f);
            bot.StateManager.ChangeState(PlayerState.Rolling);
            brain.Tick(false);
            Assert.Null(brain.targetBall);
            Assert.True(bot.aiController.GetInput().RollDown);
        }
        Assert.Empty(live.Errors);
    }

    [Fact]
    public void MatchPointServesEachTeamInTurnAndTwoPointsAheadWinsAtTimeUp()
    {
        List<Team> servedTo = new List<Team>();
        List<Team> scoredBy = new List<Team>();
        BallItem last = null;
        Match match = Play("MatchPoint", 12f, level =>
        {
            if (level.State.Value != GameState.Running)
                return;
            BallItem ball = BallInPlay(level);
            bool served = ball != null && last == null;
            last = ball;
            if (!served)
                return;
            // A new serve: the tube it came out of is on the side of the team served.
            servedTo.Add(UnityEngine.Object.FindObjectsOfType<BallSpawner>().OrderBy(t => Vector3.Distance(t.spawnPoint.position, ball.transform.position)).First().teamAssigned);
            if (scoredBy.Count < 2)
            {
                Sink(ball, level, Team.Blue);
                scoredBy.Add(Team.Blue);
            }
        });

        // Serves go to Red, Blue, Red...; the first two balls are points for Blue.
        Assert.True(servedTo.Count >= 3);
        for (int i = 0; i < servedTo.Count; i++)
            Assert.Equal(i % 2 == 0 ? Team.Red : Team.Blue, servedTo[i]);
        Assert.Equal(2f, match.Result.Rounds[0].TeamGoals[Team.Blue]);
        Assert.Equal(0f, match.Result.Rounds[0].TeamGoals[Team.Red]);

        // Two points ahead when time is up: the match ends there, with neither extra time nor a
        // golden goal.
        int timeOut = IndexOf(match, "[Event] TimeOut");
        Assert.Equal("[Room] Finished", match.Result.Lines.Skip(timeOut + 1).First(l => l.StartsWith("[Room]") || l.StartsWith("[Sender] LedPanel")));
        Assert.True(match.Result.GameOver);
        Assert.Equal(new[] { match.Of[Team.Blue], match.Of[Team.Red] }, match.Result.FinalOrder);
    }

    [Fact]
    public void MatchPointPointThatLevelsInExtraTimeLeadsToAGoldenGoal()
    {
        int step = 0;
        bool extraTime = false;
        Match match = Play("MatchPoint", 6f, level =>
        {
            BallItem ball = BallInPlay(level);
            if (ball == null || level.State.Value != GameState.Running)
                return;
            // Red scores first; Blue levels in extra time; Blue scores the golden goal.
            if (step == 0)
            {
                Sink(ball, level, Team.Red);
                step++;
            }
            else if (step == 1 && extraTime && ball.pool.type != PreSpawnBallType.GoldenBall)
            {
                Sink(ball, level, Team.Blue);
                step++;
            }
            else if (step == 2 && ball.pool.type == PreSpawnBallType.GoldenBall)
            {
                Sink(ball, level, Team.Blue);
                step++;
            }
        }, 6000, line => extraTime |= line == "[Sender] LedPanel_ExtraTime()");

        int extra = IndexOf(match, "[Sender] LedPanel_ExtraTime()");
        int goldenGoal = IndexOf(match, "[Sender] LedPanel_GoldenGoal()");
        int finished = IndexOf(match, "[Room] Finished");
        Assert.True(0 < IndexOf(match, "[Event] TimeOut") && IndexOf(match, "[Event] TimeOut") < extra && extra < goldenGoal && goldenGoal < finished);
        Assert.Contains(match.Result.Lines.Skip(goldenGoal), l => l.StartsWith("[Sender] SpawnerBallSpawn(") && l.Contains("GoldenBall"));
        Assert.Equal(3, step);
        Assert.Equal(1f, match.Result.Rounds[0].TeamGoals[Team.Red]);
        Assert.Equal(2f, match.Result.Rounds[0].TeamGoals[Team.Blue]);
        Assert.Equal(new[] { match.Of[Team.Blue], match.Of[Team.Red] }, match.Result.FinalOrder);
    }

    [Fact]
    public void MatchPointTeamTieBreakerLevelAtTimeUpGoesToAGoldenGoal()
    {
        // Round 1: two points for Blue, whose two players both reach the max score. Tie-breaker:
        // a point each, then the golden goal.
        Team[] goals = { Team.Blue, Team.Blue, Team.Red, Team.Blue, Team.Red };
        int scored = 0;
        BallItem last = null;
        Match match = Play("MatchPoint", 10f, level =>
        {
            BallItem ball = level.State.Value == GameState.Running ? BallInPlay(level) : null;
            bool served = ball != null && last == null;
            last = ball;
            if (served && scored < (level.isTieBreaker ? 4 : 2) || served && scored == 4 && ball.pool.type == PreSpawnBallType.GoldenBall)
                Sink(ball, level, goals[scored++]);
        }, 12000, null, 4);

        // 1-1 at the tie-breaker's time-up is a tie between its two teams: a golden goal, which
        // ends it with one side ahead.
        int timeOut = match.Result.Lines.LastIndexOf("[Event] TimeOut");
        Assert.Contains("TieBreaker", match.Result.States);
        Assert.Equal("[Sender] LedPanel_GoldenGoal()", match.Result.Lines.Skip(timeOut + 1).First(l => l.StartsWith("[Room]") || l.StartsWith("[Sender] LedPanel")));
        Assert.Equal(5, scored);
        Assert.Equal(new Dictionary<Team, float> { { Team.Red, 2f }, { Team.Blue, 1f } }, match.Result.Rounds[1].TeamGoals);
        Assert.Equal("[Sender] UpdateScore({1:3, 2:2}, RoundScore)", match.Result.Lines.Last(l => l.StartsWith("[Sender] UpdateScore(")));
        Assert.True(match.Result.GameOver);
        Assert.Equal(2, match.Result.Scores.Values.Distinct().Count(score => score > 3));
    }

    /// <summary>
    /// A Football bot whose defence comes up (its cooldown out, its chance taken) before it has
    /// targeted any ball does not defend a ball it has none of: it plays on and goes for the ball.
    /// </summary>
    [Fact]
    public void FootballBotDefenceBeforeAnyBallIsTargetedWaitsForOne()
    {
        LevelDriver level = LevelDriver.Running("Football", 1, 1);
        FootballAI brain = level.Player(1).GetComponent<FootballAI>();
        Assert.Null(brain.targetBall);
        brain.defenseProbability = 1f;
        SceneKit.Set(brain, "defenseCooldownMeter", 0f);
        level.StepFor(3f);
        Assert.NotNull(brain.targetBall);
    }
}
