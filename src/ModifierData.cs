using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One modifier a player can hold: either a ball modifier (handed to the balls the player kicks)
/// or a player modifier (run by a Modifier script on the player), with its optional duration and
/// ammo, the modifiers it replaces and the ones it brings along.
/// </summary>
[CreateAssetMenu(fileName = "ModifierData", menuName = "DralaLio/Modifiers/ModifierData")]
public class ModifierData : ScriptableObject
{
    public ModifierDataType Type;
    public bool isBallModifier;
    /// <summary>
    /// Kind of the ball modifier, when isBallModifier.
    /// </summary>
    public BallModifierType bmType;
    /// <summary>
    /// Kind of the player modifier; one script per kind runs on a player.
    /// </summary>
    public ModifierDataType pmType;

    /// <summary>
    /// Icon shown to clients; only a modifier with an icon announces itself.
    /// </summary>
    public Object modifierIcon;

    public bool hasDuration;
    public float duration;

    public bool hasAmmo;
    public int maxAmmo;

    /// <summary>
    /// Modifiers that this one removes from the player when it is added.
    /// </summary>
    public List<ModifierData> excludedModifier = new List<ModifierData>();
    /// <summary>
    /// Modifiers added together with this one.
    /// </summary>
    public List<ModifierData> complementaryModifier = new List<ModifierData>();
}
