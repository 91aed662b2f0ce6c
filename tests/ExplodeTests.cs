using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DralaLio.BallComponent;
using DralaLio.Modifiers;
using UnityEngine;
using Xunit;
using static LevelDriver;

/// <summary>
/// Issue 16: BallExplode, Dodgeball and Deathmatch through the start program: each mode's level
/// from MatchHost, stepped frame by frame as its clients would, with what the game sends.
/// </summary>
public class ExplodeTests
{
    /// <summary>
    /// BallExplode, one player a team: a tube ball explodes 5 s after it came out, with a blink
    /// 2 s before, and scores for the team whose half it is not in; a player who walks into the
    /// other half explodes 3 s after crossing (a blink 1 s before), dies with no killer and comes
    /// back in his own half; the match ends as a team scores its third goal, and the round moves on
    /// to the scoreboard with the team's goals as round points.
    /// </summary>
    [Fact]
    public void BallExplodeBallsScoreForTheOtherHalfAndAPlayerInTheOtherHalfExplodes()
    {
        LevelDriver level = LevelDriver.Running("BallExplode", 2, seed: 1);
        PlayerItem runner = level.Player(0);
        float toward = runner.Team == Team.TeamA ? 1f : -1f;
        float crossed = Cross(level, toward, 2f, 400, () => !level.HasPrefix("[Sender] PlayerKillEvent(0, "));
        Assert.True(crossed > 0f);
        float exploded = level.Starting("[Sender] PlayerKillEvent(0, ").Single().Time;
        Assert.InRange(exploded - crossed, 2.95f, 3.05f);
        Assert.Contains(level.Starting("[Sender] TimerExploseBall_Start(0)"), s => Math.Abs(s.Time - crossed) < 0.05f);
        Assert.Contains(level.Starting("[Sender] TimerExploseBall_Blink(0)"), s => Math.Abs(s.Time - (crossed + 2f)) < 0.05f);
        Assert.Equal(exploded, level.SentAt("[Sender] DralaLioEvent_PlayerDie(0, 255)"));
        Assert.False(runner.gameObject.activeSelf);
        level.StepFor(2f);
        Assert.True(runner.gameObject.activeSelf && runner.Player.IsAlive);
        Assert.True(runner.transform.position.x * toward < 0f);

        Assert.True(level.StepUntil(() => level.Server.State.Value == GameState.RevealScoreBoard, 2500));
        var explosions = level.Starting("[Sender] TimerExploseBall_Explosion(");
        Assert.True(explosions.Count >= 3);
        Dictionary<Team, int> goals = new Dictionary<Team, int> { [Team.TeamA] = 0, [Team.TeamB] = 0 };
        foreach (var explosion in explosions)
        {
            string id = explosion.Line.Substring("[Sender] TimerExploseBall_Explosion(".Length).Split(',')[0];
            Assert.Contains(level.Starting("[Sender] TimerExploseBall_Blink(" + id + ")"), s => Math.Abs(s.Time - (explosion.Time - 2f)) < 0.05f);
            Team scorer = X(explosion.Line.Substring(explosion.Line.IndexOf(", (") + 2)) < 0f ? Team.TeamB : Team.TeamA;
            goals[scorer]++;
            byte scorerId = level.Server.PlayersMatch.Single(p => p.Team == scorer).PlayerId;
            Assert.Contains(level.Sent, s => s.Time == explosion.Time && s.Line == "[Sender] DralaLioEvent_AddScore(" + scorerId + ", " + goals[scorer] + ")");
        }
        Team winner = goals[Team.TeamA] == 3 ? Team.TeamA : Team.TeamB;
        Assert.Equal(3, goals[winner]);
        Assert.Equal(explosions.Last().Time, level.SentAt("[Sender] UpdateState(Finished)"));
        Assert.True(level.SentAt("[Sender] UpdateState(RevealScoreBoard)") - explosions.Last().Time < 2.5f);
        byte winnerId = level.Server.PlayersMatch.Single(p => p.Team == winner).PlayerId;
        Assert.Equal(3, level.Server.PlayersMatch.Single(p => p.PlayerId == winnerId).PlayerStats.finalScore);
    }

