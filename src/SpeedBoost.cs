/*
 * Raises the speed state of a ball entering this trigger, reached through the ball's parent
 * BallController. Subclasses can override the handler.
 */
using DralaLio.BallComponent;
using UnityEngine;

public class SpeedBoost : MonoBehaviour
{
    public void OnCollisionStay(Collision collision)
    {
        if (collision.gameObject.CompareTag("Ball"))
        {
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Ball"))
        {
            other.gameObject.GetComponentInParent<BallController>().GetComponentManager().BallSpeedState.UpgradeSpeedState();
        }
    }
}
