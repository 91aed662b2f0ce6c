/// <summary>
/// Groups character state enums; MovementStates fixes idle, falling and walking values.
/// </summary>
public class CharacterStates
{
    #region MovementStates

    public enum MovementStates
    {
        Idle = 0,
        Falling = 1,
        Walking = 2
    }
    #endregion
}
