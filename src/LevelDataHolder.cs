/// <summary>
/// Holds the data of the level loaded in the scene.
/// </summary>
public class LevelDataHolder : SingletonMB<LevelDataHolder>
{
    public LevelData levelData;

    public LevelData GetLevelData()
    {
        return levelData;
    }
}
