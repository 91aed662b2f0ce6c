using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The scripted players' game clients when the match runs online (--online). Each one talks to the
/// server only through the network service (ServerGS), as a client on another machine would: when a
/// server says it is ready with a scene, the client joins (the first client also joins the bots it
/// hosts) and asks for the server's clock; then every frame it sends, newest first, every input the
/// server has not confirmed yet: the ticks after the last state it received, up to the tick it
/// reckons the server's clock is at. So the batch's oldest tick minus one is the state it last
/// received, which the server takes as its acknowledgement. Each client rebuilds the world from the
/// deltas it gets.
/// </summary>
public class NetClients
{
    /// <summary>Processed ticks per summary line (5 s).</summary>
    public const int SummaryTicks = 250;

    /// <summary>Ticks of the first scene whose batches and deltas are printed in full.</summary>
    private const int VerboseTicks = 2;

    private class Client
    {
        public PlayerMatchInfo Info;
        public List<PlayerMatchInfo> Bots = new List<PlayerMatchInfo>();
        public bool Joined;
        public uint SyncClientMs;
        public uint SyncServerMs;
        public bool HasState;
        public uint LastState;
        public uint NextTick;
        public SortedDictionary<uint, TickInput> Unconfirmed = new SortedDictionary<uint, TickInput>();
        public Dictionary<uint, GameSnapshot> World = new Dictionary<uint, GameSnapshot>();
        public int Batches, MinBatch = int.MaxValue, MaxBatch;
        public float Moved;
        public PlayerItemState? Seen;
    }

    private readonly Action<string> emit;
    private readonly bool snapshots;
    private readonly List<Client> clients = new List<Client>();
    private PlayerMatchInfo[] players = new PlayerMatchInfo[0];
    private int scenes;
    private int verboseTicks;

    // The summary window: what the server sent over SummaryTicks ticks.
    private uint windowStart;
    private uint windowEnd;
    private bool windowOpen;
    private readonly Dictionary<byte, int> deltas = new Dictionary<byte, int>();
    private int fromPrevious, fromOlder, full, changedPlayers, changedBalls, changedPickables, removed;

    private NetClients(Action<string> emit, bool snapshots)
    {
        this.emit = emit;
        this.snapshots = snapshots;
    }

    /// <summary>
    /// The connection to the network service, kept across scenes as the game keeps it: the
    /// service's server side (ServerGS, which makes the level manager go online) and a ClientGS
    /// (which makes it send each player a delta), then the clients that listen to the service.
    /// </summary>
    public static NetClients Connect(Action<string> emit, bool snapshots)
    {
        GameObject network = new GameObject("Network");
        UnityEngine.Object.DontDestroyOnLoad(network);
        ServerGS service = network.AddComponent<ServerGS>();
        network.AddComponent<ClientGS>();
        NetClients clients = new NetClients(emit, snapshots);
        service.Delivered += clients.Receive;
        return clients;
    }

    private static uint ClockMs => (uint)Math.Round(Time.timeAsDouble * 1000.0);

    private string Name(byte id) => players.FirstOrDefault(p => p.PlayerId == id)?.Name ?? id.ToString(CultureInfo.InvariantCulture);

    private bool Verbose => snapshots || (scenes == 1 && verboseTicks < VerboseTicks);

