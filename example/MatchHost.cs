using System;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Tools;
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
    /// <summary>The scripted players' input script (InputScript format); null for each mode's own default.</summary>
    public string InputScript;
    /// <summary>Overrides the mode's maxScore when set.</summary>
    public int? MaxScore;
    /// <summary>Overrides the mode's time of play (MultiplayerModeData.gameDuration, seconds) when set.</summary>
    public float? Time;
    /// <summary>A random session: after each match the players vote for the next mode.</summary>
    public bool Random;
    /// <summary>The session's modes, the game's mode inventory (ids in this order), Mode naming the
    /// first played; null for one of each mode in Modes/, by name.</summary>
    public List<ModeSetup> Modes;
    public BotLevel BotLevel = BotLevel.Medium;
    public bool Snapshots;
    /// <summary>Runs online: the scripted players' clients reach the server through the network service.</summary>
    public bool Online;
    public int MaxFrames = 200000;
}

public class MatchResult
{
    public class Round
    {
        /// <summary>Kills and round points per player id, as the round ended (ShowScore).</summary>
        public Dictionary<byte, int> Kills = new Dictionary<byte, int>();
        public Dictionary<byte, int> Points = new Dictionary<byte, int>();
        /// <summary>Goals per team in team goal modes (LevelManagerServer.GetTeamWithScores).</summary>
        public Dictionary<Team, float> TeamGoals = new Dictionary<Team, float>();
        /// <summary>The mode played, and each player's lives left as the round ended.</summary>
        public string Mode;
        public Dictionary<byte, int> Lives = new Dictionary<byte, int>();
    }

    public List<string> Lines = new List<string>();
    public List<string> States = new List<string>();
    public List<Round> Rounds = new List<Round>();
    public Dictionary<byte, int> Scores = new Dictionary<byte, int>();
    /// <summary>Per player id, over the whole game: metres moved on the floor, rolls charged, kicks.</summary>
    public Dictionary<byte, (float Moved, int Rolls, int Kicks)> Activity = new Dictionary<byte, (float, int, int)>();
    public byte[] FinalOrder = new byte[0];
    /// <summary>AchivementsManager's counts at the end, by achievement.</summary>
    public Dictionary<string, int> Achievements = new Dictionary<string, int>();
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
        /// <summary>
        /// Warnings and errors already printed, with how often each came again since (collapsed, as
        /// Unity's console can).
        /// </summary>
        public readonly Dictionary<string, int> Repeats = new Dictionary<string, int>();

        public HostLog(Action<string> print, bool snapshots)
        {
            this.print = print;
            this.snapshots = snapshots;
        }

        public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
        {
            string message = string.Format(format, args);
            if (logType != LogType.Log && Repeats.ContainsKey(logType + ": " + message))
                Repeats[logType + ": " + message]++;
            else if (logType != LogType.Log)
            {
                Repeats[logType + ": " + message] = 0;
                print(logType + ": " + message);
            }
            else if ((message.StartsWith("[Sender] ") || message.StartsWith("[ServerGS] ")) && (snapshots || !message.Contains("] SendGameState(")))
                print(message);
            else if (message.StartsWith("[Arena] ") || message.StartsWith("[Level] "))
                print(message);
        }