    /// <summary>
    /// A ball shot over the white line starts its timer again as it crosses, takes the team of
    /// the half it enters, and explodes 5 s after its last crossing for the team whose half it is
    /// not in.
    /// </summary>
    [Fact]
    public void BallExplodeTheWhiteLineStartsTheTimerAgainAndTheHalfNamesTheScorer()
    {
        LevelDriver level = LevelDriver.Running("BallExplode", 2, seed: 2);
        Assert.True(level.StepUntil(() => level.Server.Balls.Count > 0 && level.HasPrefix("[Sender] SpawnerBallSpawn("), 300));
        level.StepFor(2f);
        BallItem ball = level.Server.Balls.Values.First(b => Mathf.Abs(b.transform.position.x) < 8f);
        float side = Mathf.Sign(ball.transform.position.x);
        PlayerItem kicker = level.Player(0);
        Shoot(ball, kicker, new Vector2(-side, 0.2f), SpeedState.Regular);
        float shot = Time.time;
        string id = ball.Id.ToString();
        Dictionary<float, float> xAt = new Dictionary<float, float>();
        Assert.True(level.StepUntil(() =>
        {
            xAt[Time.time] = ball.transform.position.x;
            return level.HasPrefix("[Sender] TimerExploseBall_Explosion(" + id + ", ");
        }, 500));

        // The timer started again when the ball was on the line, after the shot.
        var explosion = level.Starting("[Sender] TimerExploseBall_Explosion(" + id + ", ").Single();
        var restart = level.Starting("[Sender] TimerExploseBall_Start(" + id + ")").Single(s => Math.Abs(explosion.Time - 5f - s.Time) < 0.05f);
        Assert.True(restart.Time > shot);
        Assert.True(Mathf.Abs(xAt[restart.Time]) < 0.6f);
        float x = X(explosion.Line.Substring(explosion.Line.IndexOf(", (") + 2));
        Team scorer = x < 0f ? Team.TeamB : Team.TeamA;
        byte scorerId = level.Server.PlayersMatch.Single(p => p.Team == scorer).PlayerId;
        Assert.Contains(level.Sent, s => s.Time == explosion.Time && s.Line == "[Sender] DralaLioEvent_AddScore(" + scorerId + ", 1)");
        Assert.False(ball.gameObject.activeSelf);
    }

