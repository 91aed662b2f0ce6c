/// <summary>
/// Payload type of ComponentManager.Property_Impact, which nothing fires yet.
/// </summary>
public struct TransformStruct
{
}
