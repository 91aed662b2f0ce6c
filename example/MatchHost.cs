using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;

public class MatchOptions
{
    public string Mode = "Ffa";
    /// <summary>Scripted (human) players; they come first, then the bots.</summary>
    public int Players = 1;
    public int Bots = 3;
    public int Seed;
    /// <summary>The scripted players' input script (InputScript format); null for the default.</summary>
    public string InputScript;
    /// <summary>Overrides the mode's maxScore when set.</summary>
    public int? MaxScore;
    public BotLevel BotLevel = BotLevel.Medium;
    public bool Snapshots;
    public int MaxFrames = 200000;
}

public class MatchResult
{
    public class Round
    {
        /// <summary>Kills and round points per player id, as the round ended (ShowScore).</summary>
        public Dictionary<byte, int> Kills = new Dictionary<byte, int>();
        public Dictionary<byte, int> Points = new Dictionary<byte, int>();
    }

    public List<string> Lines = new List<string>();
    public List<string> States = new List<string>();
    public List<Round> Rounds = new List<Round>();
    public Dictionary<byte, int> Scores = new Dictionary<byte, int>();
    /// <summary>Per player id, over the whole game: metres moved on the floor, rolls charged, kicks.</summary>
    public Dictionary<byte, (float Moved, int Rolls, int Kicks)> Activity = new Dictionary<byte, (float, int, int)>();
    public byte[] FinalOrder = new byte[0];
    public bool GameOver;
}

/// <summary>
/// Unity's part of a match, and no more: the persistent holders and their data, the prefabs,
/// each match scene as it loads, the scripted players' controllers, and the frames.
/// </summary>
public static class MatchHost
{
    /// <summary>
    /// Room states that wait for a player's press; the scripted players press in them as a player
    /// at the screen would.
    /// </summary>
    private static readonly GameState[] PressStates =
    {
        GameState.CanFlipPostCard, GameState.CanSkipFlipPostCard, GameState.CanSkipGameControlsDescription,
        GameState.CanSkipDescriptionScreen, GameState.NonRandomMatch, GameState.TieBreaker, GameState.GameOver,
    };

    private class HostLog : ILogHandler
    {
        private readonly Action<string> print;
        private readonly bool snapshots;

        public HostLog(Action<string> print, bool snapshots)
        {
            this.print = print;
            this.snapshots = snapshots;
        }

        public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
        {
            string message = string.Format(format, args);
            if (logType != LogType.Log)
                print(logType + ": " + message);
            else if (message.StartsWith("[Sender] ") && (snapshots || !message.StartsWith("[Sender] SendGameState(")))
                print(message);
            else if (message.StartsWith("[Level] "))
                print(message);
        }