    /// <summary>
    /// One frame of every client: join and clock sync once per scene, then the batch of unconfirmed
    /// inputs, input(tick) giving the controller of each new tick. Returns the next tick to make.
    /// </summary>
    public uint Send(Func<uint, TickInput> input)
    {
        ServerGS service = ServerGS.Instance;
        uint next = 0;
        foreach (Client client in clients)
        {
            byte id = client.Info.PlayerId;
            if (!client.Joined)
            {
                emit("[Client " + id + "] PlayerJoined(" + id + ")");
                service.PlayerJoined(id);
                foreach (PlayerMatchInfo bot in client.Bots)
                {
                    emit("[Client " + id + "] PlayerJoined(" + bot.PlayerId + ") for its bot " + bot.Name);
                    service.PlayerJoined(bot.PlayerId);
                }
                client.Joined = true;
                uint now = ClockMs;
                emit("[Client " + id + "] TimeSyncRequest(" + id + ", " + now + ")");
                service.TimeSyncRequest(id, now);
            }

            uint serverTick = (client.SyncServerMs + (ClockMs - client.SyncClientMs)) / TimeData.TickRateMs;
            for (; client.NextTick <= serverTick; client.NextTick++)
                client.Unconfirmed[client.NextTick] = input(client.NextTick);
            next = Math.Max(next, client.NextTick);

            TickInput[] batch = client.Unconfirmed.Reverse().Select(i => i.Value).ToArray();
            if (batch.Length == 0)
                continue;
            uint newest = client.Unconfirmed.Keys.Last();
            if (Verbose)
                emit("[Client " + id + "] SendInputs(" + newest + ", " + id + ", " + batch.Length + " inputs: ticks " + newest + ".."
                    + client.Unconfirmed.Keys.First() + ", " + (client.HasState ? "last state " + client.LastState : "no state yet") + ")");
            service.SendInputs(newest, id, batch);
            client.Batches++;
            client.MinBatch = Math.Min(client.MinBatch, batch.Length);
            client.MaxBatch = Math.Max(client.MaxBatch, batch.Length);
        }
        return next;
    }

    /// <summary>
    /// What the service delivers to the clients.
    /// </summary>
    private void Receive(string message, object[] args)
    {
        if (message == nameof(IServiceGameServer.ServerIsReady))
        {
            Summary();
            scenes++;
            players = (PlayerMatchInfo[])args[1];
            clients.Clear();
            foreach (PlayerMatchInfo info in players.Where(p => !p.isBot && !p.isReplacementBot))
                clients.Add(new Client { Info = info });
            if (clients.Count > 0)
                clients[0].Bots.AddRange(players.Where(p => p.isBot || p.isReplacementBot));
        }
        else if (message == nameof(IServiceGameServer.TimeSyncResponse))
        {
            Client client = clients.FirstOrDefault(c => c.Info.PlayerId == (byte)args[0]);
            if (client != null)
            {
                client.SyncClientMs = (uint)args[1];
                client.SyncServerMs = (uint)args[2];
            }
        }
        else if (message == nameof(IServiceGameServer.SendGameState) && args.Length == 2)
        {
            Delta((byte)args[0], (GameSnapshotDelta)args[1]);
        }
    }