    /// <summary>
    /// Dodgeball from the start command, one scripted player and three bots: every kill is of a
    /// player of the other team than the killer's, and the game gets to game over, through a
    /// tie-breaker between the two teammates who shared the winning score.
    /// </summary>
    [Fact]
    public void DodgeballKillsOnlyAcrossTeamsToGameOver()
    {
        List<(byte Victim, byte Killer, Team VictimTeam, Team KillerTeam)> kills = new List<(byte, byte, Team, Team)>();
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "Dodgeball", Players = 1, Bots = 3, Seed = 2, MaxScore = 2 }, line =>
        {
            if (!line.StartsWith("[Sender] DralaLioEvent_PlayerDie(") && !line.StartsWith("[Sender] PlayerActionType("))
                return;
            if (line.EndsWith(", Kill)"))
            {
                LevelManagerServer server = LevelManagerServer.Instance;
                byte killer = byte.Parse(line.Substring("[Sender] PlayerActionType(".Length).Split(',')[0]);
                PlayerMatch dead = server.PlayersMatch.Last(p => !p.IsAlive && p.PlayerItem != null);
                kills.Add((dead.PlayerId, killer, dead.Team, server.Players[killer].Team));
            }
        });
        Assert.True(result.GameOver);
        Assert.Contains("TieBreaker", result.States);
        Assert.NotEmpty(kills);
        Assert.All(kills, k => Assert.NotEqual(k.VictimTeam, k.KillerTeam));
        Assert.Equal(2, result.Scores.Values.Count(v => v >= 2));
    }

    /// <summary>
    /// In Dodgeball PlayerItem switches a player's timer on as he spawns: a player who walks into the other half explodes 3 s after crossing, and
    /// with nobody coming back his team is out and the match is over.
    /// </summary>
    [Fact]
    public void DodgeballAPlayerInTheOtherHalfExplodesAndHisTeamIsOut()
    {
        LevelDriver level = LevelDriver.Running("Dodgeball", 2, seed: 1);
        PlayerItem runner = level.Player(0);
        float crossed = Cross(level, runner.Team == Team.TeamA ? 1f : -1f, 1.5f, 300, () => level.Server.State.Value == GameState.Running);
        Assert.True(crossed > 0f);
        Assert.InRange(level.Starting("[Sender] PlayerKillEvent(0, ").Single().Time - crossed, 2.95f, 3.05f);
        Assert.Equal(GameState.Finished, level.Server.State.Value);
        Assert.False(runner.Player.IsAlive);
        Assert.True(level.Player(1).Player.IsAlive);
    }

    /// <summary>
    /// A dodge ball shot by a player passes its spikes harmlessly over his teammate and kills a
    /// player of the other team, credited to the shooter; clients hear the ball's team.
    /// </summary>
    [Fact]
    public void DodgeBallSparesTheShootersTeamAndKillsTheOtherTeam()
    {
        LevelDriver level = LevelDriver.Running("Dodgeball", 4, seed: 3);
        PlayerItem shooter = level.Player(0);
        PlayerItem mate = level.Server.PlayersItem.Single(p => p != shooter && p.Team == shooter.Team);
        PlayerItem target = level.Server.PlayersItem.First(p => p.Team != shooter.Team);
        float side = Mathf.Sign(shooter.transform.position.x);
        level.StepFor(0.5f);

        // The ball in the teammate's lane, shot at him from the centre side.
        BallItem first = level.Server.Balls.Values.OrderBy(b => (b.transform.position - mate.transform.position).sqrMagnitude).First();
        Vector3 toMate = mate.transform.position - first.transform.position;
        Shoot(first, shooter, new Vector2(toMate.x, toMate.z));
        Assert.Equal("[Sender] DodgeBall_UpdateImpact(" + first.Id + ", " + shooter.Team + ")", level.Sent.Last(s => s.Line.StartsWith("[Sender] DodgeBall_UpdateImpact(" + first.Id + ", ")).Line);
        Assert.True(level.StepUntil(() => level.HasPrefix("[Sender] TakeImpactEvent(" + mate.Id + ")") || !mate.Player.IsAlive, 100));
        Assert.True(mate.Player.IsAlive);
        Assert.DoesNotContain(level.Sent, s => s.Line.StartsWith("[Sender] PlayerKillEvent("));
        first.Despawn();

        // The ball in front of an opponent, shot at him.
        level.StepFor(1f);
        BallItem second = level.Server.Balls.Values.Where(b => b != first).OrderBy(b => (b.transform.position - target.transform.position).sqrMagnitude).First();
        Vector3 toTarget = target.transform.position - second.transform.position;
        Shoot(second, shooter, new Vector2(toTarget.x, toTarget.z));
        Assert.True(level.StepUntil(() => !target.Player.IsAlive, 100));
        Assert.Contains(level.Sent, s => s.Line.StartsWith("[Sender] PlayerKillEvent(" + second.Id + ", "));
        level.StepFor(1f);
        Assert.False(target.gameObject.activeSelf);
        Assert.True(shooter.Player.IsAlive && mate.Player.IsAlive);
        Assert.Equal(level.Server.PlayersItem.Count(p => !p.Player.IsAlive), shooter.Stats.kills);
    }

    /// <summary>
    /// Deathmatch, two players: nobody may kick; a spike ball shot by one kills the other, for a
    /// kill; the dead player comes back 1 s later through a tube, which first (at 1.83 s) stuns and
    /// pushes out the player standing at its mouth, then (at 1.9 s) launches him, shielded; his
    /// second death is his last life and ends the match.
    /// </summary>
    [Fact]
    public void DeathmatchPlayersComeBackThroughTubesUntilTheirLastLife()
    {
        LevelDriver level = LevelDriver.Running("Deathmatch", 2, seed: 4);
        PlayerItem victim = level.Player(0);
        PlayerItem shooter = level.Player(1);
        foreach (PlayerItem p in new[] { victim, shooter })
        {
            Assert.False(p.GetPlayerKick().AbilityPermitted);
            Assert.True(p.GetPlayerQueue().AbilityPermitted && p.GetPlayerMovement().AbilityPermitted);
        }
        // Out of the tubes' lanes.
        victim.transform.position = new Vector3(-2.5f, 0.5f, -4f);
        shooter.transform.position = new Vector3(2.5f, 0.5f, 4f);
        Assert.True(level.StepUntil(() => level.Server.Balls.Count > 0, 300));
        level.StepFor(0.1f);

        BallItem ball = level.Server.Balls.Values.First();
        ball.transform.position = victim.transform.position + new Vector3(2f, 0f, 0f);
        Shoot(ball, shooter, new Vector2(-1f, 0f));
        Assert.True(level.StepUntil(() => !victim.Player.IsAlive, 50));
        Assert.True(level.HasPrefix("[Sender] PlayerKillEvent(" + ball.Id + ", "));
        Assert.True(level.Has("[Sender] DralaLioEvent_PlayerDie(0, 1)"));
        Assert.Equal(1, shooter.Stats.kills);
        float died = Time.time;

        Assert.True(level.StepUntil(() => level.HasPrefix("[Sender] SpawnerPlayerSpawn("), 100));
        var announced = level.Starting("[Sender] SpawnerPlayerSpawn(").Single();
        Assert.InRange(announced.Time - died, 0.95f, 1.1f);
        byte tubeId = byte.Parse(announced.Line.Substring("[Sender] SpawnerPlayerSpawn(".Length).Split(',')[0]);
        Assert.EndsWith(", 0)", announced.Line);
        BallSpawner tube = UnityEngine.Object.FindObjectsOfType<BallSpawner>().Single(t => t.Id == tubeId);
        Vector3 mouth = tube.spawnPoint.position;
        shooter.transform.position = mouth + tube.transform.right * 1.5f;

        level.StepFor(announced.Time + 1.86f - Time.time);
        Assert.True(shooter.GetPlayerEffectManager().IsStunned());
        Vector3 push = shooter.ItemController.GetTheoriticalVelocity();
        Assert.True(Vector3.Dot(push.normalized, tube.transform.right) > 0.9f);
        Assert.False(victim.gameObject.activeSelf);

        level.StepFor(announced.Time + 1.94f - Time.time);
        Assert.True(victim.gameObject.activeSelf && victim.Player.IsAlive);
        Assert.True(victim.GetPlayerEffectManager().IsInvincible());
        Assert.True(Vector3.Distance(victim.transform.position, mouth) < 1f);
        Assert.True(Vector3.Dot(victim.ItemController.GetTheoriticalVelocity().normalized, tube.transform.right) > 0.9f);

        // Once his shield is gone, the last life.
        level.StepFor(2.5f);
        Assert.False(victim.GetPlayerEffectManager().IsInvincible());
        BallItem second = level.Server.Balls.Values.Where(b => b.gameObject.activeSelf).OrderBy(b => (b.transform.position - victim.transform.position).sqrMagnitude).First();
        second.transform.position = victim.transform.position + new Vector3(0f, 0f, victim.transform.position.z > 0f ? -2f : 2f);
        Shoot(second, shooter, victim.transform.position.z > 0f ? new Vector2(0f, 1f) : new Vector2(0f, -1f));
        Assert.True(level.StepUntil(() => level.Server.State.Value == GameState.Finished, 50));
        Assert.False(victim.Player.IsAlive || victim.Stats.HasLives);
        Assert.Equal(2, shooter.Stats.kills);
    }

    /// <summary>
    /// A spike ball that nobody hit, spiked by its tier, kills the player it touches with no
    /// killer; it retracts once it is Neutral and slower than minVelocityToKill; a spike ball shot
    /// at the destructible block breaks it on the first contact, without wearing it first.
    /// </summary>
    [Fact]
    public void SpikeBallKillsRetractsWhenSlowAndBreaksTheBlockAtOnce()
    {
        LevelDriver level = LevelDriver.Running("Deathmatch", 2, seed: 5);
        PlayerItem victim = level.Player(0);
        victim.transform.position = new Vector3(-2.5f, 0.5f, -4f);
        level.Player(1).transform.position = new Vector3(2.5f, 0.5f, 4f);
        Assert.True(level.StepUntil(() => level.Server.Balls.Count > 0, 300));
        level.StepFor(0.1f);

        BallItem ball = level.Server.Balls.Values.First();
        ball.BallImpactDetection.ResetLastImpact();
        ball.transform.position = victim.transform.position + new Vector3(2f, 0f, 0f);
        ball.BallSpeedState.SetSpeedState(SpeedState.High);
        ball.ItemController.SetTheoreticalVelocity(Vector3.left);
        Assert.True(level.StepUntil(() => !victim.Player.IsAlive, 50));
        Assert.True(level.Has("[Sender] DralaLioEvent_PlayerDie(0, 255)"));

        SpikeBall spikes = ball.GetComponentInChildren<SpikeBall>();
        Assert.True(level.StepUntil(() => level.Has("[Sender] SpikeBall_Retract(" + ball.Id + ")"), 500));
        Assert.False(spikes.canKill.Value);
        Assert.True(ball.BallSpeedState.CompareSpeedState(SpeedState.Neutral));
        Assert.True(ball.ItemController.GetTheoriticalVelocityMagnitude() < spikes.minVelocityToKill);

        Destructible block = UnityEngine.Object.FindObjectsOfType<Destructible>().Single();
        int durability = block.durability;
        Assert.True(level.StepUntil(() => level.Server.Balls.Values.Any(b => b != ball), 300));
        level.StepFor(0.1f);
        BallItem other = level.Server.Balls.Values.First(b => b != ball);
        other.transform.position = block.transform.position + new Vector3(0f, -0.5f, 2.5f);
        Shoot(other, level.Player(1), new Vector2(0f, -1f));
        Assert.True(level.StepUntil(() => block.hasBeenBrocken, 50));
        Assert.False(block.gameObject.activeSelf);
        Assert.Equal(durability, block.durability);
    }

    /// <summary>
    /// Player 0 walks along x toward the other half for walk seconds, the others idle, over at
    /// most frames frames while going(); returns when he was first past the white line (0 for
    /// never).
    /// </summary>
    private static float Cross(LevelDriver level, float toward, float walk, int frames, Func<bool> going)
    {
        PlayerItem runner = level.Player(0);
        float start = Time.time;
        float crossed = 0f;
        for (int i = 0; i < frames && going(); i++)
        {
            level.Step((tick, id) => id == 0 && Time.time - start < walk ? Stick(toward, 0f) : default);
            if (crossed == 0f && runner.transform.position.x * toward > 0.3f)
                crossed = Time.time;
        }
        return crossed;
    }

    private static float X(string vector) => float.Parse(vector.TrimStart('(').Split(',')[0], CultureInfo.InvariantCulture);
}
