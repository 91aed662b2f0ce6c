// Stand-in for the game's network service connection: the local client of the online game service
// (not part of this program). Its presence makes the server send per-player snapshot deltas.
public class ClientGS : SingletonMB<ClientGS>
{
}
