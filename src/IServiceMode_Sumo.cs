/// <summary>
/// Sumo-mode messages from the server to the clients. The mode sends none of its own yet.
/// </summary>
public interface IServiceMode_Sumo
{
}
