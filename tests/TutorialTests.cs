using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 15, the tutorial: runs from the start program's MatchHost, the scripted player playing
/// the mode's default script from the first slot. The tutorial is Discoball's game mode: its bots
/// play the kick step with the pool brain and the fight with the free-for-all brain, so what they
/// do, and so the seeds below, are those of the game's bots.
/// </summary>
public class TutorialTests
{
    private static MatchResult Run(int bots, int frames, string script = null, Action<string> print = null, int seed = 1, int players = 1) =>
        MatchHost.Run(new MatchOptions { Mode = "Tutorial", Players = players, Bots = bots, Seed = seed, MaxFrames = frames, InputScript = script }, print ?? (line => { }));

    private static int Index(List<string> lines, string text) => lines.IndexOf("[Sender] " + text);

    [Fact]
    public void RollAndKickAreValidatedThenTheFightRunsToTheEnd()
    {
        // Seed 70: the bots roll and one of them (bot 2) kicks another into a hole before the
        // human's kick; the human survives the fight.
        List<(float Time, string Line)> timed = new List<(float, string)>();
        MatchResult result = Run(3, 6000, null, line => timed.Add((Time.time, line)), 70);
        List<string> lines = result.Lines;
        int running = lines.IndexOf("[Room] Running");
        int finished = lines.IndexOf("[Room] Finished");

        // The human's roll, then their kick (a ball they kicked drops in), each validated and
        // scored once; every player not yet validated then is validated without a kick or a point,
        // in id order, and the fight starts.
        int roll = Index(lines, "ValidateTutoRoll(0)");
        int kick = Index(lines, "ValidateTutoKick(0)");
        int fight = Index(lines, "StartTutoFight()");
        Assert.True(roll > running);
        Assert.True(kick > roll);
        Assert.Equal("[Sender] DralaLioEvent_AddScore(0, 2)", lines[kick - 1]);
        Assert.DoesNotContain("PlayerDie(", lines[kick - 2]);
        List<string> round = lines.GetRange(running, finished - running);
        List<byte> validatedBefore = round.Take(kick - running).Where(l => l.StartsWith("[Sender] ValidateTutoKick(")).Select(l => byte.Parse(l.Substring(26, 1))).ToList();
        Assert.Equal(new byte[] { 2 }, validatedBefore);
        Assert.Equal(new[] { "ValidateTutoKick(1)", "ValidateTutoKick(3)", "StartTutoFight()" },
            lines.Skip(kick + 1).Take(3).Select(l => l.Replace("[Sender] ", "")));
        Assert.StartsWith("[Sender] Hole_AnimateFall(", lines[fight + 1]);
        for (byte id = 0; id < 4; id++)
        {
            Assert.Single(round, l => l == "[Sender] ValidateTutoKick(" + id + ")");
            Assert.Single(round, l => l == "[Sender] ValidateTutoRoll(" + id + ")");
        }
        // A bot's own roll or kick is validated as a human's is, with a point.
        foreach (int i in Enumerable.Range(0, round.Count).Where(i => round[i].StartsWith("[Sender] ValidateTutoRoll(")))
            Assert.StartsWith("[Sender] DralaLioEvent_AddScore(" + round[i].Substring(26, 1) + ", ", round[i + 1]);
        foreach (byte bot in validatedBefore)
            Assert.StartsWith("[Sender] DralaLioEvent_AddScore(" + bot + ", ", round[round.IndexOf("[Sender] ValidateTutoKick(" + bot + ")") - 1]);

        // The fight: 4.2 s after it starts nobody has a life to spare (the dead get one back), so
        // from then on each player dies at most once, and the tutorial ends when one is left.
        float swap = timed.First(t => t.Line == "[Sender] StartTutoFight()").Time + 4.2f;
        float end = timed.First(t => t.Line == "[Room] Finished").Time;
        List<string> deaths = timed.Where(t => t.Time > swap && t.Time <= end && t.Line.StartsWith("[Sender] DralaLioEvent_PlayerDie("))
            .Select(t => t.Line.Substring(33, 1)).ToList();
        Assert.Equal(new[] { "1", "2", "3" }, deaths.OrderBy(d => d));
        Assert.True(result.GameOver);
        // Its points are the validations scored: the human's roll and kick, the bots' own rolls,
        // and bot 2's kick.
        Assert.Equal(new Dictionary<byte, int> { { 0, 2 }, { 1, 1 }, { 2, 2 }, { 3, 1 } }, result.Rounds.First().Points);
    }

    [Fact]
    public void ABallThatFallsWithoutAKickValidatesNoKick()
    {
        // A roll straight into the ball sends it into the hole: the roll counts, the kick does not.
        // Two scripted players roll in their lanes (a bot would kick).
        List<string> lines = Run(0, 1200, "10-30  1,0 roll", players: 2).Lines;

        Assert.Contains("[Sender] ValidateTutoRoll(0)", lines);
        Assert.Contains("[Sender] ValidateTutoRoll(1)", lines);
        Assert.Contains("[Sender] Hole_AnimateFall(0, false, true)", lines);
        Assert.Contains("[Sender] Hole_AnimateFall(1, false, true)", lines);
        Assert.DoesNotContain(lines, l => l.Contains("ValidateTutoKick") || l.Contains("StartTutoFight"));
    }

    [Fact]
    public void OnlyTheFilledSlotsGetTheirBall()
    {
        List<float> lanes = null;
        Run(1, 420, null, line =>
        {
            if (line == "[Sender] UpdateState(Running)")
                lanes = LevelManagerServer.Instance.Balls.Values.Select(b => b.transform.position.z).OrderBy(z => z).ToList();
        });

        Assert.Equal(new[] { Tutorial.Lanes[0], Tutorial.Lanes[1] }, lanes);
    }

    [Fact]
    public void LivesAreSwappedFourPointTwoSecondsAfterTheFightStarts()
    {
        // Seed 87: the human's kick sends the bot into a hole, which validates it and starts the
        // fight; the bot comes back and falls again, and is dead when the lives are swapped.
        float fight = 0f;
        Run(1, 1200, null, line =>
        {
            if (line == "[Sender] StartTutoFight()")
                fight = Time.time;
        }, 87);
        Assert.True(fight > 0f);

        (int[] Lives, bool[] Alive) At(float at)
        {
            Run(1, Mathf.RoundToInt(at / 0.02f), null, null, 87);
            List<PlayerMatch> players = LevelManagerServer.Instance.PlayersMatch;
            return (players.Select(p => p.PlayerStats.lives).ToArray(), players.Select(p => p.IsAlive).ToArray());
        }
        // Just before, the human has all 9 lives and the dead bot 7; just after, the living human
        // has none to spare and the dead bot one.
        var before = At(fight + 4.1f);
        Assert.Equal(new[] { 9, 7 }, before.Lives);
        Assert.Equal(new[] { true, false }, before.Alive);
        var after = At(fight + 4.3f);
        Assert.Equal(new[] { 0, 1 }, after.Lives);
        Assert.Equal(new[] { true, false }, after.Alive);
    }
}
