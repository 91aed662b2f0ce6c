using System.Collections.Generic;
using System.Linq;
using DralaLio.BallComponent;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 19: the online path. Matches run through the start program with --online; the tests
/// talk to the server the way its clients do, through the network service stand-in (ServerGS).
/// </summary>
public class NetTests
{
    /// <summary>
    /// An online level after its first frame: the server is ready and waits for the joins.
    /// </summary>
    private static LevelDriver Ready(int players, int bots)
    {
        LevelDriver driver = LevelDriver.Start("Ffa", players, bots, online: true);
        Assert.Equal(GameState.Initialisation, driver.Server.State.Value);
        return driver;
    }

    private static TickInput Input(float tag) => new TickInput { MoveX = tag };

    [Fact]
    public void EachPlayersDeltaHoldsWhatChangedSinceTheStateHeLastReceived()
    {
        // The true world of each tick, read from the level's objects when its states go out, and
        // the ticks delivered to each player with the frame they went out in.
        Dictionary<uint, GameSnapshot> truth = new Dictionary<uint, GameSnapshot>();
        Dictionary<byte, List<(int Frame, uint Tick)>> delivered = new Dictionary<byte, List<(int, uint)>>();
        List<string> faults = new List<string>();
        int whole = 0, playersChanged = 0, playersKept = 0, ballsChanged = 0;

        void Check<T>(string what, GameSnapshotDelta delta, Dictionary<byte, T> before, Dictionary<byte, T> now, Dictionary<byte, T> changed, List<byte> removed)
        {
            List<byte> expected = now.Where(s => !before.TryGetValue(s.Key, out T old) || !old.Equals(s.Value)).Select(s => s.Key).OrderBy(k => k).ToList();
            if (!expected.SequenceEqual(changed.Keys.OrderBy(k => k)) || changed.Any(c => !c.Value.Equals(now[c.Key])))
                faults.Add("tick " + delta.TickId + ": " + what + " changed [" + string.Join(",", changed.Keys) + "], expected [" + string.Join(",", expected) + "]");
            if (!before.Keys.Where(k => !now.ContainsKey(k)).OrderBy(k => k).SequenceEqual(removed.OrderBy(k => k)))
                faults.Add("tick " + delta.TickId + ": " + what + " removed [" + string.Join(",", removed) + "]");
        }

        void Receive(string message, object[] args)
        {
            if (message != nameof(IServiceGameServer.SendGameState) || args.Length != 2)
                return;
            LevelManagerServer level = LevelManagerServer.Instance;
            byte id = (byte)args[0];
            GameSnapshotDelta delta = (GameSnapshotDelta)args[1];
            if (!truth.TryGetValue(delta.TickId, out GameSnapshot now))
            {
                now = new GameSnapshot { TickId = delta.TickId };
                foreach (PlayerMatch player in level.PlayersMatch)
                    now.AddPlayerState(player.PlayerId, player.GetPlayerItemState());
                foreach (KeyValuePair<byte, BallItem> ball in level.Balls)
                    now.AddBallState(ball.Key, ball.Value.GetState());
                level.PickabalesManager.GetWorldState(ref now);
                truth[delta.TickId] = now;
            }

            // A player's baseline is the newest state that reached him before this frame: the one
            // his client acknowledged with its last batch (a bot's, the last one built).
            if (!delivered.TryGetValue(id, out List<(int Frame, uint Tick)> got))
                delivered[id] = got = new List<(int, uint)>();
            List<(int Frame, uint Tick)> earlier = got.Where(d => d.Frame < Time.frameCount).ToList();
            if (earlier.Count == 0 ? delta.HasBaseline : !delta.HasBaseline || delta.BaselineTickId != earlier.Last().Tick)
                faults.Add("tick " + delta.TickId + " to " + id + ": baseline " + (delta.HasBaseline ? delta.BaselineTickId.ToString() : "none")
                    + ", acknowledged " + (earlier.Count == 0 ? "none" : earlier.Last().Tick.ToString()));
            got.Add((Time.frameCount, delta.TickId));

            GameSnapshot baseline = delta.HasBaseline && truth.ContainsKey(delta.BaselineTickId) ? truth[delta.BaselineTickId] : new GameSnapshot();
            Check("players", delta, baseline.Players, now.Players, delta.Players, delta.RemovedPlayers);
            Check("balls", delta, baseline.Balls, now.Balls, delta.Balls, delta.RemovedBalls);
            Check("pickables", delta, baseline.Pickables, now.Pickables, delta.Pickables, delta.RemovedPickables);
            if (!delta.HasBaseline)
                whole++;
            else
            {
                playersChanged += delta.Players.Count;
                playersKept += now.Players.Count - delta.Players.Count;
                ballsChanged += delta.Balls.Count;
            }
        }

        // The check listens to the service beside the clients from the moment the server is ready.
        bool listening = false;
        MatchResult result = MatchHost.Run(new MatchOptions { Mode = "Ffa", Players = 1, Bots = 2, Seed = 2, Online = true, MaxFrames = 700 }, line =>
        {
            if (!listening && line.StartsWith("[ServerGS] ServerIsReady("))
            {
                ServerGS.Instance.Delivered += Receive;
                listening = true;
            }
        });

        Assert.Contains("Running", result.States);
        Assert.Empty(faults.Take(5));
        Assert.Equal(3, whole);
        Assert.True(truth.Count > 600);
        Assert.True(playersChanged > 0 && playersKept > 0 && ballsChanged > 0, "changed " + playersChanged + ", kept " + playersKept + ", balls " + ballsChanged);
    }

