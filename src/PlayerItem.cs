/*
 * Gathers, for one player in the scene, the ability components (found lazily through GetComponent
 * when not set), the match record (IPlayerMatch) and a state machine. Init binds it to a
 * PlayerMatch and starts the subcomponents. Tick advances every subsystem once per simulation tick
 * in a fixed order. Reset and RespawnAt restore the player after death, and Die and PlayerAddScore
 * update the stats, record actions and report to the server's Sender. GetState packs the
 * transform, velocity, state and effects into a PlayerItemState for syncing. ActivateMovement,
 * DeactivateMovement and EndGameMovement switch what the player is allowed to do.
 */
using DralaLio.BallComponent;
using DralaLio.Config.Settings;
using DralaLio.PlayerComponents;
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;

public class PlayerItem : ComponentManager
{
    /// ACCESSIBLE FROM EDITOR
    /// <summary>
    /// Only used if the character is player-controlled. The PlayerID must match an input manager's PlayerID. It's also used to match Unity's input settings. So you'll be safe if you keep to Player1, Player2, Player3 or Player4
    /// </summary>
    [Tooltip("Only used if the character is player-controlled. The PlayerID must match an input manager's PlayerID. It's also used to match Unity's input settings. So you'll be safe if you keep to Player1, Player2, Player3 or Player4")]
    public string PlayerName = "";

    public IPlayerMatch Player;
    /// <summary>
    /// Any IPlayerMatch that is not a PlayerMatch counts as not a bot.
    /// </summary>
    public bool isBot => (Player is PlayerMatch pm) && pm.isBot;
    public AIController aiController;
    public PlayerActionsData ActionsData;
    /// <summary>
    /// The cast requires Player to be a PlayerMatch, and throws InvalidCastException otherwise.
    /// </summary>
    public PlayerStats Stats => ((PlayerMatch)Player).PlayerStats;
    public PlayerInput Inputs => Player.PlayerInput;
    
    public CharacterController characterController;
    public Team Team => Player.Team;
    public Rigidbody Rigidbody;
    
    [Header("Player Component")]
    public Character character;
    public PlayerMovement playerMovement;
    public PlayerOrientation playerOrientation;
    public PlayerQueue playerQueue;
    public PlayerStanding playerStanding;
    public PlayerEffectManager playerEffectManager;
    public PlayerKick playerKick;
    public PlayerController playerController;
    public PlayerModifierManager playerModifierManager;
    public PlayerPickable playerPickable;
    public TimerExploseBall playerTimerExplose;
    public Property<bool> Property_Freeze = new Property<bool>();
    
    public PlayerStateManager StateManager;
    public PropertyEvent Property_GettingKicked = new PropertyEvent();
    public delegate void OnImpactDelegate();
    public OnImpactDelegate OnImpact;

    public delegate void OnImpactBouncerDelegate();
    public OnImpactBouncerDelegate OnImpactBouncer;

    public delegate void OnRespawnDelegate();
    public OnRespawnDelegate OnRespawn;
    
    public delegate void OnActivateMovementDelegate();
    /// <summary>
    /// Raised at the end of ActivateMovement. It stays null until something subscribes.
    /// </summary>
    public OnActivateMovementDelegate OnActivateMovement;

    protected override void Awake()
    {
        base.Awake();
        // The state machine is built in Awake, so state queries and Reset depend on Awake having
        // run.
        StateManager = new PlayerStateManager(gameObject);
    }

    public override void Reset(bool shield = true)
    {
        // The base reset is always passed true. The shield argument only decides the invincibility
        // added at the end.
        base.Reset(true);
        GetPlayerMovement().enabled = true;
        StateManager.Reset();
        GetPlayerEffectManager().Reset();
        GetPlayerQueue().Reset();
        GetPlayerOrientation().Reset();
        GetPlayerStanding().Reset();
        ItemController.enabled = true;
        ItemController.Reset();
        GetPlayerKick().Reset();
        // The kick component gets both its normal reset and its on-kill reset.
        GetPlayerKick().ResetOnKill();
        GetPlayerPickable().Reset();
        
        // RespawnAt passes false, so a respawn through that path grants no spawn invincibility.
        if(shield) GetPlayerEffectManager().AddInvincible();
        Player.IsAlive = true;
    }

    public void Init(PlayerMatch player)
    {
        Player = player;
        PlayerName = player.Name; // Get name from server
        Id = player.PlayerId; // Get id from server
        // The GameObject is renamed after the player, which makes it easy to find in the
        // hierarchy.
        name = PlayerName;
        // The prefab's asset is shared by every player; each player logs into its own copy.
        ActionsData = Instantiate(ActionsData);
        ActionsData.Init(player);
        character.Init(this);
        playerEffectManager.Init(this);
        GetPlayerModifierManager().Init(this);
        Player.IsAlive = true;
        GetPlayerTimerExplose().Init(this);
    }

