/// <summary>
/// An event without a value. ComponentManager and PlayerItem declare some, but nothing in the game
/// fires one or listens to one.
/// </summary>
public class PropertyEvent
{
}
