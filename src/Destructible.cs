/*
 * Turns impacts into breakage. TakeImpact either breaks at once, compares the impact with a
 * threshold, or wears down a durability counter. Break hides the object and can spawn a randomly
 * chosen replacement prefab at its position, optionally copying scale and setting the materials of
 * its mesh renderers.
 */
using UnityEngine;

public class Destructible : MonoBehaviour
{
    [Tooltip("need minimum speed state to break")]
    public bool useMaxPriorityToBreak;
    [Tooltip("speed state change the force of the impact (durability)")]
    public bool useImpactForce;

    public bool hasBeenBrocken;

    public bool shouldSpawnDestoyedVersion;
    public bool shouldReboundFirst;
    public bool shouldResetSpeedState;
    [Header("Durability Settings")]
    public int durability;

    [Header("Max SpeedState")]
    public int maxPriorityToBreak;

    public GameObject[] DestroyedVersions;
    public Material newMaterial;

    [Header("Parameters")]
    public bool useParentScale;
    public bool useParentRotation;
    public bool giveCurrentMaterial;
    public bool giveNewMaterial;

    #region Methods

    /// <summary>
    /// The checks run in a fixed order. A forced break wins. In threshold mode only a strong enough
    /// impact breaks, and durability is left untouched. Otherwise durability falls by impactForce,
    /// or by one per call. Example: durability 3 with useImpactForce and two impacts of 2 gives 1,
    /// then -1, so the second call breaks.
    /// </summary>
    public virtual void TakeImpact(int impactForce, Vector3 impactPos, PlayerItem player, bool shouldBreak = false)
    {

        if (shouldBreak)
        {
            Break(impactPos, player);
            return;
        }

        if (useMaxPriorityToBreak)
        {
            if (impactForce >= maxPriorityToBreak)
            {
                Break(impactPos, player);
                return;
            }
        }
        else
        {
            if (useImpactForce)
                durability -= impactForce;
            else
                durability--;

            if (durability <= 0)
            {
                Debug.Log($"BREAK");
                Break(impactPos, player);
            }
        }
    }

    public GameObject GetDestroyedVersion()
    {
        if (DestroyedVersions.Length == 0)
            return null;

        // Picks uniformly among all entries, because the integer Random.Range excludes its upper
        // bound.
        return DestroyedVersions[UnityEngine.Random.Range(0, DestroyedVersions.Length)];
    }

    public virtual void Break(Vector3 impactPos, PlayerItem player)
    {
        GameObject destroyedVersion = null;
        hasBeenBrocken = true;

        // The object is flagged and deactivated before any replacement is spawned, so it
        // disappears within this same call.
        gameObject.SetActive(false);

        if (shouldSpawnDestoyedVersion)
        {
            // With useParentRotation the copy takes the parent's local rotation and keeps the
            // prefab's scale. useParentScale is applied only in the other branch.
            if (useParentRotation)
                destroyedVersion = Instantiate(GetDestroyedVersion(), transform.position, transform.parent.localRotation);
            else
            {
                destroyedVersion = Instantiate(GetDestroyedVersion(), transform.position, transform.rotation);
                if (useParentScale)
                    destroyedVersion.transform.localScale = transform.localScale;
            }

            // newMaterial takes precedence when both flags are set. Otherwise every child renderer
            // gets the material of this object's own MeshRenderer.
            if (giveCurrentMaterial || giveNewMaterial)
            {
                MeshRenderer[] meshRenderer = destroyedVersion.GetComponentsInChildren<MeshRenderer>();

                for (int i = 0; i < meshRenderer.Length; i++)
                {
                    if (giveNewMaterial)
                        meshRenderer[i].material = newMaterial;
                    else
                        meshRenderer[i].material = GetComponent<MeshRenderer>().material;
                }
            }
        }
    }
    #endregion
}
