/// <summary>
/// Kind of a modifier (ModifierData.Type), used to pick its runtime script and sent to clients.
/// </summary>
public enum ModifierDataType
{
    HotPotato,
    HotPotatoPlayer
}
