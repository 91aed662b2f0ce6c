/*
 * Gives the TimerExploseBall of a ball entering this trigger the team assigned to this side.
 */
using DralaLio.BallComponent;
using UnityEngine;

public class TennisSide : MonoBehaviour
{
    public Team assignedTeam;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Ball"))
        {
            var ball = other.gameObject.GetComponentInParent<TimerExploseBall>();

            ball.team = assignedTeam;
        }
    }
}
