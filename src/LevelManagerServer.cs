/*
 * Runs the authoritative side of a match as a fixed-tick simulation in its own physics scene, and
 * decides spawning, kills, scoring and the end of the game. Start loads the player prefab through
 * Addressables, and the load callback then picks an online or offline Sender and Listener and sets
 * RoomState, which is what lets Update start ticking. Each frame, Update first simulates every
 * tick for which all players in Players have an input, building and sending a GameSnapshot per
 * tick. It then advances TickId to the TimeData clock while handing bots their inputs. Kills and
 * events funnel into CheckEndGameCondition and GameEnd, which either start golden goal or switch
 * RoomState to RoomState_Finished, and PlayersItem switches to TieBreakerPlayers while
 * isTieBreaker is set.
 */
using DralaLio;
using DralaLio.BallComponent;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using UnityEngine.AddressableAssets;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using UnityEngine.PlayerLoop;

/// <summary>
/// Listens for DralaLioEvent from OnEnable until OnDisable. OnMMEvent reacts to TimeOut,
/// StartGoldenGoal and ProcessScoreIfPlayerCrossedTheGoal and ignores every other event type.
/// </summary>
public class LevelManagerServer : SingletonMB<LevelManagerServer>, MMEventListener<DralaLioEvent>, ILevelManager
{

   

        /// <summary>
        /// Keyed by player id. GetTicks needs an input for the current tick from every entry here
        /// before it simulates, so a single entry without inputs holds back the whole world.
        /// ReceiveInputs logs and drops inputs for ids that are not keys here.
        /// </summary>
        public Dictionary<byte, PlayerMatch> Players = new Dictionary<byte, PlayerMatch>();

        /// <summary>
        /// Keyed by ball id. Each ball is ticked once per world update, and its key becomes the
        /// ball's id in every snapshot.
        /// </summary>
        public Dictionary<byte, BallItem> Balls = new Dictionary<byte, BallItem>();
        public Property<GameState> State = new Property<GameState>();
        /// <summary>
        /// Update divides TimeData.TimeMs by TimeData.TickRateMs to get the tick the clock has
        /// reached, and WorldUpdate steps physics by TimeData.TickRate per tick.
        /// </summary>
        public TimeData TimeData = new TimeData();

        /// <summary>
        /// Loaded asynchronously in Start and released in OnDisable. PlayerPrefab stays null until
        /// the load succeeds, and InstantiatePlayableCharacters clones it for each body.
        /// </summary>
        [SerializeField] private AssetReferenceGameObject _playerPrefabAssetRef;
        private PlayerItem PlayerPrefab;

        /// <summary>
        /// Every match participant, including those that get no PlayerItem. Snapshots, bot inputs,
        /// scores and end conditions iterate this list, while body-level loops use PlayersItem.
        /// </summary>
        public List<PlayerMatch> PlayersMatch = new List<PlayerMatch>();
        private List<PlayerItem> _PlayersItem = new List<PlayerItem>();
        /// <summary>
        /// The getter returns TieBreakerPlayers while isTieBreaker is true, so spawning, movement
        /// toggles, alive checks and team lookups then see only the tie-breaker bodies.
        /// InstantiatePlayableCharacters and Reset also add to or clear that list. The setter
        /// always replaces _PlayersItem, whatever the flag.
        /// </summary>
        public List<PlayerItem> PlayersItem
        {
            get
            {
                if (isTieBreaker)
                    return TieBreakerPlayers;
                else
                    return _PlayersItem;
            }

            set => _PlayersItem = value;
        }
        public List<PlayerItem> TieBreakerPlayers = new List<PlayerItem>();
        /// <summary>
        /// Null until FinishStartAfterAssetsLoaded runs, and Update does nothing while it is null.
        /// Its Tick runs first in each world update, and phases change by assigning a new state
        /// object (countdown, next round, finished).
        /// </summary>
        public RoomStateBase RoomState;

        /// <summary>
        /// Raised once per simulated, unpaused tick, after the managers and the special rules have
        /// ticked and before the physics step.
        /// </summary>
        public event TickEvent OnTick;
        public delegate void TickEvent();

        public GameManager GameManager { get; private set; }

        public GameType GameType { get; private set; }

        public GameGeneralData GameGeneralData { get; private set; }

        public MultiplayerModeData GameModeData { get; private set; }

        public DralaLio.SpecialRules.SpecialRulesManager SpecialRulesManager { get; private set; }

        public IServiceGameServer Sender { get; private set; }
        public IServiceGameServerListener Listener { get; private set; }

        /// <summary>
        /// TickId counts ticks of the server clock and is the tick bots give input for.
        /// ProcessedTickId is the next tick to simulate, and GetTicks stops once it has passed
        /// TickId.
        /// </summary>
        public uint TickId = 0;
        public uint ProcessedTickId = 0;
        /// <summary>
        /// PlayerTick is TickCount modulo 3 and is handed to each player's Tick. TickCount only
        /// grows on unpaused ticks.
        /// </summary>
        public int PlayerTick = 0;

        public int TickCount = 0;
        public int TickCountBis = 0;

        /// <summary>
        /// Caps how far either counter may lag. Update feeds at most this many clock ticks per
        /// frame, and GetTicks skips ProcessedTickId forward to stay within this many ticks of
        /// TickId.
        /// </summary>
        private const uint maxTicksToProcess = 20;


    public List<CheckPoint> SpawnPoints;



    public HolesManager HolesManager;

    public BouncersManager BouncersManager;
    public PickablesManager PickabalesManager;


    public FlipperManager FlipperManager;

    public StageBound stageBound;


    /// <summary>
    /// Holds the snapshot of each simulated tick. SendWorldState looks up the tick a player last
    /// acknowledged here and uses it as the base of that player's delta.
    /// </summary>
    private GameStateInterpolator Interpolator = new GameStateInterpolator();

    private PoolManager poolManager;
    private FloorManagerServer floorManager;
    private ImpactManager impactManager;
    private BallSpawnPointManager ballSpawnManager;


    /// <summary>
    /// The physics scene of this object's scene. It only moves when WorldUpdate calls Simulate.
    /// </summary>
    private PhysicsScene physicsScene;

    /// <summary>
    /// EndGameLogic returns at once while this is true; Reset clears it.
    /// </summary>
    public bool EndGameLogicHasBeenTriggered;


    //------------GAME MODE : goldenGoal---------//

    public bool goldenGoal = false;

    /// <summary>
    /// Non-null once the golden goal coroutine has started, which keeps StartGoldenGoal from
    /// starting a second one.
    /// </summary>
    public Coroutine goldenGoalCoroutine;


    /// <summary>
    /// Besides switching PlayersItem, makes InstantiatePlayableCharacters skip every player whose
    /// score is below the original mode's max score.
    /// </summary>
    public bool isTieBreaker = false;

