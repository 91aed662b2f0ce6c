/// <summary>
/// The kind of game the modes are played in.
/// </summary>
public enum GamePreset
{
    POOL,
    PAGames,
}
