/*
 * Drives a bot player by exposing a virtual gamepad and a set of stage queries to a mode-specific
 * AIBrain component. On the BOT_INIT event it reads the current multiplayer game mode, then picks
 * and initializes the matching brain with difficulty data from AiDifficulty, and COUNTDOWN_START
 * then enables ticking. Each Tick first clears the one-tick button edges, then lets the brain call
 * the Press, Release and GiveJoystickInput methods, and GetInput packs the resulting flags into a
 * TickInput. Other game events are forwarded to the brain, and in Discoball mode the
 * DISCOBALL_INIT event swaps the active brain from the pool brain to the free-for-all brain.
 */
using System.Collections.Generic;
using DralaLio.BallComponent;
using UnityEngine;
using MoreMountains.Tools;

namespace DralaLio.PlayerComponents
{
    public class AIController : MonoBehaviour, MMEventListener<DralaLioEvent>
    {
        [SerializeField] public PlayerItem player;
        public float t = 2;
        
        /// <summary>
        /// Joystick state written by GiveJoystickInput and read by GetInput; it persists across
        /// ticks until the brain gives new input.
        /// </summary>
        float MoveX;
        float MoveY;
        Vector2 Move;
        /// <summary>
        /// The Down and Up flags are one-tick edges cleared by ResetEachTick, while Kick and Roll
        /// stay held until a release.
        /// </summary>
        bool KickDown;
        
        bool Kick;
        bool KickUp;
        bool RollDown;
        bool Roll;
        bool RollUp;
        
        bool ThirdDown;
        /// <summary>
        /// Set by QuickPressRoll and QuickPressKick so the next ResetEachTick releases the button,
        /// giving a press that lasts one tick.
        /// </summary>
        bool shouldReleaseRoll;
        bool shouldReleaseKick;
        
        /// <summary>
        /// Searched in order by GetCurrentAIDifficulty; the first entry matching both game mode and
        /// bot level wins, so later duplicates are never used.
        /// </summary>
        public List<AIDifficultyData> AiDifficulty;
        private MultiplayerGameMode currentGameMode;
        
        /// <summary>
        /// Brain ticked each Tick; it stays null for a game mode with no case in BOT_INIT, and
        /// every call on it outside the Discoball branch of BOT_INIT is null-checked.
        /// </summary>
        private AIBrain currenAIBrain;
        /// <summary>
        /// FfaBrain and PoolBrain are assigned only in the Discoball branch of BOT_INIT; a non-null
        /// PoolBrain also makes GetYourBallOnStage return a single ball.
        /// </summary>
        private AIBrain FfaBrain;
        private PoolAI   PoolBrain;
        public  bool hasScored;
        /// <summary>
        /// Stays false until COUNTDOWN_START, so before the countdown Tick does nothing, not even
        /// edge clearing.
        /// </summary>
        private bool start;
        public  int  myId;

        /// <summary>
        /// The flags are cleared before the brain runs so that presses the brain makes during this
        /// tick survive until GetInput reads them. The brain is ticked with true when PlayerId
        /// differs from myId and with false when it matches.
        /// </summary>
        public void Tick(int PlayerId)
        {
            if (!start) return;

            ResetEachTick();

            if (currenAIBrain != null)
            {
                if (PlayerId != myId)
                {
                    currenAIBrain.Tick(true);
                    return;
                }

                currenAIBrain.Tick(false);
            }
        }

