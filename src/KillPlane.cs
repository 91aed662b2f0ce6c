/*
 * Trigger volume that handles whatever falls into it, by tag. Balls are despawned except in the
 * Bball mode, players are killed with the fallHole reason, and idols return to their original
 * position.
 */
using DralaLio;
using DralaLio.Props;
using UnityEngine;

public class KillPlane : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Ball"))
        {
            // In Bball mode a ball touching the plane is left alone.
            if (SingletonMB<LevelManagerServer>.Instance.GameModeData.gameMode == GameMode.Bball)
            {
                return;
            }
                
            var ball = other.GetComponentInParent<DralaLio.BallComponent.BallItem>();
            if (ball != null)
            {
                ball.Despawn();
            }
        }
        else if (other.CompareTag("Player"))
        {
            var player = other.GetComponentInParent<PlayerItem>();
            if (player != null)
            {
                SingletonMB<LevelManagerServer>.Instance.ProcessPlayerKilled(player, killReason.fallHole, null, true, null);
            }
        }
        else if (other.CompareTag("Idol"))
        {
            var idol = other.GetComponent<IdolServer>();
            if (idol != null)
            {
                idol.SetOriginalePos();
            }
        }
    }
}