    /// <summary>
    /// Runs once for the singleton and only sets up what needs no loaded asset. The rest waits for
    /// the prefab load to reach FinishStartAfterAssetsLoaded.
    /// </summary>
    protected override void Initialize()
    {
        SingletonMB<ClientGSHolder>.Instance.server = this;

        #region LoadingSceneMode
        // In test loading mode the whole root hierarchy is destroyed and nothing below runs.
        // FinishStartAfterAssetsLoaded checks the same mode again.
        if (SingletonMB<MatchInfoHolder>.Instance.GetMatchInfo().LoadingSceneMode == LoadingSceneMode.test)
        {
            Destroy(transform.root.gameObject);
            return;
        }
        #endregion

        // LevelManager must have a seperate Physics world to prevent interactions with Unity.Physics world
        Scene scene = gameObject.scene;
        physicsScene = scene.GetPhysicsScene();
        // This is a global setting. Unity stops stepping physics by itself, WorldUpdate steps this
        // scene once per tick, and Shutdown turns automatic simulation back on.
        Physics.autoSimulation = false;

        // Runs before the managers below are created, so its null-conditional Reset calls skip
        // them on this first pass.
        Reset();

        this.GameManager = SingletonMB<GameManager>.Instance;
        this.GameType = SingletonMB<GameType>.Instance;
        GameGeneralData = this.GameType.gameGeneralData;
        GameModeData = this.GameType.gameModeData;

        // Each manager receives this instance. HolesManager, FlipperManager and PickablesManager
        // are ticked in WorldUpdate.
        HolesManager = new HolesManager(this);
        BouncersManager = new BouncersManager(this);

        FlipperManager = new FlipperManager(this);
        PickabalesManager = new PickablesManager(this);

        // Searched for in the loaded scenes; stays null if no StageBound exists.
        stageBound = FindAnyObjectByType<StageBound>();
    }

  

  
    /// <summary>
    /// Only starts the prefab load. The remaining setup runs from the load callback, so RoomState
    /// stays null and Update idles until then.
    /// </summary>
    private void Start()
    {
        LoadAssets();
    }

    /// <summary>
    /// Completes setup once the player prefab is loaded. RoomState is set first, but the whole
    /// method runs in one call, so Update only sees it after every reference below is assigned.
    /// </summary>
    private void FinishStartAfterAssetsLoaded()
    {
        var matchInfo = SingletonMB<MatchInfoHolder>.Instance.GetMatchInfo();
        if (matchInfo.LoadingSceneMode == LoadingSceneMode.test)
            return;

        RoomState = new RoomState_Initialisation(this);

        // With a ServerGS singleton the match runs online: the listener is registered there, and
        // the server announces the scene name and player infos. Otherwise the offline sender and
        // listener are used.
        if (SingletonMB<ServerGS>.Instance != null)
        {
            Sender = new ServerSenderOnline();
            Listener = new ServerListenerOnline(this);
            SingletonMB<ServerGS>.Instance.ServiceGameServerListener = Listener;
            Sender.ServerIsReady(matchInfo.SceneName, matchInfo.PlayersInfos.ToArray());
        }
        else
        {
            Sender = new ServerSenderOffline();
            Listener = new ServerListenerOffline(this);
        }

        SpecialRulesManager = SingletonMB<DralaLio.SpecialRules.SpecialRulesManager>.Instance;


        poolManager = SingletonMB<PoolManager>.Instance;

        // Optional. Without a FloorManagerServer, the floor steps in WorldUpdate and
        // StartNextRound are skipped.
        if (SingletonMB<FloorManagerServer>.Instance != null)
        {
            floorManager = SingletonMB<FloorManagerServer>.Instance;
            floorManager.Reset();
        }

        impactManager = SingletonMB<ImpactManager>.Instance;
        ballSpawnManager = SingletonMB<BallSpawnPointManager>.Instance;

        // Initialised last, after Sender, Listener and the other managers are in place.
        poolManager.Init(this);
        SpecialRulesManager.CallOnInit(this);
    }

    public void LoadAssets()
    {
        // If the load fails, the callback does nothing, so setup never finishes and no tick runs.
        _playerPrefabAssetRef.LoadAssetAsync().Completed += OnAddressableLoaded;
    }



