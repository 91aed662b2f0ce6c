using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 20: the highlight detectors the free-for-all lists, run on the actions its players
/// record as they kill and die in its holes, and the achievement counts of a whole match.
/// </summary>
public class ActionTests
{
    // The start program's Ffa floor (20 x 14): holes of half-size 1.2 in the corners (x = ±8.8,
    // z = ±5.8) and halfway along the long sides (x = 0). Each lane is a start and the hole the
    // kick sends the player into, clear of the spawns and the balls.
    private static readonly (Vector3 From, Vector3 Hole) NorthWest = (new Vector3(-6.5f, 0.5f, 5.8f), new Vector3(-8.8f, 0.5f, 5.8f));
    private static readonly (Vector3 From, Vector3 Hole) SouthWest = (new Vector3(-6.5f, 0.5f, -5.8f), new Vector3(-8.8f, 0.5f, -5.8f));
    private static readonly (Vector3 From, Vector3 Hole) NorthEast = (new Vector3(6.5f, 0.5f, 5.8f), new Vector3(8.8f, 0.5f, 5.8f));
    // Across the floor from the south-west quarter to the north-west hole: about 11 m.
    private static readonly (Vector3 From, Vector3 Hole) Across = (new Vector3(-3f, 0.5f, -3.5f), new Vector3(-8.8f, 0.5f, 5.8f));

    // Where each player stands aside between kills, off the lanes and the spawn points (a spawn
    // point with a body within 1.5 m is not free for a respawn).
    private static readonly Vector3[] Parking =
    {
        new Vector3(2.5f, 0.5f, 4f), new Vector3(-2.5f, 0.5f, 4f), new Vector3(2.5f, 0.5f, -4f), new Vector3(4f, 0.5f, -4.5f),
    };

    /// <summary>
    /// The killer kicks the victim from the lane's start toward its hole, as PlayerKick.Shoot
    /// does (the victim's new tier, then GetKicked), once both are in play and the victim's
    /// respawn shield is off; then the frames run until the victim has died. Returns the
    /// highlights sent meanwhile.
    /// </summary>
    private static List<string> Kill(LevelDriver level, byte killer, byte victim, (Vector3 From, Vector3 Hole) lane)
    {
        PlayerItem by = level.Player(killer), target = level.Player(victim);
        for (int i = 0; i < 1000 && !(Ready(by) && Ready(target)); i++)
        {
            StandAside(level);
            level.Step();
        }
        Assert.True(Ready(by) && Ready(target));

        int from = level.Sent.Count;
        StandAside(level);
        target.transform.position = lane.From;
        Vector3 aim = lane.Hole - lane.From;
        LevelDriver.Shoot(target, by, new Vector2(aim.x, aim.z));
        for (int i = 0; i < 300 && target.Player.IsAlive; i++)
            level.Step();
        List<string> sent = level.Lines.Skip(from).ToList();
        Assert.Contains("[Sender] DralaLioEvent_PlayerDie(" + victim + ", " + killer + ")", sent);
        return sent.Where(l => l.StartsWith("[Sender] ActionEventData(")).ToList();
    }

    /// <summary>
    /// Every player in play steps to his parking place, leaving the spawn points to the balls
    /// and to the players who respawn.
    /// </summary>
    private static void StandAside(LevelDriver level)
    {
        foreach (PlayerItem player in level.Server.PlayersItem)
            if (Ready(player))
                player.transform.position = Parking[player.Id];
    }

    private static bool Ready(PlayerItem player) =>
        player.Player.IsAlive && player.gameObject.activeSelf && !player.GetPlayerEffectManager().IsInvincible();

