/*
 * Trigger volume for the sumo ring. A player collider leaving it outside the reveal phase, and not
 * in Kick, Crashed or Standing, is forced into Dash at the regular minimum speed along its current
 * motion. The player is then stunned and loses movement.
 */
using DralaLio.Props;
using UnityEngine;

namespace DralaLio.SpecialRules
{
    public class SumoZone : MonoBehaviour
    {
        private void OnTriggerExit(Collider other)
        {
            if (SingletonMB<LevelManagerServer>.Instance.RoomState is RoomState_RevealPlayers)
            {
                return;
            }
            if (!other.CompareTag("Player"))
            {
                return;
            }
            PlayerItem playerItem = other.GetComponentInParent<PlayerItem>();
            // The return belongs to this if. The block below is a plain scope that runs for every
            // other state.
            if (
                playerItem.StateManager.GetStateMachine().CurrentState == PlayerState.Kick ||
                playerItem.StateManager.GetStateMachine().CurrentState == PlayerState.Crashed ||
                playerItem.StateManager.GetStateMachine().CurrentState == PlayerState.Standing) return;
            {
                // A player at rest normalizes to zero, so the push then has no speed.
                Vector3 velocity = playerItem.ItemController.GetCurrentVelocity().normalized * SingletonMB<GameType>.Instance.gamePhysicData.regularMinimumVelocity;
                playerItem.StateManager.GetStateMachine().ChangeState(PlayerState.Dash);
                playerItem.ItemController.SetTheoreticalVelocity(velocity);
                playerItem.GetPlayerEffectManager().AddStun(5);
                playerItem.DeactivateMovement();
            }
        }
    }
}
