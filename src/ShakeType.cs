/// <summary>
/// Camera shake channels.
/// </summary>
public enum ShakeType
{
    death,
}
