/*
 * Builds an Id-to-spawner lookup from the inspector list at Start; AutoSetup refills that list
 * from the direct children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;


public class BallSpawnerManager : SingletonMB<BallSpawnerManager>
{
    [SerializeField] private List<BallSpawner> ballSpawners = new List<BallSpawner>();
    public Dictionary<byte, BallSpawner> BallSpawners = new();

    private void Start()
    {
        for (int i = 0; i < ballSpawners.Count; i++)
        {
            BallSpawner spawner = ballSpawners[i];
            // A later spawner with the same Id replaces the earlier one.
            BallSpawners[spawner.Id] = spawner;
        }
    }

    [ContextMenu("AutoSetup")]
    public void AutoSetup() 
    {
        ballSpawners.Clear();
        for (byte i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i).GetComponent<BallSpawner>();

            if (child != null)
            {
                // Ids are child indices, so children without a BallSpawner leave gaps.
                child.Id = i;
                ballSpawners.Add(child);
            }
        }
    }
}