        public void LogException(Exception exception, UnityEngine.Object context)
        {
            string at = exception.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => !l.StartsWith("at System.")) ?? "";
            print("Exception: " + exception.GetType().Name + ": " + exception.Message + " " + at);
        }
    }

    /// <summary>
    /// Prints the match clock's events: time up (TimeOut) and the end of the extra time.
    /// </summary>
    private class ClockLog : MMEventListener<DralaLioEvent>
    {
        private readonly Action<string> print;

        public ClockLog(Action<string> print)
        {
            this.print = print;
        }

        public void OnMMEvent(DralaLioEvent dralaLioEvent)
        {
            if (dralaLioEvent.EventType == DralaLioEventTypes.TimeOut)
                print("[Event] TimeOut");
            else if (dralaLioEvent.EventType == DralaLioEventTypes.GameEndAnnouncementStart)
                print("[Event] GameEndAnnouncementStart");
        }
    }

    public static MatchResult Run(MatchOptions options, Action<string> print)
    {
        List<ModeSetup> modes = options.Modes ?? ModeSetup.All().OrderBy(t => t.Name, StringComparer.Ordinal).Select(t => (ModeSetup)Activator.CreateInstance(t)).ToList();
        ModeSetup setup = modes.FirstOrDefault(m => string.Equals(m.GetType().Name, options.Mode, StringComparison.OrdinalIgnoreCase));
        if (setup == null)
            throw new ArgumentException("unknown mode '" + options.Mode + "'; modes: " + string.Join(", ", modes.Select(m => m.GetType().Name)));
        if (options.Players < 1 || options.Players + options.Bots < 2 || options.Players + options.Bots > 4)
            throw new ArgumentException("a match needs 1 to 4 scripted players and 2 to 4 players in all");

        MatchResult result = new MatchResult();
        Action<string> emit = line =>
        {
            result.Lines.Add(line);
            print(line);
        };
        ILogHandler previousLog = Debug.unityLogger.logHandler;
        HostLog log = new HostLog(emit, options.Snapshots);
        Debug.unityLogger.logHandler = log;
        ClockLog clock = new ClockLog(emit);
        clock.MMEventStartListening();
        try
        {
            EngineLoop.Reset(options.Seed);
            SceneKit.DefineLayers();
            InputScript script = options.InputScript == null ? null : InputScript.Parse(options.InputScript, emit);

            Dictionary<MultiplayerModeData, ModeSetup> setups = BuildHolders(modes, setup, options);
            if (options.Random)
                emit("Modes: " + string.Join(", ", GameModeInventory.Instance.MultiplayerModes.Select((m, id) => id + " " + m.name)));
            NetClients net = options.Online ? NetClients.Connect(emit, options.Snapshots) : null;
            Addressables.Register(Prefabs.PlayerKey, Prefabs.Player(modes.SelectMany(m => m.Difficulties()).ToList()));

            int bodies = options.Players + options.Bots;
            bool podium = false;
            ModeSetup filled = modes.Last();
            SceneManager.sceneLoaded += (scene, loadMode) =>
            {
                emit("[Scene] " + scene.name);
                if (scene.name == AddressableSceneManager.PodiumSceneName)
                {
                    podium = true;
                    return;
                }
                // The level of the mode now played; another mode's game data replaces the last one's.
                ModeSetup level = setups[GameType.Instance.gameModeData];
                if (level != filled)
                {
                    FillGameData(GameType.Instance, level, NewMode(level));
                    filled = level;
                }
                level.BuildLevel(bodies);
                SceneKit.Managers(level.LevelData());
                // Without --input, the scripted players play this mode's default script.
                if (options.InputScript == null)
                    script = InputScript.Parse(level.DefaultInput, emit);
            };
            SceneManager.LoadScene(setup.SceneName);

            Play(options, () => script, emit, result, () => podium, net);
            net?.Summary();

            GameManager gameManager = GameManager.Instance;
            result.Scores = new Dictionary<byte, int>(gameManager.scores);
            result.FinalOrder = MatchInfoHolder.Instance.FinalOrder ?? gameManager.GetFinalOrder();
            result.GameOver = podium && result.States.Contains("GameOver");
            List<PlayerMatchInfo> infos = MatchInfoHolder.Instance.GetMatchInfo().PlayersInfos;
            string Name(byte id) => infos.First(p => p.PlayerId == id).Name;
            foreach (var repeat in log.Repeats.Where(r => r.Value > 0))
                emit(repeat.Key + " (" + repeat.Value + " more times)");
            emit(result.GameOver ? "Game over after " + result.Rounds.Count + " rounds." : "Stopped after " + options.MaxFrames + " frames, without game over.");
            for (int i = 0; i < result.Rounds.Count; i++)
                emit("Round " + (i + 1) + " (" + result.Rounds[i].Mode + "): kills " + string.Join(", ", result.Rounds[i].Kills.Select(k => Name(k.Key) + " " + k.Value))
                    + "; points " + string.Join(", ", result.Rounds[i].Points.Select(k => Name(k.Key) + " " + k.Value))
                    + (result.Rounds[i].TeamGoals.Count > 0 ? "; team goals " + string.Join(", ", result.Rounds[i].TeamGoals.OrderBy(t => t.Key).Select(t => TeamName(t.Key) + " " + t.Value)) : ""));
            emit("Activity: " + string.Join(", ", result.Activity.OrderBy(a => a.Key).Select(a => Name(a.Key) + " moved " + a.Value.Moved.ToString("0") + " m, rolled " + a.Value.Rolls + ", kicked " + a.Value.Kicks)));
            emit("Final scores: " + string.Join(", ", result.Scores.Select(s => Name(s.Key) + " " + s.Value)));
            emit("Final order: " + string.Join(", ", result.FinalOrder.Select(Name)));
            result.Achievements = new Dictionary<string, int>(AchivementsManager.Instance.Counts);
            emit("Achievements: " + (result.Achievements.Count == 0 ? "none" : string.Join(", ", result.Achievements.Select(a => a.Key + " " + a.Value))));
            return result;
        }
        finally
        {
            Debug.unityLogger.logHandler = previousLog;
            clock.MMEventStopListening();
        }
    }

    /// <summary>
    /// A playing team's name (Team has several names for each of them).
    /// </summary>
    private static string TeamName(Team team) => team == Team.Red ? "Red" : team == Team.Blue ? "Blue" : team.ToString();

    /// <summary>
    /// The objects kept across scenes: the game type with its data, the match info with the
    /// players (scripted first, then bots), and the game's other holders.
    /// </summary>
    private static Dictionary<MultiplayerModeData, ModeSetup> BuildHolders(List<ModeSetup> modes, ModeSetup setup, MatchOptions options)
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

        game.gamePhysicData = ScriptableObject.CreateInstance<GamePhysicData>();
        game.gamePhysicData.layerMaskAimAssist = (1 << SceneKit.WallLayer) | (1 << SceneKit.HoleLayer);
        game.botLevel = options.BotLevel;
        game.isRandom = options.Random;

        // The game's modes, one per setup: the votes draw from them.
        Dictionary<MultiplayerModeData, ModeSetup> setups = new Dictionary<MultiplayerModeData, ModeSetup>();
        foreach (ModeSetup each in modes)
        {
            MultiplayerModeData mode = NewMode(each);
            FillGameData(game, each, mode);
            if (options.MaxScore.HasValue)
                mode.maxScore = options.MaxScore.Value;
            if (options.Time.HasValue)
                mode.gameDuration = options.Time.Value;
            inventory.MultiplayerModes.Add(mode);
            setups[mode] = each;
        }
        MultiplayerModeData first = inventory.MultiplayerModes[modes.IndexOf(setup)];
        game.SetMutliplayerGameModeData(first);

        match.SceneName = setup.SceneName;
        match.ModeId = inventory.GetIdFromMode(first);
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
        return setups;
    }

    /// <summary>
    /// A mode as its setup names it: its type, its one stage, itself as its tie-breaker.
    /// </summary>
    private static MultiplayerModeData NewMode(ModeSetup setup)
    {
        MultiplayerModeData mode = ScriptableObject.CreateInstance<MultiplayerModeData>();
        mode.name = setup.GetType().Name;
        mode.multiplayerGameMode = setup.GameMode;
        mode.stagesName = new[] { setup.SceneName };
        mode.TieBreakerMode = mode;
        return mode;
    }

    /// <summary>
    /// The game's data for a mode: fresh general and preset data, then the mode's own settings
    /// (its ball pools, presets and props) in them and in mode.
    /// </summary>
    private static void FillGameData(GameType game, ModeSetup setup, MultiplayerModeData mode)
    {
        game.gameGeneralData = ScriptableObject.CreateInstance<GameGeneralData>();
        game.gameGeneralData.ballLayer = (1 << SceneKit.BallLayer) | (1 << SceneKit.PlayerLayer);
        game.modeData = ScriptableObject.CreateInstance<GamePresetData>();
        setup.FillData(game, mode);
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
    /// A scripted player's input in a mode vote: the button of its option (Roll, Kick, Third for
    /// options 0, 1, 2) pressed on one tick 2 s into the vote (after the 1.8 s reveal), each player
    /// 10 ticks after the one before; none for option -1.
    /// </summary>
    private static TickInput Ballot(int option, byte id, uint ticks)
    {
        if (option < 0 || ticks != 100 + 10 * id)
            return default;
        return new TickInput { Roll = option == 0, RollDown = option == 0, Kick = option == 1, KickDown = option == 1, ThirdDown = option == 2 };
    }

    /// <summary>
    /// Steps frames until the podium loads. Before each frame every scripted player's client
    /// sends its input for each tick up to the level's TickId; after it, a room state newly
    /// entered is printed. In a mode vote scripted player i votes for option (seed + i) mod 3 of the
    /// modes shown (ShowVoteEvent); with fewer than three shown they leave it to the draw, as a
    /// press there indexes past the options (RoomState_ModeVote reads all three).
    /// </summary>
    private static void Play(MatchOptions options, Func<InputScript> script, Action<string> emit, MatchResult result, Func<bool> podium, NetClients net)
    {
        LevelManagerServer level = null;
        RoomStateBase state = null;
        uint nextTick = 0;
        uint runningFrom = 0;
        uint voteFrom = 0;
        int[] ballots = new int[options.Players];
        Dictionary<PlayerItem, (Vector3, PlayerState)> seen = new Dictionary<PlayerItem, (Vector3, PlayerState)>();
        for (int frame = 0; frame < options.MaxFrames && !podium(); frame++)
        {
            if (level != null && level.RoomState != null)
            {
                bool press = PressStates.Contains(level.State.Value);
                bool running = level.State.Value == GameState.Running;
                bool vote = level.RoomState is RoomState_ModeVote;
                TickInput Controller(uint tick) => press ? new TickInput { Roll = true, RollDown = true }
                    : running ? script().Input((int)(tick - runningFrom)) : default;
                if (net != null)
                    nextTick = net.Send(Controller);
                else
                for (; nextTick <= level.TickId; nextTick++)
                {
                    TickInput input = Controller(nextTick);
                    for (byte id = 0; id < options.Players; id++)
                        level.SendInputs(nextTick, id, vote ? Ballot(ballots[id], id, nextTick - voteFrom) : input, level.ProcessedTickId);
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
            if (state is RoomState_ModeVote)
            {
                voteFrom = nextTick;
                string shown = result.Lines.Last(l => l.StartsWith("[Sender] ShowVoteEvent("));
                string ids = shown.Substring(shown.IndexOf('[', 9) + 1).TrimEnd(')', ']');
                int count = ids.Length == 0 ? 0 : ids.Split(',').Length;
                for (int i = 0; i < ballots.Length; i++)
                    ballots[i] = count >= 3 ? ((options.Seed + i) % 3 + 3) % 3 : -1;
            }
            if (state is RoomState_ShowScore)
            {
                MatchResult.Round round = new MatchResult.Round { Mode = GameType.Instance.gameModeData.name };
                foreach (PlayerMatch player in level.PlayersMatch)
                {
                    round.Kills[player.PlayerId] = player.PlayerStats.kills;
                    round.Points[player.PlayerId] = player.PlayerStats.finalScore;
                    round.Lives[player.PlayerId] = player.PlayerStats.lives;
                }
                if (level.GameModeData.CompareMultiplayerType(MultiplayerType.teamWork))
                    round.TeamGoals = level.GetTeamWithScores();
                result.Rounds.Add(round);
            }
        }
    }
}
