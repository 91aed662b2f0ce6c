/*
 * Pushes everything in its detector's radius outward from this object on the horizontal plane, and
 * stuns players caught there. Delay runs the same push after four end-of-frame waits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallRepealer : MonoBehaviour
{
    [SerializeField] private BallDetector ballDetector;
    [SerializeField] private float maxDistanceToStun;
    [SerializeField] private float maxPushForce;
    [SerializeField] private float playerStunDuration;

    public Coroutine delay;

    #region Monobehaviour
    // Update is called once per frame
    public void Update()
    {
    }
    #endregion

    public IEnumerator Delay() 
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        RepealBall();

        // Cleared once the push is done, so a stored handle that is still set marks a pending
        // delayed push.
        delay = null;
    }

    [ContextMenu("Repeal Ball")]
    public void RepealBall() 
    {
        // This is the detector's own list rather than a copy, so entries it prunes or adds are
        // seen here.
        var ballsToRemove = ballDetector.ballsInRadius;

        for (int i = 0; i < ballsToRemove.Count; i++)
        {
            // Direction from this object to the entry on XZ; if both share an XZ position it is
            // zero, and the pushes below then set zero velocity.
            Vector2 dir = new Vector2(ballsToRemove[i].transform.position.x - this.transform.position.x, ballsToRemove[i].transform.position.z - this.transform.position.z);
            // Entries that are neither rolling nor players are left as they are.
            if (ballsToRemove[i].IsRolling())
            {
                var _speedValue = ballsToRemove[i].ItemController.GetTheoriticalVelocity().magnitude;
                // Rolling items keep their speed if it already exceeds maxPushForce and are only
                // turned; slower ones are raised to it. With maxPushForce 12, speed 20 stays 20
                // and speed 5 becomes 12.
                if(_speedValue > maxPushForce)
                {
                    Debug.Log("Plus grand");
                    ballsToRemove[i].ItemController.SetTheoreticalVelocity(new Vector3(dir.x, 0, dir.y).normalized * _speedValue);

                }
                else
                    ballsToRemove[i].ItemController.SetTheoreticalVelocity(new Vector3(dir.x, 0, dir.y).normalized * maxPushForce);
            }
            else if (ballsToRemove[i] is PlayerItem)
            {
                ((PlayerItem)ballsToRemove[i]).playerController.StopStandUpAfterImpact();
                ((PlayerItem)ballsToRemove[i]).GetPlayerEffectManager().AddStun(playerStunDuration);
                ballsToRemove[i].ItemController.SetTheoreticalVelocity(new Vector3(dir.x, 0, dir.y).normalized * maxPushForce);
            }
        }
    }
}
