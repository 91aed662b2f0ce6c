/// <summary>
/// How a match scene was loaded. In test mode the server hierarchy removes itself.
/// </summary>
public enum LoadingSceneMode
{
    normal,
    test,
}
