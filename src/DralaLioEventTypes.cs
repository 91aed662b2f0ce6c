/// <summary>
/// Every DralaLioEvent type named in the game. Each name is its own value.
/// </summary>
public enum DralaLioEventTypes
{
    // Match flow (LevelManagerServer, room states, GameManager)
    CharacterReady,
    DebugPoint,
    GameBegin,
    NewMatch,
    StartGame,
    StartCountDown,
    StopCountDown,
    TimeOut,
    StartGoldenGoal,
    GoldenGoal,
    EndGame,
    EndOfRound,
    WinnerDismissed,
    ResultScreenEnter,
    ProcessScoreIfPlayerCrossedTheGoal,

    // Players
    OnPlayerDead,
    OnPlayerAndBallRemoved,
    PlayerRespawnStart,
    PlayerRespawnEnd,
    AddScore,
    OnPoint,

    // Balls
    BallSpawn,
    BallDestroy,
    BallExplode,

    // Tutorial
    AddKickPlayerTuto,
    OnTutoEndRound,

    // Special rules, props and floor
    LevelEnd,
    ReidStart,
    ReidActivated,
    ReidSpawn,
    OnBasePhaseEnded,
    GameEndAnnouncementStart,
    RulesLaunched,
    GameEnded,
    OnStartFloorFall,

    // Bots
    BOT_INIT,
    COUNTDOWN_START,
    ROUND_END,
    BALLREMOVED,
    BALLSPAWNED,
    DISCOBALL_INIT,
    EVERYONE_GET_COIN,
    SERVER_SORT,
}
