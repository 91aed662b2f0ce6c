/*
 * Overrides nothing, so only the base countdown and charge logic apply.
 */
using UnityEngine;

public class InvincibleEffect : Effect
{
}
