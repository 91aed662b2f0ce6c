/*
 * Hides tutorial balls beyond the player count at start: each ball from index 3 down to
 * playerCount is deactivated, so 2 players disable balls 3 and 2, and 4 players disable none.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialPreSpawnedBall : MonoBehaviour
{
    public List<PreSpawnedBall> balls = new List<PreSpawnedBall>();

    int playerCount;

    void Start()
    {
        playerCount = SingletonMB<MatchInfoHolder>.Instance.GetMatchInfo().PlayersInfos.Count;
        for (int i = 3; i >= playerCount; i--) 
        {
            balls[i].gameObject.SetActive(false);
        }
    }
}
