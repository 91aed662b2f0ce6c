using System.Linq;
using System.Reflection;
using DralaLio.BallComponent;
using DralaLio.CameraComponents;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 18: the level objects of the Arena mode, each doing its job in a running match.
/// </summary>
public class ObjectTests
{
    /// <summary>
    /// The Arena level with two scripted players and no bot, running, once its first balls wait
    /// on the flippers.
    /// </summary>
    private static LevelDriver ArenaRunning()
    {
        LevelDriver level = LevelDriver.Running("Arena");
        level.StepUntil(() => level.Server.Balls.Count >= 2, 200);
        level.Step();
        return level;
    }

    /// <summary>
    /// The ball waiting nearest to a place, moved there and left at rest for a tick.
    /// </summary>
    private static BallItem Ball(LevelDriver level, Vector3 at, BallItem except = null)
    {
        BallItem ball = level.Server.Balls.Values.Where(b => b != except).OrderBy(b => Vector3.Distance(b.transform.position, at)).First();
        ball.transform.position = at;
        ball.ItemController.SetTheoreticalVelocity(Vector3.zero);
        level.Step();
        return ball;
    }

    /// <summary>
    /// Sets a ball rolling along dir at the tier given (Neutral: at the speed given).
    /// </summary>
    private static void Roll(BallItem ball, Vector3 dir, SpeedState tier, float neutralSpeed = 4f)
    {
        ball.BallSpeedState.SetSpeedState(tier);
        ball.ItemController.SetTheoreticalVelocity(tier == SpeedState.Neutral ? dir.normalized * neutralSpeed : dir.normalized, true);
    }

