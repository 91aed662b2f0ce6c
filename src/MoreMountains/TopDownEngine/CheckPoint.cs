using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;

namespace MoreMountains.TopDownEngine
{
    /// <summary>
    /// An event used to signal when a character reaches a checkpoint
    /// </summary>
    public struct CheckPointEvent
    {
        public int Order;
        /// <summary>
        /// Trigger reuses this single static value and only sets Order, so no new event is built
        /// per call.
        /// </summary>
        static CheckPointEvent e;
        public CheckPointEvent(int order)
        {
            Order = order;
        }
        /// <summary>
        /// Broadcasts through MMEventManager to every CheckPointEvent listener.
        /// </summary>
        public static void Trigger(int order)
        {
            e.Order = order;
            MMEventManager.TriggerEvent<CheckPointEvent>(e);
        }
    }

    /// <summary>
    /// Add this script to a (preferrably empty) GameObject and it'll be added to the level's checkpoint list, 
    /// allowing you to respawn from there. If you bind it to the LevelManager's starting point, that's where 
    /// your character will spawn at the start of the level. And here you can decide whether the character 
    /// should spawn facing left or right.
    /// </summary>
    [AddComponentMenu("TopDown Engine/Spawn/Checkpoint")]
    public class CheckPoint : MonoBehaviour
    {
        [MMInformation("Add this script to a (preferrably empty) GameObject and it'll be added to the level's checkpoint list, allowing you to respawn from there. If you bind it to the LevelManager's starting point, that's where your character will spawn at the start of the level. And here you can decide whether the character should spawn facing left or right.", MMInformationAttribute.InformationType.Info, false)]
        [Header("Spawn")]
        /// the facing direction the character should face when spawning from this checkpoint
        [Tooltip("the facing direction the character should face when spawning from this checkpoint")]
        public Character.FacingDirections FacingDirection = Character.FacingDirections.East;
        /// whether or not this checkpoint should override any order and assign itself on entry
        [Tooltip("whether or not this checkpoint should override any order and assign itself on entry")]
        public bool ForceAssignation;

        [Tooltip("the order of the checkpoint")]
        public int CheckPointOrder;

        /// <summary>
        /// Triggered when the player spawns at this checkpoint
        /// </summary>
        public virtual void SpawnPlayer(PlayerItem player)
        {
            // The checkpoint's own transform is the spawn point, so moving this GameObject moves
            // the respawn position.
            player.RespawnAt(this.transform, FacingDirection);
        }
    }
}
