using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DralaLio.BallComponent;
using Xunit;

/// <summary>
/// Issue 15, golf: a golf match from the start program's MatchHost (one scripted player, one bot
/// that stands), read from the messages it sends.
/// </summary>
public class GolfTests
{
    private const int GoalHoles = 6;

    /// <summary>
    /// A goal scored during the run: the scorer, and the ball that was falling at that moment
    /// with its owner and last hitter (255 for none).
    /// </summary>
    private struct Goal
    {
        public byte Scorer, Owner, Hitter;
        public int Falling;
    }

    private static readonly Regex GoalLine = new Regex(@"PlayerActionType\((\d+), Goal\)");

    /// <summary>
    /// Seed 33 runs to the end of the first round within the frames: the player scores, the bot
    /// scores with a rainbow ball it owns that the player kicked in, then the player scores again.
    /// The tests read the one run, made the first time one asks, with each goal as it was scored.
    /// </summary>
    private static readonly Lazy<(MatchResult Result, List<Goal> Goals, List<(float Time, string Line)> Holes)> Round = new Lazy<(MatchResult, List<Goal>, List<(float, string)>)>(() =>
    {
        List<Goal> goals = new List<Goal>();
        List<(float, string)> holes = new List<(float, string)>();
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "Golf", Players = 1, Bots = 1, Seed = 33, MaxFrames = 3700 }, line =>
        {
            if (line.StartsWith("[Sender] Hole_B"))
                holes.Add((UnityEngine.Time.time, line));
            Match goal = GoalLine.Match(line);
            if (!goal.Success)
                return;
            List<BallItem> falling = LevelManagerServer.Instance.Balls.Values.Where(b => b.transform.position.y < 0f).ToList();
            BallItem ball = falling.FirstOrDefault();
            goals.Add(new Goal
            {
                Scorer = byte.Parse(goal.Groups[1].Value),
                Falling = falling.Count,
                Owner = ball != null && ball.BallOwner != null ? ball.BallOwner.GetOwner().PlayerId : (byte)255,
                Hitter = ball != null && ball.BallImpactDetection.lastImpact != null ? ball.BallImpactDetection.lastImpact.Id : (byte)255,
            });
        });
        return (result, goals, holes);
    });

    private static int Index(List<string> lines, string text, int from = 0) => lines.FindIndex(from, l => l.Contains(text));

    [Fact]
    public void GoalsOpenCloseAndScoreUntilTheRoundGoal()
    {
        List<string> lines = Round.Value.Result.Lines;
        int running = Index(lines, "[Sender] UpdateState(Running)");
        Assert.True(running > 0);

        // Every goal hole starts blocked; the trap holes (6, 7) are left to their doors.
        List<string> before = lines.Take(running).ToList();
        for (int hole = 0; hole < GoalHoles; hole++)
            Assert.Contains("[Sender] Hole_BlockHole(" + hole + ", true)", before);
        Assert.DoesNotContain(lines, l => l.StartsWith("[Sender] Hole_BlockHole(6") || l.StartsWith("[Sender] Hole_BlockHole(7"));

        // Goals open (unblocked, highlighted, flagged); at most maxActiveGoals (3) at once, and
        // the oldest open goal is the one closed (here by its 10 s lifespan, with a goal opened
        // every 5 s, so two at once); a ball or player falls only into an open goal.
        Regex block = new Regex(@"^\[Sender\] Hole_BlockHole\((\d+), (true|false)\)$");
        Regex fall = new Regex(@"^\[Sender\] Hole_AnimateFall\((\d+), \w+, (\w+)\)$");
        List<int> open = new List<int>();
        int opened = 0, closed = 0, most = 0, scored = 0;
        int end = Index(lines, "[Scene]", running);
        for (int i = running; i < (end < 0 ? lines.Count : end); i++)
        {
            Match m = block.Match(lines[i]);
            if (m.Success && m.Groups[2].Value == "false")
            {
                int hole = int.Parse(m.Groups[1].Value);
                Assert.DoesNotContain(hole, open);
                Assert.Equal("[Sender] Hole_ShowFlag(" + hole + ", true)", lines[i + 1]);
                open.Add(hole);
                opened++;
            }
            else if (m.Success)
            {
                int hole = int.Parse(m.Groups[1].Value);
                Assert.Equal(open[0], hole);
                open.RemoveAt(0);
                closed++;
            }
            most = System.Math.Max(most, open.Count);
            Assert.True(open.Count <= 3);

            Match f = fall.Match(lines[i]);
            if (f.Success && int.Parse(f.Groups[1].Value) < GoalHoles)
            {
                Assert.Contains(int.Parse(f.Groups[1].Value), open);
                Assert.Equal("true", f.Groups[2].Value);
            }
            if (GoalLine.IsMatch(lines[i]))
            {
                scored++;
                Assert.Matches(@"^\[Sender\] Hole_AnimateFall\(\d+, false, true\)$", lines.Skip(i).First(l => fall.IsMatch(l)));
            }
        }
        Assert.Equal(2, most);
        Assert.True(opened >= 5);
        Assert.True(closed >= 2);
        Assert.Equal(3, scored);

        // The trap doors open and close during play.
        int opens = Index(lines, "[Sender] TrapDoor_UpdateState(6, false)", running);
        Assert.True(opens > running);
        Assert.True(Index(lines, "[Sender] TrapDoor_UpdateState(6, true)", opens) > opens);

        // The match ends on the player's second goal (roundMaxScore 2), not on the bot's first.
        int finished = Index(lines, "[Room] Finished");
        List<string> goals = lines.Take(finished).Where(l => GoalLine.IsMatch(l)).ToList();
        Assert.Equal(new[] { "[Sender] PlayerActionType(0, Goal)", "[Sender] PlayerActionType(1, Goal)", "[Sender] PlayerActionType(0, Goal)" }, goals);
        Assert.Contains("[Sender] DralaLioEvent_AddScore(0, 2)", lines.Skip(finished - 3).Take(4));
    }

    /// <summary>
    /// An open goal blinks 1.6 s before its lifespan (10 s) is over, then closes.
    /// </summary>
    [Fact]
    public void AGoalBlinksThenClosesAtTheEndOfItsLifespan()
    {
        List<(float Time, string Line)> holes = Round.Value.Holes;
        int lived = 0;
        for (int i = 0; i < holes.Count; i++)
        {
            Match open = Regex.Match(holes[i].Line, @"Hole_BlockHole\((\d+), false\)");
            int close = open.Success ? holes.FindIndex(i, h => h.Line == "[Sender] Hole_BlockHole(" + open.Groups[1].Value + ", true)") : -1;
            if (close < 0)
                continue;
            (float Time, string Line) blink = holes.Single(h => h.Line == "[Sender] Hole_BlinkHole(" + open.Groups[1].Value + ", 16)" && h.Time > holes[i].Time && h.Time <= holes[close].Time);
            Assert.Equal(8.4f, blink.Time - holes[i].Time, 0.05f);
            Assert.Equal(10f, holes[close].Time - holes[i].Time, 0.05f);
            lived++;
        }
        Assert.True(lived >= 5);
    }

    [Fact]
    public void AGoalGoesToTheBallsOwnerElseToItsLastHitter()
    {
        List<Goal> goals = Round.Value.Goals;

        Assert.Equal(3, goals.Count);
        foreach (Goal goal in goals)
        {
            Assert.Equal(1, goal.Falling);
            Assert.Equal(goal.Owner != 255 ? goal.Owner : goal.Hitter, goal.Scorer);
        }
        // The bot's goal: a rainbow ball it owns, kicked in by the player.
        Assert.Contains(goals, g => g.Owner == 1 && g.Hitter == 0 && g.Scorer == 1);
        // A plain ball: the player who hit it last.
        Assert.Contains(goals, g => g.Owner == 255 && g.Hitter == 0 && g.Scorer == 0);
    }

    [Fact]
    public void TrapHolesTakeBallsAndPlayersAndScoreNothing()
    {
        List<string> lines = Round.Value.Result.Lines;
        List<int> falls = Enumerable.Range(0, lines.Count)
            .Where(i => lines[i].StartsWith("[Sender] Hole_AnimateFall(6,") || lines[i].StartsWith("[Sender] Hole_AnimateFall(7,")).ToList();

        // A ball (no death announced before its fall) and the player both drop into trap holes
        // while their doors are open; no score is given before a trap fall.
        Assert.Contains(falls, i => !lines[i - 1].Contains("PlayerDie"));
        Assert.Contains(falls, i => lines[i - 1].StartsWith("[Sender] DralaLioEvent_PlayerDie(0,"));
        foreach (int i in falls)
        {
            Assert.Matches(@"^\[Sender\] Hole_AnimateFall\([67], false, false\)$", lines[i]);
            Assert.DoesNotContain("AddScore", lines[i - 1]);
            Assert.DoesNotContain("Goal)", lines[i - 2] + lines[i - 3]);
        }
    }
}
