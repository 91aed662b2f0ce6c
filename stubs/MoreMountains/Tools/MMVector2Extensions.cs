// Stand-in for MoreMountains.Tools.MMVector2Extensions (MoreMountains Tools): MMRotate turns a
// Vector2 counter-clockwise by an angle in degrees.
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMVector2Extensions
    {
        public static Vector2 MMRotate(this Vector2 vector, float angleInDegrees)
        {
            float radians = angleInDegrees * System.MathF.PI / 180f;
            float sin = System.MathF.Sin(radians);
            float cos = System.MathF.Cos(radians);
            return new Vector2(cos * vector.x - sin * vector.y, sin * vector.x + cos * vector.y);
        }
    }
}
