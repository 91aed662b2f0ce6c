using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.PlayerLoop;
using Xunit;

/// <summary>
/// A mode's level from the start program (MatchHost runs its first frame), then driven frame by
/// frame the way its clients do: before each frame every scripted player's client sends its input
/// for each tick up to the level's TickId (Roll pressed in the room states that wait for a press),
/// through LevelManagerServer.SendInputs, or online through the network service. Bots play
/// through their AIController. What the game logs goes into Sent with the time it was logged (the
/// snapshots left out); its errors also into Errors; an exception it logs is thrown. Disposed, it
/// tears the level down.
/// </summary>
internal class LevelDriver : ILogHandler, IDisposable
{
    private static readonly GameState[] PressStates =
    {
        GameState.CanFlipPostCard, GameState.CanSkipFlipPostCard, GameState.CanSkipGameControlsDescription,
    };

    public readonly List<(float Time, string Line)> Sent = new List<(float, string)>();
    public readonly List<string> Errors = new List<string>();
    /// <summary>The scripted players: ids 0 to Players - 1; the bots come after.</summary>
    public readonly int Players;
    private readonly bool online;
    private uint nextTick;
    private ILogHandler previous;
    private bool tornDown;

    private LevelDriver(int players, bool online)
    {
        Players = players;
        this.online = online;
    }

    public LevelManagerServer Server => LevelManagerServer.Instance;
    public PlayerItem Player(byte id) => Server.Players[id].PlayerItem;

    /// <summary>
    /// The level of a match of mode with players scripted players and bots bots, seeded, after
    /// its first frame, with this driver taking what the game logs.
    /// </summary>
    public static LevelDriver Start(string mode, int players = 2, int bots = 0, int seed = 1, bool online = false)
    {
        MatchHost.Run(new MatchOptions { Mode = mode, Players = players, Bots = bots, Seed = seed, Online = online, MaxFrames = 1 }, line => { });
        LevelDriver driver = new LevelDriver(players, online) { previous = Debug.unityLogger.logHandler };
        Debug.unityLogger.logHandler = driver;
        return driver;
    }

    /// <summary>
    /// Start, then stepped (the scripted players pressing through the screens) until the room runs.
    /// </summary>
    public static LevelDriver Running(string mode, int players = 2, int bots = 0, int seed = 1)
    {
        LevelDriver driver = Start(mode, players, bots, seed);
        driver.StepUntil(() => driver.Server.State.Value == GameState.Running, 2000);
        Assert.Equal(GameState.Running, driver.Server.State.Value);
        return driver;
    }

    /// <summary>
    /// Sends every scripted client's input up to the level's tick (a press where the room waits
    /// for one, else input(tick, player), idle by default), then steps one frame.
    /// </summary>
    public void Step(Func<uint, byte, TickInput> input = null) =>
        StepSending((tick, id) => input == null ? default(TickInput) : input(tick, id));

    /// <summary>
    /// Step, where input(tick, player) null sends nothing for that player and tick.
    /// </summary>
    public void StepSending(Func<uint, byte, TickInput?> input)
    {
        bool press = PressStates.Contains(Server.State.Value);
        for (; nextTick <= Server.TickId; nextTick++)
        {
            for (byte id = 0; id < Players; id++)
            {
                TickInput? sent = press ? new TickInput { Roll = true, RollDown = true } : input(nextTick, id);
                if (!sent.HasValue)
                    continue;
                if (online)
                    ServerGS.Instance.SendInputs(nextTick, id, new[] { sent.Value });
                else
                    Server.SendInputs(nextTick, id, sent.Value, Server.ProcessedTickId);
            }
        }
        EngineLoop.Step();
    }

    public void Steps(int frames, Func<uint, byte, TickInput> input = null)
    {
        for (int i = 0; i < frames; i++)
            Step(input);
    }

    /// <summary>
    /// Steps until done() or frames run out; true when done.
    /// </summary>
    public bool StepUntil(Func<bool> done, int frames, Func<uint, byte, TickInput> input = null)
    {
        for (int i = 0; i < frames && !done(); i++)
            Step(input);
        return done();
    }

    /// <summary>
    /// Steps until the game clock has gone on by seconds.
    /// </summary>
    public void StepFor(float seconds, Func<uint, byte, TickInput> input = null)
    {
        float end = Time.time + seconds;
        while (Time.time < end)
            Step(input);
    }

    /// <summary>The lines logged, in order.</summary>
    public List<string> Lines => Sent.Select(s => s.Line).ToList();
    public bool Has(string line) => Sent.Any(s => s.Line == line);
    public bool HasPrefix(string prefix) => Sent.Any(s => s.Line.StartsWith(prefix));
    public int Count(string prefix) => Sent.Count(s => s.Line.StartsWith(prefix));
    /// <summary>When line was first logged.</summary>
    public float SentAt(string line) => Sent.First(s => s.Line == line).Time;
    public List<(float Time, string Line)> Starting(string prefix) => Sent.Where(s => s.Line.StartsWith(prefix)).ToList();

    /// <summary>
    /// The distance of v on the floor's plane.
    /// </summary>
    public static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

    /// <summary>
    /// The stick held at (x, y) (y forward).
    /// </summary>
    public static TickInput Stick(float x, float y) => new TickInput { MoveX = x, MoveY = y, Move = new Vector2(x, y) };

    /// <summary>
    /// The stick of a player walking toward a point (on the floor's plane).
    /// </summary>
    public static TickInput Toward(PlayerItem player, Vector3 to)
    {
        Vector3 d = to - player.transform.position;
        Vector2 stick = new Vector2(d.x, d.z).normalized;
        return Stick(stick.x, stick.y);
    }

    /// <summary>
    /// A shot as PlayerKick.Shoot gives it: the item's new tier, then the kick by kicker along dir.
    /// </summary>
    public static void Shoot(ComponentManager item, PlayerItem kicker, Vector2 dir, SpeedState tier = SpeedState.High)
    {
        item.BallSpeedState.SetSpeedState(tier);
        item.ItemController.GetKicked(kicker, dir.normalized);
    }

    /// <summary>
    /// Tears the level down (what that logs is dropped), so that the next match starts clean, and
    /// gives the log back.
    /// </summary>
    public void Dispose()
    {
        tornDown = true;
        EngineLoop.Reset();
        Debug.unityLogger.logHandler = previous;
    }

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
        if (tornDown)
            return;
        string line = string.Format(format, args);
        if (logType == LogType.Error || logType == LogType.Exception)
            Errors.Add(line);
        if (!line.StartsWith("[Sender] SendGameState(") && !line.StartsWith("[ServerGS] SendGameState("))
            Sent.Add((Time.time, line));
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
        if (!tornDown)
            throw exception;
    }
}
