using System.Collections.Generic;
using System.Linq;
using DralaLio.BallComponent;
using UnityEngine;
using Xunit;

/// <summary>
/// Issues 4-7: the input buffer the tick loop consumes, a player's roll and kick, a ball's speed
/// tiers, and the contacts that bounce a ball off a wall and drop it into a hole.
/// </summary>
public class CoreTests
{
    /// <summary>
    /// The first ball on the floor, a frame after it came.
    /// </summary>
    private static BallItem FirstBall(LevelDriver driver)
    {
        driver.StepUntil(() => driver.Server.Balls.Count > 0, 100);
        driver.Step();
        return driver.Server.Balls.Values.First();
    }

    [Fact]
    public void TickLoopWaitsForEveryPlayersInputAndConsumesItInOrder()
    {
        LevelDriver driver = LevelDriver.Running("Ffa");
        LevelManagerServer level = driver.Server;
        uint start = level.ProcessedTickId;

        // Player 1 sends nothing: the world stops, player 0's inputs wait in its buffer.
        for (int i = 0; i < 5; i++)
            driver.StepSending((tick, id) => id == 0 ? new TickInput { MoveX = tick } : (TickInput?)null);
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
        LevelDriver driver = LevelDriver.Running("Ffa");
        PlayerItem player = driver.Player(0);
        uint from = driver.Server.TickId + 2;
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
    public void ARollPressedAndReleasedOnOneTickDashesAlongTheStick()
    {
        LevelDriver driver = LevelDriver.Running("Ffa");
        PlayerItem player = driver.Player(0);
        uint at = driver.Server.TickId + 2;
        Vector3 before = player.transform.position;

        driver.Steps(30, (tick, id) => id == 0 && tick == at
            ? new TickInput { Move = new Vector2(1f, 0f), MoveX = 1, RollDown = true, Roll = true, RollUp = true } : default);

        Assert.True(player.transform.position.x - before.x > 1f);
    }

    [Fact]
    public void AKickLeavesWhoStandsBehindTheKickerAndAMissLetsHimKickAgainAtOnce()
    {
        LevelDriver driver = LevelDriver.Running("Ffa");
        PlayerItem kicker = driver.Player(0), behind = driver.Player(1);
        Assert.Empty(driver.Server.Balls);
        // Player 1 stands in reach (1.2 m) right behind player 0, outside his pre-kick cone.
        behind.transform.position = kicker.transform.position - kicker.model.transform.forward * 1.2f;
        uint from = driver.Server.TickId + 2;
        int kicks = 0;

        // Kick pressed twice, 14 ticks apart: the first misses, the second comes after its check.
        for (int i = 0; i < 30; i++)
        {
            PlayerState was = kicker.CurrentState();
            driver.Step((tick, id) => id == 0 && (tick == from || tick == from + 14) ? new TickInput { KickDown = true, Kick = true } : default);
            if (was != PlayerState.Kick && kicker.CurrentState() == PlayerState.Kick)
                kicks++;
        }

        Assert.False(driver.HasPrefix("[Sender] PlayerGettingKicked("));
        Assert.Equal(2, kicks);
    }

    [Fact]
    public void BallTierUpgradesThenDecaysBackToNeutral()
    {
        LevelDriver driver = LevelDriver.Running("Ffa");
        BallItem ball = FirstBall(driver);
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
    public void AKickAtTheKickersLastTierGoesUpOnlyWithinTheTiersInUse()
    {
        LevelDriver driver = LevelDriver.Running("Ffa");
        BallSpeedState kicker = driver.Player(0).BallSpeedState;
        GamePhysicData physics = GameType.Instance.gamePhysicData;

        // He was Devestating: without the Unstoppable tier a Devestating ball he kicks stays so.
        kicker.ChangeState(SpeedState.Devestating);
        kicker.ChangeState(SpeedState.High);
        Assert.Equal(SpeedState.Devestating, kicker.GetThisKickSpeedStateFromPriority(3, 0));

        // With it, an Unstoppable one kicked by a player who was Unstoppable stays Unstoppable.
        physics.useUnstoppableSpeedState = true;
        try
        {
            kicker.ChangeState(SpeedState.Unstoppable);
            kicker.ChangeState(SpeedState.High);
            Assert.Equal(SpeedState.Unstoppable, kicker.GetThisKickSpeedStateFromPriority(4, 0));
        }
        finally
        {
            physics.useUnstoppableSpeedState = false;
        }
    }

    [Fact]
    public void BallBouncesOffAWallAndFallsIntoAHole()
    {
        LevelDriver driver = LevelDriver.Running("Ffa");
        BallItem ball = FirstBall(driver);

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
        Assert.Contains(driver.Lines, l => l.StartsWith("[Sender] WallCollisionEvent(" + ball.Id + ", false"));
        Assert.True(maxX < 10f);
        Assert.True(ball.ItemController.GetCurrentVelocity().x < 0f);
        Assert.True(ball.transform.position.x < maxX - 1f);

        // The hole halfway along the north side takes it.
        byte id = ball.Id;
        ball.transform.position = new Vector3(0f, 0.5f, 3f);
        ball.ItemController.SetTheoreticalVelocity(Vector3.forward);
        for (int i = 0; i < 150 && driver.Server.Balls.ContainsKey(id); i++)
            driver.Step();
        Assert.Contains(driver.Lines, l => l.StartsWith("[Sender] Hole_AnimateFall("));
        Assert.False(driver.Server.Balls.TryGetValue(id, out BallItem still) && still == ball);
    }
}