    [Fact]
    public void InitialisationWaitsUntilEveryPlayerHasJoined()
    {
        LevelDriver driver = Ready(2, 1);
        LevelManagerServer level = driver.Server;

        // Player 0 and the bot join; player 1's client sends input but has not joined.
        ServerGS.Instance.PlayerJoined(0);
        ServerGS.Instance.PlayerJoined(2);
        for (int i = 0; i < 60; i++)
            driver.Step();
        Assert.True(level.ProcessedTickId > 50);
        Assert.Equal(GameState.Initialisation, level.State.Value);
        Assert.Contains("[ServerGS] UpdateState(0, Initialisation)", driver.Lines);
        Assert.Contains("[ServerGS] UpdateState(2, Initialisation)", driver.Lines);

        ServerGS.Instance.PlayerJoined(1);
        Assert.Contains("[ServerGS] UpdateState(1, Initialisation)", driver.Lines);
        driver.Step();
        Assert.Equal(GameState.PostCard, level.State.Value);
    }

    [Fact]
    public void BatchedInputsAreTakenNewestFirstWithoutOldOrKnownTicksAndTimeSyncAnswersTheAsker()
    {
        LevelDriver driver = Ready(2, 0);
        LevelManagerServer level = driver.Server;
        PlayerMatch player = level.Players[0];
        ServerGS.Instance.PlayerJoined(0);
        ServerGS.Instance.PlayerJoined(1);

        // Newest first: index 0 is the batch's tick. Nothing received yet: the batch starts at 0.
        ServerGS.Instance.SendInputs(2, 0, new[] { Input(2f), Input(1f), Input(0f) });
        Assert.Equal(new[] { 0f, 1f, 2f }, Enumerable.Range(0, 3).Select(t => player.Inputs[(uint)t].MoveX));
        Assert.Equal(uint.MaxValue, player.LastStateReceived);

        // A resend keeps the inputs already known; a batch from tick 1 says state 0 was received.
        ServerGS.Instance.SendInputs(3, 0, new[] { Input(3f), Input(-2f), Input(-1f) });
        Assert.Equal(new[] { 1f, 2f, 3f }, Enumerable.Range(1, 3).Select(t => player.Inputs[(uint)t].MoveX));
        Assert.Equal(0u, player.LastStateReceived);

        // Player 1 sends along until the world waits for player 0's tick 4; his tick 3 was played.
        for (int i = 0; i < 10 && level.ProcessedTickId < 4; i++)
            driver.StepSending((tick, id) => id == 1 ? default(TickInput) : (TickInput?)null);
        Assert.Equal(4u, level.ProcessedTickId);
        Assert.Equal(3f, player.ThisTickInput.MoveX);

        // Ticks already played are dropped.
        ServerGS.Instance.SendInputs(5, 0, new[] { Input(5f), Input(4f), Input(-3f) });
        Assert.Equal(new uint[] { 4, 5 }, player.Inputs.Keys.OrderBy(k => k));
        Assert.Equal(new[] { 4f, 5f }, player.Inputs.OrderBy(k => k.Key).Select(k => k.Value.MoveX));

        // The clock answer goes to the asker, with his time and the server's.
        ServerGS.Instance.TimeSyncRequest(1, 1234);
        Assert.Equal("[ServerGS] TimeSyncResponse(1, 1234, " + level.TimeData.TimeMs + ")", driver.Lines.Last());
    }
}
