/// <summary>
/// Kind of server pickup, given when PickabaleIdGenerator is asked for an id (ids are unique
/// across kinds).
/// </summary>
public enum PickabaleType
{
    Base,
    Idol,
    JinxGhost
}
