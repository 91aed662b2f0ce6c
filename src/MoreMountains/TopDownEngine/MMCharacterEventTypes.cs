/*
 * Defines the character event kinds, button activation and jump.
 */
using UnityEngine;
using UnityEngine.Events;
using MoreMountains.TopDownEngine;

namespace MoreMountains.TopDownEngine
{
	public enum MMCharacterEventTypes
	{
		ButtonActivation,
		Jump
	}
}