        /// <summary>
        /// With QuickPressKick on tick N, GetInput for N reports KickDown and Kick; on tick N+1
        /// this clears Kick and KickDown and raises KickUp; on tick N+2 KickUp drops back to false.
        /// A plain PressKick keeps Kick true across ticks, only KickDown being cleared, until
        /// ReleaseKick.
        /// </summary>
        void ResetEachTick()
        {
            if (shouldReleaseRoll)
            {
                Roll            = false;
                RollUp          = true;
                shouldReleaseRoll = false;
            }
            else
            {
                RollUp = false;
            }
            
            if (shouldReleaseKick)
            {
                shouldReleaseKick = false;
                Kick              = false;
                KickUp            = true;
            }
            else
            {
                KickUp = false;
            }

            RollDown = false;
            KickDown = false;
        }
        public TickInput GetInput()
        {
            return new TickInput
            {
                MoveX = MoveX,
                MoveY = MoveY,
                Move = Move,
                KickDown = KickDown,
                Kick = Kick,
                KickUp = KickUp,
                RollDown = RollDown,
                Roll = Roll,
                RollUp = RollUp,
                ThirdDown = ThirdDown
            };

        }

        /// <summary>
        /// Normalizing makes any nonzero direction unit length, e.g. (3,4) becomes (0.6,0.8), so
        /// brains cannot ask for partial speed; Unity returns a zero vector for a zero or near-zero
        /// input, which gives no movement.
        /// </summary>
        public void GiveJoystickInput(Vector2 dir)
        {
            dir = dir.normalized;
            MoveX = dir.x;
            MoveY = dir.y;
            Move  = dir;
        }

        public void PressKick()
        {
            Kick   = true;
            KickDown = true;
            KickUp = false;
        }

        /// <summary>
        /// Unlike PressKick, the press is released by the next ResetEachTick instead of needing
        /// ReleaseKick.
        /// </summary>
        public void QuickPressKick()
        {
            Kick   = true;
            KickDown = true;
            shouldReleaseKick = true;
            KickUp = false;
        }
        
        /// <summary>
        /// KickUp is raised directly here and drops on the next ResetEachTick unless a quick press
        /// is pending.
        /// </summary>
        public void ReleaseKick()
        {
            Kick   = false;
            KickDown = false;
            KickUp = true;
        }
        
        public void PressRoll()
        {
            Roll     = true;
            RollDown = true;
            RollUp   = false;
        }

        public void QuickPressRoll()
        {
            Roll     = true;
            RollDown = true;
            RollUp   = false;
            shouldReleaseRoll = true;
        }
        
        public void ReleaseRoll()
        {
            Roll     = false;
            RollDown = false;
            RollUp   = true;
        }
        
        /// <summary>
        /// Builds a new list from the level's ball collection, so adding to or removing from the
        /// result leaves that collection as it is.
        /// </summary>
        public List<BallItem> GetBallOnStage()
        {
            List<BallItem> ballsOns = new List<BallItem>();
            ballsOns.AddRange(SingletonMB<LevelManagerServer>.Instance.Balls.Values);
            return ballsOns;
        }

        /// <summary>
        /// Returns the first other player on the same team in PlayersItem order, or null when there
        /// is none.
        /// </summary>
        public PlayerItem GetTeamMate()
        {
            var     ourTeam   = player.Team;
            
            List<PlayerItem> allPlayers = new List<PlayerItem>();
            allPlayers.AddRange(SingletonMB<LevelManagerServer>.Instance.PlayersItem);

            for (var i=0;i<allPlayers.Count;i++)
            {
                if(allPlayers[i]!=player && allPlayers[i].Team == ourTeam)
                {
                    return allPlayers[i];
                }
            }
            
            return null;
        }

        public bool IsTeamMateBot()
        {
           PlayerItem teamMate =  GetTeamMate();
           return teamMate != null && teamMate.isBot;
        }

        public void GetAllTubesFromTeam(Team team)
        {
            SingletonMB<BallSpawnPointManager>.Instance.GetAllTubesFromTeam(team);
        }
        
        public void GetAllTubes()
        {
            SingletonMB<BallSpawnPointManager>.Instance.GetAllTubes();
        }
        
