/*
 * Tracks which balls and players are inside a trigger sphere around a spawn point, so that
 * spawners can tell whether the area is free. The trigger callbacks add the parent
 * ComponentManager of any collider tagged Ball or Player, without duplicates, and remove it again
 * on exit. Update also drops entries that were destroyed or disabled. CanSpawnInArea reports the
 * area as free only when the list is empty.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using DralaLio.Config.Settings;
using UnityEngine;

public class BallSpawnPoint : MonoBehaviour
{
    public bool PlayerSpawnPoint = false;
    public bool GoldenBallSpawnPoint = false;

    public List<ComponentManager> ballsInRadius;
    public float radius;

    private void Start()
    {
        // The editor radius is copied into the SphereCollider at Start, which needs a
        // SphereCollider on the same object.
        GetComponent<SphereCollider>().radius = radius;
    }

    private void Update()
    {
        for (int i = 0; i < ballsInRadius.Count; i++)
        {
            // An object that is destroyed or disabled while inside may never raise an exit
            // callback, so such entries are removed here.
            if (ballsInRadius[i] == null || !ballsInRadius[i].isActiveAndEnabled)
            {
                ballsInRadius.RemoveAt(i);
            }
        }
    }

    public virtual bool CanSpawnInArea()
    {
        // The area counts as free only when nothing is listed, so a single ball or player blocks
        // the spawn.
        return ballsInRadius.Count == 0;
    }
    #region COLLISION
    
    public virtual void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Ball") || other.CompareTag("Player"))
        {
            ComponentManager ballItem = other.GetComponentInParent<ComponentManager>();
            
            if (!ballsInRadius.Contains(ballItem))
            {
                ballsInRadius.Add(ballItem);
            }
        }
    }
    
    /// <summary>
    /// Stay repeats the Enter check so that an object purged by Update while still inside is listed
    /// again.
    /// </summary>
    public virtual void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Ball") || other.CompareTag("Player"))
        {
            ComponentManager ballItem = other.GetComponentInParent<ComponentManager>();
            
            if (!ballsInRadius.Contains(ballItem))
            {
                ballsInRadius.Add(ballItem);
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Ball") || other.CompareTag("Player"))
        {
            ComponentManager ballItem = other.GetComponentInParent<ComponentManager>();

            if (ballsInRadius.Contains(ballItem))
            {
                ballsInRadius.Remove(ballItem);
            }
        }
    }

    #endregion
}
