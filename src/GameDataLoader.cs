using UnityEngine;

/// <summary>
/// Holds the prefabs of the server-side props the mode rules spawn.
/// </summary>
public class GameDataLoader : SingletonMB<GameDataLoader>
{
    public GameObject jinxServer;
    public GameObject idolServer;
}
