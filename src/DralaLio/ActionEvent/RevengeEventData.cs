/*
 * Reports a revenge event when a basket action has the same killPlayer as the player's most recent
 * earlier ride action, and that ride ended no more than eventLifeSpan seconds ago.
 */
using UnityEngine;

namespace DralaLio.ActionEvent
{
    /// <summary>
    /// Event of Revenge for PlayerActions
    /// </summary>
    [CreateAssetMenu(fileName = "RevengeEventData", menuName = "DralaLio/ActionEvent/RevengeEventData")]
    public class RevengeEventData: ActionEventData
    {
        public override void Evaluate(PlayerActions action, PlayerMatch player)
        {
	        if (action.playerActionType == PlayerActionType.BASKET)
	        {
		        // Check last basket
		        PlayerActions lastNonBasketAction = null;

		        // Walks the history backwards from the second-to-last entry. An earlier basket
		        // with the same killPlayer ends the search with no match, and with fewer than two
		        // entries the loop does not run.
		        for (int i = player.PlayerItem.ActionsData.actions.Count-2; i >= 0; i--)
		        {
			        if (player.PlayerItem.ActionsData.actions[i].playerActionType == PlayerActionType.BASKET && action.killPlayer == player.PlayerItem.ActionsData.actions[i].killPlayer)
			        {
				        break;
			        }
			        
			        if (player.PlayerItem.ActionsData.actions[i].playerActionType == PlayerActionType.RIDE)
			        {
				        lastNonBasketAction = player.PlayerItem.ActionsData.actions[i];
				        break;
			        }
		        }

		        // For example, a ride that ended at 10 s, checked at 14 s with eventLifeSpan 5,
		        // gives 4 ≤ 5, so the event is sent.
		        if (lastNonBasketAction != null && lastNonBasketAction.killPlayer == action.killPlayer && Time.time - lastNonBasketAction.endTime <= eventLifeSpan)
		        {
			        LevelManagerServer.Instance.Sender.ActionEventData(player.PlayerId,
				        EventDataType.REVENGE);
		        }
	        }
        }
    }
}
