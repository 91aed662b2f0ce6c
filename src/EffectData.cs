/*
 * Asset holding an effect's settings, which Effect.ActivateCharge copies. The five charge fields
 * are read only when isChargingType is set, and sound settings sit alongside them.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(fileName = "EffectData", menuName = "DralaLio/Effect/Effect_Data")]
public abstract class EffectData : ScriptableObject
{
    public float duration;

    public PlayerEffect type;

    public bool isChargingType = false;

    public float timeBeforeLosingCharge;
    public float timeBetweenCharge;
    public float chargeIncrement;
    public float maxCharge;
    public float losingSpeed;

    public bool hasSound;
    [EventRef]
    public string effectSoundEvent = "";
}
