/*
 * Kills a player who falls below the stage. It plays a fall effect at the player's horizontal
 * position at height offSetY, reports the death as fallVoid along with the player's
 * GetImpactToGive result, and counts a sumo kill when an achievements manager exists.
 */
using DralaLio;
using UnityEngine;

public class StageBottom : MonoBehaviour
{
    public float offSetY;

    public void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            var player = other.GetComponentInParent<PlayerItem>();
            Vector3 playerDeadPos = new Vector3(player.transform.position.x, offSetY, player.transform.position.z);
            SingletonMB<LevelManagerServer>.Instance.Sender.Sumo_PlayPlayerFallFx(playerDeadPos);
            SingletonMB<LevelManagerServer>.Instance.ProcessPlayerKilled(player, killReason.fallVoid, player.BallImpactDetection.GetImpactToGive(), true, null);
            AchivementsManager achivementsManager = SingletonMB<AchivementsManager>.Instance;
            if (achivementsManager != null)
            {
                achivementsManager.IncrementPlayerKilledInSumo();
            }
        }
    }
}
