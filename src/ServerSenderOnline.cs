/// <summary>
/// The sender used when a ServerGS is present: each message goes to the network service.
/// </summary>
public class ServerSenderOnline : ServerSender
{
    protected override void Send(string message, params object[] args)
    {
        SingletonMB<ServerGS>.Instance.Send(message, args);
    }
}
