/// <summary>
/// The game modes.
/// </summary>
public enum MultiplayerGameMode
{
    Ffa,
    Deathmatch,
    Battle,
    Sumo,
    Discoball,
    BilliardBattle,
    Jinx,
    COEXIST,
    Football,
    // LevelManagerServer gives replacement bots a body in FOOTBALL, and the bots play it with the FootballAI chosen for Football.
    FOOTBALL = Football,
    // HolesManager counts football goals under SPORT_BATTLE_SOCCER, the football mode.
    SPORT_BATTLE_SOCCER = Football,
    MatchPoint,
    // LevelManagerServer gives replacement bots a body in RALLYPONG, and the bots play it with the TennisAI chosen for MatchPoint.
    RALLYPONG = MatchPoint,
    // HolesManager counts tennis points under SPORT_BATTLE_TENNIS, the tennis mode.
    SPORT_BATTLE_TENNIS = MatchPoint,
    ExaltedIdol,
    // PlayerPickable lets players pick up in SelfNucker, and the idol is what they pick up: the idol mode.
    SelfNucker = ExaltedIdol,
    BallExplode,
    // Its own mode: TimerExploseBall switches every timer (balls' and players') on in BallExplode only,
    // and PlayerItem switches the players' timers alone back on in Dodgeball.
    Dodgeball,
    // AIController gives the bots of Discoball the pool brain and, on the tutorial's fight (DISCOBALL_INIT), the free-for-all brain; HolesManager and TutorialManager run the tutorial's kick step and fight in TUTORIAL: one mode.
    TUTORIAL = Discoball,
    // HolesManager validates tutorial kicks (TutorialManager.AddKickPlayer) in TUTORIAL_GOLF, the tutorial mode.
    TUTORIAL_GOLF = TUTORIAL,
    // PlayerQueue validates tutorial rolls (TutorialManager.AddRollPlayer) in TRAINING, the same tutorial.
    TRAINING = TUTORIAL,
}
