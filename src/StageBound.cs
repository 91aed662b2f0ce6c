/*
 * Singleton wrapping the stage collider. It tests points against that collider and draws random
 * points from its axis-aligned bounds, which can extend past the collider's shape.
 */
using DralaLio;
using UnityEngine;

public class StageBound : SingletonMB<StageBound>
{
    public Collider myCollider;

    private HolesManager holesManager;

    private void Start()
    {
        myCollider = GetComponent<Collider>();
        holesManager = SingletonMB<LevelManagerServer>.Instance.HolesManager;
    }

    public Bounds GetBounds()
    {
        return myCollider.bounds;
    }

    public Vector3 GetRandomPointInBounds()
    {
        Vector3 pos = RandomPointInBounds(myCollider.bounds);
        // Only this variant flattens the point to y 0. The others keep a random height within the
        // bounds.
        pos = new Vector3(pos.x, 0, pos.z);

        return (pos);
    }

    public Vector3 GetRandomPointInBounds(float minDist, Vector3 from)
    {
        Vector3 pos = RandomPointInBounds(myCollider.bounds);

        // Draws again recursively until the point is at least minDist from the given position and
        // outside every hole. Each retry adds a stack frame.
        if (Vector3.Distance(from, pos) < minDist)
        {
            return GetRandomPointInBounds(minDist, from);
        }
        else if (holesManager.IsInsideHole(pos))
        {
            return GetRandomPointInBounds(minDist, from);
        }
        else
        {
            return (pos);
        }
    }

    public bool IsInsideHole(Vector3 pos)
    {
        foreach (var hole in holesManager.Holes.Values)
        {
            if (hole.IsInside(pos))
                return true;
        }

        return (false);
    }

    public bool IsInside(Vector3 point)
    {
        return myCollider.ClosestPoint(point) == point;
    }

    public Vector3 RandomPointInThisBounds()
    {
        return RandomPointInBounds(myCollider.bounds);
    }

    public static Vector3 RandomPointInBounds(Bounds bounds)
    {
        return new Vector3(
            Random.Range(bounds.min.x, bounds.max.x),
            Random.Range(bounds.min.y, bounds.max.y),
            Random.Range(bounds.min.z, bounds.max.z)
        );
    }
}
