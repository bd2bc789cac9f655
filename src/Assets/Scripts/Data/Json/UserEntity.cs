/*
 * Models a user-owned shape whose placement changes over time: local polygon vertices (a unit
 * square unless overridden) are shrunk or grown, then rotated and moved by the snapshot in effect
 * at a given date to get bounds, contact points and closest approaches. Snapshots hold facility,
 * position, rotation and in/out times. Every edit passes through the private SetSnapshot, which
 * normalizes the date by permission, skips no-op edits, queues event records and keeps
 * m_Snapshots, m_SnapshotTable and m_ChangedSnapshots in step. Unity serialization writes only the
 * changed snapshots and then clears them. Deserialization, also run by CopyFrom, rebuilds the
 * working list and the date table from the serialized list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Data.Json
{
    /// <summary>
    /// An entity owned by a specific user account
    /// </summary>
    [Serializable]
    public abstract class UserEntity : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Action codes stored on snapshots. NullActionType marks the placeholder GetSnapshot
        /// builds when nothing matches. Enter and Exit decide which of timeIn and timeOut
        /// SetSnapshot keeps. Move is what SetPosition and SetRotation write.
        /// </summary>
        public const int NullActionType = 0;
        public const int EnterFacilityActionType = 1;
        public const int ExitFacilityActionType = 2;
        public const int MoveActionType = 3;

        private UserInterface.Tab.FacilitiesTabController m_FacilitiesTab;

        /// <summary>
        /// Event records that have been dirtied and need reconciliation
        /// </summary>
        private List<EventRecordRequest> m_EventRecords = new List<EventRecordRequest>();
        /// <summary>
        /// Read-only view of pending records. SetSnapshot appends to it, and only ClearEventRecords
        /// and OnAfterDeserialize empty it.
        /// </summary>
        public ReadOnlyCollection<EventRecordRequest> EventRecords { get { return m_EventRecords.AsReadOnly(); } }


        /// <summary>
        /// Plain fields that CopyFrom copies and DataEquals compares, all nine in both.
        /// EntityChangeType below is in neither.
        /// </summary>
        public uint id;
        public int status;
        public string tail;
        public string owner;
        /// <summary>
        /// Price per unit of width times height, used by GetRevenue.
        /// </summary>
        public double rate;
        /// <summary>
        /// When set, GetRevenue adds the user's collision buffer on every side before pricing.
        /// </summary>
        public bool chargeForBuffer;
        public string notes;
        public bool isLocked;
        public int sortLayer;

        public int EntityChangeType { get; set; }

        /// <summary>
        /// Exposes the working list, not the serialized one, so callers see edits made since the
        /// last load.
        /// </summary>
        public ReadOnlyCollection<UserEntitySnapshot> Snapshots => m_Snapshots.AsReadOnly();
        [SerializeField]
        private List<UserEntitySnapshot> snapshots = new List<UserEntitySnapshot>(); // Only initialized and used for JSON serialization
        /// <summary>
        /// Outgoing delta: holds at most one entry per date, replaced on each edit or removal, and
        /// emptied after serialization.
        /// </summary>
        private List<UserEntitySnapshot> m_ChangedSnapshots = new List<UserEntitySnapshot>();  // Snapshots that have changed since an update.
        /// <summary>
        /// Kept sorted by ConsolidatedDateTime after each SetSnapshot. GetSnapshot's backward scan
        /// depends on that order.
        /// </summary>
        public List<UserEntitySnapshot> m_Snapshots = new List<UserEntitySnapshot>(); // Working data.  See OnAfterDeserialize() and OnBeforeSerialize() implementations
        /// <summary>
        /// Keyed by the exact snapshot date. GetSnapshot truncates its query to the minute before
        /// looking up a key.
        /// </summary>
        public Dictionary<DateTime, UserEntitySnapshot> m_SnapshotTable = new Dictionary<DateTime, UserEntitySnapshot>();

        /// <summary>
        /// Collision shape hook. By default it is the same polygon as the rendered one, and callers
        /// may change the returned array in place.
        /// </summary>
        public virtual Vector2[] GetLocalCollisionVertices()
        {
            return GetVertices();
        }

        /// <summary>
        /// A positive inset shrinks the polygon, a negative one grows it, and zero returns the
        /// array unchanged.
        /// </summary>
        public Vector2[] GetLocalCollisionVertices(float inset)
        {
            Vector2[] vertices = GetLocalCollisionVertices();

            return GetInsetVertices(vertices, inset);
        }

        /// <summary>
        /// Applies the inset in local space before rotating and moving, so the inset distance does
        /// not depend on the entity's orientation.
        /// </summary>
        public Vector2[] GetCollisionVertices(DateTime snapshotDate, float inset)
        {
            Vector2[] vertices = GetLocalCollisionVertices();
            Vector2[] verticesInset = GetInsetVertices(vertices, inset);
            return GetGlobalVertices(snapshotDate, verticesInset);
        }

        public Vector2[] GetCollisionVertices(DateTime snapshotDate)
        {
            Vector2[] vertices = GetLocalCollisionVertices();
            return GetGlobalVertices(snapshotDate, vertices);
        }

        /// <summary>
        /// Changes the passed array in place. Each vertex is rotated about Z by Rotation degrees,
        /// then moved by Position with z dropped. Example: (0.5, 0.5) at 90 degrees becomes (-0.5,
        /// 0.5), and with position (10, 2) ends at (9.5, 2.5).
        /// </summary>
        private Vector2[] GetGlobalVertices(DateTime snapshotDate, Vector2[] vertices)
        {
            UserEntitySnapshot snapshot = GetSnapshot(snapshotDate);
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = Quaternion.Euler(0, 0, snapshot.Rotation) * vertices[i];
                vertices[i] += (Vector2)snapshot.Position;
            }
            return vertices;
        }

        /// <summary>
        /// Unit square centred on the origin, wound clockwise. Its indices match the order used by
        /// GetTriangles and GetUVs.
        /// </summary>
        public virtual Vector2[] GetVertices()
        {
            return new Vector2[4]
            {
                new Vector2(-0.5f, -0.5f), // Bottom Left
                new Vector2(-0.5f, +0.5f), // Top Left
                new Vector2(+0.5f, +0.5f), // Top Right
                new Vector2(+0.5f, -0.5f), // Bottom Right
            };
        }

        public Vector2[] GetVertices(float inset)
        {
            Vector2[] vertices = GetVertices();

            return GetInsetVertices(vertices, inset);
        }

        /// <summary>
        /// Three paths: zero returns the input as is, positive moves each vertex inward along its
        /// corner bisector, and negative uses Clipper to grow the outline.
        /// </summary>
        private Vector2[] GetInsetVertices(Vector2[] vertices, float inset)
        {
            if (inset == 0)
                return vertices;
            else if (inset > 0)
            {
                // Works on a copy, and neighbour positions are read from the untouched input, so
                // vertices moved earlier do not affect later ones.
                Vector2[] vertsInset = new Vector2[vertices.Length];
                Array.Copy(vertices, vertsInset, vertices.Length);

                for (int i = 0; i < vertices.Length; i++)
                {
                    // Neighbours wrap around, so vertex 0 pairs with the last vertex and the last
                    // vertex with vertex 0.
                    int p1Index = i - 1;
                    int p2Index = i + 1;
                    if (p1Index < 0)
                        p1Index = vertices.Length - 1;
                    if (p2Index == vertices.Length)
                        p2Index = 0;

                    Vector2 v1 = vertices[p2Index] - vertices[i];
                    Vector2 v2 = vertices[p1Index] - vertices[i];

                    v1.Normalize();
                    v2.Normalize();

                    // The sum of the unit edge vectors points along the corner bisector. Example:
                    // for the bottom-left corner of the unit square, the edges (0,1) and (1,0)
                    // give about (0.707, 0.707); with inset 0.1 the corner moves to about (-0.429,
                    // -0.429).
                    Vector2 n = v1 + v2;
                    n.Normalize();

                    // With the clockwise winding of GetVertices, a positive signed angle marks a
                    // reflex corner, where the bisector points outward, so it is flipped to point
                    // inward.
                    if (Vector2.SignedAngle(v1, v2) > 0)
                        n *= -1;

                    // The vertex moves by inset along the bisector, so at a right-angle corner
                    // each edge moves in by only about inset times 0.707.
                    vertsInset[i] = vertsInset[i] + n * inset;
                }
                return vertsInset;
            }
            else
            {
                // Clipper takes a positive delta to grow a polygon, so the sign is flipped here.
                inset *= -1;
                // Offset the polygon to create a new, larger polygon
                ClipperLib.ClipperOffset offset = new ClipperLib.ClipperOffset(2.0, 1.0);
                List<ClipperLib.IntPoint> pathToOffset = new List<ClipperLib.IntPoint>(vertices.Length);

                for (int i = 0; i < vertices.Length; i++)
                {
                    // Convert points to integers with three decimal places
                    pathToOffset.Add(new ClipperLib.IntPoint(vertices[i].x * 1000, vertices[i].y * 1000));
                }

                offset.AddPath(pathToOffset, ClipperLib.JoinType.jtSquare, ClipperLib.EndType.etClosedPolygon);

                List<List<ClipperLib.IntPoint>> offsetList = new List<List<ClipperLib.IntPoint>>();
                // The delta uses the same scale. Example: inset -0.2 becomes 200 units, and
                // results are divided by 1000 below.
                offset.Execute(ref offsetList, inset * 1000);

                // Only the first output polygon is used.
                List<Vector2> vertsInset = new List<Vector2>(offsetList[0].Count);
                for (int i = 0; i < offsetList[0].Count; i++)
                {
                    vertsInset.Add(new Vector2(offsetList[0][i].X / 1000.0f, offsetList[0][i].Y / 1000.0f));
                }

                return vertsInset.ToArray();
            }
        }


        /// <summary>
        /// Two triangles, 0-1-2 and 2-3-0, that cover the quad from GetVertices. GetArea sums these
        /// to get the area.
        /// </summary>
        public virtual int[] GetTriangles()
        {
            return new int[6]
            {
                0, 1, 2,
                2, 3, 0
            };
        }

        /// <summary>
        /// Maps each corner, in vertex order, to the matching texture corner.
        /// </summary>
        public virtual Vector2[] GetUVs()
        {
            return new Vector2[4]
            {
               new Vector2(0, 0),
               new Vector2(0, 1),
               new Vector2(1, 1),
               new Vector2(1, 0)
            };
        }

        /// <summary>
        /// No texture by default; subclasses supply one.
        /// </summary>
        public virtual Texture GetTexture()
        {
            return null;
        }

        /// <summary>
        /// World-space axis-aligned box. The inset vertices are rotated, boxed, and the box centre
        /// is then moved by the position. Example: the unit square at 45 degrees spans about
        /// ±0.707, so the box is about 1.414 wide.
        /// </summary>
        public Rect GetBounds(DateTime snapshotDate, float inset = 0)
        {
            UserEntitySnapshot snapshot = GetSnapshot(snapshotDate);
            Vector2[] vertices = GetVertices(inset);
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = Quaternion.Euler(0, 0, snapshot.Rotation) * vertices[i];
            }
            Rect bounds = GetBounds(vertices);
            bounds.center += new Vector2(snapshot.Position.x, snapshot.Position.y);
            return bounds;
        }

        /// <summary>
        /// The min and max start at zero, so the box always contains the local origin. The topLeft
        /// name holds the minimum corner and bottomRight the maximum.
        /// </summary>
        private Rect GetBounds(Vector2[] vertices)
        {
            Vector2 topLeft = Vector2.zero;
            Vector2 bottomRight = Vector2.zero;

            for (int i = 0; i < vertices.Length; i++)
            {
                if (vertices[i].x < topLeft.x)
                    topLeft.x = vertices[i].x;
                if (vertices[i].y < topLeft.y)
                    topLeft.y = vertices[i].y;
                if (vertices[i].x > bottomRight.x)
                    bottomRight.x = vertices[i].x;
                if (vertices[i].y > bottomRight.y)
                    bottomRight.y = vertices[i].y;
            }

            Rect bounds = new Rect();
            bounds.min = topLeft;
            bounds.max = bottomRight;
            return bounds;
        }

        /// <summary>
        /// Plain average of the local vertices, not the area centroid, and rotation and position
        /// are not applied. The default square gives (0, 0).
        /// </summary>
        public Vector2 GetCenterPoint()
        {
            Vector2[] vertices = GetVertices();
            Vector2 center = Vector2.zero;
            for (int i = 0; i < vertices.Length; i++)
            {
                center += vertices[i];
            }
            center /= vertices.Length;
            return center;
        }

        /// <summary>
        /// First checks whether the two boxes overlap. Then it keeps only the other entity's edges
        /// that touch this box, and tests each of this entity's edges that touch the other box
        /// against them. Only this entity is inset.
        /// </summary>
        public List<Vector2> GetContactPoints(DateTime snapshotDate, UserEntity otherEntity, float inset = 0)
        {
            List<Vector2> contactPoints = new List<Vector2>();

            Rect otherBounds = otherEntity.GetBounds(snapshotDate);
            Rect bounds = GetBounds(snapshotDate, inset);
            if (!bounds.Overlaps(otherBounds))
                return contactPoints;

            Vector2[] vertices = GetCollisionVertices(snapshotDate, inset);
            Vector2[] otherVertices = otherEntity.GetCollisionVertices(snapshotDate);

            List<UserInterface.Generic.LineRendererUI.Line> otherEntityLines = new List<UserInterface.Generic.LineRendererUI.Line>(otherVertices.Length);
            for (int p2Index = 0; p2Index < otherVertices.Length; p2Index++)
            {
                // Edge p2Index runs from the previous vertex to this one, wrapping so the last
                // edge closes the polygon.
                int p1Index = p2Index - 1;
                if (p1Index < 0)
                    p1Index = otherVertices.Length - 1;
                Vector2 otherStart = otherVertices[p1Index];
                Vector2 otherEnd = otherVertices[p2Index];

                if (Utility.MathUtility.LineSegmentToRectIntersect(otherStart, otherEnd, bounds))
                    otherEntityLines.Add(new UserInterface.Generic.LineRendererUI.Line(otherStart, otherEnd, 0));
            }

            for (int p2Index = 0; p2Index < vertices.Length; p2Index++)
            {
                int p1Index = p2Index - 1;
                if (p1Index < 0)
                    p1Index = vertices.Length - 1;
                Vector2 lineStart = vertices[p1Index];
                Vector2 lineEnd = vertices[p2Index];

                if (Utility.MathUtility.LineSegmentToRectIntersect(lineStart, lineEnd, otherBounds))
                {
                    for (int i = 0; i < otherEntityLines.Count; i++)
                    {
                        Vector2 otherStart = otherEntityLines[i].start;
                        Vector2 otherEnd = otherEntityLines[i].end;
                        Vector2 intersect;
                        if (Utility.MathUtility.LineSegmentsIntersect(lineStart, lineEnd, otherStart, otherEnd, out intersect))
                            contactPoints.Add(intersect);
                    }
                }
            }
            return contactPoints;
        }

        /// <summary>
        /// Same edge-intersection test, but against free line segments. Lines that miss this
        /// entity's box are skipped, and an empty lines array gives an empty list.
        /// </summary>
        public List<Vector2> GetContactPoints(DateTime snapshotDate, UserInterface.Generic.LineRendererUI.Line[] lines, float inset = 0)
        {
            List<Vector2> contactPoints = new List<Vector2>();

            Rect bounds = GetBounds(snapshotDate, inset);
            Vector2[] vertices = GetCollisionVertices(snapshotDate, inset);

            foreach (UserInterface.Generic.LineRendererUI.Line line in lines)
            {
                if (Utility.MathUtility.LineSegmentToRectIntersect(line.start, line.end, bounds))
                {
                    for (int p2Index = 0; p2Index < vertices.Length; p2Index++)
                    {
                        int p1Index = p2Index - 1;
                        if (p1Index < 0)
                            p1Index = vertices.Length - 1;
                        Vector2 lineStart = vertices[p1Index];
                        Vector2 lineEnd = vertices[p2Index];

                        Vector2 intersect;
                        if (Utility.MathUtility.LineSegmentsIntersect(lineStart, lineEnd, line.start, line.end, out intersect))
                            contactPoints.Add(intersect);
                    }
                }
            }
            return contactPoints;
        }

        /// <param name="inset">The amount to inset the polygon before detecting collisions</param>
        public Vector2[] GetClosestCollisionPoints(DateTime snapshotDate, UserEntity[] entities, UserInterface.Generic.LineRendererUI.Line[] lines, float inset = 0)
        {
            // Read from the current user's preferences on every call, so a current user must be
            // set.
            float collisionMaxDistance = Data.User.UserProfile.currentUser.userPrefs.collisionMaxDistance;

            // Subtracting the max distance from the inset grows the box, which lets entities that
            // are near but not touching pass the overlap test.
            Rect bounds = GetBounds(snapshotDate, inset - collisionMaxDistance);
            Vector2[] vertices = GetCollisionVertices(snapshotDate, inset);

            float closestDistance = float.MaxValue;
            Vector2[] closestPoints = new Vector2[0];

            foreach (UserEntity otherEntity in entities)
            {
                // The same instance is skipped so an entity never measures against itself.
                if (otherEntity == this)
                    continue;

                Rect otherBounds = otherEntity.GetBounds(snapshotDate);
                if (bounds.Overlaps(otherBounds))
                {
                    // The other entity's box is grown by the same margin to filter this entity's
                    // edges.
                    Rect otherBoundsInset = otherEntity.GetBounds(snapshotDate, -collisionMaxDistance);
                    Vector2[] otherVertices = otherEntity.GetCollisionVertices(snapshotDate);

                    // Despite its name, this list holds this entity's own edges that come near the
                    // other entity.
                    List<UserInterface.Generic.LineRendererUI.Line> otherEntityLines = new List<UserInterface.Generic.LineRendererUI.Line>(vertices.Length);
                    for (int p2Index = 0; p2Index < vertices.Length; p2Index++)
                    {
                        int p1Index = p2Index - 1;
                        if (p1Index < 0)
                            p1Index = vertices.Length - 1;
                        Vector2 lineStart = vertices[p1Index];
                        Vector2 lineEnd = vertices[p2Index];

                        if (Utility.MathUtility.LineSegmentToRectIntersect(lineStart, lineEnd, otherBoundsInset))
                            otherEntityLines.Add(new UserInterface.Generic.LineRendererUI.Line(lineStart, lineEnd, 0));
                    }

                    for (int p2Index = 0; p2Index < otherVertices.Length; p2Index++)
                    {
                        int p1Index = p2Index - 1;
                        if (p1Index < 0)
                            p1Index = otherVertices.Length - 1;
                        Vector2 otherStart = otherVertices[p1Index];
                        Vector2 otherEnd = otherVertices[p2Index];

                        if (Utility.MathUtility.LineSegmentToRectIntersect(otherStart, otherEnd, bounds))
                        {
                            for (int i = 0; i < otherEntityLines.Count; i++)
                            {
                                Vector2 start = otherEntityLines[i].start;
                                Vector2 end = otherEntityLines[i].end;

                                Vector2 closest1;
                                Vector2 closest2;

                                float distance = Utility.MathUtility.GetClosestPointsBetweenSegments(start, end, otherStart, otherEnd, out closest1, out closest2);
                                if (distance < collisionMaxDistance && distance < closestDistance)
                                {
                                    closestDistance = distance;
                                    // The array is created on the first hit and overwritten after
                                    // that.
                                    if (closestPoints.Length == 0)
                                        closestPoints = new Vector2[2] { closest1, closest2 };
                                    else
                                    {
                                        closestPoints[0] = closest1;
                                        closestPoints[1] = closest2;
                                    }

                                    // A zero distance means the edges touch, and nothing can be
                                    // closer, so the search stops early.
                                    if (distance == 0)
                                        return closestPoints;
                                }
                            }
                        }
                    }
                }
            }


            // Lines are tested against every own edge without a box check. A line wins only if it
            // is strictly closer than the best entity result.
            foreach (UserInterface.Generic.LineRendererUI.Line line in lines)
            {
                for (int p2Index = 0; p2Index < vertices.Length; p2Index++)
                {
                    int p1Index = p2Index - 1;
                    if (p1Index < 0)
                        p1Index = vertices.Length - 1;

                    Vector2 lineStart = vertices[p1Index];
                    Vector2 lineEnd = vertices[p2Index];

                    Vector2 closest1;
                    Vector2 closest2;

                    float distance = Utility.MathUtility.GetClosestPointsBetweenSegments(lineStart, lineEnd, line.start, line.end, out closest1, out closest2);
                    if (distance < collisionMaxDistance && distance < closestDistance)
                    {
                        closestDistance = distance;
                        if (closestPoints.Length == 0)
                            closestPoints = new Vector2[2] { closest1, closest2 };
                        else
                        {
                            closestPoints[0] = closest1;
                            closestPoints[1] = closest2;
                        }

                        if (distance == 0)
                            return closestPoints;
                    }
                }
            }

            return closestPoints;
        }

        /// <summary>
        /// Extent along local x, with no rotation applied. Because the min and max start at zero,
        /// the origin is always included; the unit square gives 1.
        /// </summary>
        public float GetWidth()
        {
            float topLeft = 0;
            float bottomRight = 0;

            Vector2[] vertices = GetVertices();
            foreach (Vector2 v in vertices)
            {
                topLeft = Mathf.Min(topLeft, v.x);
                bottomRight = Mathf.Max(bottomRight, v.x);
            }

            return bottomRight - topLeft;
        }

        public float GetHeight()
        {
            float topLeft = 0;
            float bottomRight = 0;

            Vector2[] vertices = GetVertices();
            foreach (Vector2 v in vertices)
            {
                topLeft = Mathf.Min(topLeft, v.y);
                bottomRight = Mathf.Max(bottomRight, v.y);
            }

            return bottomRight - topLeft;
        }

        /// <summary>
        /// Sums the triangles from GetTriangles over the vertices, so both overrides must agree.
        /// </summary>
        public float GetArea()
        {
            Vector2[] vertices = GetVertices();
            int[] triangles = GetTriangles();

            return Utility.MathUtility.GetAreaFromPolygon(vertices, triangles);
        }

        /// <summary>
        /// Subclasses may count a different area for efficiency; by default it is the plain area.
        /// </summary>
        public virtual float GetEfficiencyArea()
        {
            return GetArea();
        }

        /// <summary>
        /// Prices the local bounding width times height, not the polygon area. Example: rate 2,
        /// unit square and buffer 0.25 give 1.5 × 1.5 = 2.25, so revenue is 4.5. The maths runs in
        /// float and double before the cast to decimal.
        /// </summary>
        public virtual decimal GetRevenue()
        {
            if (chargeForBuffer)
            {
                float width = GetWidth() + (Data.User.UserProfile.currentUser.userPrefs.collisionBuffer * 2);
                float height = GetHeight() + (Data.User.UserProfile.currentUser.userPrefs.collisionBuffer * 2);
                return (decimal)(rate * (width * height));
            }
            else
                return (decimal)(rate * (GetWidth() * GetHeight()));
        }

        #region - USER ENTITY SNAPSHOT METHODS -
        /// <summary>
        /// When no snapshot lies on or before the date, this returns the placeholder's facility 0.
        /// GetPosition and GetRotation likewise return zero in that case.
        /// </summary>
        public uint GetFacilityID(DateTime date)
        {
            UserEntitySnapshot snapshot = GetSnapshot(date);
            return snapshot.FacilityID;
        }

        public Vector3 GetPosition(DateTime date)
        {
            UserEntitySnapshot snapshot = GetSnapshot(date);
            return snapshot.Position;
        }

        public float GetRotation(DateTime date)
        {
            UserEntitySnapshot snapshot = GetSnapshot(date);
            return snapshot.Rotation;
        }

        /// <summary>
        /// Distinct facility IDs across all snapshots, which can include 0. The order follows the
        /// HashSet, not time.
        /// </summary>
        public List<uint> GetFacilityIDs()
        {
            HashSet<uint> facilityIDs = new HashSet<uint>();
            foreach (UserEntitySnapshot snapshot in m_Snapshots)
            {
                facilityIDs.Add(snapshot.FacilityID);
            }

            return facilityIDs.ToList();
        }

        /// <summary>
        /// Update the user entity's snapshot to a new date
        /// </summary>
        public void SetFacilityID(DateTime date, uint facilityID, int actionType)
        {
            UserEntitySnapshot curSnapshot = GetSnapshot(date);
            SetSnapshot(date, facilityID, curSnapshot.Position, curSnapshot.Rotation, actionType);
        }

        /// <summary>
        /// An entry snapshot at exactly this date keeps its Enter type, so moving an entity on its
        /// arrival does not turn the arrival into a move. Anything else is written as a Move with
        /// no in or out times.
        /// </summary>
        public void SetPosition(DateTime date, Vector3 position)
        {
            UserEntitySnapshot curSnapshot = GetSnapshot(date);
            if (curSnapshot.actionType == EnterFacilityActionType && curSnapshot.date == date)
            {
                SetSnapshot(date, curSnapshot.FacilityID, position, curSnapshot.Rotation, EnterFacilityActionType);
            }
            else
            {
                // Without the Hangar4caster permission, the private overload stamps this move at
                // 23:59 of the day.
                SetSnapshot(date, curSnapshot.FacilityID, position, curSnapshot.Rotation, null, null, MoveActionType);
            } 
        }

        public void SetRotation(DateTime date, float rotation)
        {
            UserEntitySnapshot curSnapshot = GetSnapshot(date);
            if (curSnapshot.actionType == EnterFacilityActionType && curSnapshot.date == date)
            {
                SetSnapshot(date, curSnapshot.FacilityID, curSnapshot.Position, rotation, EnterFacilityActionType);
            }
            else
            {
                SetSnapshot(date, curSnapshot.FacilityID, curSnapshot.Position, rotation, null, null, MoveActionType);
            }
            
        }

        /// <summary>
        /// Get the most recent snapshot for the date
        /// </summary>
        public UserEntitySnapshot GetSnapshot(DateTime date)
        {
            UserEntitySnapshot snapshot;

            TimeSpan tSpan = new TimeSpan(date.Hour, date.Minute, 0);

            //Date containing only day, month and year.
            DateTime cDate = date.Date + tSpan;

            if (m_SnapshotTable.TryGetValue(cDate, out snapshot))
            {
                return snapshot;
            }
            else
            {
                for (int i = m_Snapshots.Count - 1; i >= 0; i--)
                {
                    if (m_Snapshots[i].date <= cDate)
                        return m_Snapshots[i];
                }
            }

            // The fallback is built fresh each time and never stored, with facility 0 and the
            // untruncated query date.
            snapshot = new UserEntitySnapshot(date, 0, Vector3.zero, 0, null, null, TimeSpan.Zero, NullActionType);
            return snapshot;
      
        }

        /// <summary>
        /// Matches the exact date only, and returns -1 when none matches.
        /// </summary>
        private int GetSnapshotIndex(DateTime date)
        {
            return m_Snapshots.FindIndex(snapshot => snapshot.date == date);
        }

        /// <summary>
        /// Overwrite all data for a snapshot
        /// </summary>
        public void SetSnapshot(DateTime date, uint facilityID, Vector3 position, float rotation, int actionType)
        {
            if(!User.UserProfile.currentUser.HasPermission(User.UserPermission.Hangar4caster))
            {
                date = date.Date;
            }
            UserEntitySnapshot curSnapshot = GetSnapshot(date);

            SetSnapshot(date, facilityID, position, rotation, curSnapshot?.TimeIn, curSnapshot?.TimeOut, actionType);
        }

        /// <summary>
        /// forceCreate skips the no-op check, so the date in and date out setters always write
        /// their snapshot.
        /// </summary>
        private void SetSnapshot(DateTime date, uint facilityID, Vector3 position, float rotation, DateTime? timeIn, DateTime? timeOut, int actionType, bool forceCreate = false)
        {
            UserEntitySnapshot newSnapshot;
            
            // Without the permission, only day resolution is kept. Enter and Exit stamp TimeIn or
            // TimeOut with DateTime.Today, and every other action becomes a Move at 23:59 of the
            // day.
            if(!User.UserProfile.currentUser.HasPermission(User.UserPermission.Hangar4caster))
            {
                date = date.Date;
                if (actionType == EnterFacilityActionType)
                {
                    newSnapshot = new UserEntitySnapshot(date, facilityID, position, rotation, DateTime.Today, null, new TimeSpan(0, 0, 0), actionType);
                }
                else if (actionType == ExitFacilityActionType)
                {
                    newSnapshot = new UserEntitySnapshot(date.Date, facilityID, position, rotation, null, DateTime.Today, new TimeSpan(0, 0, 0), actionType);
                }
                else
                {
                    TimeSpan digitalTime = new TimeSpan(23, 59, 0);
                    newSnapshot = new UserEntitySnapshot(date + digitalTime, facilityID, position, rotation, null, null, new TimeSpan(0, 0, 0), MoveActionType);
                }
            }
            else
            {
                if (timeIn.HasValue)
                {
                    // Seconds and smaller parts are dropped so in and out times compare at minute
                    // precision, like GetSnapshot's keys.
                    timeIn = timeIn.Value.Date + new TimeSpan(timeIn.Value.TimeOfDay.Hours, timeIn.Value.TimeOfDay.Minutes, 0);
                }
                if (timeOut.HasValue)
                {
                    timeOut = timeOut.Value.Date + new TimeSpan(timeOut.Value.TimeOfDay.Hours, timeOut.Value.TimeOfDay.Minutes, 0);
                }

                // An entry keeps only its in time and an exit only its out time.
                if (actionType == EnterFacilityActionType)
                {
                    timeOut = null;
                }
                if (actionType == ExitFacilityActionType)
                {
                    timeIn = null;
                }

                // Example: a date at 14:37:52 gives a digital time of 14:37.
                TimeSpan digitalTime = new TimeSpan(date.Hour, date.Minute, 0);

                newSnapshot = new UserEntitySnapshot(date, facilityID, position, rotation, timeIn, timeOut, digitalTime,  actionType);
            }

            // Ignore call if we set the snapshot to identical data
            if (!forceCreate && GetSnapshot(newSnapshot.date).DataEquals(newSnapshot, false))
                return;

            // Append new event records if necessary
            m_EventRecords.AddRange(CreateSnapshotEventRecord(newSnapshot));
            m_SnapshotTable[newSnapshot.date] = newSnapshot;

            // Replace any snapshot with the same date
            m_Snapshots.RemoveAll(s => s.date == newSnapshot.date);
            m_Snapshots.Add(newSnapshot);
            // Sorting after each insert keeps the order that GetSnapshot's backward scan and the
            // in/out walkers rely on.
            m_Snapshots.Sort((s1, s2) => s1.ConsolidatedDateTime.CompareTo(s2.ConsolidatedDateTime));

            m_ChangedSnapshots.RemoveAll(s => s.date == newSnapshot.date);
            m_ChangedSnapshots.Add(newSnapshot);

            // Two outside-facility snapshots in a row carry no change. Example: writing facility 0
            // just before an existing facility 0 snapshot removes that later one.
            if (facilityID == 0)
            {
                int curIdx = GetSnapshotIndex(newSnapshot.date);
                if (curIdx + 1 < m_Snapshots.Count && m_Snapshots[curIdx + 1].FacilityID == 0)
                {
                    RemoveSnapshot(m_Snapshots[curIdx + 1]);
                }
            }
        }

        /// <summary>
        /// The new snapshot is compared with the one in effect at its date. The same facility gives
        /// UpdatedInFacility, while a change gives RemovedFromFacility for a non-zero old facility
        /// and AddedToFacility for a non-zero new one.
        /// </summary>
        private List<EventRecordRequest> CreateSnapshotEventRecord(UserEntitySnapshot snapshot)
        {
            // Only create an event record if the data no longer reconciles
            List<EventRecordRequest> eventRecords = new List<EventRecordRequest>();

            UserEntitySnapshot currentSnapshot = GetSnapshot(snapshot.date);
            if (currentSnapshot.DataEquals(snapshot, false))
                return eventRecords;

            if (currentSnapshot.FacilityID == snapshot.FacilityID)
            {
                eventRecords.Add(new EventRecordRequest(id, snapshot.FacilityID, EventRecordActionType.UpdatedInFacility));
            }
            else
            {
                if (currentSnapshot.FacilityID != 0)
                {
                    eventRecords.Add(new EventRecordRequest(id, currentSnapshot.FacilityID, EventRecordActionType.RemovedFromFacility));
                }
                if (snapshot.FacilityID != 0)
                {
                    eventRecords.Add(new EventRecordRequest(id, snapshot.FacilityID, EventRecordActionType.AddedToFacility));
                }
            }

            // Drops any new record whose entity and facility pair is already pending. Example:
            // moving from facility 3 to 5 while a record for facility 3 is pending keeps only the
            // AddedToFacility for 5.
            foreach (EventRecordRequest record in m_EventRecords)
            {
                eventRecords.RemoveAll(r => r.EntityID == record.EntityID && r.FacilityID == record.FacilityID);
            }

            return eventRecords;
        }

        /// <summary>
        /// Once cleared, later edits can again create records for pairs that were suppressed
        /// before.
        /// </summary>
        public void ClearEventRecords()
        {
            m_EventRecords.Clear();
        }

        /// <summary>
        /// Rewrites the in time on the entry snapshot of the stay that covers the date, and the out
        /// time on the snapshot that ends it. It then clears the in and out times of every snapshot
        /// in between.
        /// </summary>
        private void RecalculateInOutRange(DateTime date, DateTime? timeIn, DateTime? timeOut, int actionType)
        {
            UserEntitySnapshot dateInSnapshotForDate = GetDateInSnapshotForDate(date);
            if (dateInSnapshotForDate == null)
                return;
            UserEntitySnapshot dateOutSnapshotForDate = GetDateOutSnapshotForDate(date);

            if(dateInSnapshotForDate.FacilityID > 0)
            {
                SetSnapshot(dateInSnapshotForDate.date, dateInSnapshotForDate.FacilityID, dateInSnapshotForDate.Position, dateInSnapshotForDate.Rotation, timeIn, dateInSnapshotForDate.TimeOut, actionType);
            }
            if (dateOutSnapshotForDate != null)
            {
                UnityEngine.Debug.Log($"UE 751: {dateOutSnapshotForDate.ToString()}");
                SetSnapshot(dateOutSnapshotForDate.date, dateOutSnapshotForDate.FacilityID, dateOutSnapshotForDate.Position, dateOutSnapshotForDate.Rotation, dateOutSnapshotForDate.TimeIn, timeOut, actionType);
                
            }
            ClearInOutTimeInRangeExclusive(dateInSnapshotForDate.date, dateOutSnapshotForDate != null ? dateOutSnapshotForDate.date : DateTime.MaxValue, actionType);

            // Reconcile preceding time in and out
            if (dateInSnapshotForDate.date == date)
            {
                DateTime prevDate = date.AddDays(-1);
                UserEntitySnapshot prevSnapshot = GetDateInSnapshotForDate(prevDate);
                RecalculateInOutRange(prevDate, prevSnapshot?.TimeIn, timeIn, actionType);
            }
        }

        /// <summary>
        /// Both ends are exclusive, and each snapshot strictly between them is rewritten through
        /// SetSnapshot with no in or out time.
        /// </summary>
        private void ClearInOutTimeInRangeExclusive(DateTime startDate, DateTime endDate, int actionType)
        {
            for (int i = 0; i < m_Snapshots.Count; i++)
            {
                UserEntitySnapshot snapshot = m_Snapshots[i];
                if (snapshot.date <= startDate || snapshot.date >= endDate)
                    continue;

                SetSnapshot(snapshot.date, snapshot.FacilityID, snapshot.Position, snapshot.Rotation, null, null, actionType);

            }
        }
        
        /// <summary>
        /// Retrieve the snapshot at which the entity entered the facility it is in on a specific date
        /// </summary>
        /// <param name="date">The date of the snapshot</param>
        /// <returns>A UserEntitySnapshot</returns>
        public UserEntitySnapshot GetDateInSnapshotForDate(DateTime date)
        {
            UserEntitySnapshot desiredSnapshot = GetSnapshot(date);

            if (desiredSnapshot.FacilityID == 0)
            {
                return null;
            }

            int desiredIndex = GetSnapshotIndex(desiredSnapshot.date);

            if (desiredIndex < 0)
            {
                return null;
            }

            UserEntitySnapshot previousSnapshot = desiredSnapshot;
            for (int i = desiredIndex - 1; i >= 0; i--)
            {
                if (m_Snapshots[i].FacilityID != previousSnapshot.FacilityID)
                {
                    break;
                }
                previousSnapshot = m_Snapshots[i];
            }
            return previousSnapshot;
        }

        /// <summary>
        /// Returns the first later snapshot with a different facility, which is the one that ends
        /// the stay. With [0, 4, 4, 4, 7] and a query at index 2, that is index 4; it is null while
        /// the stay is still open.
        /// </summary>
        public UserEntitySnapshot GetDateOutSnapshotForDate(DateTime date)
        {
            UserEntitySnapshot desiredSnapshot = GetSnapshot(date);

            if (desiredSnapshot.FacilityID == 0)
            {
                return null;
            }

            int desiredIndex = GetSnapshotIndex(desiredSnapshot.date);

            if (desiredIndex < 0)
            {
                return null;
            }

            for (int i = desiredIndex + 1; i < m_Snapshots.Count; i++)
            {
                if (m_Snapshots[i].FacilityID != desiredSnapshot.FacilityID)
                {
                    return m_Snapshots[i];
                }
                
            }
            
            return null;
        }

        /// <summary>
        /// Moves the first snapshot of the current stay to a new time. A null time removes the
        /// snapshots after the stay that are not in its facility. Without the permission, only the
        /// day is kept.
        /// </summary>
        public void SetDateIn(DateTime referenceDate, DateTime? newDateIn)
        {
            UserEntitySnapshot referenceSnapshot = GetSnapshot(referenceDate);
            if (referenceSnapshot.FacilityID == 0)
            {
                return;
            }

            if (!User.UserProfile.currentUser.HasPermission(User.UserPermission.Hangar4caster))
            {
                newDateIn = newDateIn?.Date;
            }
            UserEntitySnapshot dateInSnapshot = GetDateInSnapshotForDate(referenceDate);
            DateTime dateInSnapshotDate = dateInSnapshot != null ? dateInSnapshot.date : DateTime.MaxValue;
            UnityEngine.Debug.Log($"Snapshot in date: {dateInSnapshot?.date}");
            if (!newDateIn.HasValue)
            {
                if (dateInSnapshot != null)
                {
                    // Runs backward from the end so removals do not shift the indexes still to be
                    // visited.
                    for (int start = GetSnapshotIndex(dateInSnapshotDate), i = m_Snapshots.Count - 1; i >= start; i--){
                        if(m_Snapshots[i].FacilityID != referenceSnapshot.FacilityID)
                            RemoveSnapshot(m_Snapshots[i]);
                    }
                }
                return;
            }

            TimeSpan digitalTime = new TimeSpan(newDateIn.Value.Hour, newDateIn.Value.Minute, 0);
            // Dropped to the minute so it matches the key GetSnapshot will look up.
            DateTime newDateInDate = newDateIn.Value.Date + digitalTime;

            if (dateInSnapshot != null)
            {
                UnityEngine.Debug.Log("snapshot in is not null, setting new snapshot");
                SetSnapshot(newDateInDate, dateInSnapshot.FacilityID, dateInSnapshot.Position, dateInSnapshot.Rotation, newDateInDate, null, EnterFacilityActionType, true);
            }
            else
            {
                UnityEngine.Debug.Log("snapshotin was null");
                // With no entry snapshot found, an entry outside any facility is created at the
                // new time.
                SetSnapshot(newDateInDate, 0, Vector3.zero, 0, newDateInDate, null, EnterFacilityActionType, true);
            }

            UserEntitySnapshot newDIS = GetSnapshot(newDateInDate);

            // When the date in moves earlier, remove the snapshots between the new and the old date in
            if (newDateInDate < dateInSnapshotDate)
            {
                int newDICIndex = GetSnapshotIndex(newDIS.date); // returns the index of the newly created snapshot [new snapshot created in set snapshot method]
                int oldDICIndex = GetSnapshotIndex(dateInSnapshotDate); // old date in

                if (oldDICIndex < 0) // if there was no old date in
                    oldDICIndex = m_Snapshots.Count - 1; // set the old date in equal to the last snapshot in the list
                for (int i = oldDICIndex; i >= newDICIndex + 1; i--)
                    RemoveSnapshot(m_Snapshots[i]);
            }
            else if (newDateInDate > dateInSnapshotDate)
            {
                for (int start = GetSnapshotIndex(dateInSnapshotDate), i = GetSnapshotIndex(newDateInDate) - 1; i >= start; i--)
                    RemoveSnapshot(m_Snapshots[i]);
            }
            }

        /// <summary>
        /// Moves the snapshot that ends the current stay. The new exit copies the facility of the
        /// old exit snapshot and is forced in, and the old exit is removed if it was at a different
        /// time. A null time removes the snapshots after the exit that are not in the stay's
        /// facility.
        /// </summary>
        public void SetDateOut(DateTime referenceDate, DateTime? newDateOut)
        {
            UserEntitySnapshot referenceSnapshot = GetSnapshot(referenceDate);
            if (referenceSnapshot.FacilityID == 0)
            {
                return;
            }

            if(!User.UserProfile.currentUser.HasPermission(User.UserPermission.Hangar4caster))
            {
                newDateOut = newDateOut?.Date;
            }
            UserEntitySnapshot dateOutSnapshot = GetDateOutSnapshotForDate(referenceDate);
            DateTime dateOutSnapshotDate = dateOutSnapshot != null ? dateOutSnapshot.date : DateTime.MaxValue;

            if (!newDateOut.HasValue)
            {
                if (dateOutSnapshot != null)
                {
                    for (int start = GetSnapshotIndex(dateOutSnapshotDate), i = m_Snapshots.Count - 1; i >= start; i--)
                    {
                        if (m_Snapshots[i].FacilityID != referenceSnapshot.FacilityID)
                            RemoveSnapshot(m_Snapshots[i]);
                    }
                }
                return;
            }

            // Not dropped to the minute here, so the exit keeps the caller's seconds when the
            // permission is held.
            var newDateOutDate = newDateOut.Value;

            if (dateOutSnapshot != null)
            {
                SetSnapshot(newDateOutDate, dateOutSnapshot.FacilityID, dateOutSnapshot.Position, dateOutSnapshot.Rotation, null, newDateOutDate, ExitFacilityActionType, true);
                UnityEngine.Debug.Log($"Updating snapshotout {newDateOutDate.ToString()}");
                if (dateOutSnapshot.date != newDateOutDate)
                    RemoveSnapshot(dateOutSnapshot);
            }
            else
            {
                SetSnapshot(newDateOutDate, 0, Vector3.zero, 0, null, newDateOutDate, ExitFacilityActionType, true);
                UnityEngine.Debug.Log($"Adding new snapshot out");
            }

            UserEntitySnapshot newDOS = GetSnapshot(newDateOutDate);

            if (newDateOutDate < dateOutSnapshotDate)
            {
                int newDOCIndex = GetSnapshotIndex(newDOS.date);
                // The search uses dates before the old exit, because the old exit snapshot itself
                // may already be gone.
                int oldDOCIndex = m_Snapshots.FindLastIndex(snapshot => snapshot.date < dateOutSnapshotDate); // the old date out was replaced above
                if (oldDOCIndex < 0)
                    oldDOCIndex = m_Snapshots.Count - 1;
                for (int i = oldDOCIndex; i >= newDOCIndex + 1; i--)
                    RemoveSnapshot(m_Snapshots[i]);
            }
            else if (newDateOutDate > dateOutSnapshotDate)
            {
                // Only snapshots outside the stay's facility are removed between the old and new
                // exit, so snapshots that extend the stay are kept.
                for (int start = m_Snapshots.FindIndex(snapshot => snapshot.date > dateOutSnapshotDate), i = GetSnapshotIndex(newDOS.date) - 1; i >= start; i--)
                {
                    if (m_Snapshots[i].FacilityID != referenceSnapshot.FacilityID)
                        RemoveSnapshot(m_Snapshots[i]);
                }
            }
        }

        /// <summary>
        /// Looks up the exact key without minute truncation, unlike GetSnapshot.
        /// </summary>
        public bool DoesSnapshotExist(DateTime date)
        {
            return m_SnapshotTable.ContainsKey(date);
        }

        /// <summary>
        /// Removes every snapshot with this date from the table and the list. It then queues a new
        /// snapshot built from the date, attime and true in m_ChangedSnapshots, so the next
        /// serialization still writes an entry for that date.
        /// </summary>
        public void RemoveSnapshot(UserEntitySnapshot snapshotToDelete)
        {
            m_SnapshotTable.Remove(snapshotToDelete.date);
            m_Snapshots.RemoveAll(s => s.date == snapshotToDelete.date);
            m_ChangedSnapshots.RemoveAll(s => s.date == snapshotToDelete.date);
            m_ChangedSnapshots.Add(new UserEntitySnapshot(snapshotToDelete.date, snapshotToDelete.attime, true));
        }

        public void RemoveSnapshotsForFacility(uint facilityID)
        {
            for (int i = m_Snapshots.Count - 1; i >= 0; i--)
            {
                // The bounds check is needed because RemoveSnapshot removes by date and can take
                // out more than one entry, shrinking the list below i.
                if (i < m_Snapshots.Count && m_Snapshots[i].FacilityID == facilityID)
                    RemoveSnapshot(m_Snapshots[i]);
            }
        }
        #endregion

        /// <summary>
        /// Parses a date in MM-dd-yy form with the first four characters of the time as HHmm. An
        /// empty date or a failed parse returns null, and an empty time uses the current clock
        /// time. A time shorter than four characters makes Substring throw.
        /// </summary>
        public DateTime? CreateDateTime(string date, string time)
        {
            if(date == null)
            {
                Debug.Log($"Date is null");
            }
            if(time == null)
            {
                Debug.Log($"Time is null");
            }
            if (string.IsNullOrEmpty(date))
            {
                Debug.Log($"Returning Null");
                return null;
            }
            if (string.IsNullOrEmpty(time))
            {
                time = DateTime.Now.ToString("HHmm");
            }

            string hhmm = time.Substring(0, 4);

            if(!DateTime.TryParseExact(date + " " + hhmm, "MM-dd-yy HHmm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime result))
            {
                Debug.Log($"Error parsing date");
                return null;
            }
            Debug.Log($"TIME CREATED: {result}");
            return result;
           
        }

        #region - SERIALIZATION -
        /// <summary>
        /// Called before serializing 
        /// That way, converted data doesn't interfere with serialization
        /// </summary>
        public virtual void OnBeforeSerialize()
        {
            // Each pass sends only the changes made since the last pass. A second pass with no
            // edits in between writes an empty list.
            if (snapshots == null)
                return;

            snapshots.Clear();
            snapshots.AddRange(m_ChangedSnapshots);
            // For one specific tail value, each outgoing snapshot is appended to a local text
            // file, which is opened once per snapshot.
            if (tail == "AA18")
            {
                foreach (UserEntitySnapshot s in snapshots)
                {
                    using (StreamWriter outFile = new StreamWriter("SnapshotsToServer.txt", true))
                    {
                        outFile.WriteLine(s.ToString());
                    }
                }
            }
            m_ChangedSnapshots.Clear();
        }

        /// <summary>
        /// Called after deserializing
        /// Get working data again from converted data
        /// </summary>
		public virtual void OnAfterDeserialize()
        {
            m_SnapshotTable = new Dictionary<DateTime, UserEntitySnapshot>();

            TimeSpan time;
            foreach (UserEntitySnapshot snapshot in snapshots)
            {
                // Only UserAircraft snapshots get ConsolidatedDateTime from the day plus the
                // parsed attime, falling back to the date. Other types keep the value they already
                // hold.
                if (this is UserAircraft)
                {
                    if (TimeSpan.TryParse(snapshot.attime, out time))
                    {
                        snapshot.ConsolidatedDateTime = snapshot.date.Date + time;
                    }
                    else
                    {
                        snapshot.ConsolidatedDateTime = snapshot.date;
                    }
                }
                // Dictionary.Add throws if two serialized snapshots share a date.
                m_SnapshotTable.Add(snapshot.date, snapshot);
            }

            m_Snapshots = new List<UserEntitySnapshot>(snapshots);
            m_ChangedSnapshots = new List<UserEntitySnapshot>();

            m_EventRecords = new List<EventRecordRequest>();

            m_Snapshots.OrderByDescending(snapshot => snapshot.date);
        }
        #endregion

        #region - COPY -
        /// <summary>
        /// Copies the plain fields. When cloneSnapshots is set, the snapshots are rebuilt through
        /// OnAfterDeserialize, which also empties pending changes and event records; when it is
        /// false, this entity's snapshots are left as they were.
        /// </summary>
        protected void CopyFrom(UserEntity clone, bool cloneSnapshots = true)
        {
            this.id = clone.id;
            this.status = clone.status;
            this.tail = clone.tail;
            this.owner = clone.owner;
            this.rate = clone.rate;
            this.chargeForBuffer = clone.chargeForBuffer;
            this.isLocked = clone.isLocked;
            this.notes = clone.notes;
            if (cloneSnapshots)
            {
                // The list starts with the clone's items, and each slot is then replaced with a
                // new copy, so the two entities share no snapshot objects.
                this.snapshots = new List<UserEntitySnapshot>(clone.m_Snapshots);
                for (int i = 0; i < clone.m_Snapshots.Count; i++)
                {
                    this.snapshots[i] = new UserEntitySnapshot(clone.m_Snapshots[i]);
                }
                OnAfterDeserialize();
            }
            this.sortLayer = clone.sortLayer;
        }
        #endregion

        #region - EQUALITY METHODS -
        /// <summary>
        /// Compares the plain fields, then the working snapshots pairwise in list order. It passes
        /// true to the snapshot comparison, unlike the false used for SetSnapshot's no-op check.
        /// </summary>
        protected bool DataEquals(UserEntity other)
        {
            if (other == null)
                return false;

            if (id != other.id)
                return false;

            if (status != other.status)
                return false;

            if (tail != other.tail)
                return false;

            if (owner != other.owner)
                return false;

            if (rate != other.rate)
                return false;

            if (chargeForBuffer != other.chargeForBuffer)
                return false;

            if (isLocked != other.isLocked)
                return false;

            if (notes != other.notes)
                return false;

            if (sortLayer != other.sortLayer)
                return false;

            if (m_Snapshots.Count != other.m_Snapshots.Count)
                return false;

            for (int i = 0; i < m_Snapshots.Count; i++)
            {
                if (!m_Snapshots[i].DataEquals(other.m_Snapshots[i], true))
                    return false;
            }

            return true;
        }

        public void PrintSnapshotTable()
        {
            Debug.Log("SNAPSHOT TABLE:");
            {
                // Dictionary order, not time order, and the count line is logged again after every
                // entry.
                foreach (KeyValuePair<DateTime, UserEntitySnapshot> pair in m_SnapshotTable)
                {
                    Debug.Log(pair.Value.ToString());
                    Debug.Log($"SNAPSHOT COUNT: {m_SnapshotTable.Count}");
                }
            }
        }

        public void PrintSnapshotList(List<UserEntitySnapshot> snapshotList)
        {
            // Logs each snapshot after its position in the given list, which helps compare against
            // the indexes used by the date in and date out setters.
            int index = 0;
            foreach (UserEntitySnapshot item in snapshotList)
            {
                UnityEngine.Debug.Log($"INDEX: {index}");
                UnityEngine.Debug.Log($"{item.ToString()}");
                index++;
            }
        }

        #endregion
    }
}
