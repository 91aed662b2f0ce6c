/// <summary>
/// Every DralaLioEvent type named in the game. Where the code raises an event under one name and
/// waits for it under another, the waited-for name is an alias of the raised one (listed last, so
/// the other values stay distinct); every switch over these keeps one name per value.
/// </summary>
public enum DralaLioEventTypes
{
    // Match flow (LevelManagerServer, room states, GameManager)
    CharacterReady,
    DebugPoint,
    GameBegin,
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

    // Players
    OnPlayerDead,
    OnPlayerAndBallRemoved,
    PlayerRespawnStart,
    PlayerRespawnEnd,
    AddScore,
    OnPoint,

    // Balls
    BallSpawn,
    BallExplode,

    // Tutorial
    AddKickPlayerTuto,
    OnTutoEndRound,

    // Special rules, props and floor
    OnBasePhaseEnded,
    GameEndAnnouncementStart,
    OnStartFloorFall,

    // Bots
    BALLREMOVED,
    DISCOBALL_INIT,
    EVERYONE_GET_COIN,
    SERVER_SORT,

    // The same events under the names their listeners wait for.
    // SpawnCharacters raises CharacterReady once every player is placed; AIController picks and sets up its brain on BOT_INIT.
    BOT_INIT = CharacterReady,
    // SpecialRulesManager runs the rules' OnSpawnCompleted (the idol, the jinx ghost) on ReidSpawn, before their OnStart.
    ReidSpawn = CharacterReady,
    // RevealPlayers raises GameBegin as a match begins; each BallPool registers for the match on NewMatch.
    NewMatch = GameBegin,
    // StartGame raises StartCountDown as play starts; AIController starts its bot on COUNTDOWN_START.
    COUNTDOWN_START = StartCountDown,
    // SpecialRulesManager runs the rules' OnStart on ReidStart.
    ReidStart = StartCountDown,
    // IdolServer lets the idol be picked up from RulesLaunched.
    RulesLaunched = StartCountDown,
    // StartGame raises StopCountDown once the players can move; SpecialRulesManager runs OnPlayerActivated on ReidActivated.
    ReidActivated = StopCountDown,
    // EndGameLogic raises EndGame when play ends; SpecialRulesManager runs the rules' OnEnd on LevelEnd.
    LevelEnd = EndGame,
    // IdolServer stops the idol on GameEnded.
    GameEnded = EndGame,
    // RoomState_Finished raises EndOfRound; AIController resets its brain on ROUND_END.
    ROUND_END = EndOfRound,
    // KillPlayer raises OnPlayerAndBallRemoved for a player out of lives; PoolManager re-picks its preset for one player fewer on BallDestroy.
    BallDestroy = OnPlayerAndBallRemoved,
    // BallSpawner raises BallSpawn when a ball leaves a tube; AIController lets its brain look again on BALLSPAWNED.
    BALLSPAWNED = BallSpawn,
    // PlayerAddScore raises AddScore with the scoring player; LevelManagerServer ends the game on
    // ProcessScoreIfPlayerCrossedTheGoal once that player's goals reach the round's goal.
    ProcessScoreIfPlayerCrossedTheGoal = AddScore,
}