    private void Delta(byte playerId, GameSnapshotDelta delta)
    {
        if (windowOpen && delta.TickId >= windowStart + SummaryTicks)
            Summary();
        if (!windowOpen)
        {
            windowOpen = true;
            windowStart = delta.TickId;
        }
        windowEnd = delta.TickId;
        if (!snapshots && Verbose)
            emit("[ServerGS] " + ServerSenderOffline.FormatMessage(nameof(IServiceGameServer.SendGameState), new object[] { playerId, delta }));
        if (playerId == players[players.Length - 1].PlayerId && scenes == 1)
            verboseTicks++;

        deltas.TryGetValue(playerId, out int count);
        deltas[playerId] = count + 1;
        if (!delta.HasBaseline)
            full++;
        else if (delta.BaselineTickId + 1 == delta.TickId)
            fromPrevious++;
        else
            fromOlder++;
        changedPlayers += delta.Players.Count;
        changedBalls += delta.Balls.Count;
        changedPickables += delta.Pickables.Count;
        removed += delta.RemovedPlayers.Count + delta.RemovedBalls.Count + delta.RemovedPickables.Count;

        Client client = clients.FirstOrDefault(c => c.Info.PlayerId == playerId);
        if (client == null)
            return;
        GameSnapshot world = new GameSnapshot { TickId = delta.TickId };
        if (delta.HasBaseline)
        {
            if (!client.World.TryGetValue(delta.BaselineTickId, out GameSnapshot baseline))
            {
                emit("[Client " + playerId + "] state " + delta.TickId + ": baseline " + delta.BaselineTickId + " unknown");
                return;
            }
            world.Players = new Dictionary<byte, PlayerItemState>(baseline.Players);
            world.Balls = new Dictionary<byte, BallItemState>(baseline.Balls);
            world.Pickables = new Dictionary<byte, PickableItemState>(baseline.Pickables);
        }
        foreach (KeyValuePair<byte, PlayerItemState> state in delta.Players)
            world.Players[state.Key] = state.Value;
        foreach (KeyValuePair<byte, BallItemState> state in delta.Balls)
            world.Balls[state.Key] = state.Value;
        foreach (KeyValuePair<byte, PickableItemState> state in delta.Pickables)
            world.Pickables[state.Key] = state.Value;
        delta.RemovedPlayers.ForEach(id => world.Players.Remove(id));
        delta.RemovedBalls.ForEach(id => world.Balls.Remove(id));
        delta.RemovedPickables.ForEach(id => world.Pickables.Remove(id));

        client.World[delta.TickId] = world;
        foreach (uint old in client.World.Keys.Where(t => t + GameStateInterpolator.HistorySize < delta.TickId).ToList())
            client.World.Remove(old);
        client.HasState = true;
        client.LastState = delta.TickId;
        foreach (uint confirmed in client.Unconfirmed.Keys.Where(t => t <= delta.TickId).ToList())
            client.Unconfirmed.Remove(confirmed);

        if (world.Players.TryGetValue(playerId, out PlayerItemState self))
        {
            if (client.Seen.HasValue)
            {
                float step = new Vector2(self.PositionX - client.Seen.Value.PositionX, self.PositionZ - client.Seen.Value.PositionZ).magnitude;
                if (step < 2f)
                    client.Moved += step;
            }
            client.Seen = self;
        }
    }

    /// <summary>
    /// One line for the window: each client's batches and where its player went by the states it
    /// received, then the deltas sent per player, their baselines and what they carried.
    /// </summary>
    public void Summary()
    {
        if (!windowOpen)
            return;
        windowOpen = false;
        int total = deltas.Values.Sum();
        string Average(int sum) => (sum / (float)Math.Max(1, total)).ToString("0.#", CultureInfo.InvariantCulture);
        string F(float value) => value.ToString("0.#", CultureInfo.InvariantCulture);
        IEnumerable<string> sent = clients.Select(c => Name(c.Info.PlayerId) + " " + c.Batches + " batches of " + (c.Batches == 0 ? "0" : c.MinBatch == c.MaxBatch ? c.MinBatch.ToString(CultureInfo.InvariantCulture) : c.MinBatch + "-" + c.MaxBatch)
            + " inputs, moved " + F(c.Moved) + " m" + (c.Seen.HasValue ? " to (" + F(c.Seen.Value.PositionX) + ", " + F(c.Seen.Value.PositionZ) + ")" : ""));
        emit("[Net] ticks " + windowStart + ".." + windowEnd + ": " + string.Join("; ", sent)
            + "; deltas " + string.Join(", ", deltas.OrderBy(d => d.Key).Select(d => Name(d.Key) + " " + d.Value))
            + " (from the previous tick " + fromPrevious + ", older " + fromOlder + ", whole " + full + ")"
            + ", each changing " + Average(changedPlayers) + " players, " + Average(changedBalls) + " balls, " + Average(changedPickables) + " pickables"
            + ", " + removed + " removed");
        foreach (Client client in clients)
        {
            client.Batches = 0;
            client.MinBatch = int.MaxValue;
            client.MaxBatch = 0;
            client.Moved = 0f;
        }
        deltas.Clear();
        fromPrevious = fromOlder = full = changedPlayers = changedBalls = changedPickables = removed = 0;
    }
}
