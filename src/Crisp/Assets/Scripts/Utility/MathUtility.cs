using UnityEngine;

namespace Utility
{
    public class MathUtility
    {
        /// <summary>
        /// Convert feet to meters.
        /// </summary>
        /// <param name="feet">Value in feet.</param>
        /// <returns>Value in meters.</returns>
        public static float FeetToMeters(float feet)
        {
            // 1 ft is exactly 0.3048 m. 3.28084 only approximates the reciprocal, so a round trip
            // through both conversions can drift slightly.
            return feet * 0.3048f;
        }

        /// <summary>
        /// Convert meters to feet.
        /// </summary>
        /// <param name="meters">Value in meters.</param>
        /// <returns>Value in feet.</returns>
        public static float MetersToFeet(float meters)
        {
            return meters * 3.28084f;
        }

        /// <summary>
        /// Get polygon area from its vertices and traingulation indices.
        /// </summary>
        /// <param name="vertices">The vertices array of the polygon.</param>
        /// <param name="triangles">The traingulation indices array of the polygon.</param>
        /// <returns>Area of the polygon.</returns>
        public static float GetAreaFromPolygon(Vector2[] vertices, int[] triangles)
        {
            // The triangle areas are unsigned and summed, so overlapping triangles count twice.
            // Empty arrays give 0, and every index must be within vertices.
            if ((triangles.Length % 3) != 0)
                throw new System.ArgumentException("Invalid triangle indices", "triangles");

            float area = 0.0f;

            for (int i=0; i < triangles.Length; i+=3)
            {
                area += GetAreaFromTriangle(new Vector2[]{
                        vertices[triangles[i  ]],
                        vertices[triangles[i+1]],
                        vertices[triangles[i+2]]
                    });
            }

            return area;
        }

        /// <summary>
        /// Compute triangle area via two edge vectors and the angle between them.
        /// </summary>
        /// <param name="vertices">Three vertices of the triangle.</param>
        /// <returns>Area of the triangle.</returns>
        public static float GetAreaFromTriangle(Vector2[] vertices)
        {
            if (vertices.Length != 3)
                throw new System.ArgumentException("A triangle should have 3 vertices!", "vertices");

            // Area is half of a times b times the sine of the angle between the edges. For A=(2,0)
            // and B=(0,3) the angle is 90 degrees, so the area is 2*3/2 = 3.
            Vector2 A = vertices[1] - vertices[0];
            Vector2 B = vertices[2] - vertices[0];

            // Edge lengths
            float a = A.magnitude;
            float b = B.magnitude;

            // Angle between edges.
            float thetaAB = Vector2.Angle(A, B);

            float height = b * Mathf.Sin((Mathf.PI / 180.0f) * thetaAB);
            return a * height / 2.0f;
        }

        private static float Cross(Vector2 v, Vector2 w)
        {
            return (v.x * w.y) - (v.y * w.x);
        }

        /// <summary>
        /// Find 2D line intersection point, if any.
        /// </summary>
        /// <param name="line0Start">Start point of the first line.</param>
        /// <param name="line0End">End point of the first line.</param>
        /// <param name="line1Start">Start point of the second line.</param>
        /// <param name="line1End">End point of the second line.</param>
        /// <param name="intersection">Intersection point.</param>
        /// <returns>True if the lines intersects. False otherwise.</returns>
        public static bool LinesIntersect(Vector2 line0Start, Vector2 line0End, Vector2 line1Start, Vector2 line1End, out Vector2 intersection)
        {
            float t, u;
            return LinesIntersect(line0Start, line0End, line1Start, line1End, out intersection, out u, out t);
        }

