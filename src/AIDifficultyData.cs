using UnityEngine;

/// <summary>
/// Tuning of the bots for one game mode at one bot level; AIController hands the matching profile
/// to the mode's brain, which copies the values it uses. Times are in seconds, distances in
/// metres, probabilities between 0 and 1, angles in degrees. The defaults make a working bot on
/// an arena of about 20 m.
/// </summary>
[CreateAssetMenu(fileName = "AIDifficultyData", menuName = "DralaLio/AI/AIDifficultyData")]
public class AIDifficultyData : ScriptableObject
{
    public MultiplayerGameMode gameMode;
    public BotLevel botLevel;

    [Header("Base behaviour")]
    /// <summary>
    /// Largest random error, in degrees, added to the bot's aim.
    /// </summary>
    public float randomness = 10f;
    /// <summary>
    /// Seconds between two decisions to roll.
    /// </summary>
    public float refreshRateRoll = 1f;
    /// <summary>
    /// Seconds between two decisions to stand up.
    /// </summary>
    public float refreshRateStandUp = 0.5f;
    /// <summary>
    /// Bots wait a random delay up to this before acting, so they do not all start together.
    /// </summary>
    public float MaxStartDelay = 0.5f;
    /// <summary>
    /// Chance of choosing the best target rather than a random one.
    /// </summary>
    public float choseBestTargetChance = 0.7f;

    [Header("Wander")]
    public float wanderLowerBound = 2f;
    public float wanderUpperBound = 3f;
    public float wanderProbability = 0.3f;
    public float wanderCooldownMax = 4f;

    [Header("Kick")]
    /// <summary>
    /// Seconds between two kicks.
    /// </summary>
    public float refreshRateKick = 0.5f;
    /// <summary>
    /// The bot rolls toward a target at least this far away...
    /// </summary>
    public float distanceToRoll = 4f;
    /// <summary>
    /// ...and stands up once closer than this.
    /// </summary>
    public float distanceToStandUp = 3f;
    /// <summary>
    /// A kick starts inside this distance once the kick timer allows it...
    /// </summary>
    public float closeForKickThreshold = 2.82f;
    /// <summary>
    /// ...and inside this one whatever the timer says.
    /// </summary>
    public float veryCloseThreshold = 1.2f;
    /// <summary>
    /// Bounds of the short wander after a kick is released.
    /// </summary>
    public float minBoundForRelease = 0.3f;
    public float maxBoundForRelease = 0.6f;
    /// <summary>
    /// Cosine of the cone around the direction to a hole inside which a shot counts as aimed.
    /// </summary>
    public float dotThreshold = 0.8f;

    [Header("Spike ball")]
    public float spikeLowerBound = 4f;
    public float spikeUpperBound = 6f;
    public float spikeCooldownMax = 10f;
    public float spikeProbability = 0.8f;

    [Header("Pink ball")]
    public float pinkCooldownMax = 10f;
    public float pinkProbability = 0.8f;
    public float pinkLowerBound = 4f;
    public float pinkUpperBound = 6f;
    /// <summary>
    /// How far, in metres, a fleeing bot aims to get away.
    /// </summary>
    public float distanceMultiplier = 10f;

    [Header("Football defence")]
    public float defenseDelay = 0f;
    public float defenseLowerBound = 5f;
    public float defenseUpperBound = 10f;
    /// <summary>
    /// Bounds of where, between the ball (0) and the hole (1), the defender stands.
    /// </summary>
    public float defenseLerpLower = 0.2f;
    public float defenseLerpUpper = 0.9f;
    public float defenseCooldownMax = 20f;
    public float defenseProbability = 0.9f;

    [Header("Jinx")]
    /// <summary>
    /// Seconds between two kicks that push a cursed player away.
    /// </summary>
    public float refreshRateKickDefense = 1f;

    [Header("Annoy")]
    public float refreshRateKickAnnoy = 2f;
    public float annoyLowerBound = 10f;
    public float annoyUpperBound = 15f;
    public float annoyCooldownMax = 5f;
    public float annoyProbability = 0.95f;

    [Header("Tennis")]
    /// <summary>
    /// x past which a ball heading to the bot's back wall counts as incoming (solo and duo).
    /// </summary>
    public float leftReactionBoundSolo = 3.0100074f;
    public float rightReactionBoundSolo = -2.9457924f;
    public float leftReactionBoundDuo = 3.0100074f;
    public float rightReactionBoundDuo = -2.9457924f;
    /// <summary>
    /// Beyond this distance the bot heads for where the ball will be rather than where it is.
    /// </summary>
    public float accuratePreShotDistance = 3f;
    /// <summary>
    /// A ball slower than this on the bot's side is one to go and push.
    /// </summary>
    public float magnitudeBound = 12f;
}
