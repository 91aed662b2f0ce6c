/*
 * Starts the timer of a TimerExploseBall entering this trigger. Balls without one are ignored.
 */
using DralaLio.BallComponent;
using UnityEngine;

public class TennisWhiteLine : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Ball"))
        {
            var ball = other.gameObject.GetComponentInParent<TimerExploseBall>();
            if (ball != null)
            {
                ball.StarTimer();
            }
        }
    }
}
