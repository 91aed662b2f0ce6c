using UnityEngine;

/// <summary>
/// The player's ability runner. Init binds every CharacterAbility on the player (children
/// included) to its PlayerItem; UpdateAbilities hands each of them this tick's input, then lets it
/// act. Abilities run in component order, so on the player prefab PlayerMovement comes before
/// PlayerKick (a kick's lunge overrides the walk) and PlayerQueue before PlayerStanding (the
/// RollDown that stands a dashing player up does not also start a new charge).
/// </summary>
public class Character : MonoBehaviour
{
    /// <summary>
    /// The four directions a spawned character can be made to face.
    /// </summary>
    public enum FacingDirections { West, East, North, South }

    protected PlayerItem _playerItem;
    protected CharacterAbility[] _abilities = new CharacterAbility[0];

    /// <summary>
    /// Every ability gets its PlayerItem first (PreInitialization), then all of them initialise,
    /// so an ability's Initialization can rely on the others being bound.
    /// </summary>
    public void Init(PlayerItem playerItem)
    {
        _playerItem = playerItem;
        _abilities = playerItem.GetComponentsInChildren<CharacterAbility>();

        for (int i = 0; i < _abilities.Length; i++)
        {
            _abilities[i].PreInitialization(playerItem);
        }

        for (int i = 0; i < _abilities.Length; i++)
        {
            _abilities[i].Initialization();
        }
    }

    /// <summary>
    /// Runs once per server tick, after the bot's AI and before the controller moves the body. A
    /// bot's input is what its AIController holds after this tick's AI step; a human's is the
    /// input the server took for this tick. Each enabled ability reads it (HandleInput) and then
    /// acts (ProcessAbility); whether it is permitted to act is checked by the ability itself.
    /// </summary>
    public void UpdateAbilities()
    {
        TickInput input = GetTickInput();

        for (int i = 0; i < _abilities.Length; i++)
        {
            CharacterAbility ability = _abilities[i];
            if (!ability.enabled)
            {
                continue;
            }

            ability.ReadInput(input);
            ability.ProcessAbility();
        }
    }

    /// <summary>
    /// On respawn every ability is handed an empty input, so nothing held before the death (a
    /// stick direction, a held kick or roll button) is read as still held.
    /// </summary>
    public void Reset()
    {
        TickInput released = default(TickInput);

        for (int i = 0; i < _abilities.Length; i++)
        {
            _abilities[i].ReadInput(released);
        }
    }

    private TickInput GetTickInput()
    {
        if (_playerItem.isBot)
        {
            return _playerItem.aiController.GetInput();
        }

        return ((PlayerMatch)_playerItem.Player).ThisTickInput;
    }
}
