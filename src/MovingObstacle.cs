/*
 * The Update method is empty, so the component does nothing per frame.
 */
using UnityEngine;

public class MovingObstacle : MonoBehaviour
{
    void Update()
    {
        
    }
}
