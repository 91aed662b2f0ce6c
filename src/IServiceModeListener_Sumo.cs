/// <summary>
/// Sumo-mode messages from the clients to the server. The mode receives none of its own yet.
/// </summary>
public interface IServiceModeListener_Sumo
{
}