        /// <summary>
        /// Filters on the ball's neutralPreset only.
        /// </summary>
        public List<BallItem> GetOnlySpikeOnStage()
        {
            List<BallItem> ballsOns = new List<BallItem>();
            List<BallItem> spikeOnStage = new List<BallItem>();
            ballsOns.AddRange(SingletonMB<LevelManagerServer>.Instance.Balls.Values);

            for (int i = 0; i < ballsOns.Count; i++)
            {
                if(ballsOns[i].BallModifierController.neutralPreset == BallModifierType.Spike)
                {
                    spikeOnStage.Add(ballsOns[i]);
                }
            }
            
            return spikeOnStage;
        }
        
        /// <summary>
        /// Every ball on stage whose neutralPreset is not Spike. It queries the level twice and
        /// uses List.Contains per ball, so the cost grows with the square of the ball count.
        /// </summary>
        public List<BallItem> GetOnlyPinkBallsOnStage()
        {
            List<BallItem> allBallsOnStage = GetBallOnStage();
            List<BallItem> spikeOnStage    = GetOnlySpikeOnStage();
            List<BallItem> pinkOnStage     = new List<BallItem>();

            foreach (var ball in allBallsOnStage)
            {
                if (!spikeOnStage.Contains(ball))
                {
                    pinkOnStage.Add(ball);
                }
            }
            
            return pinkOnStage;
        }

        /// <summary>
        /// When PoolBrain is set, the loop adds the first ball on stage and stops, whatever its
        /// owner; otherwise it keeps balls whose BallOwner owner is this bot's Player. An empty
        /// stage gives an empty list in both cases.
        /// </summary>
        public List<BallItem> GetYourBallOnStage()
        {
            List<BallItem> ballsOns = new List<BallItem>();
            ballsOns.AddRange(SingletonMB<LevelManagerServer>.Instance.Balls.Values);

            List<BallItem> yourBallsOns = new List<BallItem>();
            
            for (int i = 0; i < ballsOns.Count; i++)
            {
                if (PoolBrain != null)
                {
                    yourBallsOns.Add(ballsOns[0]);
                    break;
                }
                
                if (ballsOns[i].BallOwner.GetOwner() == player.Player)
                {
                    yourBallsOns.Add(ballsOns[i]);
                }
            }

            return yourBallsOns;
        }

        /// <summary>
        /// Other living players: this bot is removed from the copy first, then dead players are
        /// filtered out.
        /// </summary>
        public List<PlayerItem> GetPlayersOnStage()
        {
            List<PlayerItem> playerList = new List<PlayerItem>();
            List<PlayerItem> playersOnStage = new List<PlayerItem>();
            playersOnStage.AddRange(SingletonMB<LevelManagerServer>.Instance.PlayersItem);
            playersOnStage.Remove(player);

            for (int i = 0; i < playersOnStage.Count; i++)
            {
                PlayerItem playerItem = playersOnStage[i];
                if (playerItem.Player.IsAlive)
                {
                    playerList.Add(playerItem);
                }
            }

            return playerList;
        }
        
        public List<Hole> GetActiveGoals()
        {
            return SingletonMB<LevelManagerServer>.Instance.HolesManager.GetActiveGoals();
        }
        
        public List<Hole> GetActiveHoles()
        {
            return SingletonMB<LevelManagerServer>.Instance.HolesManager.GetActiveHoles();
        }
        
        public List<Hole> GetActiveTrapHoles()
        {
            return SingletonMB<LevelManagerServer>.Instance.HolesManager.GetActiveTrapHoles();
        }
        
        public List<Bouncer> GetBouncers()
        {
            return SingletonMB<LevelManagerServer>.Instance.BouncersManager.GetBouncers();
        }

        /// <summary>
        /// Active goals whose assignedTeam equals this bot's team; GetTheirHoles below returns the
        /// remaining goals from the same list.
        /// </summary>
        public List<Hole> GetYourActiveHoles()
        {
            List<Hole>  activeGoals     = SingletonMB<LevelManagerServer>.Instance.HolesManager.GetActiveGoals();
            List<Hole>  yourActiveHoles = new List<Hole>();
            
            for (int i = 0; i < activeGoals.Count; i++)
            {
                if (activeGoals[i].assignedTeam==player.Player.Team)
                {
                    yourActiveHoles.Add(activeGoals[i]);
                }
            }
            
            return yourActiveHoles;
        }
        