    public void OnSpawn(Vector3 position)
    {
        transform.position = position;
        // The explosion timer is switched on only in Dodgeball mode. Its OnSpawn still runs in
        // every mode.
        if (SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode == MultiplayerGameMode.Dodgeball)
        {
            GetPlayerTimerExplose().enable = true;
        }
        
        GetPlayerTimerExplose().OnSpawn();
    }
    
    public virtual void RespawnAt(Transform spawnPoint, Character.FacingDirections facingDirection)
    {
        if (!gameObject.activeInHierarchy)
        {
            // The object is reactivated first, because the component calls below act on an active
            // hierarchy.
            gameObject.SetActive(true);
        }

        GetCharacterController().enabled = true;
        
        GetPlayerController().enabled = true;
        GetPlayerController().Reset();
        
        // Leftover velocity is cleared before the state reset, so the player does not drift out of
        // the spawn point.
        Rigidbody.velocity = Vector3.zero;
        Reset(false);
        character.Reset();
        
        GetPlayerOrientation().SetRotation(facingDirection);
        // The position is set last, after every reset, so no reset step moves the player again.
        transform.position = spawnPoint.position;
    }

    public void Tick(int PlayerId)
    {
        // Bots run their AI first in the tick, before abilities and the controller are updated.
        if(isBot) aiController.Tick(PlayerId);
        character.UpdateAbilities();
        playerController.Tick();
        playerEffectManager.Tick();
        BallImpactDetection.Tick(); // Vérifier si la balle touche le Joueur
        BallSpeedState.Tick(); // Vérifier la vitesse de la balle
        playerModifierManager.Tick();
        GetPlayerTimerExplose().Tick();
    }

    public void ResetOnKill()
    {
        GetPlayerKick().ResetOnKill();
        GetPlayerPickable().Reset();
    }

    public void ActivateMovement()
    {
        // Kicking is allowed in every mode except Deathmatch. Queue and movement are always
        // allowed.
        if (SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode != MultiplayerGameMode.Deathmatch)
        {
            GetPlayerKick().AbilityPermitted = true;
        }
        
        GetPlayerQueue().AbilityPermitted = true;
        GetPlayerMovement().AbilityPermitted = true;

        OnActivateMovement?.Invoke();
    }

    public void DeactivateMovement()
    {
        GetPlayerKick().AbilityPermitted = false;
        GetPlayerQueue().AbilityPermitted = false;
        GetPlayerMovement().AbilityPermitted = false;
    }

    public void EndGameMovement()
    {
        // Unlike DeactivateMovement, movement stays allowed. Only kick and queue are blocked, and
        // the player is stood up.
        GetPlayerKick().Reset();
        GetPlayerKick().AbilityPermitted = false;
        GetPlayerQueue().AbilityPermitted = false;
        GetPlayerStanding().StandUp();
    }
    
    public override void Fall()
    {
        // The state changes to Fall before the base Fall logic runs.
        StateManager.ChangeState(PlayerState.Fall);
        base.Fall();
    }
    
    public PlayerState CurrentState()
    {
        return StateManager.GetStateMachine().CurrentState;
    }
    
    public PlayerState PreviousState()
    {
        return StateManager.GetStateMachine().PreviousState;
    }

    public bool IsState(PlayerState state)
    {
        return StateManager.GetStateMachine().CurrentState == state;
    }

    public override bool IsRolling()
    {
        PlayerState currentState = StateManager.GetStateMachine().CurrentState;
        
        // Rolling means being in one of three states: Impact, ImpactBot or FreezeRoll.
        return (currentState == PlayerState.Impact
            || currentState == PlayerState.ImpactBot
            || currentState == PlayerState.FreezeRoll);
    }

    public override bool IsInvincible()
    {
        return GetPlayerEffectManager().IsInvincible();
    }

    public override bool IsGettingKicked()
    {
        return StateManager.GetStateMachine().CurrentState == PlayerState.GettingKicked;
    }

    #region Get Component
    public CharacterController GetCharacterController()
    {
        // Each getter uses the field set in the editor when there is one. Otherwise it looks up
        // the component once and caches it.
        if (characterController == null)
        {
            characterController = GetComponent<CharacterController>();
        }
        return characterController;
    }
    
    public PlayerMovement GetPlayerMovement()
    {
        if (playerMovement == null)
        {
            playerMovement = GetComponent<PlayerMovement>();
        }
        return playerMovement;
    }

    public PlayerOrientation GetPlayerOrientation()
    {
        if (playerOrientation == null)
        {
            playerOrientation = GetComponent<PlayerOrientation>();
        }
        return playerOrientation;
    }

    public PlayerQueue GetPlayerQueue()
    {
        if (playerQueue == null)
        {
            playerQueue = GetComponent<PlayerQueue>();
        }
        return playerQueue;
    }

    public PlayerStanding GetPlayerStanding()
    {
        if (playerStanding == null)
        {
            playerStanding = GetComponent<PlayerStanding>();
        }
        return playerStanding;
    }