        private static bool LinesIntersect(Vector2 line0Start, Vector2 line0End, Vector2 line1Start, Vector2 line1End, out Vector2 intersection, out float u, out float t)
        {
            u = 0.0f;
            t = 0.0f;
            intersection = new Vector2();

            Vector2 v = line0End - line0Start;
            Vector2 w = line1End - line1Start;

            float crossVW = Cross(v, w);
            float crossSinUpper = Cross(line1Start - line0Start, v);

            // Parallel and collinear lines both return false, including collinear segments that
            // overlap.
            if (crossVW == 0.0f && Mathf.Approximately(crossSinUpper, 0.0f))
            {
                // Collinear case
                return false;
            }

            if (Mathf.Approximately(crossVW, 0.0f) && !Mathf.Approximately(crossSinUpper, 0.0f))
            {
                // Parallel and non-intersecting case
                return false;
            }

            t = Cross(line1Start - line0Start, w) / crossVW;
            u = Cross(line1Start - line0Start, v) / crossVW;

            // Intersection case
            if (!Mathf.Approximately(crossVW, 0.0f))
            {
                intersection = line0Start + t * v;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Find 2D line segment intersection point, if any.
        /// </summary>
        /// <param name="line0Start">Start point of the first line segment.</param>
        /// <param name="line0End">End point of the first line segment.</param>
        /// <param name="line1Start">Start point of the second line segment.</param>
        /// <param name="line1End">End point of the second line segment.</param>
        /// <param name="intersection">Intersection point.</param>
        /// <returns>True if the line segments intersects. False otherwise.</returns>
        public static bool LineSegmentsIntersect(Vector2 line0Start, Vector2 line0End, Vector2 line1Start, Vector2 line1End, out Vector2 intersection)
        {
            float t,u;
            if (LinesIntersect(line0Start, line0End, line1Start, line1End, out intersection, out u, out t))
            {
                // Check intersection is within line segment bounds.
                return ((0.0f <= u && u <=1.0f) &&
                        (0.0f <= t && t <=1.0f));
            }

            return false;
        }

        /// <summary>
        /// Find 2D ray to line segment intersection point, if any.
        /// </summary>
        /// <param name="rayStart">Ray start point.</param>
        /// <param name="rayDir">Ray direction.</param>
        /// <param name="line1Start">Start point of the line segment.</param>
        /// <param name="line1End">End point of the line segment.</param>
        /// <param name="intersection">Intersection point.</param>
        /// <returns>True if the ray intersects the line segments. False otherwise.</returns>
        public static bool RayToLineIntersect(Vector2 rayStart, Vector2 rayDir, Vector2 line1Start, Vector2 line1End, out Vector2 intersection)
        {
            float t,u;
            if (LinesIntersect(rayStart, rayStart + rayDir, line1Start, line1End, out intersection, out u, out t))
            {
                // Only t >= 0 is required on the ray, so rayDir's length does not limit how far it
                // reaches.
                return ((0.0f <= t) &&
                        (0.0f <= u && u <=1.0f));
            }

            return false;
        }

        /// <summary>
        /// Find closest point to line segment.
        /// </summary>
        /// <param name="pt">Original point.</param>
        /// <param name="lineStart">Line segment start.</param>
        /// <param name="lineEnd">Line segment end.</param>
        /// <returns>Point on line segment closest to the input.</returns>
        public static Vector2 GetClosestPointToSegment(Vector2 pt, Vector2 lineStart, Vector2 lineEnd)
        {
            Vector2 delta = lineEnd - lineStart;
            float length = delta.magnitude;

            // If the segment has zero length, the direction normalizes to zero and the result is
            // lineStart.
            delta.Normalize();

            float projection = Vector3.Dot(pt - lineStart, delta);

            // Clamping keeps the point on the segment. For pt (-2,1) on (0,0)-(10,0) this gives
            // (0,0), and for pt (3,4) it gives (3,0).
            projection = Mathf.Clamp(projection, 0.0f, length);

            return lineStart + delta * projection;
        }

        /// <summary>
        /// Find distance from point to line segment.
        /// </summary>
        /// <param name="pt">Original point.</param>
        /// <param name="lineStart">Line segment start.</param>
        /// <param name="lineEnd">Line segment end.</param>
        /// <returns>Distance between input point to closest point on line segment.</returns>
        public static float GetClosestDistanceToSegment(Vector2 pt, Vector2 lineStart, Vector2 lineEnd)
        {
            return (GetClosestPointToSegment(pt, lineStart, lineEnd) - pt).magnitude;
        }

        /// <summary>
        /// Check if the line segment intersects the 2D rectangle.
        /// </summary>
        /// <param name="lineStart">Start point of the line segment.</param>
        /// <param name="lineEnd">End point of the line segment.</param>
        /// <param name="rect">Rectangle object.</param>
        /// <returns>True if the line segment interects the rectangle. False otherwise.</returns>
        public static bool LineSegmentToRectIntersect(Vector2 lineStart, Vector2 lineEnd, Rect rect)
        {
            // Check line inside rect.
            if (rect.Contains(lineStart))
                return true;

            // If neither endpoint is inside, the segment meets the rect only by crossing one of
            // the left, bottom, top or right edges tested below.
            if (rect.Contains(lineEnd))
                return true;

            Vector2 dummyPt;

            // Check line-to-edges intersection.
            if (LineSegmentsIntersect(lineStart, lineEnd, rect.min, rect.min + new Vector2(0.0f, rect.height), out dummyPt))
                return true;

            if (LineSegmentsIntersect(lineStart, lineEnd, rect.min, rect.min + new Vector2(rect.width, 0.0f), out dummyPt))
                return true;

            if (LineSegmentsIntersect(lineStart, lineEnd, rect.max, rect.max - new Vector2(rect.width, 0.0f), out dummyPt))
                return true;

            if (LineSegmentsIntersect(lineStart, lineEnd, rect.max, rect.max - new Vector2(0.0f, rect.height), out dummyPt))
                return true;

            return false;
        }

        /// <summary>
        /// Per axis, the gap is the union size minus both sizes, floored at 0. For 2x2 rects at
        /// (0,0) and (5,6) the gaps are 3 and 4, so the distance is 5.
        /// </summary>
        public static float DistanceBetweenRects(Rect a, Rect b)
        {
            Rect bounds = new Rect();
            bounds.min = Vector2.Min(a.min, b.min);
            bounds.max = Vector2.Max(a.max, b.max);

            return Vector2.Max(Vector2.zero, bounds.size - a.size - b.size).magnitude;
        }

        public static float GetClosestPointsBetweenSegments(Vector2 line0Start, Vector2 line0End, Vector2 line1Start, Vector2 line1End, out Vector2 closestPt1, out Vector2 closestPt2)
        {
            // Check for line intersection. Trusting this call is much faster than performing computations.
            if (LineSegmentsIntersect(line0Start, line0End, line1Start, line1End, out closestPt1))
            {
                closestPt2 = closestPt1;
                return 0.0f;
            }

            Vector2 tmp;

            // Segments that do not cross are closest at an endpoint of one of them, so four
            // endpoint-to-segment checks are enough. Squared lengths are compared, and the root is
            // taken once at the end.
            closestPt2 = closestPt1;
            float closestDistancSqr = float.MaxValue;

            // Test self points to other lines.
            tmp = GetClosestPointToSegment(line0Start, line1Start, line1End);
            float d = (tmp - line0Start).sqrMagnitude;

            if (d < closestDistancSqr)
            {
                closestDistancSqr = d;
                closestPt1 = line0Start;
                closestPt2 = tmp;
            }

            tmp = GetClosestPointToSegment(line0End, line1Start, line1End);
            d = (tmp - line0End).sqrMagnitude;

            if (d < closestDistancSqr)
            {
                closestDistancSqr = d;
                closestPt1 = line0End;
                closestPt2 = tmp;
            }

            // Test other points to self line.
            tmp = GetClosestPointToSegment(line1Start, line0Start, line0End);
            d = (tmp - line1Start).sqrMagnitude;

            if (d < closestDistancSqr)
            {
                closestDistancSqr = d;
                closestPt1 = line1Start;
                closestPt2 = tmp;
            }

            tmp = GetClosestPointToSegment(line1End, line0Start, line0End);
            d = (tmp - line1End).sqrMagnitude;

            if (d < closestDistancSqr)
            {
                closestDistancSqr = d;
                closestPt1 = line1End;
                closestPt2 = tmp;
            }

            return Mathf.Sqrt(closestDistancSqr);
        }
    }
}
