/*
 * Lets a Vector2 call MathUtility.GetClosestPointToSegment as an extension method, passing itself
 * as the point.
 */
using UnityEngine;

namespace Utility
{
    public static class VectorExtensions
    {
        public static Vector2 GetClosestPointToSegment(this Vector2 pt, Vector2 lineStart, Vector2 lineEnd)
        {
            return MathUtility.GetClosestPointToSegment(pt, lineStart, lineEnd);
        }
    }
}
