using System;
using System.Collections.Generic;
using System.Linq;
using DralaLio.BallComponent;
using UnityEngine;
using UnityEngine.PlayerLoop;
using Xunit;

/// <summary>
/// Drives a free-for-all level of the start program frame by frame, the way its clients do (two
/// scripted players, no bots), so a test can act on the level's objects once play runs.
/// </summary>
internal class LevelDriver : ILogHandler
{
    public readonly List<string> Sent = new List<string>();
    public LevelManagerServer Level => LevelManagerServer.Instance;
    public PlayerItem Player(byte id) => Level.Players[id].PlayerItem;
    private uint nextTick;

    public static LevelDriver Running(int seed = 1)
    {
        MatchHost.Run(new MatchOptions { Mode = "Ffa", Players = 2, Bots = 0, Seed = seed, MaxFrames = 1 }, line => { });
        LevelDriver driver = new LevelDriver();
        Debug.unityLogger.logHandler = driver;
        for (int i = 0; i < 2000 && driver.Level.State.Value != GameState.Running; i++)
            driver.Step();
        Assert.Equal(GameState.Running, driver.Level.State.Value);
        return driver;
    }

    /// <summary>
    /// Sends every client's input up to the level's tick, then steps one frame. In a room state
    /// that waits for a press, the players press; otherwise input(tick, player) is sent, null for
    /// no input at all.
    /// </summary>
    public void Step(Func<uint, byte, TickInput?> input = null)
    {
        GameState state = Level.State.Value;
        bool press = state == GameState.CanFlipPostCard || state == GameState.CanSkipFlipPostCard || state == GameState.CanSkipGameControlsDescription;
        for (; nextTick <= Level.TickId; nextTick++)
        {
            for (byte id = 0; id < 2; id++)
            {
                TickInput? sent = press ? new TickInput { Roll = true, RollDown = true } : input == null ? default(TickInput) : input(nextTick, id);
                if (sent.HasValue)
                    Level.SendInputs(nextTick, id, sent.Value, Level.ProcessedTickId);
            }
        }
        EngineLoop.Step();
    }

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
        Sent.Add(string.Format(format, args));
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
        throw exception;
    }
}

/// <summary>
/// Issues 4-7: the input buffer the tick loop consumes, a player's roll, a ball's speed tiers,
/// and the contacts that bounce a ball off a wall and drop it into a hole.
/// </summary>
public class CoreTests
{
    [Fact]
    public void TickLoopWaitsForEveryPlayersInputAndConsumesItInOrder()
    {
        LevelDriver driver = LevelDriver.Running();
        LevelManagerServer level = driver.Level;
        uint start = level.ProcessedTickId;

        // Player 1 sends nothing: the world stops, player 0's inputs wait in its buffer.
        for (int i = 0; i < 5; i++)
            driver.Step((tick, id) => id == 0 ? new TickInput { MoveX = tick } : (TickInput?)null);
        Assert.Equal(start, level.ProcessedTickId);
        Assert.True(level.Players[0].Inputs.Count >= 5);

        // Player 1's late inputs, one of them sent twice: the later copy counts.
        for (uint tick = start; tick <= level.TickId; tick++)
            level.SendInputs(tick, 1, new TickInput { MoveY = -1 }, start);
        uint last = level.TickId;
        level.SendInputs(last, 1, new TickInput { MoveY = 1 }, start);
        driver.Step((tick, id) => new TickInput { MoveX = tick });

        Assert.True(level.ProcessedTickId > last);
        Assert.DoesNotContain(level.Players[1].Inputs.Keys, t => t <= last);
        Assert.Equal(level.ProcessedTickId - 1, (uint)level.Players[0].ThisTickInput.MoveX);
    }

