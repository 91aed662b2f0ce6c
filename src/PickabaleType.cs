/// <summary>
/// Kind of server pickup. PickabaleIdGenerator hands out pickable Ids by kind.
/// </summary>
public enum PickabaleType
{
    Base,
    Idol,
    JinxGhost
}
