/// <summary>
/// Holds the level manager a local client talks to; the level manager registers itself here.
/// </summary>
public class ClientGSHolder : SingletonMB<ClientGSHolder>
{
    public ILevelManager server;
}
