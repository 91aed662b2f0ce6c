/*
 * Keeps a live list of the ball and player managers whose colliders overlap this trigger, and
 * raises OnEnter each time a manager joins it. Enter and Stay both add, so an object already
 * overlapping when the trigger turns on, or one reactivated inside it, is still picked up. Exit
 * removes, and Update drops entries that were destroyed or disabled without an exit.
 */
using DralaLio.BallComponent;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BallDetector : MonoBehaviour
{
    /// <summary>
    /// Holds each manager at most once, because every Add is guarded by a Contains check.
    /// </summary>
    public List<ComponentManager> ballsInRadius;

    public delegate void OnDetect(ComponentManager ball);

    public event OnDetect OnEnter;

    private void Update()
    {
        // Deactivated or destroyed objects never send OnTriggerExit, so they are pruned here,
        // from the end so a removal skips no entry.
        for (int i = ballsInRadius.Count - 1; i >= 0; i--)
        {
            if (ballsInRadius[i] == null || !ballsInRadius[i].isActiveAndEnabled)
                ballsInRadius.RemoveAt(i);
        }
    }

    /// <summary>
    /// Return true if the detector has a ball in his radius
    /// </summary>
    /// <returns></returns>
    public bool HasBall() 
    {
        return ballsInRadius.Count != 0;
    }

    /// <summary>
    /// Raises OnEnter only when something has subscribed; both add paths call it right after a
    /// manager first enters the list.
    /// </summary>
    public void Invoke(ComponentManager ball) 
    {
        if(OnEnter != null)
            OnEnter(ball);
    }

    #region Callbacks
    public void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Ball") || other.CompareTag("Player"))
        {
            // Looks upward, so a collider on a child object maps to the manager that owns it.
            ComponentManager manager = other.GetComponentInParent<ComponentManager>();

            if (manager != null && !ballsInRadius.Contains(manager))
            {
                ballsInRadius.Add(manager);
                Invoke(manager);
            }
        }
    }

    public void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Ball") || other.CompareTag("Player"))
        {
            ComponentManager manager = other.GetComponentInParent<ComponentManager>();

            if (manager != null && !ballsInRadius.Contains(manager))
            {
                ballsInRadius.Add(manager);
                Invoke(manager);
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Ball") || other.CompareTag("Player"))
        {
            ComponentManager manager = other.GetComponentInParent<ComponentManager>();

            if (manager != null && ballsInRadius.Contains(manager))
                ballsInRadius.Remove(manager);
        }
    }
    #endregion
}
