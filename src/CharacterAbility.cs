using DralaLio.BallComponent;
using UnityEngine;

/// <summary>
/// Base of the player's abilities (movement, orientation, queue, standing, kick, pickable, roll
/// control). Character binds it to its PlayerItem and, each tick, gives it the tick's input
/// (thisTickInput) and runs HandleInput then ProcessAbility. AbilityPermitted is the switch the
/// game uses to grant or cut an ability; each ability checks it where it matters.
/// </summary>
public class CharacterAbility : MonoBehaviour
{
    protected PlayerItem _playerItem;
    /// <summary>
    /// The player's controller (its PlayerController).
    /// </summary>
    protected ItemController _controller;
    /// <summary>
    /// The player's visual model, which the abilities turn and read the facing from.
    /// </summary>
    protected GameObject _model;
    protected TickInput thisTickInput;

    public bool AbilityPermitted { get; set; } = true;

    public void PermitAbility(bool abilityPermitted)
    {
        AbilityPermitted = abilityPermitted;
    }

    public virtual void PreInitialization(PlayerItem playerItem)
    {
        _playerItem = playerItem;
        _controller = playerItem.ItemController;
        _model = playerItem.model;
    }

    public virtual void Initialization()
    {
    }

    /// <summary>
    /// Stores the tick's input and lets the ability read what it needs from it.
    /// </summary>
    public void ReadInput(TickInput input)
    {
        thisTickInput = input;
        HandleInput();
    }

    protected virtual void HandleInput()
    {
    }

    public virtual void ProcessAbility()
    {
    }
}