    [Fact]
    public void RollPressedThenReleasedTakesAPlayerThroughQueueToDash()
    {
        LevelDriver driver = LevelDriver.Running();
        PlayerItem player = driver.Player(0);
        uint from = driver.Level.TickId + 2;
        List<PlayerState> states = new List<PlayerState> { player.CurrentState() };
        Vector3 before = player.transform.position;

        // Hold roll for 30 ticks, stick to the right, then let go.
        for (int i = 0; i < 60; i++)
        {
            driver.Step((tick, id) =>
            {
                if (id != 0 || tick < from) return default(TickInput);
                int t = (int)(tick - from);
                return new TickInput { Move = new Vector2(1f, 0f), MoveX = 1, RollDown = t == 0, Roll = t < 30, RollUp = t == 30 };
            });
            if (states[states.Count - 1] != player.CurrentState())
                states.Add(player.CurrentState());
        }

        Assert.Equal(new[] { PlayerState.Standing, PlayerState.Queue, PlayerState.Dash }, states.Take(3));
        Assert.NotEqual(SpeedState.Neutral, player.BallSpeedState.GetSpeedState());
        Assert.True(player.transform.position.x - before.x > 1f);
    }

    [Fact]
    public void BallTierUpgradesThenDecaysBackToNeutral()
    {
        LevelDriver driver = LevelDriver.Running();
        for (int i = 0; i < 100 && driver.Level.Balls.Count == 0; i++)
            driver.Step();
        driver.Step();
        BallItem ball = driver.Level.Balls.Values.First();
        GamePhysicData physics = GameType.Instance.gamePhysicData;

        ball.BallSpeedState.UpgradeSpeedState();
        ball.BallSpeedState.UpgradeSpeedState();
        Assert.Equal(SpeedState.High, ball.BallSpeedState.GetSpeedState());
        Assert.Equal(physics.highVelocity, ball.BallSpeedState.currentSpeed);

        List<SpeedState> seen = new List<SpeedState> { SpeedState.High };
        for (int i = 0; i < 3000 && ball.BallSpeedState.GetSpeedState() != SpeedState.Neutral; i++)
        {
            driver.Step();
            if (seen[seen.Count - 1] != ball.BallSpeedState.GetSpeedState())
                seen.Add(ball.BallSpeedState.GetSpeedState());
        }
        Assert.Equal(new[] { SpeedState.High, SpeedState.Regular, SpeedState.Neutral }, seen);
        Assert.Equal(0, ball.BallSpeedState.priority);
    }

    [Fact]
    public void BallBouncesOffAWallAndFallsIntoAHole()
    {
        LevelDriver driver = LevelDriver.Running();
        for (int i = 0; i < 100 && driver.Level.Balls.Count == 0; i++)
            driver.Step();
        driver.Step();
        BallItem ball = driver.Level.Balls.Values.First();

        // East wall of the 20 m floor: the ball comes back toward the middle.
        ball.transform.position = new Vector3(6f, 0.5f, 0f);
        ball.BallSpeedState.UpgradeSpeedState();
        ball.ItemController.SetTheoreticalVelocity(Vector3.right);
        float maxX = 0f;
        for (int i = 0; i < 40; i++)
        {
            driver.Step();
            maxX = Mathf.Max(maxX, ball.transform.position.x);
        }
        Assert.Contains(driver.Sent, l => l.StartsWith("[Sender] WallCollisionEvent(" + ball.Id + ", false"));
        Assert.True(maxX < 10f);
        Assert.True(ball.ItemController.GetCurrentVelocity().x < 0f);
        Assert.True(ball.transform.position.x < maxX - 1f);

        // The hole halfway along the north side takes it.
        byte id = ball.Id;
        ball.transform.position = new Vector3(0f, 0.5f, 3f);
        ball.ItemController.SetTheoreticalVelocity(Vector3.forward);
        for (int i = 0; i < 150 && driver.Level.Balls.ContainsKey(id); i++)
            driver.Step();
        Assert.Contains(driver.Sent, l => l.StartsWith("[Sender] Hole_AnimateFall("));
        Assert.False(driver.Level.Balls.TryGetValue(id, out BallItem still) && still == ball);
    }
}
