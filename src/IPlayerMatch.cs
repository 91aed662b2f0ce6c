using DralaLio.Config.Settings;

/// <summary>
/// A player's entry in the match, as the character and the match flow see it (PlayerMatch).
/// </summary>
public interface IPlayerMatch
{
    PlayerInput PlayerInput { get; }
    PlayerSetupData SetupData { get; }
    Team Team { get; }
    bool IsAlive { get; set; }

    void SetTeam(Team newTeam);
}
