/// <summary>
/// The kind of game the modes are played in.
/// </summary>
public enum GamePreset
{
    POOL,
    // TimerExploseBall scores an exploded ball under PAGames and GameManager moves a finished round on
    // under POOL: both test for the preset this game is played in, so the two names are one.
    PAGames = POOL,
}
