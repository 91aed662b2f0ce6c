/// <summary>
/// The level manager as a local client holds it (ClientGSHolder.server). The clients of this
/// program reach the server through ServerGS or LevelManagerServer itself, so nothing is called
/// through this interface.
/// </summary>
public interface ILevelManager
{
}
