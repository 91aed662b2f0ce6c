using UnityEngine;

/// <summary>
/// The physics of balls and players: the speed tiers (Neutral, Regular, High, Devestating,
/// Unstoppable) with their speeds and how long each lasts, stun and stand-up times per tier, kick
/// forces and the aim assist.
/// </summary>
[CreateAssetMenu(fileName = "GamePhysicData", menuName = "DralaLio/Game/GamePhysicData")]
public class GamePhysicData : ScriptableObject
{
    [Header("Speed tiers")]
    public float regularMinimumVelocity = 4f;
    public float regularVelocity = 8f;
    public float highVelocity = 12f;
    public float devestatingVelocity = 16f;
    public float unstoppableVelocity = 20f;

    [Header("Time spent at the top speed of a tier (s)")]
    public float durationRegular = 2f;
    public float durationHigh = 2f;
    public float durationDevestating = 2.5f;
    public float durationUnstoppable = 3f;

    [Header("Time to slow down to the tier below (s)")]
    public float durationRegularToNone = 1f;
    public float durationHighToRegular = 1f;
    public float durationDevestatingToHigh = 1f;
    public float durationUnstoppableToDevestating = 1f;

    [Header("Unstoppable")]
    public bool useUnstoppableSpeedState;
    public int overchargeToUnstoppable = 3;

    [Header("Per tier (Neutral to Unstoppable)")]
    public float[] stunDurations = new float[] { 0.5f, 1f, 1.5f, 2f, 2.5f };
    public float[] standUpDurations = new float[] { 0.2f, 0.4f, 0.6f, 0.8f, 1f };

    /// <summary>
    /// Push-back force multiplier by number of successive inter-kicks (0, 1, 2 and more).
    /// </summary>
    [Header("Kicks")]
    public float[] interKickMultiplicator = new float[] { 1f, 1.5f, 2f };
    public float minStandingKickForce = 4f;
    public float maxStandingKickForce = 12f;
    public float freezeFriction = 2f;

    [Header("Aim assist")]
    public int numberOfCastAimAssist = 8;
    public float angleOfCastAimAssist = 30f;
    public LayerMask layerMaskAimAssist;

    /// <summary>
    /// The force of a collision effect, from 0 to 1, for the summed speed of the two items (two
    /// Unstoppable items give 1).
    /// </summary>
    public float GetCollisionWithBallScaled(float force)
    {
        return Mathf.Clamp01(force / (2f * unstoppableVelocity));
    }
}
