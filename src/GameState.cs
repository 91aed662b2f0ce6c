/// <summary>
/// The room's match flow state, in flow order. Every state from GameOver on comes after the end of
/// play (LevelManagerServer.IsGameOver tests State >= GameOver).
/// </summary>
public enum GameState
{
    Initialisation,
    PostCard,
    CanFlipPostCard,
    PostCardFlipped,
    CanSkipFlipPostCard,
    GameControlsDescription,
    CanSkipGameControlsDescription,
    CanSkipScreen,
    CanSkipDescriptionScreen,
    RevealPlayersReady,
    Countdown,
    Running,
    // RoomState_Running sets Running; PlayerItem adds scores only while the state is GameLoop: the game loop is the running state.
    GameLoop = Running,
    GameOver,
    Finished,
    RevealScoreBoard,
    ShowScore,
    NextRound,
    RandomMatch,
    NonRandomMatch,
    TieBreaker,
}
