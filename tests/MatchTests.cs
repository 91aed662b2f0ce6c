using System;
using System.Collections.Generic;
using System.Linq;
using DralaLio.PlayerComponents;
using Xunit;

/// <summary>
/// Issue 8: a short free-for-all from Start to game over through the start program's MatchHost.
/// </summary>
[Collection("Engine")]
public class MatchTests
{
    /// <summary>
    /// The short free-for-all (one scripted player and one bot, seed 3, to a score of 2), run the
    /// first time one asks: this test and ActionTests' achievement counts read it.
    /// </summary>
    internal static readonly Lazy<MatchResult> ShortFfa = new Lazy<MatchResult>(() =>
        MatchHost.Run(new MatchOptions { Mode = "Ffa", Players = 1, Bots = 1, Seed = 3, MaxScore = 2 }, line => { }));

    [Fact]
    public void FfaRunsToGameOverAndScoresFollowTheKills()
    {
        MatchResult result = ShortFfa.Value;

        Assert.True(result.GameOver);
        Assert.Equal(new[]
        {
            "Initialisation", "PostCard", "CanFlipPostCard", "PostCardFlipped", "CanSkipFlipedPostCard",
            "GameControlsDescription", "CanSkipGameControlsDescription", "RevealPlayers", "Countdown", "Running",
            "Finished", "RevealScoreBoard", "ShowScore", "NextRound", "NonRandomMatch", "Initialisation",
        }, result.States.Take(16));
        Assert.Equal(new[] { "ShowScore", "NextRound", "GameOver" }, result.States.Skip(result.States.Count - 3));
        Assert.DoesNotContain("TieBreaker", result.States);
        Assert.Equal(result.States.Count(s => s == "ShowScore"), result.Rounds.Count);

        // Counted scoring: a round's points are its kills; the game's score is their sum, capped
        // at the max score, and the first in the final order reached it.
        Assert.True(result.Rounds.Sum(r => r.Kills.Values.Sum()) > 0);
        foreach (MatchResult.Round round in result.Rounds)
            Assert.Equal(round.Kills, round.Points);
        foreach (byte id in new byte[] { 0, 1 })
            Assert.Equal(Math.Min(2, result.Rounds.Sum(r => r.Kills[id])), result.Scores[id]);
        Assert.Equal(2, result.Scores[result.FinalOrder[0]]);

        // Both bodies moved, rolled and kicked: the scripted player (0) and the bot (1).
        foreach (byte id in new byte[] { 0, 1 })
        {
            Assert.True(result.Activity[id].Moved > 10f);
            Assert.True(result.Activity[id].Rolls > 0);
            Assert.True(result.Activity[id].Kicks > 0);
        }
    }

    /// <summary>
    /// A free-for-all bot at its kick spot whose target dies (two scripted players and the bot)
    /// takes the other player, and its kick spot goes behind him (FfaAI.SetNewTargetFFA).
    /// </summary>
    [Fact]
    public void FfaBotWhoseTargetDiesAtItsKickSpotTakesTheOtherAndAKickSpotBehindHim()
    {
        LevelDriver level = LevelDriver.Running("Ffa", 2, 1);
        PlayerItem first = level.Player(0), second = level.Player(1), bot = level.Player(2);
        FfaAI brain = bot.GetComponent<FfaAI>();
        brain.targetPlayer = first;
        brain.targetPos = bot.transform.position;
        level.Server.ProcessPlayerKilled(first, killReason.Knockback, second);
        Assert.Equal(TargetType.Player, brain.SetNewTargetFFA());
        Assert.Same(second, brain.targetPlayer);
        Assert.InRange(LevelDriver.Flat(brain.targetPos - second.transform.position), 1.7f, 1.8f);
    }
}