        public void LogException(Exception exception, UnityEngine.Object context)
        {
            string at = exception.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => !l.StartsWith("at System.")) ?? "";
            print("Exception: " + exception.GetType().Name + ": " + exception.Message + " " + at);
        }
    }

    public static MatchResult Run(MatchOptions options, Action<string> print)
    {
        ModeSetup setup = ModeSetup.Find(options.Mode);
        if (setup == null)
            throw new ArgumentException("unknown mode '" + options.Mode + "'; modes: " + string.Join(", ", ModeSetup.All().Select(t => t.Name)));
        if (options.Players < 1 || options.Players + options.Bots < 2 || options.Players + options.Bots > 4)
            throw new ArgumentException("a match needs 1 to 4 scripted players and 2 to 4 players in all");

        MatchResult result = new MatchResult();
        Action<string> emit = line =>
        {
            result.Lines.Add(line);
            print(line);
        };
        ILogHandler previousLog = Debug.unityLogger.logHandler;
        Debug.unityLogger.logHandler = new HostLog(emit, options.Snapshots);
        try
        {
            EngineLoop.Reset(options.Seed);
            SceneKit.DefineLayers();
            InputScript script = InputScript.Parse(options.InputScript ?? setup.DefaultInput, emit);

            BuildHolders(setup, options);
            Addressables.Register(Prefabs.PlayerKey, Prefabs.Player(setup.Difficulties()));

            int bodies = options.Players + options.Bots;
            bool podium = false;
            SceneManager.sceneLoaded += (scene, loadMode) =>
            {
                emit("[Scene] " + scene.name);
                if (scene.name == AddressableSceneManager.PodiumSceneName)
                {
                    podium = true;
                    return;
                }
                ModeSetup level = ModeSetup.All().Select(t => (ModeSetup)Activator.CreateInstance(t)).FirstOrDefault(m => m.SceneName == scene.name) ?? setup;
                level.BuildLevel(bodies);
                SceneKit.Managers(level.LevelData());
            };
            SceneManager.LoadScene(setup.SceneName);

            Play(options, script, emit, result, () => podium);

            GameManager gameManager = GameManager.Instance;
            result.Scores = new Dictionary<byte, int>(gameManager.scores);
            result.FinalOrder = MatchInfoHolder.Instance.FinalOrder ?? gameManager.GetFinalOrder();
            result.GameOver = podium && result.States.Contains("GameOver");
            List<PlayerMatchInfo> infos = MatchInfoHolder.Instance.GetMatchInfo().PlayersInfos;
            string Name(byte id) => infos.First(p => p.PlayerId == id).Name;
            emit(result.GameOver ? "Game over after " + result.Rounds.Count + " rounds." : "Stopped after " + options.MaxFrames + " frames, without game over.");
            for (int i = 0; i < result.Rounds.Count; i++)
                emit("Round " + (i + 1) + ": kills " + string.Join(", ", result.Rounds[i].Kills.Select(k => Name(k.Key) + " " + k.Value))
                    + "; points " + string.Join(", ", result.Rounds[i].Points.Select(k => Name(k.Key) + " " + k.Value)));
            emit("Activity: " + string.Join(", ", result.Activity.OrderBy(a => a.Key).Select(a => Name(a.Key) + " moved " + a.Value.Moved.ToString("0") + " m, rolled " + a.Value.Rolls + ", kicked " + a.Value.Kicks)));
            emit("Final scores: " + string.Join(", ", result.Scores.Select(s => Name(s.Key) + " " + s.Value)));
            emit("Final order: " + string.Join(", ", result.FinalOrder.Select(Name)));
            return result;
        }
        finally
        {
            Debug.unityLogger.logHandler = previousLog;
        }
    }

    /// <summary>
    /// The objects kept across scenes: the game type with its data, the match info with the
    /// players (scripted first, then bots), and the game's other holders.
    /// </summary>
    private static void BuildHolders(ModeSetup setup, MatchOptions options)
    {
        GameObject holders = new GameObject("Holders");
        UnityEngine.Object.DontDestroyOnLoad(holders);
        GameType game = holders.AddComponent<GameType>();
        GameModeInventory inventory = holders.AddComponent<GameModeInventory>();
        MatchInfoData match = holders.AddComponent<MatchInfoHolder>().GetMatchInfo();
        holders.AddComponent<ClientGSHolder>();
        holders.AddComponent<GameManager>();
        holders.AddComponent<GameDataLoader>();
        holders.AddComponent<AddressableSceneManager>();
        holders.AddComponent<AchivementsManager>();

        game.gameGeneralData = ScriptableObject.CreateInstance<GameGeneralData>();
        game.gamePhysicData = ScriptableObject.CreateInstance<GamePhysicData>();
        game.gamePhysicData.layerMaskAimAssist = (1 << SceneKit.WallLayer) | (1 << SceneKit.HoleLayer);
        game.gameGeneralData.ballLayer = (1 << SceneKit.BallLayer) | (1 << SceneKit.PlayerLayer);
        game.modeData = ScriptableObject.CreateInstance<GamePresetData>();
        game.botLevel = options.BotLevel;

        MultiplayerModeData mode = ScriptableObject.CreateInstance<MultiplayerModeData>();
        mode.name = options.Mode;
        mode.multiplayerGameMode = setup.GameMode;
        mode.stagesName = new[] { setup.SceneName };
        mode.TieBreakerMode = mode;
        setup.FillData(game, mode);
        if (options.MaxScore.HasValue)
            mode.maxScore = options.MaxScore.Value;
        game.SetMutliplayerGameModeData(mode);
        inventory.MultiplayerModes.Add(mode);

        match.SceneName = setup.SceneName;
        match.ModeId = 0;
        for (int i = 0; i < options.Players + options.Bots; i++)
        {
            bool bot = i >= options.Players;
            match.PlayersInfos.Add(new PlayerMatchInfo
            {
                PlayerId = (byte)i,
                Name = bot ? "Bot" + (i - options.Players + 1) : "Player" + (i + 1),
                isBot = bot,
                InputId = bot ? 0 : i,
            });
        }
    }

    /// <summary>
    /// Counts what the players' bodies do from frame to frame: distance on the floor, rolls
    /// charged (entering Queue) and kicks (entering Kick).
    /// </summary>
    private static void Watch(LevelManagerServer level, Dictionary<byte, (float Moved, int Rolls, int Kicks)> activity, Dictionary<PlayerItem, (Vector3 Position, PlayerState State)> seen)
    {
        foreach (PlayerItem item in level.PlayersItem)
        {
            if (item == null)
                continue;
            activity.TryGetValue(item.Id, out var counts);
            Vector3 position = item.transform.position;
            PlayerState state = item.CurrentState();
            if (seen.TryGetValue(item, out var before))
            {
                Vector3 step = position - before.Position;
                step.y = 0f;
                if (item.gameObject.activeSelf && position.y > 0f && step.magnitude < 2f)
                    counts.Moved += step.magnitude;
                if (state != before.State && state == PlayerState.Queue)
                    counts.Rolls++;
                if (state != before.State && state == PlayerState.Kick)
                    counts.Kicks++;
            }
            seen[item] = (position, state);
            activity[item.Id] = counts;
        }
    }

    /// <summary>
    /// Steps frames until the podium loads. Before each frame every scripted player's client
    /// sends its input for each tick up to the level's TickId; after it, a room state newly
    /// entered is printed.
    /// </summary>
    private static void Play(MatchOptions options, InputScript script, Action<string> emit, MatchResult result, Func<bool> podium)
    {
        LevelManagerServer level = null;
        RoomStateBase state = null;
        uint nextTick = 0;
        uint runningFrom = 0;
        Dictionary<PlayerItem, (Vector3, PlayerState)> seen = new Dictionary<PlayerItem, (Vector3, PlayerState)>();
        for (int frame = 0; frame < options.MaxFrames && !podium(); frame++)
        {
            if (level != null && level.RoomState != null)
            {
                bool press = PressStates.Contains(level.State.Value);
                bool running = level.State.Value == GameState.Running;
                for (; nextTick <= level.TickId; nextTick++)
                {
                    TickInput input = press ? new TickInput { Roll = true, RollDown = true }
                        : running ? script.Input((int)(nextTick - runningFrom)) : default;
                    for (byte id = 0; id < options.Players; id++)
                        level.SendInputs(nextTick, id, input, level.ProcessedTickId);
                }
            }

            EngineLoop.Step();

            LevelManagerServer current = LevelManagerServer.Instance;
            if (current != null)
                Watch(current, result.Activity, seen);
            if (current != level)
            {
                level = current;
                nextTick = 0;
            }
            if (level == null || level.RoomState == null || ReferenceEquals(level.RoomState, state))
                continue;
            state = level.RoomState;
            string name = state.GetType().Name.Replace("RoomState_", "");
            emit("[Room] " + name);
            result.States.Add(name);
            if (state is RoomState_Running)
                runningFrom = nextTick;
            if (state is RoomState_ShowScore)
            {
                MatchResult.Round round = new MatchResult.Round();
                foreach (PlayerMatch player in level.PlayersMatch)
                {
                    round.Kills[player.PlayerId] = player.PlayerStats.kills;
                    round.Points[player.PlayerId] = player.PlayerStats.finalScore;
                }
                result.Rounds.Add(round);
            }
        }
    }
}