    [Fact]
    public void KillsCloseTogetherMakeADoubleThenATripleKillUnlessTooLateOrTheKillerDiedBetween()
    {
        LevelDriver level = LevelDriver.Running("Ffa", 4);

        Assert.Empty(Kill(level, 0, 1, NorthWest));
        // The killer dies: his streak ends, and his next kill, within 10 s of the first, starts a
        // new one.
        Kill(level, 3, 0, SouthWest);
        Assert.Empty(Kill(level, 0, 2, NorthEast));
        // Over 10 s after it: the streak starts again at this kill; two more close behind make a
        // double, then a triple kill.
        level.StepFor(10.5f);
        Assert.Empty(Kill(level, 0, 1, NorthWest));
        Assert.Equal(new[] { "[Sender] ActionEventData(0, DoubleKill)" }, Kill(level, 0, 2, SouthWest));
        Assert.Equal(new[] { "[Sender] ActionEventData(0, TripleKill)" }, Kill(level, 0, 3, NorthEast));

        // Each kill and death was sent to the clients under the recorder's name.
        Assert.Equal(5, level.Lines.Count(l => l == "[Sender] PlayerActionType(0, Kill)"));
        Assert.Single(level.Lines, "[Sender] PlayerActionType(0, Death)");
    }

    [Fact]
    public void AKillWhoseVictimWentFarIsALongShot()
    {
        LevelDriver level = LevelDriver.Running("Ffa", 2);

        // 3 m from the kick to the hole; then 11 m.
        Assert.DoesNotContain("[Sender] ActionEventData(0, LongShot)", Kill(level, 0, 1, NorthWest));
        Assert.Contains("[Sender] ActionEventData(0, LongShot)", Kill(level, 0, 1, Across));
    }

    [Fact]
    public void KillingYourLastKillerSoonAfterIsRevengeOnce()
    {
        LevelDriver level = LevelDriver.Running("Ffa", 4);

        const string revenge = "[Sender] ActionEventData(0, REVENGE)";
        Kill(level, 1, 0, NorthWest);
        // Another player than his killer: no revenge; the killer himself: revenge, even with that
        // other kill between.
        Assert.DoesNotContain(revenge, Kill(level, 0, 2, SouthWest));
        Assert.Contains(revenge, Kill(level, 0, 1, NorthEast));
        // Revenge is taken: killing him again is not another.
        Assert.DoesNotContain(revenge, Kill(level, 0, 1, NorthWest));

        // Over 15 s after the death: too late.
        Kill(level, 2, 3, SouthWest);
        level.StepFor(15.5f);
        Assert.DoesNotContain("[Sender] ActionEventData(3, REVENGE)", Kill(level, 3, 2, NorthEast));
    }

    [Fact]
    public void AKillThatBouncedOffAWallIntoTheHoleIsABasketRebound()
    {
        LevelDriver level = LevelDriver.Running("Ffa", 2);

        Assert.DoesNotContain("[Sender] ActionEventData(0, BASKET_REBOUND)", Kill(level, 0, 1, NorthWest));

        // A wall across the middle (z from 1 to 2): kicked south from z = 3.5, the victim comes
        // back north off it into the hole halfway along the north side, 3.9 m from the wall hit.
        SceneKit.Wall(new Vector3(0f, 1f, 1.5f), new Vector3(3f, 2f, 1f));
        List<string> sent = Kill(level, 0, 1, (new Vector3(0f, 0.5f, 3.5f), new Vector3(0f, 0.5f, 0f)));
        Assert.Contains(level.Lines, l => l.StartsWith("[Sender] WallCollisionEvent(1, true"));
        Assert.Contains("[Sender] ActionEventData(0, BASKET_REBOUND)", sent);
    }

    [Fact]
    public void AchievementCountsAreTheGamesIncrementCalls()
    {
        // The short free-for-all of MatchTests (one scripted player and one bot, seed 3, to 2).
        MatchResult result = MatchTests.ShortFfa.Value;

        // Every Ffa death is a fall into a hole (none of them a trap), each one counted.
        int deaths = result.Lines.Count(l => l.StartsWith("[Sender] PlayerActionType(") && l.EndsWith(", Death)"));
        Assert.True(deaths > 0);
        Assert.Equal(new Dictionary<string, int> { { "PlayerKilledInHole", deaths } }, result.Achievements);
        Assert.Equal("Achievements: PlayerKilledInHole " + deaths, result.Lines.Last());
    }
}
