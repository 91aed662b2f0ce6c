/// <summary>
/// Special variants of a mode; None for a plain mode.
/// </summary>
public enum GameMode
{
    None,
    Demo,
    Bball,
}