    private static T Object<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);

    private static TickInput Third(uint tick, byte id, uint at) => id == 0 && tick == at ? new TickInput { ThirdDown = true } : default;

    [Fact]
    public void FlippersSwingOnThirdAndLaunchWhatTheyHitATierUp()
    {
        LevelDriver level = ArenaRunning();
        Flipper left = Object<Flipper>("Flipper0");
        Flipper right = Object<Flipper>("Flipper1");
        Vector3 leftRest = left.transform.forward;
        Vector3 rightRest = right.transform.forward;
        BallItem ball = Ball(level, new Vector3(-3.85f, 0.5f, -5.9f));
        Assert.Equal(SpeedState.Neutral, ball.BallSpeedState.GetSpeedState());

        // Nobody presses: the flippers stay at rest.
        level.Steps(10);
        Assert.Equal(0f, Vector3.Angle(leftRest, left.transform.forward), 2);
        Assert.Equal(SpeedState.Neutral, ball.BallSpeedState.GetSpeedState());

        // One press swings both (each flipper keeps its own Id in the manager), and the left one
        // sends the ball waiting on it up the field, at least a tier faster.
        uint at = level.Server.TickId + 1;
        float leftSwing = 0f, rightSwing = 0f;
        for (int i = 0; i < 12; i++)
        {
            level.Step((tick, id) => Third(tick, id, at));
            leftSwing = Mathf.Max(leftSwing, Vector3.Angle(leftRest, left.transform.forward));
            rightSwing = Mathf.Max(rightSwing, Vector3.Angle(rightRest, right.transform.forward));
        }
        Assert.InRange(leftSwing, 45f, 51f);
        Assert.InRange(rightSwing, 45f, 51f);
        Assert.True(ball.BallSpeedState.GetSpeedState() >= SpeedState.Regular);
        Assert.True(ball.ItemController.GetCurrentVelocity().z > 0f);
        Assert.True(ball.transform.position.z > -4f);
        Assert.Contains(level.Lines, l => l.StartsWith("[Sender] WallCollisionEvent(" + ball.Id + ", false"));

        // Both swing back to rest.
        level.Steps(20);
        Assert.Equal(0f, Vector3.Angle(leftRest, left.transform.forward), 1);
        Assert.Equal(0f, Vector3.Angle(rightRest, right.transform.forward), 1);
    }

    [Fact]
    public void FlippersStayAtRestFromTheLevelsStart()
    {
        LevelDriver level = LevelDriver.Start("Arena");
        Flipper[] flippers = UnityEngine.Object.FindObjectsOfType<Flipper>();
        for (int i = 0; i < 30; i++)
        {
            level.Step();
            foreach (Flipper flipper in flippers)
            {
                Assert.Equal(0f, Vector3.Angle(Quaternion.Euler(flipper.originalRot) * Vector3.forward, flipper.transform.forward), 1);
                Assert.False(flipper.ShouldBounce());
            }
        }
    }

    [Fact]
    public void FlippKillCrushesAPlayerPinnedAgainstAWallOnly()
    {
        LevelDriver level = ArenaRunning();
        PlayerItem pinned = level.Player(0);
        PlayerItem free = level.Player(1);

        // Player 0 under the left flipper's tip, against the south wall: its FlippKill strip and
        // the wall in the same tick. Player 1 against the same wall, away from the flippers.
        pinned.transform.position = new Vector3(-3.6f, 0.5f, -7.4f);
        free.transform.position = new Vector3(0f, 0.5f, -7.4f);
        level.Steps(5);

        Assert.False(pinned.Player.IsAlive);
        Assert.Contains(level.Lines, l => l.StartsWith("[Sender] PlayerKillEvent(0, "));
        Assert.Contains("[Sender] PlayerActionType(0, Death)", level.Lines);
        Assert.True(free.Player.IsAlive);
        Assert.DoesNotContain(level.Lines, l => l.StartsWith("[Sender] PlayerKillEvent(1,"));
    }

    [Fact]
    public void DestructibleWearsThenBreaksAndLetsTheBallThrough()
    {
        LevelDriver level = ArenaRunning();
        Destructible crate = Object<Destructible>("Crate");
        BallItem ball = Ball(level, new Vector3(-3.5f, 0.5f, 1.5f));

        // A first contact wears it by one point (one hit a contact), and the ball bounces back.
        Roll(ball, Vector3.forward, SpeedState.Regular);
        for (int i = 0; i < 40 && crate.durability == 2; i++)
            level.Step();
        level.Step();
        Assert.Equal(1, crate.durability);
        Assert.False(crate.hasBeenBrocken);
        Assert.True(ball.ItemController.GetCurrentVelocity().z < 0f);

        // The second breaks it: hidden, and the ball goes through to the LED panel behind it.
        ball.transform.position = new Vector3(-3.5f, 0.5f, 1.5f);
        level.Step();
        Roll(ball, Vector3.forward, SpeedState.Regular);
        for (int i = 0; i < 40 && !crate.hasBeenBrocken; i++)
            level.Step();
        Assert.True(crate.hasBeenBrocken);
        Assert.False(crate.gameObject.activeSelf);
        level.Steps(10);
        Assert.True(ball.ItemController.GetCurrentVelocity().z > 0f);
        Assert.True(ball.transform.position.z > 5f);
        Assert.Contains("BREAK", level.Lines);
    }

    [Fact]
    public void DestructibleBreaksOnlyFromItsPriorityAndCanReboundFirst()
    {
        LevelDriver level = ArenaRunning();
        Destructible glass = Object<Destructible>("Glass");
        BallItem ball = Ball(level, new Vector3(3.5f, 0.5f, 1.5f));

        // A Regular ball bounces off the glass, which breaks only from High.
        Roll(ball, Vector3.forward, SpeedState.Regular);
        level.Steps(30);
        Assert.False(glass.hasBeenBrocken);
        Assert.True(ball.ItemController.GetCurrentVelocity().z < 0f);

        // A High one breaks it and goes through.
        ball.transform.position = new Vector3(3.5f, 0.5f, 1.5f);
        level.Step();
        Roll(ball, Vector3.forward, SpeedState.High);
        for (int i = 0; i < 40 && !glass.hasBeenBrocken; i++)
            level.Step();
        Assert.True(glass.hasBeenBrocken);
        level.Step();
        Assert.True(ball.ItemController.GetCurrentVelocity().z > 0f);

        // The barrel breaks under a High ball (2 points, worn by the hit's priority), rebounds it
        // first, and leaves its rubble in the barrel's material.
        Destructible barrel = Object<Destructible>("Barrel");
        Material material = barrel.GetComponent<MeshRenderer>().material;
        BallItem other = Ball(level, new Vector3(0f, 0.5f, 1.5f));
        Roll(other, Vector3.forward, SpeedState.High);
        for (int i = 0; i < 40 && !barrel.hasBeenBrocken; i++)
            level.Step();
        Assert.True(barrel.hasBeenBrocken);
        level.Step();
        Assert.True(other.ItemController.GetCurrentVelocity().z < 0f);
        GameObject rubble = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .First(g => g.name.StartsWith("Rubble") && g.activeInHierarchy);
        Assert.Equal(barrel.transform.position, rubble.transform.position);
        Assert.All(rubble.GetComponentsInChildren<MeshRenderer>(), r => Assert.Same(material, r.material));
    }

    [Fact]
    public void SpeedPadRaisesABallOnceAndTheDirectionalPadPushesIt()
    {
        LevelDriver level = ArenaRunning();

        // Rolled onto the pad at rest speed: one tier up on entering, none more while inside.
        BallItem ball = Ball(level, new Vector3(-7.7f, 0.5f, 0f));
        Roll(ball, Vector3.right, SpeedState.Neutral, 3f);
        for (int i = 0; i < 15 && ball.BallSpeedState.GetSpeedState() == SpeedState.Neutral; i++)
            level.Step();
        Assert.Equal(SpeedState.Regular, ball.BallSpeedState.GetSpeedState());
        Assert.InRange(ball.transform.position.x, -7.6f, -7f);
        level.Steps(8);
        Assert.Equal(SpeedState.Regular, ball.BallSpeedState.GetSpeedState());

        // Left at rest on the conveyor: pushed north (its right), no tier added.
        BallItem other = Ball(level, new Vector3(6f, 0.5f, -0.5f));
        float z = other.transform.position.z;
        level.Steps(5);
        Assert.Equal(SpeedState.Neutral, other.BallSpeedState.GetSpeedState());
        Assert.True(other.ItemController.GetCurrentVelocity().z > 1f);
        Assert.True(Mathf.Abs(other.ItemController.GetCurrentVelocity().x) < 0.01f);
        Assert.True(other.transform.position.z > z);
    }

    [Fact]
    public void ButtonIsPressedByAFastBallThenReleasedAndReady()
    {
        LevelDriver level = ArenaRunning();
        Collider plate = Object<ButtonController>("Button").GetComponent<Collider>();

        // A ball at rest on it does not press it.
        BallItem ball = Ball(level, new Vector3(8f, 0.5f, -3f));
        level.Steps(5);
        Assert.Equal(0, level.Count("[Sender] ButtonController_UpdateState"));

        // A fast one does: pressed, its events, then the release after its delay; the plate is
        // off until the one-second press sequence ends.
        ball.transform.position = new Vector3(6f, 0.5f, -3f);
        level.Step();
        Roll(ball, Vector3.right, SpeedState.Regular);
        for (int i = 0; i < 30 && level.Count("[Sender] ButtonController_UpdateState") == 0; i++)
            level.Step();
        Assert.Equal(new[] { "[Sender] ButtonController_UpdateState(0, true)" }, level.Lines.Where(l => l.StartsWith("[Sender] Button")));
        float pressed = Time.time;
        level.Step();
        Assert.False(plate.enabled);
        for (int i = 0; i < 100 && level.Count("[Sender] ButtonController_UpdateState(0, false)") == 0; i++)
            level.Step();
        float released = Time.time - pressed;
        Assert.InRange(released, 0.6f, 0.7f);
        Assert.Equal(new[] { "[Arena] Button 0 onPressed", "[Arena] Button 0 onRelease" }, level.Lines.Where(l => l.StartsWith("[Arena] Button")));
        Assert.False(plate.enabled);

        for (int i = 0; i < 100 && !plate.enabled; i++)
            level.Step();
        Assert.InRange(Time.time - pressed, 1.45f, 1.6f);

        // Ready again: a player dashing across it presses it.
        PlayerItem player = level.Player(1);
        player.transform.position = new Vector3(8f, 0.5f, 0f);
        level.Step();
        uint from = level.Server.TickId + 1;
        level.Steps(50, (tick, id) =>
        {
            int t = (int)(tick - from);
            return id != 1 || tick < from ? default : new TickInput { Move = new Vector2(0f, -1f), MoveY = -1f, RollDown = t == 0, Roll = t < 20, RollUp = t == 20 };
        });
        Assert.Equal(2, level.Count("[Sender] ButtonController_UpdateState(0, true)"));
    }

    [Fact]
    public void KillPlaneDespawnsBallsAndKillsPlayersOffTheEdge()
    {
        LevelDriver level = ArenaRunning();
        BallItem ball = Ball(level, new Vector3(10f, 0.5f, 0.8f));
        byte id = ball.Id;
        Roll(ball, Vector3.right, SpeedState.Regular);

        // Player 1 walks east through the gap in the east wall and off the stage.
        PlayerItem player = level.Player(1);
        player.transform.position = new Vector3(10f, 0.5f, -0.8f);
        level.Step();
        for (int i = 0; i < 600 && (player.Player.IsAlive || level.Server.Balls.ContainsKey(id)); i++)
            level.Step((tick, p) => p == 1 ? new TickInput { Move = new Vector2(1f, 0f), MoveX = 1 } : default);

        Assert.False(level.Server.Balls.TryGetValue(id, out BallItem still) && still == ball);
        Assert.False(ball.gameObject.activeSelf);
        Assert.False(player.Player.IsAlive);
        Assert.Contains("[Sender] DralaLioEvent_PlayerDie(1, 255)", level.Lines);
        Assert.Equal(0, level.Server.Players[0].PlayerStats.kills);
    }

    [Fact]
    public void LedPanelAndHoloWallReportTheirHits()
    {
        LevelDriver level = ArenaRunning();
        BallItem ball = Ball(level, new Vector3(-1.5f, 0.5f, 6f));
        Roll(ball, Vector3.forward, SpeedState.Regular);
        for (int i = 0; i < 20 && level.Count("[Sender] LedPanelImpact(") == 0; i++)
            level.Step();
        string led = Assert.Single(level.Lines, l => l.StartsWith("[Sender] LedPanelImpact("));
        Assert.StartsWith("[Sender] LedPanelImpact(0, (-1.5", led);
        Assert.EndsWith(", 8))", led);
        Assert.DoesNotContain("holoWall Hit", level.Lines);

        // The south wall is neither; the holographic west wall takes the hit's place.
        ball.transform.position = new Vector3(-1.5f, 0.5f, -6.5f);
        level.Step();
        Roll(ball, Vector3.back, SpeedState.Regular);
        level.Steps(15);
        Assert.Equal(1, level.Count("[Sender] LedPanelImpact("));
        Assert.DoesNotContain("holoWall Hit", level.Lines);

        ball.transform.position = new Vector3(-10f, 0.5f, 0f);
        level.Step();
        Roll(ball, Vector3.left, SpeedState.Regular);
        level.Steps(15);
        Assert.Contains("holoWall Hit", level.Lines);
        Assert.Equal(1, level.Count("[Sender] LedPanelImpact("));
    }

    [Fact]
    public void StageBoundGivesPointsOnTheStageAndOutOfItsHoles()
    {
        LevelDriver level = ArenaRunning();
        StageBound bound = level.Server.stageBound;
        Assert.NotNull(bound);
        HolesManager holes = level.Server.HolesManager;
        Vector3 from = new Vector3(-10f, -0.25f, -6f);

        int nearHoles = 0;
        for (int i = 0; i < 300; i++)
        {
            Vector3 point = bound.GetRandomPointInBounds();
            Assert.Equal(0f, point.y);
            Assert.InRange(point.x, -Arena.SizeX / 2f, Arena.SizeX / 2f);
            Assert.InRange(point.z, -Arena.SizeZ / 2f, Arena.SizeZ / 2f);

            // Away from a point and out of every hole (the corner holes, 1.4 m across).
            Vector3 away = bound.GetRandomPointInBounds(3f, from);
            Assert.True(Vector3.Distance(away, from) >= 3f);
            Assert.True(bound.IsInside(away));
            Assert.False(holes.IsInsideHole(away));
            Assert.DoesNotContain(holes.Holes.Values, h =>
                Mathf.Abs(h.transform.position.x - away.x) < 0.7f && Mathf.Abs(h.transform.position.z - away.z) < 0.7f);
            if (holes.Holes.Values.Any(h => Vector3.Distance(new Vector3(h.transform.position.x, 0f, h.transform.position.z), new Vector3(away.x, 0f, away.z)) < 2f))
                nearHoles++;
        }
        Assert.True(nearHoles > 0);
        Assert.True(holes.IsInsideHole(new Vector3(10.8f, -0.25f, 6.8f)));
    }

    [Fact]
    public void PlayerDetectorCountsThePlayersInsideIt()
    {
        LevelDriver level = ArenaRunning();
        PlayerDetector detector = UnityEngine.Object.FindObjectsOfType<PlayerDetector>().Single();
        PlayerItem player = level.Player(1);
        level.Steps(2);
        Assert.False(detector.HasPlayer());

        player.transform.position = new Vector3(8f, 0.5f, -2f);
        level.Steps(2);
        Assert.Equal(new[] { player }, detector.playersInRadius);
        player.transform.position = new Vector3(2f, 0.5f, -2f);
        level.Steps(2);
        Assert.False(detector.HasPlayer());

        // A player who dies inside is dropped.
        player.transform.position = new Vector3(8f, 0.5f, -2f);
        level.Steps(2);
        Assert.True(detector.HasPlayer());
        level.Server.ProcessPlayerKilled(player, killReason.fallHole, null, true, null);
        level.Steps(2);
        Assert.False(detector.HasPlayer());
    }

    [Fact]
    public void AimAssistBendsAKickTowardTheOpenHolesOfTheKickersTeam()
    {
        // The kick of player 0, stick east-south-east, at a ball by the south-east hole.
        Vector3 Kick(LevelDriver level, out bool hitHole)
        {
            PlayerItem player = level.Player(0);
            BallItem ball = Ball(level, new Vector3(4f, 0.5f, -3.6f));
            player.transform.position = new Vector3(3f, 0.5f, -3f);
            level.Steps(3);
            uint from = level.Server.TickId + 1;
            hitHole = false;
            string released = "[Sender] StopGettingKickedEvent(" + ball.Id + ", false)";
            int before = level.Count(released);
            for (int i = 0; i < 40 && level.Count(released) == before; i++)
            {
                level.Step((tick, id) =>
                {
                    int t = (int)(tick - from);
                    return id != 0 || tick < from ? default : new TickInput { Move = new Vector2(1f, -0.25f).normalized, MoveX = 1f, MoveY = -0.25f, KickDown = t == 0, Kick = t < 20 };
                });
                hitHole |= player.playerKick.GetKickState().HitHole;
            }
            // Where it goes over the next ten ticks.
            Vector3 start = ball.transform.position;
            level.Steps(10);
            return ball.transform.position - start;
        }
        Vector2 toHole = new Vector2(10.8f - 4f, -6.8f + 3.6f).normalized;
        float Off(Vector3 v) => Vector2.Angle(new Vector2(v.x, v.z), toHole);

        LevelDriver assisted = ArenaRunning();
        Vector3 bent = Kick(assisted, out bool found);
        Assert.True(found);

        LevelDriver plain = ArenaRunning();
        plain.Server.Players[0].SetupData.aimAssist = false;
        Vector3 straight = Kick(plain, out bool foundWithout);
        Assert.False(foundWithout);
        Assert.True(Off(bent) + 5f < Off(straight));
        Assert.True(Off(bent) < 6f);

        // The rules: a blocked hole (a closed trap door) or, when the mode keeps the assist to the
        // team's holes, another team's hole is left out; a neutral one is open to all.
        AimPrediction aim = plain.Server.Balls.Values.First().AimPrediction;
        aim.transform.position = new Vector3(4f, 0.5f, -3.6f);
        Vector2 dir = new Vector2(0.86f, -0.52f).normalized;
        Hole hole = plain.Server.HolesManager.Holes.Values.OrderBy(h => Vector3.Distance(h.transform.position, aim.transform.position)).First();
        bool Finds(Team team)
        {
            aim.SpherePredictDirectShot(dir, team);
            return aim.directHitHole;
        }
        Assert.True(Finds(Team.NotDefined));
        hole.isBlocked = true;
        Assert.False(Finds(Team.NotDefined));
        hole.isBlocked = false;
        GameType.Instance.gameModeData.aimAssistOnlyOnTeamHole = true;
        try
        {
            hole.assignedTeam = Team.Red;
            Assert.True(Finds(Team.Red));
            Assert.False(Finds(Team.Blue));
            hole.assignedTeam = Team.Spectator;
            Assert.True(Finds(Team.Blue));
        }
        finally
        {
            GameType.Instance.gameModeData.aimAssistOnlyOnTeamHole = false;
        }

        // A hole straight ahead, open on both sides of the aim, bends nothing; with no hole in
        // the fan the shot goes where it was aimed.
        aim.transform.position = new Vector3(5f, 0.5f, -1f);
        Vector2 ahead = new Vector2(10.8f - 5f, -6.8f + 1f).normalized;
        Assert.True(Vector2.Angle(aim.SpherePredictDirectShot(ahead, Team.NotDefined), ahead) < 0.5f);
        Assert.True(aim.directHitHole);
        aim.transform.position = new Vector3(4f, 0.5f, -3.6f);
        Vector2 west = new Vector2(-1f, 0f);
        Assert.True(Vector2.Angle(aim.SpherePredictDirectShot(west, Team.NotDefined), west) < 0.01f);
        Assert.False(aim.directHitHole);
    }

    [Fact]
    public void CameraPunchKicksOnImpactsOncePerFifthOfASecond()
    {
        LevelDriver level = ArenaRunning();
        CameraPunch punch = CameraPunch.GetInstance();
        FieldInfo last = typeof(CameraPunch).GetField("lastImpactShake", BindingFlags.Instance | BindingFlags.NonPublic);
        BallItem a = Ball(level, new Vector3(-8f, 0.5f, 1f));
        BallItem b = Ball(level, new Vector3(-8f, 0.5f, 4f), a);

        // Two balls at rest nudged together: a Neutral impact, whose multiplier is 0.
        a.transform.position = new Vector3(-8f, 0.5f, 2.9f);
        Roll(a, Vector3.forward, SpeedState.Neutral, 1f);
        level.Steps(5);
        Assert.Equal(0f, (float)last.GetValue(punch));

        // A Regular hit punches the camera.
        void Hit()
        {
            b.transform.position = new Vector3(-8f, 0.5f, 4f);
            a.transform.position = new Vector3(-8f, 0.5f, 2.5f);
            b.ItemController.SetTheoreticalVelocity(Vector3.zero, true);
            Roll(a, Vector3.forward, SpeedState.Regular);
            for (int i = 0; i < 10 && !level.HasPrefix("[Sender] BallCollisionEvent("); i++)
                level.Step();
            level.Sent.RemoveAll(s => s.Line.StartsWith("[Sender] BallCollisionEvent("));
        }
        Hit();
        float first = (float)last.GetValue(punch);
        Assert.True(first > 0f);

        // Another within 0.2 s does not; one after does.
        Hit();
        Assert.Equal(first, (float)last.GetValue(punch));
        level.Steps(10);
        Hit();
        Assert.True((float)last.GetValue(punch) > first + 0.2f);
    }
}
