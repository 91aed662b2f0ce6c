/*
 * Tracks the players inside this trigger. Enter and stay add a player once, exit removes it, and
 * Update drops entries that are null or not active and enabled. HasPlayer tells whether any
 * remain.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

public class PlayerDetector : MonoBehaviour
{
    public List<PlayerItem> playersInRadius;

    protected virtual void Update()
    {
        // Inactive or destroyed players are pruned here, independently of OnTriggerExit, from the
        // end so a removal skips no entry.
        for (int i = playersInRadius.Count - 1; i >= 0; i--)
        {
            if (playersInRadius[i] == null || !playersInRadius[i].isActiveAndEnabled)
                playersInRadius.RemoveAt(i);
        }
    }

    public bool HasPlayer()
    {
        return (playersInRadius.Count != 0);
    }

    public virtual void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            var player = other.GetComponentInParent<PlayerItem>();
            if (!playersInRadius.Contains(player))
                playersInRadius.Add(player);
        }
    }

    public void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            var player = other.GetComponentInParent<PlayerItem>();
            // Stay repeats the enter check each physics step, so a player missing from the list
            // while inside the trigger is added back. Contains keeps entries unique.
            if (!playersInRadius.Contains(player))
                playersInRadius.Add(player);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            var player = other.GetComponentInParent<PlayerItem>();
            if (playersInRadius.Contains(player))
                playersInRadius.Remove(player);
        }
    }
}