    /// <summary>
    /// Only a successful load continues. The prefab must carry a PlayerItem component, which
    /// becomes the template for every body.
    /// </summary>
    public void OnAddressableLoaded(AsyncOperationHandle<GameObject> handle)
    {
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            PlayerPrefab = handle.Result.GetComponent<PlayerItem>();
            FinishStartAfterAssetsLoaded();
        }
    }


    /// <summary>
    /// The order matters: bodies are created, then placed, then holes and ball spawns are
    /// initialised, and only then is PlayersMatch handed to GameManager. During a tie breaker, the
    /// achievement is counted only when GameManager lists exactly four players.
    /// </summary>
    public void RevealPlayersState()
    {
        InstantiatePlayableCharacters();
        SpawnCharacters();
        GameInitialization();
        GameManager.UpdatePlayerMatch(PlayersMatch);

        //TIE BREAKER
        if(GameManager.isTieBreaker)
        {
            if(GameManager.players.Count == 4)
            {
                AchivementsManager achivementsManager = SingletonMB<AchivementsManager>.Instance;
                if (achivementsManager != null)
                {
                    achivementsManager.IncrementTieBreaker();
                }
            }
        }


    }

    protected void GameInitialization()
    {

        
        HolesManager.InitialiseHoles();
        // The ball spawn manager is optional; when it is missing, ball spawn setup is skipped.
        ballSpawnManager?.Init();

    }

    /// <summary>
    /// These entry points forward to whichever Listener is active, online or offline. The first two
    /// pass 0 as the first argument.
    /// </summary>
    public void PlayerJoined()
    {
        Listener.PlayerJoined(0);
    }

    public void TimeSyncRequest(uint timeMs)
    {
        Listener.TimeSyncRequest(0, timeMs);
    }

    public void SendInputs(uint tickId, byte playerId, TickInput tickInput, uint lastStateReceivedId)
    {
        Listener.SendInputs(tickId, playerId, tickInput, lastStateReceivedId);
    }


    /// <summary>
    /// In team mode, on a level with team sides, teams are assigned at random and team-bound spawn
    /// points are used; every other case falls back to RespawnPlayers. CharacterReady is triggered
    /// in both cases.
    /// </summary>
    private void SpawnCharacters()
    {
        if (GameModeData.CompareMultiplayerType(MultiplayerType.teamWork) && SingletonMB<LevelDataHolder>.Instance.GetLevelData().hasSideForTeams)
        {
            List<TeamSetupData> usedTeams = new List<TeamSetupData>();
            // Builds the pool of team slots: two slots, one per team, plus two more when there are
            // more than two bodies. Example: three bodies give [data 1, data 0, data 1, data 0],
            // so at most two players share a team; a fifth body would draw from an empty pool.
            for (int i = 0; i < 2; i++)
            {
                if (i == 0 || PlayersItem.Count > 2)
                {
                    usedTeams.Add(GameGeneralData.teamSetupDatas[1]);
                    usedTeams.Add(GameGeneralData.teamSetupDatas[0]);
                }
            }
            Dictionary<byte, byte> playerTeam = new Dictionary<byte, byte>();
            for (int i = 0; i < PlayersItem.Count; i++)
            {
                // Slots are drawn at random without replacement, which shuffles the team
                // assignment. The slots are counted for the players with a body (PlayersItem), and
                // only those draw one.
                int teamIndex = UnityEngine.Random.Range(0, usedTeams.Count);
                TeamSetupData team = usedTeams[teamIndex];
                usedTeams.RemoveAt(teamIndex);
                PlayersItem[i].Player.SetupData.teamSetupData = team;
                playerTeam[PlayersItem[i].Id] = team.teamId;
            }
            // Sends each player id with its teamId, so clients learn the assignment.
            Sender.TeamSetupData(playerTeam);
            List<PlayerSpawnPoint> playerSpawnPoints = FindObjectsOfType<PlayerSpawnPoint>().ToList();
            // For each team index j, each of its players takes the first remaining spawn point
            // whose teamAssigned value is j + 1 and gets that team. Example: players of
            // teamSetupDatas[0] use points with value 1. Used points are removed, so no two
            // players share one, and a player with no matching point left is neither placed nor
            // given a team.
            for (int j = 0; j < GameGeneralData.teamSetupDatas.Length; j++)
            {
                List<PlayerItem> teamPlayers = GetPlayersFromTeam(GameGeneralData.teamSetupDatas[j]);
                for (int i = 0; i < teamPlayers.Count; i++)
                {
                    for (int k = 0; k < playerSpawnPoints.Count; k++)
                    {
                        if (j == (int)playerSpawnPoints[k].teamAssigned - 1)
                        {
                            teamPlayers[i].Player.SetTeam(playerSpawnPoints[k].teamAssigned);
                            playerSpawnPoints[k].SpawnPlayer(teamPlayers[i]);
                            Debug.Log("Spawn point : " + playerSpawnPoints[k].gameObject.name);
                            playerSpawnPoints.RemoveAt(k);
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            RespawnPlayers();
        }
        DralaLioEvent.Trigger(DralaLioEventTypes.CharacterReady);
    }


    /// <summary>
    /// Body i goes to SpawnPoints[i], so SpawnPoints needs at least as many entries as PlayersItem.
    /// OnRespawn is invoked only when it has listeners.
    /// </summary>
    protected void RespawnPlayers()
    {
        for (int i = 0; i < PlayersItem.Count; i++)
        {
            SpawnPoints[i].SpawnPlayer(PlayersItem[i]);
            if (PlayersItem[i].OnRespawn != null)
            {
                PlayersItem[i].OnRespawn.Invoke();
            }
        }
    }



    /// <summary>
    /// Coroutine started by CheckEndGameCondition after a round ends. After three seconds it resets
    /// the round on clients and the floor. The respawn and countdown only happen while
    /// waitForNextRound is still set, and clearing it lets the next round end be scored.
    /// </summary>
    public IEnumerator StartNextRound()
    {
        yield return new WaitForSeconds(3f);

        Sender.DralaLioEvent_ResetRound();

        if (floorManager != null)
        {
            floorManager.Reset();
        }

        if (waitForNextRound)
        {
            RespawnPlayers();
            DisablePlayerMovement();
            // Bodies are respawned with movement off, and the countdown state takes over from
            // here.
            RoomState = new RoomState_Countdown(this);
            waitForNextRound = false;
        }
    }





    /// <summary>
    /// Creates one body per match player, except replacement bots, which get a body only in
    /// FOOTBALL and RALLYPONG. During a tie breaker, only players whose GameManager score reached
    /// the original maxScore get one, and the new bodies go into TieBreakerPlayers through
    /// PlayersItem. Every active body then starts with movement off and, when the mode has both
    /// respawn and lives, with playerMaxLives lives.
    /// </summary>
    protected void InstantiatePlayableCharacters()
    {
        
        foreach (var player in PlayersMatch)
        {
            
            if(!player.isReplacementBot || GameType.gameModeData.multiplayerGameMode == MultiplayerGameMode.FOOTBALL || GameType.gameModeData.multiplayerGameMode == MultiplayerGameMode.RALLYPONG)
            {
                if (isTieBreaker && SingletonMB<GameManager>.Instance.scores[player.PlayerId] < SingletonMB<GameManager>.Instance.gameType.originalGameModeData.maxScore)
                    continue;

                PlayerItem playerItem = GameObject.Instantiate(PlayerPrefab);
                playerItem.Init(player);
                // Links the match player to its body, which Tick and GetPlayersFromTeam(Team) read
                // back.
                player.PlayerItem = playerItem;
                PlayersItem.Add(playerItem);
            }


        }

        for (int i = 0; i < PlayersItem.Count; i++)
        {

            PlayerItem item = PlayersItem[i];
            item.DeactivateMovement();

            if(GameModeData.playerCanRespawn && GameModeData.playerHasLives)
            {
                item.Stats.SetLives(GameModeData.playerMaxLives);
            }
        }

    }



    /// <summary>
    /// Places the body through OnSpawn and raises a DebugPoint event carrying it.
    /// </summary>
    public void SpawnPlayer(PlayerItem player, Vector3 pos, bool spawnFx = false)
    {

        player.OnSpawn(pos);

        DralaLioEvent.Trigger(DralaLioEventTypes.DebugPoint, player);
    }

    /// <summary>
    /// Called from StartGame to let every active body move.
    /// </summary>
    private void ActivatePlayersMovement()
    {


        for (int i = 0; i < PlayersItem.Count; i++)
        {
            PlayersItem[i].ActivateMovement();
        }
    }




    /// <summary>
    /// Each frame has two phases. The while loop simulates, snapshots and sends every tick whose
    /// inputs are all present, advancing ProcessedTickId. Afterwards TickId catches up with the
    /// clock and bots get their input for each new tick, so those bot inputs reach the loop on a
    /// later frame.
    /// </summary>
    void Update()
    {

        // Not ready yet
        if (RoomState == null)
        {
            return;
        }


        while (GetTicks())
        {
            WorldUpdate();


          

            GameSnapshot snapshot = GetWorldState();
            SendWorldState(snapshot);

            ProcessedTickId++;



        }

        // The ticks the clock has reached, minus those already counted. Example: TimeMs 1000 and
        // TickRateMs 20 give 50, so with TickId 45 five ticks are fed. With TickId 50 and a clock
        // of 100, the 50 exceeds 20, so TickId jumps by 30 to 80 and the remaining 20 ticks bring
        // it to 100; the skipped ticks get no bot input.
        uint ticksToProcess = TimeData.TimeMs / TimeData.TickRateMs - TickId;

        if (ticksToProcess > maxTicksToProcess)
        {
            TickId += ticksToProcess - maxTicksToProcess;
            ticksToProcess = maxTicksToProcess;
        }


        for (uint i = 0; i < ticksToProcess; i++)
        {
            Tick();
            TickId++;
        }
    }

   

   


    /// <summary>
    /// Called once per clock tick from Update, before TickId advances, so each bot input is tagged
    /// with the tick being counted.
    /// </summary>
    private void Tick()
    {
        // Bots and replacement bots have no client: each tick, a bot's input is what its
        // AIController holds (an idle controller while it has no body or no brain running). A bot
        // has received every state built so far: the last one is ProcessedTickId - 1.
        foreach (PlayerMatch player in PlayersMatch)
        {
            if (player.isBot || player.isReplacementBot)
            {
                TickInput input = player.PlayerItem != null ? player.PlayerItem.aiController.GetInput() : default(TickInput);
                player.ReceiveInput(TickId, input, ProcessedTickId - 1);
            }
        }
    }

    /// <summary>
    /// Returns whether the tick at ProcessedTickId can be simulated now. If it trails TickId by
    /// more than 20, it skips ahead. Example: TickId 100 and ProcessedTickId 70 give a gap of 30,
    /// so ProcessedTickId becomes 80. With no entry in Players, it returns true until
    /// ProcessedTickId passes TickId.
    /// </summary>
    private bool GetTicks()
    {
        if (TickId < ProcessedTickId)
        {
            return false;
        }

        if (TickId - ProcessedTickId > maxTicksToProcess && TickId > maxTicksToProcess)
        {
            ProcessedTickId = TickId - maxTicksToProcess;
        }

        foreach (PlayerMatch playerMatch in Players.Values)
        {

            if (!playerMatch.Inputs.ContainsKey(ProcessedTickId))
            {
                return false;
            }
        }

        // Set the current ticket inputs
        foreach (PlayerMatch playerMatch in Players.Values)
        {
            // Each input is moved out of its dictionary, so a simulated tick's entry is not kept.
            playerMatch.ThisTickInput = playerMatch.Inputs[ProcessedTickId];
            playerMatch.Inputs.Remove(ProcessedTickId);
        }

        return true;
    }


    /// <summary>
    /// Advances the world by one tick. RoomState.Tick runs even while timeScale is 0, but then
    /// nothing else moves; Update still builds and sends a snapshot for that tick.
    /// </summary>
    private void WorldUpdate()
    {
        RoomState.Tick();



        if (Time.timeScale == 0.0f)
        {
            return;
        }


        TickCount++;
        // Cycles 1, 2, 0 as TickCount goes 1, 2, 3, so each player gets its phase of a three-tick
        // cycle. Paused ticks do not advance it.
        PlayerTick = TickCount % 3;

        foreach (KeyValuePair<byte, PlayerMatch> playerMatch in Players)
        {
            playerMatch.Value.Tick(PlayerTick);
        }

        foreach (KeyValuePair<byte, BallItem> ball in Balls)
        {
            ball.Value.Tick();
        }

        poolManager.Tick();

        if (floorManager != null)
        {
            floorManager.Tick();
        }


        HolesManager.Tick();
        PickabalesManager.Tick();


        FlipperManager.Tick();

        SpecialRulesManager.CallOnTick();

        OnTick?.Invoke();

        // One fixed step of TickRate for this scene only, after all tick logic. Impacts are
        // handled after the step.
        physicsScene.Simulate(TimeData.TickRate);

        impactManager.Tick();


    }


   



    /// <summary>
    /// Reserves a snapshot from the Interpolator and stamps it with ProcessedTickId before Update
    /// increments it, so the id names the tick just simulated. It holds a state for every match
    /// player (with or without a body), every ball and the pickables.
    /// </summary>
    private GameSnapshot GetWorldState()
    {
        GameSnapshot gameSnapshot = Interpolator.Reserve();
        gameSnapshot.TickId = ProcessedTickId;

        for (int i = 0; i < PlayersMatch.Count; i++)
        {
            PlayerMatch playerMatch = PlayersMatch[i];
            gameSnapshot.AddPlayerState(playerMatch.PlayerId, playerMatch.GetPlayerItemState());
        }

        foreach (KeyValuePair<byte, BallItem> ball in Balls)
        {
            gameSnapshot.AddBallState(ball.Key, ball.Value.GetState());
        }


        PickabalesManager.GetWorldState(ref gameSnapshot);

        
        return gameSnapshot;
    }



    /// <summary>
    /// With a ClientGS present, each player gets a delta between this snapshot and the one at the
    /// tick it last acknowledged, found in the Interpolator. Otherwise the full snapshot is sent in
    /// a single call.
    /// </summary>
    private void SendWorldState(GameSnapshot gameSnapshot)
    {
        if (SingletonMB<ClientGS>.Instance)
        {
            foreach (PlayerMatch playerMatch in PlayersMatch)
            {
                byte playerId = playerMatch.PlayerId;
                uint lastStateTickId = playerMatch.LastStateReceived;

                GameSnapshotDelta gameSnapshotDelta = GameSnapshotDelta.GetDelta(Interpolator.GetByTickId(lastStateTickId), gameSnapshot);

                Sender.SendGameState(playerId, gameSnapshotDelta);
            }
        }
        else
        {
            Sender.SendGameState(gameSnapshot);
        }
    }


    /// <summary>
    /// Forwards one input together with the tick of the last state the client received.
    /// </summary>
    public void ReceiveInputs(uint tickId, byte playerId, TickInput input, uint lastStateTickId)
    {
        PlayerMatch playerMatch;
        if (Players.TryGetValue(playerId, out playerMatch) == false)
        {
            Debug.LogWarning("ReceiveInput Player not found : " + playerId);
            return;
        }

        playerMatch.ReceiveInput(tickId, input, lastStateTickId);
    }

    /// <summary>
    /// The batch form passes ProcessedTickId where the single form passes the client's last
    /// received state.
    /// </summary>
    public void ReceiveInputs(uint tickId, byte playerId, TickInput[] inputs)
    {
        PlayerMatch playerMatch;
        if (Players.TryGetValue(playerId, out playerMatch) == false)
        {
            Debug.LogWarning("ReceiveInputs Player not found : " + playerId);
            return;
        }

        playerMatch.ReceiveInputs(tickId, inputs, ProcessedTickId);
    }

    /// <summary>
    /// After a game over, loads the podium scene once the max score is reached. Otherwise a
    /// non-random game type reloads the scene for the current mode, and a random one loads nothing
    /// here.
    /// </summary>
    public void ListenForInputsPostGameOver()
    {
        if (GameManager.maxScoreReached)
        {

            LoadingSceneManager.LoadScene(AddressableSceneManager.PodiumSceneName);
            

            return;

        }
        if (!GameType.isRandom)
        {
            LoadingSceneManager.LoadScene(SingletonMB<GameType>.Instance.GetSceneName(GameModeData));
        }
    }



    /// <summary>
    /// Counts a body as alive while it is alive or still has lives, so a player waiting to respawn
    /// is included.
    /// </summary>
    public List<PlayerItem> GetAlivePlayers()
    {
        List<PlayerItem> alivePlayers = new List<PlayerItem>();
        for (int i = 0; i < PlayersItem.Count; i++)
        {
            PlayerItem playerItem = PlayersItem[i];
            if (playerItem.Player.IsAlive || playerItem.Stats.HasLives)
            {
                alivePlayers.Add(playerItem);
            }
        }
        return alivePlayers;
    }

    /// <summary>
    /// Set when a round is over and its next round is pending; while it is set,
    /// CheckEndGameCondition awards no round point. It stays set once the round goal ends the game.
    /// </summary>
    bool waitForNextRound;

    /// <summary>
    /// The countdown start and stop events fire back to back around enabling movement, then the
    /// pool manager starts.
    /// </summary>
    public void StartGame()
    {
        DralaLioEvent.Trigger(DralaLioEventTypes.StartCountDown);
        ActivatePlayersMovement();
        DralaLioEvent.Trigger(DralaLioEventTypes.StopCountDown);
        poolManager.StartGame();
    }

    /// <summary>
    /// Only team modes can tie, and only with at least two team scores. Example: [3, 3] is a tie,
    /// [3, 2] is not. Point systems that record no team scores give an empty list, so no tie.
    /// </summary>
    bool DidGameEndOnTie()
    {
        if (!GameModeData.CompareMultiplayerType(MultiplayerType.teamWork))
            return false;

        List<float> teamScores = GetTeamScores();
        if (teamScores.Count < 2)
            return false;

        float previous = float.NegativeInfinity;

        for (int i = 0; i < teamScores.Count; i++)
        {
            // The first team score becomes the reference, and the teams count as tied only if
            // every score matches it.
            if (previous == float.NegativeInfinity)
                previous = teamScores[i];

            if (previous != teamScores[i])
                return false;

        }

        return true;
    }

    /// <summary>
    /// Does nothing once the game is over or finished. RALLYPONG and FOOTBALL read the first two
    /// team scores, so they need at least two scored teams. The checks hold in either order: 7 to 1
    /// or 1 to 7 both count for FOOTBALL.
    /// </summary>
    public virtual void GameEnd()
    {

        if (IsGameOver() || RoomState is RoomState_Finished)
        {
            return;
        }

        //achivements

        if (GameModeData.multiplayerGameMode == MultiplayerGameMode.RALLYPONG)
        {
            List<float> gameScores = GetTeamScores();

            if (gameScores[0] == 1 && gameScores[1] == 0 || gameScores[1] == 1 && gameScores[0] == 0)
            {
                AchivementsManager achivementsManager = SingletonMB<AchivementsManager>.Instance;
                if (achivementsManager != null)
                {
                    achivementsManager.IncrementTennis01();
                }
            }
        }
        else if (GameModeData.multiplayerGameMode == MultiplayerGameMode.FOOTBALL)
        {
            List<float> gameScores = GetTeamScores();

            if (gameScores[0] == 1 && gameScores[1] == 7 || gameScores[1] == 1 && gameScores[0] == 7)
            {
                AchivementsManager achivementsManager = SingletonMB<AchivementsManager>.Instance;
                if (achivementsManager != null)
                {
                    achivementsManager.IncrementFoot71();
                }
            }
        }else if(GameModeData.multiplayerGameMode == MultiplayerGameMode.TUTORIAL)
        {
            AchivementsManager achivementsManager = SingletonMB<AchivementsManager>.Instance;
            if (achivementsManager != null)
            {
                achivementsManager.IncrementTuto();
            }
        }





        // A tie first starts golden goal and returns without finishing the game; once golden goal
        // is on, the next end finishes it.
        if (DidGameEndOnTie() && !goldenGoal && GameModeData.useGoldenGoal)
        {
            // The event comes back through OnMMEvent, which resets the holes and calls
            // StartGoldenGoal to set goldenGoal.
            DralaLioEvent.Trigger(DralaLioEventTypes.StartGoldenGoal);
            return;
        }



        // Switching to the finished state also makes later GameEnd calls return at the top.
        RoomState = new RoomState_Finished(this);
    }


    /// <summary>
    /// GameOver and any state with a higher enum value count as over.
    /// </summary>
    public bool IsGameOver() => State.Value >= GameState.GameOver;

    /// <summary>
    /// The order matters: clients are told the game ended and to disable players, final scores are
    /// set, and only then are the leader and winners read from them. Abilities are disabled last.
    /// </summary>
    public void EndGameLogic()
    {
        if (EndGameLogicHasBeenTriggered)
        {
            return;
        }




        DralaLioEvent.Trigger(DralaLioEventTypes.EndGame);

        Sender.DralaLioEvent_PlayerEndGameDisable();



        GameManager.SetFinalScore();
        FindLeadingPlayers();
        ShowWinnerScreen();
        DisablePlayersAbilitys();
    }

    /// <summary>
    /// Picks one leader with lives at random among those tied. Nothing is sent when GameManager
    /// returns null or an empty list.
    /// </summary>
    private void FindLeadingPlayers()
    {
        List<PlayerMatch> leadingPlayers = GameManager.GetLeadingPlayersWithLives(PlayersMatch);

        if (leadingPlayers != null && leadingPlayers.Count > 0)
        {

            PlayerMatch leadingPlayer = leadingPlayers[UnityEngine.Random.Range(0, leadingPlayers.Count)];

            if (leadingPlayer != null)
            {
                Sender.DralaLioEvent_LeadingPlayer(leadingPlayer.PlayerId);
            }
        }
    }

    /// <summary>
    /// Sends the ids of all leaders, so a tie shows several winners; with none, nothing is sent.
    /// </summary>
    private void ShowWinnerScreen()
    {
        List<PlayerMatch> allWinners = GameManager.GetLeadingPlayersFromList(PlayersMatch);

        if (allWinners.Count == 0)
            return;

        byte[] winners = allWinners.Select(p => p.PlayerId).ToArray();

        Sender.DralaLioEvent_ShowWinnerScreen(winners);
    }

    private void DisablePlayersAbilitys()
    {
        for (int i = 0; i < PlayersItem.Count; i++)
        {
            PlayersItem[i].EndGameMovement();
        }
    }

    public void DisablePlayerMovement()
    {
        for (int i = 0; i < PlayersItem.Count; i++)
        {
            PlayersItem[i].DeactivateMovement();
        }
    }

    public void EnablePlayerMovement()
    {
        for (int i = 0; i < PlayersItem.Count; i++)
        {
            PlayersItem[i].ActivateMovement();
        }
    }




    /// <summary>
    /// Clears the clock, both tick counters and the player collections. PlayersItem clears
    /// whichever list is active, and the managers are reset only once they exist.
    /// </summary>
    void Reset()
    {
        TimeData.Clear();
        TickId = 0;
        ProcessedTickId = 0;
        Players.Clear();
        PlayersMatch.Clear();
        PlayersItem.Clear();

        HolesManager?.Reset();
        BouncersManager?.Reset();
        EndGameLogicHasBeenTriggered = false;
    }

    void OnEnable()
    {
        this.MMEventStartListening<DralaLioEvent>();
    }

    /// <summary>
    /// Releases the prefab loaded in LoadAssets along with stopping event listening.
    /// </summary>
    void OnDisable()
    {
        _playerPrefabAssetRef.ReleaseAsset();
        this.MMEventStopListening<DralaLioEvent>();
    }


    /// <summary>
    /// Assigns through the singleton instance rather than this, so it acts on the live server
    /// whatever object it is called on.
    /// </summary>
    public void SetRoomState_NextRound()
    {
        SingletonMB<LevelManagerServer>.Instance.RoomState = new RoomState_NextRound(SingletonMB<LevelManagerServer>.Instance);
    }

    /// <summary>
    /// Called after each kill by ProcessPlayerKilled. Team modes scoring on kills end once at most
    /// one team has anyone left. In free-for-all with onePlayerLeft, the game ends when fewer than
    /// two non-replacement players remain. Otherwise, with multiple rounds and a round goal, the
    /// end of a round gives the survivor a point and either ends the game or schedules the next
    /// round.
    /// </summary>
    public void CheckEndGameCondition()
    {

        if (GameModeData.CompareMultiplayerType(MultiplayerType.teamWork))
        {
            if (GameModeData.ComparePointSytem(PointSystem.onKill))
            {

                if (CheckIfOnlyOneTeamLeft())
                {
                    GameEnd();
                }
            }
        }
        else if (GameModeData.CompareMultiplayerType(MultiplayerType.freeForAll))
        {

            if (GameModeData.EndConditionHas(EndCondition.onePlayerLeft))
            {
                if (!CheckIfPlayersHaveLivesLeft())
                    GameEnd();
            }
            else if (GameModeData.hasMultipleRounds)
            {
                if(GameModeData.EndConditionHas(EndCondition.achieveRoundGoal))
                {
                    if(CheckIfPlayersHaveLivesLeft() == false)
                    {
                        if(waitForNextRound == false)
                        {
                            // Takes the first player in PlayersMatch who has lives or is alive;
                            // with one survivor, that is the round winner. If none is found, no
                            // point is given, but the next round still starts.
                            PlayerMatch playerOnLives = (PlayerMatch)GetLastPlayerWithLives();
                            if (playerOnLives != null)
                            {
                                playerOnLives.PlayerItem.PlayerAddScore(1);
                                if (CheckIfPlayerHasReachMaxScore(playerOnLives.PlayerItem))
                                {
                                    // Reaching the round goal starts no next round: the game ends.
                                    waitForNextRound = true;
                                    GameEnd();
                                    return;
                                }
                                Sender.DralaLioEvent_LeadingPlayer(playerOnLives.PlayerId);
                            }
                            waitForNextRound = true;
                            StartCoroutine(StartNextRound());
                        }
                    }
                }

            }

        }
        
    }



    /// <summary>
    /// Team totals in the order GetTeamWithScores enumerates them. The list is empty unless the
    /// point system is onGoal or onKillAndGoal.
    /// </summary>
    public List<float> GetTeamScores()
    {
        Dictionary<Team, float> teamsWithScores = GetTeamWithScores();
        List<float> scores = new List<float>();
        foreach (KeyValuePair<Team, float> pair in teamsWithScores)
        {
            scores.Add(pair.Value);
        }
        return scores;
    }

    /// <summary>
    /// Sums the goal stat per team. Example: a team whose players scored 2 and 1 goals gets 3.
    /// </summary>
    public Dictionary<Team, float> GetTeamWithScores()
    {
        Dictionary<Team, float> teamsWithScores = new Dictionary<Team, float>();
        float currentHigher = 0;

        if (GameModeData.ComparePointSytem(PointSystem.onGoal) || GameModeData.ComparePointSytem(PointSystem.onKillAndGoal))
        {
            for (int i = 0; i < PlayersMatch.Count; i++)
            {
                // A player on no team (left out of a tie breaker) plays for no team.
                if (PlayersMatch[i].Team == Team.NotDefined)
                    continue;

                if (teamsWithScores.ContainsKey(PlayersMatch[i].Team))
                {
                    teamsWithScores[PlayersMatch[i].Team] += PlayersMatch[i].PlayerStats.goal;
                }
                else
                {
                    teamsWithScores.Add(PlayersMatch[i].Team, PlayersMatch[i].PlayerStats.goal);
                }

                if (teamsWithScores[PlayersMatch[i].Team] > currentHigher)
                {
                    currentHigher = teamsWithScores[PlayersMatch[i].Team];
                }
            }
        }

        return teamsWithScores;
    }

    /// <summary>
    /// Returns naPME_ERROR when no team has a score.
    /// </summary>
    public Team GetLeadingTeam()
    {
        Dictionary<Team, float> allTeamScores = GetTeamWithScores();

        float bestScore = -1;
        Team bestTeam = Team.naPME_ERROR;

        foreach (Team team in allTeamScores.Keys)
        {
            // The -1 sentinel marks the first team. A strictly higher score then wins, and every
            // team is compared. Ties keep the earlier team.
            if (bestScore == -1)
            {
                bestTeam = team;
                bestScore = allTeamScores[team];
                continue;
            }

            if (allTeamScores[team] > bestScore)
            {
                bestTeam = team;
                bestScore = allTeamScores[team];
            }
        }
        return bestTeam;
    }


    /// <summary>
    /// Scans PlayersMatch in order and returns the first player, replacement bots included, who has
    /// lives or is alive, or null.
    /// </summary>
    public IPlayerMatch GetLastPlayerWithLives()
    {
        for (int i = 0; i < PlayersMatch.Count; i++)
        {
            if (PlayersMatch[i].PlayerStats.HasLives || PlayersMatch[i].IsAlive)
            {
                return PlayersMatch[i];
            }
        }
        return null;
    }


    /// <summary>
    /// Needs at least one player. Returns the top final score holder when no player of another team
    /// (or any other player in free-for-all) shares that score, and a lower score follows it or it
    /// comes last; the counted scoring system returns the holder regardless. Free-for-all examples:
    /// [5, 3] returns the first player, [3, 5] the second, and [5, 5] null.
    /// </summary>
    public IPlayerMatch GetPlayerWithHighestFinalScore()
    {
        PlayerMatch currentHigher = PlayersMatch[0];
        float currentHigherScore = currentHigher.PlayerStats.finalScore;
        bool higherScoreIsUnique = false;
        // Set when another player (of another team, or in free for all) shares the top score.
        bool higherScoreIsShared = false;

        for (int i = 0; i < PlayersMatch.Count; i++)
        {
            if (PlayersMatch[i].PlayerStats.finalScore > currentHigherScore)
            {
                currentHigherScore = PlayersMatch[i].PlayerStats.finalScore;
                currentHigher = PlayersMatch[i];
                higherScoreIsShared = false;
                if (i == PlayersMatch.Count - 1 || (i == PlayersMatch.Count - 2 && PlayersMatch[i + 1].Team == currentHigher.Team && GameModeData.CompareMultiplayerType(MultiplayerType.teamWork)))
                {
                    higherScoreIsUnique = true;
                }
            }
            else if (PlayersMatch[i].PlayerStats.finalScore < currentHigherScore)
            {
                if (PlayersMatch[i].SetupData.teamSetupData != currentHigher.SetupData.teamSetupData || GameModeData.CompareMultiplayerType(MultiplayerType.freeForAll))
                {
                    higherScoreIsUnique = true;
                }
            }
            else if (PlayersMatch[i] != currentHigher && (PlayersMatch[i].SetupData.teamSetupData != currentHigher.SetupData.teamSetupData || GameModeData.CompareMultiplayerType(MultiplayerType.freeForAll)))
            {
                higherScoreIsShared = true;
            }
        }
        if ((higherScoreIsUnique && !higherScoreIsShared) || GameModeData.CompareScoringSytem(ScoringSystem.counted))
        {
            return currentHigher;
        }
        else
        {
            return null;
        }
    }


    /// <summary>
    /// Needs at least one player. Returns the first player with the strictly highest kill count, so
    /// ties keep the earlier player.
    /// </summary>
    public IPlayerMatch GetPlayerWithMostKills()
    {
        float higherScore = PlayersMatch[0].PlayerStats.kills;
        IPlayerMatch currentHigher = PlayersMatch[0];
        for (int i = 0; i < PlayersMatch.Count; i++)
        {
            if (PlayersMatch[i].PlayerStats.kills > higherScore)
            {
                higherScore = PlayersMatch[i].PlayerStats.kills;
                currentHigher = PlayersMatch[i];
            }
        }
        return currentHigher;
    }

    /// <summary>
    /// Sets the flag on every call, but the coroutine that raises GoldenGoal after half a second
    /// starts only once.
    /// </summary>
    public void StartGoldenGoal()
    {
        goldenGoal = true;
        if (goldenGoalCoroutine == null)
            goldenGoalCoroutine = StartCoroutine(GoldenGoalCoroutine());
    }

    public IEnumerator GoldenGoalCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        DralaLioEvent.Trigger(DralaLioEventTypes.GoldenGoal);
    }

    /// <summary>
    /// Shakes the camera and kills the body; only modes with respawn go further. The death is
    /// announced, with byte.MaxValue as the killer id when there is no killer. The player respawns
    /// after a delay if they still have lives or the mode has no lives; otherwise
    /// OnPlayerAndBallRemoved is raised.
    /// </summary>
    public void KillPlayer(PlayerItem player, PlayerItem killer)
    {
        //SHAKE
        MMCameraShakeEvent.Trigger(GameGeneralData.shakeOnKillDuration, GameGeneralData.shakeOnKillAmplitude, GameGeneralData.shakeOnKillFrequency, false, (int)ShakeType.death);

        player.Die(killer);

        if (GameModeData.playerCanRespawn)
        {


            DralaLioEvent.Trigger(DralaLioEventTypes.OnPlayerDead, player, killer);
            Sender.DralaLioEvent_PlayerDie(player.Id, killer != null ? killer.Id : byte.MaxValue);




            if (player.Stats.HasLives || !GameModeData.playerHasLives)
                ballSpawnManager.RespawnPlayerAfterDelay(player);
            else
            {
              
                DralaLioEvent.Trigger(DralaLioEventTypes.OnPlayerAndBallRemoved, player);



            }
            




        }
    }

    /// <summary>
    /// False unless the round goal is an end condition; otherwise true once the goal stat reaches
    /// roundMaxScore, e.g. 3 goals against a max of 3.
    /// </summary>
    public bool CheckIfPlayerHasReachMaxScore(PlayerItem player)
    {
        if (!GameModeData.EndConditionHas(EndCondition.achieveRoundGoal))
            return false;

        return player.Stats.goal >= GameModeData.roundMaxScore;
    }

    /// <summary>
    /// True while at least two players who are not replacement bots are alive or have lives.
    /// Example: three players with one left gives false.
    /// </summary>
    bool CheckIfPlayersHaveLivesLeft()
    {
        int playerLeft = 0;
        for (int i = 0; i < PlayersMatch.Count; i++)
        {
            if (!PlayersMatch[i].isReplacementBot)
            {
                if (PlayersMatch[i].PlayerStats.HasLives || PlayersMatch[i].IsAlive)
                {
                    playerLeft++;
                }
            }
        }
        return playerLeft >= 2;
    }

    /// <summary>
    /// Counts each team once if any member is alive or has lives. Zero teams left also returns
    /// true.
    /// </summary>
    public bool CheckIfOnlyOneTeamLeft()
    {
        List<TeamSetupData> teamDatas = GetTeamsData();
        int teamsAlive = 0;


        for (int i = 0; i < teamDatas.Count; i++)
        {

            List<PlayerItem> team = GetPlayersFromTeam(teamDatas[i]);
            for (int j = 0; j < team.Count; j++)
            {
                if (team[j].Player.IsAlive || team[j].Stats.HasLives)
                {
                    teamsAlive++;
                   

                    break;
                }
            }
        }
        return teamsAlive <= 1;
    }

    /// <summary>
    /// Distinct team setups of the active bodies, in order of first appearance.
    /// </summary>
    public List<TeamSetupData> GetTeamsData()
    {
        List<TeamSetupData> teamSetupDatas = new List<TeamSetupData>();
        for (int i = 0; i < PlayersItem.Count; i++)
        {
            if (!teamSetupDatas.Contains(PlayersItem[i].Player.SetupData.teamSetupData))
            {
                teamSetupDatas.Add(PlayersItem[i].Player.SetupData.teamSetupData);
            }
        }
        return teamSetupDatas;
    }

    /// <summary>
    /// Looks only at the active bodies in PlayersItem, so it follows the tie-breaker list.
    /// </summary>
    public List<PlayerItem> GetPlayersFromTeam(TeamSetupData teamData)
    {
        List<PlayerItem> players = new List<PlayerItem>();
        for (int i = 0; i < PlayersItem.Count; i++)
        {
            PlayerItem item = PlayersItem[i];
            if (item.Player.SetupData.teamSetupData == teamData)
            {
                players.Add(item);
            }
        }
        return players;
    }

    /// <summary>
    /// Matches on Team over all match players and returns their bodies.
    /// </summary>
    public List<PlayerItem> GetPlayersFromTeam(Team teamEnum)
    {
        List<PlayerItem> players = new List<PlayerItem>();
        for (int i = 0; i < PlayersMatch.Count; i++)
        {
            if (PlayersMatch[i].Team == teamEnum)
            {
                players.Add(PlayersMatch[i].PlayerItem);
            }
        }
        return players;
    }


    public TeamSetupData GetTeamWithHighestFinalScore()
    {
        IPlayerMatch player = GetPlayerWithHighestFinalScore();
        if (player != null)
        {
            return player.SetupData.teamSetupData;
        }
        return null;
    }

    /// <summary>
    /// When the player who caused the impact is on the scoring team, that player gets the score
    /// with the impact history, and teammates get it through the shorter call if giveToAllTeam.
    /// Otherwise the first team member gets the default call, and the others get it only if
    /// giveToAllTeam.
    /// </summary>
    public void AddScoreToTeam(Team team, int score, ComponentManager impact = null, bool giveToAllTeam = true, ImpactHistory impactHistory = null)
    {
        PlayerItem playerThatImpact = null;
        if (impact != null)
        {
            if (impact is PlayerItem playerItem)
            {
                playerThatImpact = playerItem;
            }
        }


        if (playerThatImpact != null && playerThatImpact.Team == team)
        {
            List<PlayerItem> teamPlayers = GetPlayersFromTeam(team);
            for (int i = 0; i < teamPlayers.Count; i++)
            {
                if (playerThatImpact == teamPlayers[i])
                {
                    teamPlayers[i].PlayerAddScore(score, true, true, true, impactHistory);
                }
                else if (giveToAllTeam)
                {
                    teamPlayers[i].PlayerAddScore(score, true, false);
                }
            }
        }
        else
        {
            List<PlayerItem> teamPlayers = GetPlayersFromTeam(team);
            for (int i = 0; i < teamPlayers.Count; i++)
            {
                if (i == 0)
                {
                    teamPlayers[0].PlayerAddScore(score);
                }
                else
                {
                    if (giveToAllTeam)
                    {
                        teamPlayers[i].PlayerAddScore(score, true, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Except for out-of-map kills, an invincible or already dead body is left alone; out-of-map
    /// always kills.
    /// </summary>
    public void ProcessPlayerKilled(PlayerItem player, killReason killReason, PlayerItem killer = null, bool addScore = true, ImpactHistory impactHistory = null)
    {

        if(killReason != killReason.outOfMap)
        {
            if (player.GetPlayerEffectManager().IsInvincible() || !player.Player.IsAlive)
                return;
        }


        KillPlayer(player, killer);

       

        // Kill credit: a self-kill goes to PlayerKilledHimself, and a kill by another player
        // counts in free-for-all or across teams, never for a teammate.
        if (killer != null)
        {

            if (killer == player)
            {
                PlayerKilledHimself(player);
            }
            else if (GameModeData.CompareMultiplayerType(MultiplayerType.freeForAll) || player.Team != killer.Team)
            {
                GivePlayerKill(killer, killReason, addScore, impactHistory, player);
            }
        }



        // The body is hidden and, except after falling into a hole, lowered to y = -1.5. The end
        // of the game is checked after that.
        player.gameObject.SetActive(false);
        var playerpos = player.gameObject.transform.position;

        playerpos = new Vector3(playerpos.x, -1.5f, playerpos.z);
        if (killReason != killReason.hole)
        {
            player.gameObject.transform.position = playerpos;
        }

        CheckEndGameCondition();
    }



    /// <summary>
    /// Gives the killer one point when the point system counts kills, or when goal and wood pole
    /// kills count as score. Passing addScore false gives nothing.
    /// </summary>
    public void GivePlayerKill(PlayerItem player, killReason killReason, bool addScore = true, ImpactHistory impactHistory = null, PlayerItem victime = null)
    {
        if (GameModeData.ComparePointSytem(PointSystem.onKill) || GameModeData.ComparePointSytem(PointSystem.onKillAndGoal) ||
            (GameModeData.goalKillCountAsScore && (killReason == killReason.goal || killReason == killReason.woodPole)))
        {
            if (addScore)
            {
                player.PlayerAddScore(1, false, true, true, impactHistory, victime);
            }
        }
    }

    /// <summary>
    /// Receives self-kills from ProcessPlayerKilled and takes no action, so a self-kill earns no
    /// credit.
    /// </summary>
    public void PlayerKilledHimself(PlayerItem player)
    {
    }

    /// <summary>
    /// TimeOut ends the game only when the mode says so. ProcessScoreIfPlayerCrossedTheGoal reads
    /// its first object as the PlayerItem and ends the game once that player reaches the round max
    /// score.
    /// </summary>
    public void OnMMEvent(DralaLioEvent dralaLioEvent)
    {
        switch (dralaLioEvent.EventType)
        {
            case DralaLioEventTypes.TimeOut:
                if (GameModeData.timeOutTriggerEndOfGame)
                    GameEnd();
                break;
            case DralaLioEventTypes.StartGoldenGoal:
                HolesManager.ResetHoles();
                StartGoldenGoal();
                break;
            case DralaLioEventTypes.ProcessScoreIfPlayerCrossedTheGoal:
                PlayerItem player = dralaLioEvent.Objects[0] as PlayerItem;
                if (CheckIfPlayerHasReachMaxScore(player))
                {
                    GameEnd();
                }
                break;

        }
    }



    /// <summary>
    /// Drops references to the services and managers, resets the ball and pickable id generators,
    /// and turns Unity's automatic physics back on.
    /// </summary>
    protected override void Shutdown()
    {
        Listener = null;
        Sender = null;
        RoomState = null;
        SpecialRulesManager = null;
        FlipperManager = null;
        HolesManager = null;
        PickabalesManager = null;
        Interpolator = null;
        poolManager = null;
        impactManager = null;
        ballSpawnManager = null;
       
        BallIdGenerator.Reset();
        PickabaleIdGenerator.Reset();
        Physics.autoSimulation = true;
    }

    







}