        public List<Hole> GetTheirHoles()
        {
            List<Hole>  activeGoals     = SingletonMB<LevelManagerServer>.Instance.HolesManager.GetActiveGoals();
            List<Hole>  theirActiveHoles = new List<Hole>();
            
            for (int i = 0; i < activeGoals.Count; i++)
            {
                if (activeGoals[i].assignedTeam!=player.Player.Team)
                {
                    theirActiveHoles.Add(activeGoals[i]);
                }
            }
            
            return theirActiveHoles;
        }

        /// <summary>
        /// The random point keeps its x and z, but y is pinned at 0.5, so brains get targets at one
        /// fixed height.
        /// </summary>
        public Vector3 GetRandomStagePos()
        {
            Vector3 pos = SingletonMB<LevelManagerServer>.Instance.stageBound.GetRandomPointInBounds();
            pos.y = 0.5f;
            return pos;
        }

        /// <summary>
        /// Debug helper that draws 100 red lines from this bot to random stage points, each lasting
        /// one frame, then logs an error-level message.
        /// </summary>
        public void TestGetRandomStagePos()
        {
            for (int i = 0; i < 100; i++)
            {
                Vector3 pos = SingletonMB<LevelManagerServer>.Instance.stageBound.GetRandomPointInBounds();
                pos.y = 0.5f;
                Debug.DrawLine(transform.position, pos, Color.red);
            }
            Debug.LogError("DrawPos");
        }
        
        public Bounds GetBounds()
        {
            return SingletonMB<LevelManagerServer>.Instance.stageBound.GetBounds();
        }

        bool IsPlayerAlive()
        {
            return player.Player.IsAlive;
        }
        
        public PlayerState GetPlayerState()
        {
            return player.StateManager.GetStateMachine().CurrentState;
        }
        
        public MultiplayerGameMode GetCurrentGameMode()
        {
            return SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode;
        }

        /// <summary>
        /// Looks up by the game mode and bot level currently set on GameType; returns null when no
        /// entry matches, and Initialize then receives that null.
        /// </summary>
        public AIDifficultyData GetCurrentAIDifficulty()
        {
            for(int i=0;i<AiDifficulty.Count;i++)
            {
                if(AiDifficulty[i].gameMode ==SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode && AiDifficulty[i].botLevel ==SingletonMB<GameType>.Instance.botLevel)
                {
                    return AiDifficulty[i];
                }
            }

            return null;
        }
        
        /// <summary>
        /// Same search with an explicit level and mode, which lets Discoball initialize its two
        /// brains with different settings.
        /// </summary>
        public AIDifficultyData GetCurrentAIDifficulty(BotLevel botlvl,MultiplayerGameMode mode)
        {
            for(int i=0;i<AiDifficulty.Count;i++)
            {
                if(AiDifficulty[i].gameMode == mode && AiDifficulty[i].botLevel == botlvl)
                {
                    return AiDifficulty[i];
                }
            }

            return null;
        }
 
