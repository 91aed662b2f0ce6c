using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DralaLio.BallComponent;
using DralaLio.Modifiers;
using DralaLio.PlayerComponents;
using DralaLio.Props;
using DralaLio.SpecialRules;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 14: Jinx (hot potato) through the start program's MatchHost and the Jinx mode: the
/// ghost, the strikes and the finish order; the potato passing on the holder's kick, stun or hot
/// ball; the bots' brain.
/// </summary>
public class JinxTests
{
    private static byte Id(string line) => byte.Parse(Regex.Match(line, @"\((\d+)").Groups[1].Value);

    [Fact]
    public void GhostHandsThePotatoStrikesTheHoldersInTurnAndTheLastSurvivorWins()
    {
        // Three players to a score of 1: the first match's finish order leaves two tied at 1,
        // and they play a tie breaker of their own two bodies.
        Vector3? ghostAt = null;
        byte? holder = null;
        byte? dead = null;
        var strikes = new List<(byte Struck, byte Holder)>();
        var deaths = new List<byte>();
        var chases = new List<(byte Target, byte Closest)>();
        var timers = new List<string>();
        int passes = 0;
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "Jinx", Players = 1, Bots = 2, Seed = 0, MaxScore = 1, MaxFrames = 8000 }, line =>
        {
            if (line == "[Room] TieBreaker")
                timers.Add("|");
            if (line.StartsWith("[Sender] HotPotato_StartNewStrikeTimer("))
                timers.Add(line.Substring(line.IndexOf('(')));
            if (line.StartsWith("[Sender] HotPotato_AddModifier("))
                holder = Id(line);
            if (line.StartsWith("[Sender] HotPotato_RemoveModifier("))
                passes++;
            if (line.StartsWith("[Sender] HotPotato_StrikeAndDelayDeath("))
            {
                strikes.Add((Id(line), holder ?? byte.MaxValue));
                holder = null;
            }
            if (line.StartsWith("[Sender] DralaLioEvent_PlayerDie("))
            {
                dead = Id(line);
                deaths.Add(dead.Value);
            }
            if (line.StartsWith("[Sender] HotPotato_ShowGhost("))
            {
                ghostAt ??= UnityEngine.Object.FindObjectOfType<JinxGhostServer>().transform.position;
                if (dead.HasValue)
                {
                    // The ghost starts again from the body, toward the closest survivor.
                    LevelManagerServer level = LevelManagerServer.Instance;
                    Vector3 body = level.PlayersItem.First(p => p.Id == dead.Value).transform.position;
                    byte closest = level.GetAlivePlayers().OrderBy(p => (p.transform.position - body).sqrMagnitude).First().Id;
                    chases.Add((Id(line), closest));
                    dead = null;
                }
            }
            if (line.StartsWith("[Scene]"))
                dead = null;
        });

        Assert.DoesNotContain(result.Lines, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        Assert.True(result.GameOver);
        Assert.Equal(Jinx.GhostSpawn, ghostAt);

        // Two strikes for three players (rows 16, 14 s), one for the tie breaker's two.
        Assert.Equal(new[] { "(16)", "(14)", "|", "(16)" }, timers);
        Assert.True(passes > 0);
        Assert.Equal(3, strikes.Count);
        foreach (var strike in strikes)
            Assert.Equal(strike.Holder, strike.Struck);
        Assert.Equal(strikes.Select(s => s.Struck), deaths);
        Assert.Single(chases);
        Assert.Equal(chases[0].Closest, chases[0].Target);

        // The finish order is the round's points: first struck 0, second 1, the survivor 2.
        MatchResult.Round first = result.Rounds[0];
        byte survivor = new byte[] { 0, 1, 2 }.Except(deaths.Take(2)).Single();
        Assert.Equal(0, first.Points[deaths[0]]);
        Assert.Equal(1, first.Points[deaths[1]]);
        Assert.Equal(2, first.Points[survivor]);
        Assert.Contains("[Sender] DralaLioEvent_ShowWinnerScreen([" + survivor + "])", result.Lines);

        // The tie breaker is between the two who reached 1; its survivor wins the game.
        Assert.Contains("TieBreaker", result.States);
        byte winner = new[] { deaths[1], survivor }.Except(new[] { deaths[2] }).Single();
        Assert.Equal(winner, result.FinalOrder[0]);
        Assert.Equal(deaths[2], result.FinalOrder[1]);
    }

    [Fact]
    public void ThePotatoPassesOnTheHoldersKickStunOrHotBallAndHisKicksAndReleasesGainATier()
    {
        using LevelDriver live = Potato(0);
        HotPotatoSpecialRules rules = Rules(live);
        PlayerItem a = rules.currentHolder;
        PlayerItem b = live.Server.PlayersItem.First(p => p != a);
        PlayerItem c = live.Server.PlayersItem.Last(p => p != a);
        BallItem ball = live.Server.Balls.Values.First();

        Assert.Contains(rules.hotPotatoModifier, a.GetPlayerModifierManager().currentBallModifiers);
        Assert.True(a.GetComponentInChildren<HotPotatoPlayerModifier>().modifierEnabled);

        // The holder's release and kick raise a tier.
        SpeedState before = a.BallSpeedState.GetSpeedState();
        a.GetPlayerModifierManager().InvokeOnQueuRelease(a);
        Assert.Equal(before + 1, a.BallSpeedState.GetSpeedState());
        before = ball.BallSpeedState.GetSpeedState();
        a.GetPlayerModifierManager().InvokeAfterKick(ball);
        Assert.Equal(before + 1, ball.BallSpeedState.GetSpeedState());

        // Kicking a player hands him the potato; the old holder's kicks no longer raise a tier.
        a.GetPlayerModifierManager().InvokeOnKickPlayer(b);
        Assert.Same(b, rules.currentHolder);
        Assert.Same(b, rules.GetHotPotato());
        Assert.DoesNotContain(rules.hotPotatoModifier, a.GetPlayerModifierManager().currentBallModifiers);
        Assert.False(a.GetComponentInChildren<HotPotatoPlayerModifier>().modifierEnabled);
        Assert.Equal(new[] { "[Sender] HotPotato_RemoveModifier(" + a.Id + ")", "[Sender] HotPotato_AddModifier(" + b.Id + ")" },
            live.Lines.Where(l => l.StartsWith("[Sender] HotPotato_")).TakeLast(2));
        before = ball.BallSpeedState.GetSpeedState();
        a.GetPlayerModifierManager().InvokeAfterKick(ball);
        Assert.Equal(before, ball.BallSpeedState.GetSpeedState());

        // Stunning a player hands it on too (the new holder's script hooks itself up on the
        // next frame).
        live.Step();
        b.GetPlayerModifierManager().InvokeOnStunPlayer(c);
        Assert.Same(c, rules.currentHolder);
        live.Step();

        // A ball the holder kicks takes the potato (it is no longer neutral) and hands it to
        // the player it hits; every ball then falls back to neutral.
        ball.BallModifierController.AddModifier(c.GetPlayerModifierManager().GetModifiersToAddToBall(), c);
        c.GetPlayerModifierManager().InvokeAfterKick(ball);
        Assert.Equal(new[] { BallModifierType.HotPotato }, ball.BallModifierController.currentModifiers);
        Assert.False(ball.BallModifierController.IsOnlyNeutral());
        live.Step();
        ball.BallModifierController.InvokeOnImpactWithPlayer(a);
        Assert.Same(a, rules.currentHolder);
        Assert.Equal(new[] { BallModifierType.None }, ball.BallModifierController.currentModifiers);
        Assert.False(ball.GetComponentInChildren<HotPotatoModifier>().modifierEnabled);
        Assert.Empty(live.Errors);
    }

    [Fact]
    public void GhostWhosePathEndsOffItsRootStillReachesItsTarget()
    {
        // Three idle players; the path comes down a metre to the side of where it rose.
        using LevelDriver live = LevelDriver.Running("Jinx", 3, 0, 0);
        JinxGhostServer ghost = UnityEngine.Object.FindObjectOfType<JinxGhostServer>();
        ghost.spawnAnimationPath.points[ghost.spawnAnimationPath.points.Count - 1] = new Vector3(1f, 0f, 0f);
        HotPotatoSpecialRules rules = Rules(live);
        Assert.True(live.StepUntil(() => rules.currentHolder != null, 400));
        Assert.Same(ghost.target, rules.currentHolder);
    }

    [Fact]
    public void CursedBotChasesAnotherPlayerAndTheOthersTargetTheCursedOne()
    {
        using LevelDriver live = Potato(0);
        HotPotatoSpecialRules rules = Rules(live);
        PlayerItem cursed = live.Server.PlayersItem.First(p => p.isBot && p != rules.currentHolder);
        rules.currentHolder.GetPlayerModifierManager().InvokeOnKickPlayer(cursed);
        Assert.Same(cursed, rules.currentHolder);
        PlayerItem other = live.Server.PlayersItem.First(p => p.isBot && p != cursed);
        live.Steps(6);

        JinxAI cursedBrain = cursed.GetComponent<JinxAI>();
        JinxAI otherBrain = other.GetComponent<JinxAI>();
        Assert.Equal(BotJinxState.Jinxed, Field<BotJinxState>(cursedBrain, "botJinxState"));
        Assert.Equal(BotJinxState.Other, Field<BotJinxState>(otherBrain, "botJinxState"));
        PlayerItem chased = cursedBrain.SelectBestPlayer(null);
        Assert.NotNull(chased);
        Assert.NotSame(cursed, chased);
        Assert.Same(cursed, otherBrain.SelectBestPlayer(null));

        // A ball spawning gives the bots a new heading at once, somewhere on the stage.
        Vector3 away = new Vector3(100f, 0.5f, 100f);
        otherBrain.targetPos = away;
        DralaLioEvent.Trigger(DralaLioEventTypes.BALLSPAWNED);
        Assert.NotEqual(away, otherBrain.targetPos);
        Assert.InRange(otherBrain.targetPos.x, -9f, 9f);
        Assert.InRange(otherBrain.targetPos.z, -6f, 6f);

        // Going for a ball before it has chased anyone: it picks a player to shoot the ball at.
        BallItem ball = live.Server.Balls.Values.First();
        SceneKit.Set(cursedBrain, "randomStartDelay", 0f);
        SceneKit.Set(cursedBrain, "strategy", Strategy.PinkBall);
        SceneKit.Set(cursedBrain, "targetPinkBall", ball);
        cursedBrain.targetPlayer = null;
        cursedBrain.Tick(false);
        Assert.NotNull(cursedBrain.targetPlayer);
        Assert.NotSame(cursed, cursedBrain.targetPlayer);
        Assert.Empty(live.Errors);
    }

    [Fact]
    public void CursedBotWithNobodyElseGroundedRoamsAndDropsThePinkBall()
    {
        using LevelDriver live = Potato(0);
        HotPotatoSpecialRules rules = Rules(live);
        PlayerItem cursed = live.Server.PlayersItem.First(p => p.isBot && p != rules.currentHolder);
        rules.currentHolder.GetPlayerModifierManager().InvokeOnKickPlayer(cursed);
        live.Steps(6);
        // Everyone else in the air, as after a kick.
        foreach (PlayerItem p in live.Server.PlayersItem.Where(p => p != cursed))
            p.transform.position += Vector3.up * 4f;
        live.Step();
        Assert.DoesNotContain(live.Server.PlayersItem, p => p != cursed && p.ItemController.Grounded);

        // Nobody to chase: it heads for a point on the stage.
        JinxAI brain = cursed.GetComponent<JinxAI>();
        SceneKit.Set(brain, "randomStartDelay", 0f);
        SceneKit.Set(brain, "strategy", Strategy.Attack);
        brain.targetPlayer = null;
        brain.Tick(false);
        Assert.Null(brain.targetPlayer);
        Assert.InRange(brain.targetPos.x, -9f, 9f);

        // Nobody to shoot a pink ball at: it goes back to attack.
        SceneKit.Set(brain, "strategy", Strategy.PinkBall);
        SceneKit.Set(brain, "targetPinkBall", live.Server.Balls.Values.First());
        brain.Tick(false);
        Assert.Equal(Strategy.Attack, Field<Strategy>(brain, "strategy"));
        Assert.Empty(live.Errors);
    }

    private static T Field<T>(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            var field = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            if (field != null)
                return (T)field.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }

    private static HotPotatoSpecialRules Rules(LevelDriver live) =>
        (HotPotatoSpecialRules)live.Server.SpecialRulesManager.GetDataFromType(typeof(HotPotatoSpecialRules));

    /// <summary>
    /// A Jinx level of one scripted player (idle) and two bots, running and stepped until the
    /// ghost has handed out the potato; disposed, it is torn down so the next test starts clean.
    /// </summary>
    private static LevelDriver Potato(int seed)
    {
        LevelDriver live = LevelDriver.Running("Jinx", 1, 2, seed);
        HotPotatoSpecialRules rules = Rules(live);
        live.StepUntil(() => rules.currentHolder != null, 400);
        Assert.NotNull(rules.currentHolder);
        // The holder's modifier script starts (and hooks itself up) on the next frame.
        live.Step();
        return live;
    }
}