    public PlayerEffectManager GetPlayerEffectManager()
    {
        if (playerEffectManager == null)
        {
            playerEffectManager = GetComponent<PlayerEffectManager>();
        }
        return playerEffectManager;
    }

    public PlayerKick GetPlayerKick()
    {
        if (playerKick == null)
        {
            playerKick = GetComponent<PlayerKick>();
        }
        return playerKick;
    }
    
    public PlayerController GetPlayerController()
    {
        if (playerController == null)
        {
            playerController = GetComponent<PlayerController>();
        }
        return playerController;
    }

    public PlayerModifierManager GetPlayerModifierManager()
    {
        if (playerModifierManager == null)
        {
            playerModifierManager = GetComponent<PlayerModifierManager>();
        }
        return playerModifierManager;
    }

    public PlayerPickable GetPlayerPickable()
    {
        if (playerPickable == null)
        {
            // The pickable component is searched in the children as well, not only on this object.
            playerPickable = GetComponentInChildren<PlayerPickable>();
        }
        return playerPickable;
    }
    
    public TimerExploseBall GetPlayerTimerExplose()
    {
        if (playerTimerExplose == null)
        {
            playerTimerExplose = GetComponent<TimerExploseBall>();
        }
        return playerTimerExplose;
    }
    #endregion

    public void Die(PlayerItem killer)
    {
        // The order on death is: mark dead, take a life (which records the death time), log the
        // death with the impact history and the killer, then clear the kick and pickable state.
        Player.IsAlive = false;
        Stats.DecreaseLives();

        ActionsData.AddAction(PlayerActionType.Death, BallImpactDetection.impactHistory, killer);

        ResetOnKill();
    }

    public void PlayerAddScore(int score, bool goal = true, bool addScore = true, bool display = true, ImpactHistory impactHistory = null, PlayerItem victime = null, bool shake = true, bool send = true)
    {
        // Scores are ignored unless the level is in the GameLoop state.
        if (SingletonMB<LevelManagerServer>.Instance.State.Value != GameState.GameLoop) return;
        
        // With addScore false, nothing is counted, but the score can still be displayed.
        if (addScore)
        {
            if (goal)
            {
                Stats.goal += score;
                
                if (impactHistory != null)
                {
                    ActionsData.AddAction(PlayerActionType.Goal, impactHistory, null);
                }

                if (shake)
                {
                    // The camera shakes only for goals, never for kills.
                    MMCameraShakeEvent.Trigger(SingletonMB<GameType>.Instance.gameGeneralData.shakeOnKillDuration, 
                        SingletonMB<GameType>.Instance.gameGeneralData.shakeOnKillAmplitude,
                        SingletonMB<GameType>.Instance.gameGeneralData.shakeOnKillFrequency);
                }
            }
            else //  KILL
            {
                Stats.kills += score;

                if (impactHistory != null)
                {
                    ActionsData.AddAction(PlayerActionType.Kill, impactHistory, victime);
                }
            }
            
            // The local AddScore event fires before the total is sent. In teams mode GetScore
            // returns the team total, not this player's own.
            DralaLioEvent.Trigger(DralaLioEventTypes.AddScore, this);
            
            if(send) SingletonMB<LevelManagerServer>.Instance.Sender.DralaLioEvent_AddScore(Id, Stats.GetScore());
        }

        // The display message carries the points just awarded, not the total.
        if(display) SingletonMB<LevelManagerServer>.Instance.Sender.DralaLioEvent_DisplayAddScore(Id, score);
    }

    public void GetState(ref PlayerItemState playerItemState)
    {
        Vector3 position = transform.position;
        // The rotation is taken from the model, not from the root transform.
        Vector3 rotation = model.transform.rotation.eulerAngles;
        Vector3 scale = transform.localScale;
        Vector3 velocity = ItemController.GetCurrentVelocity();
        
        PlayerState playerState = StateManager.GetStateMachine().CurrentState;
        SpeedState speedState = BallSpeedState.speedState;
        
        playerItemState.PositionX = position.x;
        playerItemState.PositionY = position.y;
        playerItemState.PositionZ = position.z;
        
        playerItemState.RotationX = rotation.x;
        playerItemState.RotationY = rotation.y;
        playerItemState.RotationZ = rotation.z;
        
        // Only the x scale is sent, as a single number.
        playerItemState.Scale = scale.x;
        
        playerItemState.VelocityX = velocity.x;
        playerItemState.VelocityY = velocity.y;
        playerItemState.VelocityZ = velocity.z;

        // The enums are sent as bytes, so their values must fit in 0 to 255.
        playerItemState.PlayerState = (byte)playerState;
        playerItemState.SpeedState = (byte)speedState;
        playerItemState.IsAlive = Player.IsAlive;
        
        playerItemState.PlayerKickState = GetPlayerKick().GetKickState();
        playerItemState.Effects = GetPlayerEffectManager().GetState();
    }
}