        public void OnMMEvent(DralaLioEvent dralaLioEvent)
        {
            switch (dralaLioEvent.EventType)
            {
                case DralaLioEventTypes.BOT_INIT:
                    currentGameMode = SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode;

                    // For player Id 3 the input id comes from the match info instead: the loop
                    // keeps overwriting myId, so the last non-bot entry wins, and myId keeps its
                    // old value if every entry is a bot.
                    if (player.Id == 3)
                    {
                        List<PlayerMatchInfo> info = SingletonMB<MatchInfoHolder>.Instance.GetMatchInfo()
                            .PlayersInfos;

                        for (int i = 0; i < info.Count; i++)
                        {
                            if (!info[i].isBot)
                            {
                                myId = info[i].InputId;
                            }
                        }
                    }
                    else
                    {
                        myId = player.Id;
                    }

                    // A mode without a case here leaves currenAIBrain as it was, which is null on
                    // the first init.
                    switch (currentGameMode)
                    {
                        case MultiplayerGameMode.Discoball:
                            FfaBrain  = GetComponent<FfaAI>();
                            PoolBrain = GetComponent<PoolAI>();
                            currenAIBrain = PoolBrain;
                            break;
                        case MultiplayerGameMode.Sumo:
                            currenAIBrain = GetComponent<SumoAI>();
                            break;
                        case MultiplayerGameMode.Football:
                            currenAIBrain = GetComponent<FootballAI>();
                            break;
                        case MultiplayerGameMode.BilliardBattle:
                            currenAIBrain = GetComponent<PoolAI>();
                            break;
                        case MultiplayerGameMode.MatchPoint:
                            currenAIBrain = GetComponent<TennisAI>();
                            break;
                        case MultiplayerGameMode.Ffa:
                            currenAIBrain = GetComponent<FfaAI>();
                            break;
                        case MultiplayerGameMode.ExaltedIdol:
                            currenAIBrain = GetComponent<IdolAI>();
                            break;
                        case MultiplayerGameMode.Jinx:
                            currenAIBrain = GetComponent<JinxAI>();
                            break;
                    }

                    // Discoball initializes both brains: the free-for-all brain with the Ffa
                    // difficulty at the configured bot level, and the pool brain with Hard
                    // Discoball difficulty whatever the level. These calls are not null-checked,
                    // so both components must be on this object.
                    if (SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode == MultiplayerGameMode.Discoball)
                    {
                        FfaBrain.Initialize(this,GetCurrentAIDifficulty(SingletonMB<GameType>.Instance.botLevel,MultiplayerGameMode.Ffa));
                        currenAIBrain.Initialize(this,GetCurrentAIDifficulty(BotLevel.Hard,MultiplayerGameMode.Discoball));
                    }
                    else
                    {
                        if (currenAIBrain != null)
                            currenAIBrain.Initialize(this, GetCurrentAIDifficulty());
                    }

                    break;
                case DralaLioEventTypes.COUNTDOWN_START:
                    start = true;
                    break;
                case DralaLioEventTypes.ROUND_END:
                    if (currenAIBrain != null)
                        currenAIBrain.Reset();
                    break;
                // Ball spawns below are routed to the same OnBallRemoved handler as removals.
                case DralaLioEventTypes.BALLREMOVED:
                    if (currenAIBrain != null)
                        currenAIBrain.OnBallRemoved();
                    break;
                case DralaLioEventTypes.BALLSPAWNED:
                    if (currenAIBrain != null)
                        currenAIBrain.OnBallRemoved();
                    break;
                // Switches the ticked brain to the free-for-all brain prepared in BOT_INIT;
                // outside Discoball FfaBrain is null, so the null checks then stop all brain
                // calls.
                case DralaLioEventTypes.DISCOBALL_INIT:
                    currenAIBrain = FfaBrain;
                    break;
                case DralaLioEventTypes.EVERYONE_GET_COIN:
                    // Objects[0] must be a boxed byte, since unboxing to byte throws for any other
                    // type; when it names this player, the pool brain switches to Wander with
                    // wanderDuration 10000. PoolBrain is only set in Discoball mode.
                    if ((byte)dralaLioEvent.Objects[0] == player.Id)
                    {
                        PoolBrain.strategy     = Strategy.Wander;
                        PoolBrain.wanderDuration = 10000;
                    }

                    break;
            }
        }
        
        /// <summary>
        /// Listening follows the enabled state, so a bot that is disabled when BOT_INIT or
        /// COUNTDOWN_START is sent misses it.
        /// </summary>
        void OnEnable()
        {
            EventRegister.MMEventStartListening(this);
        }
 
        void OnDisable()
        {
            EventRegister.MMEventStopListening(this);
        }
    }
}
