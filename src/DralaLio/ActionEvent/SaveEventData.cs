using UnityEngine;

namespace DralaLio.ActionEvent
{
    /// <summary>
    /// Event of Save for PlayerActions
    /// </summary>
    [CreateAssetMenu(fileName = "SaveEventData", menuName = "DralaLio/ActionEvent/SaveEventData")]
    public class SaveEventData: ActionEventData
    {
        public float maxDistanceFromHole;
        public LayerMask holeLayerMask;
        
        public override void Evaluate(PlayerActions action, PlayerMatch player)
        {
	        if (action.playerActionType == PlayerActionType.SPIKE)
	        {
		        RaycastHit hit;
		        
		        // Uses the last direction of the previous action, i.e. where the ball was heading
		        // before the kick.
		        Vector3 dir3D = action.previousImpact.impacts[action.previousImpact.impacts.Count - 1].dir;
		        // The stored direction is in world space (y up); its height is flattened to zero.
		        var dir = new Vector3(dir3D.x, 0, dir3D.z).normalized;
		        
		        // Return value is ignored; hit.collider stays null when nothing is hit.
		        Physics.SphereCast(action.impacts[0].pos,.5f,dir, out hit, maxDistanceFromHole, holeLayerMask);
		        Debug.DrawRay(action.impacts[0].pos,  dir*maxDistanceFromHole,Color.magenta);
		        
		        // Only a hole owned by another team counts as a threat worth saving.
		        if (hit.collider != null && hit.collider.CompareTag("Hole") && hit.collider.GetComponent<Hole>().assignedTeam != player.Team)
		        {
			        // Second cast checks the kicked direction: a save means the new path no longer
			        // reaches a hole.
			        Physics.Raycast(action.impacts[0].pos, action.impacts[0].dir.normalized,out hit, maxDistanceFromHole, holeLayerMask);
			        
			        if (hit.collider == null || (hit.collider != null && !hit.collider.CompareTag("Hole")))
			        {
				        LevelManagerServer.Instance.Sender.ActionEventData(player.PlayerId,
					        EventDataType.SAVE);
			        }
		        }
	        }
        }
    }
}
