/// <summary>
/// The state of a player, held by PlayerStateManager and sent to clients as a byte. Several
/// files name one state differently; those names are aliases of one value so that what one file
/// sets is what the others read. Every switch over PlayerState keeps one name per value.
/// </summary>
public enum PlayerState
{
    // Upright: the state a player starts, resets and stands up in (PlayerStateManager), where
    // PlayerController walks the body (Standing). StandUp sets Default and PlayerQueue charges
    // only from Default; PlayerKick kicks only from Move (StartPushBack sets Move); FireEffect
    // sets IDLE, PlayerOrientation/PlayerPickable read Idle; the bots wait for their own name of
    // it after a roll: FfaAI Standing, PoolAI Idle, SumoAI Normal, FootballAI GROUND, IdolAI None,
    // JinxAI Idol, TennisAI Walking.
    Standing = 0,
    Default = Standing,
    Move = Standing,
    Idle = Standing,
    IDLE = Standing,
    Normal = Standing,
    GROUND = Standing,
    None = Standing,
    Idol = Standing,
    Walking = Standing,

    // Rolling: the body rolls on its own velocity (PlayerController moves StrongRolling; the
    // stick steers it in PlayerBallRollControl; PlayerItem.IsRolling reads Impact).
    // A Queue release sets Dash (PlayerQueue, SumoZone), a flipper sets Roll (ImpactManager), a
    // spawner tube launches a player in FLY (BallSpawner); PlayerStanding stands up out of Dash;
    // PlayerKick can kick from BallGrabbing and aims it along the roll; the bots' QuickPressRoll
    // leads to Dash and they read it as FfaAI/PoolAI/TennisAI Rolling, FootballAI ROLL, IdolAI
    // RollPress (and Fly), JinxAI Ball, SumoAI InTheRoll.
    StrongRolling,
    Dash = StrongRolling,
    Roll = StrongRolling,
    FLY = StrongRolling,
    Fly = StrongRolling,
    Impact = StrongRolling,
    BallGrabbing = StrongRolling,
    Rolling = StrongRolling,
    ROLL = StrongRolling,
    RollPress = StrongRolling,
    Ball = StrongRolling,
    InTheRoll = StrongRolling,

    // Kicking: PlayerKick.InitiateKick sets Kick; PlayerController moves a kicker (Dashing) while
    // the kick lunges or pushes back; BallSpeedState reads KickHold for the kicker; JinxAI reads
    // KickWindup as the state left when a kick ends.
    Kick,
    Dashing = Kick,
    KickHold = Kick,
    KickWindup = Kick,

    // Held by a kicker: PlayerController.StartGettingKicked sets GettingKicked_And_Standing;
    // PlayerItem.IsGettingKicked reads GettingKicked.
    GettingKicked_And_Standing,
    GettingKicked = GettingKicked_And_Standing,

    // Frozen: FreezeEffect sets FREEZE; PlayerController slides the body in Freeze; PlayerItem
    // counts FreezeRoll as rolling.
    Freeze,
    FREEZE = Freeze,
    FreezeRoll = Freeze,

    // Falling: PlayerItem.Fall sets Fall (PlayerPickable reads it); the effects read FALL.
    Fall,
    FALL = Fall,

    Queue,
    LightRolling,

    // Stunned: a player knocked by an impact or a kick slides on the velocity it was given and
    // cannot act; PlayerController slides the body in EndLimit and ends any stand-up push on
    // entering it, as ApplyResult does before a stun. StunEffect and FreezeEffect set STUNNED;
    // PlayerKick, PlayerOrientation, PlayerPickable, PlayerQueue read Stun; FfaAI and PoolAI read
    // Stunned, FootballAI the same slot as HIT. PlayerItem.IsRolling counts the knocked body as
    // ImpactBot, so it keeps the speed tier of the hit or kick (BallSpeedState drops the tier of
    // a player entering any state that is not rolling, and GetKicked gives only a direction).
    EndLimit,
    ImpactBot = EndLimit,
    Stun = EndLimit,
    STUNNED = EndLimit,
    Stunned = EndLimit,
    HIT = EndLimit,

    BURN,
    Charge,
    Pickup,
    Spawn,
    Recovery,
    Crashed,
    GettingUp,
    Reposition,
    Chaos,
    IntermediateState,
    Kill,
    Dead,
    Dying,
    Respawning,

    // Named only by the empty switch in AIBrain.OnStateChange.
    Spawned,
    Hold,
    Chase,
    Release,
    Respawn,
    Start,
    Kickoff,
    Gameplay,
    Wait
}
