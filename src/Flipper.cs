/*
 * Runs a flipper through a press-and-return cycle on server ticks. Any player's ThirdDown input
 * starts a flip. Tick swings from originalRot to wantedRot over timeToFlip, then back over
 * timeToReset, with t timing both phases.
 */
using System.Linq;
using DralaLio.BallComponent;
using UnityEngine;

public class Flipper : MonoBehaviour
{
    public byte Id;
    private float t;

    public float timeToFlip;
    public float timeToReset;

    private bool flip;

    public Vector3 wantedRot;
    public Vector3 originalRot;

    public void Start()
    {
        originalRot = gameObject.transform.rotation.eulerAngles;
        // The flipper starts at rest, its return swing already over.
        t = timeToReset;
        SetId(Id);
    }

    protected void SetId(byte id)
    {
        Id = id;
        SingletonMB<LevelManagerServer>.Instance.FlipperManager.Add(this);
    }

    /// <summary>
    /// True during the flip and the return swing, until t reaches timeToReset.
    /// </summary>
    public bool ShouldBounce()
    {
        return flip || (!flip && (t / timeToReset) < 1);
    }

    public void Tick()
    {
        if (SingletonMB<LevelManagerServer>.Instance.PlayersMatch.Any(el => el.ThisTickInput.ThirdDown))
        {
            Flipp();
        }

        // t advances before interpolating. With timeToFlip 0.2 and a tick of 0.05, the fourth tick
        // ends the flip and zeroes t, which starts the return swing.
        if (flip && (t / timeToFlip) < 1)
        {
            t += TimeData.TickRate;
            gameObject.transform.rotation = Quaternion.Euler(Vector3.Slerp(originalRot, wantedRot, (t / timeToFlip)));
            if ((t / timeToFlip) >= 1)
            {
                flip = false;
                t = 0;
            }
        }
        else if (!flip && (t / timeToReset) < 1)
        {
            t += TimeData.TickRate;
            gameObject.transform.rotation = Quaternion.Euler(Vector3.Slerp(wantedRot, originalRot, (t / timeToReset)));
        }
    }

    [ContextMenu("Flip")]
    public void Flipp()
    {
        // A press while moving is ignored, so a flip starts only from rest.
        if (flip || (!flip && (t / timeToReset) < 1))
            return;

        flip = true;
        t = 0;
    }


}
