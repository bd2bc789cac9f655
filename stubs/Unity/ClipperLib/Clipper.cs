// Stand-in for ClipperLib (Clipper 1, the part the scripts call): a thin layer handing the work on to the Clipper2 package.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public IntPoint(double x, double y)
        {
            X = (long)x;
            Y = (long)y;
        }
    }

    // The join and end the scripts use, valued as Clipper2 names them
    public enum JoinType
    {
        /// <summary>
        /// Only jtSquare here; ClipperLib also has jtRound and jtMiter.
        /// </summary>
        jtSquare = Clipper2Lib.JoinType.Square
    }

    public enum EndType
    {
        /// <summary>
        /// Only closed polygons here; ClipperLib also offers etClosedLine, etOpenButt, etOpenSquare
        /// and etOpenRound.
        /// </summary>
        etClosedPolygon = Clipper2Lib.EndType.Polygon
    }

    public class ClipperOffset
    {
        private readonly Clipper2Lib.ClipperOffset m_Offset;

        public ClipperOffset(double miterLimit = 2.0, double arcTolerance = 0.25)
        {
            m_Offset = new Clipper2Lib.ClipperOffset(miterLimit, arcTolerance);
        }

        public void AddPath(List<IntPoint> path, JoinType joinType, EndType endType)
        {
            m_Offset.AddPath(Clipper.ToPath64(path), (Clipper2Lib.JoinType)joinType, (Clipper2Lib.EndType)endType);
        }

        public void Execute(ref List<List<IntPoint>> solution, double delta)
        {
            Paths64 result = new Paths64();
            m_Offset.Execute(delta, result);
            solution = new List<List<IntPoint>>(result.Count);
            foreach (Path64 path in result)
            {
                solution.Add(Clipper.ToIntPoints(path));
            }
        }
    }

    public class Clipper
    {
        public static List<IntPoint> CleanPolygon(List<IntPoint> path, double distance = 1.415)
        {
            PathD points = Clipper2Lib.Clipper.PathD(ToPath64(path));
            points = Clipper2Lib.Clipper.StripNearDuplicates(points, distance * distance, true);
            Path64 cleaned = Clipper2Lib.Clipper.SimplifyPath(Clipper2Lib.Clipper.Path64(points), distance, true);
            cleaned = Clipper2Lib.Clipper.TrimCollinear(cleaned, false);
            return cleaned.Count < 3 ? new List<IntPoint>() : ToIntPoints(cleaned);
        }

        internal static Path64 ToPath64(List<IntPoint> path)
        {
            Path64 result = new Path64(path.Count);
            foreach (IntPoint point in path)
            {
                result.Add(new Point64(point.X, point.Y));
            }
            return result;
        }

        internal static List<IntPoint> ToIntPoints(Path64 path)
        {
            List<IntPoint> result = new List<IntPoint>(path.Count);
            foreach (Point64 point in path)
            {
                result.Add(new IntPoint(point.X, point.Y));
            }
            return result;
        }
    }
}
