using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// Holds the player's single PlayerState. Components change it through ChangeState (or the machine
/// itself) and react to changes through the machine's OnStateChange.
/// </summary>
public class PlayerStateManager
{
    /// <summary>
    /// A player starts and resets upright (Standing, also read as Default and Move): the state in
    /// which PlayerController walks the body, PlayerQueue can start a charge and PlayerKick can
    /// kick.
    /// </summary>
    private const PlayerState StartState = PlayerState.Standing;

    private readonly MMStateMachine<PlayerState> stateMachine;

    public PlayerStateManager(GameObject owner)
    {
        stateMachine = new MMStateMachine<PlayerState>(owner, false);
        stateMachine.ChangeState(StartState);
    }

    public void ChangeState(PlayerState newState)
    {
        stateMachine.ChangeState(newState);
    }

    /// <summary>
    /// Puts the player back upright; listeners hear of it if the state was another.
    /// </summary>
    public void Reset()
    {
        stateMachine.ChangeState(StartState);
    }

    public MMStateMachine<PlayerState> GetStateMachine()
    {
        return stateMachine;
    }
}
