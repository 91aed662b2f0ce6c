using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 15, the tutorial: runs from the start program's MatchHost, the scripted player playing
/// example/Scripts/Tutorial.txt from the first slot; the bots stand.
/// </summary>
public class TutorialTests
{
    private static string Script()
    {
        for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string path = Path.Combine(dir.FullName, "example", "Scripts", "Tutorial.txt");
            if (File.Exists(path))
                return File.ReadAllText(path);
        }
        throw new FileNotFoundException("example/Scripts/Tutorial.txt");
    }

    private static MatchResult Run(int bots, int frames, string script = null, Action<string> print = null) =>
        MatchHost.Run(new MatchOptions { Mode = "Tutorial", Players = 1, Bots = bots, Seed = 1, MaxFrames = frames, InputScript = script ?? Script() }, print ?? (line => { }));

    private static int Index(List<string> lines, string text) => lines.IndexOf("[Sender] " + text);

    [Fact]
    public void RollAndKickAreValidatedThenTheFightRunsToTheEnd()
    {
        MatchResult result = Run(3, 2000);
        List<string> lines = result.Lines;

        // The human's roll, then their kick (the ball into the lane's hole); then every bot is
        // validated without a kick and the fight starts.
        int roll = Index(lines, "ValidateTutoRoll(0)");
        int kick = Index(lines, "ValidateTutoKick(0)");
        int fight = Index(lines, "StartTutoFight()");
        Assert.True(roll > Index(lines, "UpdateState(Running)"));
        Assert.True(kick > roll);
        Assert.Equal(new[] { "ValidateTutoKick(1)", "ValidateTutoKick(2)", "ValidateTutoKick(3)", "StartTutoFight()" },
            lines.Skip(kick + 1).Take(4).Select(l => l.Replace("[Sender] ", "")));
        Assert.Single(lines, l => l.Contains("ValidateTutoRoll"));
        Assert.Equal(4, lines.Count(l => l.Contains("ValidateTutoKick")));

        // The fight: the player knocks each bot into a hole; with no life to spare none comes
        // back, and the tutorial ends when the player is the one left.
        int finished = lines.IndexOf("[Room] Finished");
        foreach (byte bot in new byte[] { 1, 2, 3 })
        {
            int death = lines.FindIndex(l => l.StartsWith("[Sender] DralaLioEvent_PlayerDie(" + bot + ","));
            Assert.InRange(death, fight, finished);
        }
        Assert.Equal(3, lines.Count(l => l.Contains("DralaLioEvent_PlayerDie(")));
        Assert.True(result.GameOver);
        // Its points are the validations: the human's roll and kick, none for the bots.
        Assert.Equal(new Dictionary<byte, int> { { 0, 2 }, { 1, 0 }, { 2, 0 }, { 3, 0 } }, result.Rounds.Single().Points);
        Assert.Equal(1, result.Scores[0]);
    }

    [Fact]
    public void ABallThatFallsWithoutAKickValidatesNoKick()
    {
        // A roll straight into the ball sends it into the hole: the roll counts, the kick does not.
        List<string> lines = Run(1, 1200, "10-30  1,0 roll").Lines;

        Assert.Contains("[Sender] ValidateTutoRoll(0)", lines);
        Assert.Contains("[Sender] Hole_AnimateFall(0, false, false)", lines);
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
        float fight = 0f;
        Run(1, 600, null, line =>
        {
            if (line == "[Sender] StartTutoFight()")
                fight = Time.time;
        });
        Assert.True(fight > 0f);

        int[] Lives(float at)
        {
            Run(1, Mathf.RoundToInt(at / 0.02f));
            return LevelManagerServer.Instance.PlayersMatch.Select(p => p.PlayerStats.lives).ToArray();
        }
        // Both still have their 3 lives just before; just after, both are alive and have none
        // to spare.
        Assert.Equal(new[] { 3, 3 }, Lives(fight + 4.1f));
        Assert.Equal(new[] { 0, 0 }, Lives(fight + 4.3f));
    }
}
