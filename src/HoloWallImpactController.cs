using UnityEngine;

/// <summary>
/// Ripple effect on a holographic wall where it is hit. The effect is visual and drawn by clients;
/// on the server a hit leaves nothing to show, and nothing reads it back.
/// </summary>
public class HoloWallImpactController : MonoBehaviour
{
    public void AddHit(Vector3 worldPos, float size, float duration)
    {
        // Visual only: nothing to draw on the server.
    }
}
