/*
 * Pushes balls along this object's right axis while they stay inside. Speed state is upgraded on
 * entry only with addSpeedState.
 */
using DralaLio.BallComponent;
using UnityEngine;

public class SpeedBoostDirectionel : SpeedBoost
{
    public int force;

    public bool addSpeedState;

    protected override void OnTriggerEnter(Collider other)
    {
        if (!addSpeedState)
            return;

        base.OnTriggerEnter(other);
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("Ball"))
        {
            BallController controller = other.gameObject.GetComponentInParent<BallController>();
            // In physics callbacks deltaTime is the fixed step. With force 10 and 0.02 seconds,
            // each step adds 0.2.
            controller.SetTheoreticalVelocity(controller.GetCurrentVelocity() + transform.right * force * Time.deltaTime, true);
        }
    }
}
