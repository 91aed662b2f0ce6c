using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.TopDownEngine
{
    /// <summary>
    /// An event to trigger character related events, used to hook animations or sounds
    /// </summary>
    public struct MMCharacterEvent
    {
        /// the character for which the event is to be triggered
        public Character TargetCharacter;
        /// the type of event to trigger on that character
        public MMCharacterEventTypes EventType;

        /// <summary>
        /// Shared instance reused by Trigger. Both fields are overwritten on each call, so nothing
        /// from an earlier trigger carries over.
        /// </summary>
        static MMCharacterEvent e;

        /// <summary>
        /// Builds a standalone event; Trigger does not go through this constructor.
        /// </summary>
        public MMCharacterEvent(Character character, MMCharacterEventTypes eventType)
        {
            TargetCharacter = character;
            EventType = eventType;
        }

        /// <summary>
        /// Triggers the event
        /// </summary>
        public static void Trigger(Character character, MMCharacterEventTypes eventType)
        {
            e.TargetCharacter = character;
            e.EventType = eventType;
            MMEventManager.TriggerEvent(e);
        }
    }
}
