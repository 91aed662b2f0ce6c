/// <summary>
/// Carries only a public byte Id and has no behaviour of its own.
/// </summary>
public class LedPanelGroupServer : UnityEngine.MonoBehaviour
{
    public byte Id;
}
