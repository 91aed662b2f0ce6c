/*
 * Forwards a wall hit position to an optional holo wall impact controller, passing two fixed
 * numbers and logging the hit.
 */
using BrunoMikoski.AnimationSequencer;
using UnityEngine;

public class WallColliderCallback : MonoBehaviour
{
    [SerializeField]
    HoloWallImpactController holoWallImpactController;


    public void Hit(Vector3 worldPos)
    {
        if(holoWallImpactController != null)
        {
            holoWallImpactController.AddHit(worldPos, 2, 2);
            Debug.Log("holoWall Hit");
        }
    }
}
