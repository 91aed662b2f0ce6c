/*
 * Detects a rebound on a finished player action. When the ball's impact history has a wall hit,
 * and the ball ended far enough from its first wall hit, the server sender reports a basket or ace
 * rebound for the player.
 */
using DralaLio.BallComponent;
using UnityEngine;

namespace DralaLio.ActionEvent
{
    /// <summary>
    /// Event of Feather Rebound for PlayerActions
    /// </summary>
    [CreateAssetMenu(fileName = "ReboundEventData", menuName = "DralaLio/ActionEvent/ReboundEventData")]
    public class ReboundEventData: ActionEventData
    {
        public float minDistanceForRebound;
        
        public override void Evaluate(PlayerActions action, PlayerMatch player)
        {
            if (action.playerActionType == PlayerActionType.RIDE) return;

            Vector3 firstWallImpact = Vector3.zero;
            bool wallImpact = false;

            for (int i = 0; i < action.impacts.Count; i++)
            {
	            if (action.impacts[i].type == ImpactHistory.BallImpactType.Wall)
	            {
		            wallImpact = true;
                        
		            // Vector3.zero stands for "not yet set", so only the earliest wall hit is
		            // kept, and a wall hit exactly at the origin is skipped.
		            if (firstWallImpact == Vector3.zero)
		            {
			            firstWallImpact = action.impacts[i].pos;
		            }
	            }
            }

            // The last impact can be of any type. For example, a first wall hit at (0,0,2) and a
            // last impact at (0,0,7) are 5 apart, which passes when minDistanceForRebound is 4.
            // wallImpact is checked first, so an empty list is never indexed.
            if (wallImpact && Vector3.Distance(firstWallImpact, action.impacts[action.impacts.Count - 1].pos) >= minDistanceForRebound)
            {
	            if (action.playerActionType == PlayerActionType.BASKET)
	            {
		            LevelManagerServer.Instance.Sender.ActionEventData(player.PlayerId,
			            EventDataType.BASKET_REBOUND);
	            }
	            else if (action.playerActionType == PlayerActionType.ACE)
	            {
		            LevelManagerServer.Instance.Sender.ActionEventData(player.PlayerId,
			            EventDataType.ACE_REBOUND);
	            }
            }
        }
    }
}
