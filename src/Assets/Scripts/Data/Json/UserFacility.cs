/*
 * Describes a facility's geometry and measures what it holds on a given date. Its outline comes
 * from a shape looked up by shapeID, shifted so the unit shape starts at the origin and then
 * scaled by dimensions. Walls are drawn along the outline's edges. Aircraft and obstacles are
 * found by asking each of the current user's entities which facility it is in on that date. Their
 * areas and revenues are summed into totals and into percentages of the facility's own area and
 * projected revenue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Data.Json.App;
using Data.User;
using UserInterface.Generic;

namespace Data.Json
{
    /// <summary>
    /// A hangar or ramp that holds aircraft and obstacles. Its outline is its shape scaled by its dimensions, from its
    /// bottom left corner at 0, the origin of the positions of what it holds
    /// </summary>
    [Serializable]
    public class UserFacility : UserEntity
    {
        [Serializable]
        public class Segment
        {
            [Serializable]
            public class Door
            {
                public bool isMainDoor;
                public float height;
                public float width;
                public float offset;
            }

            public int wallIndex;
            public Door[] doors = new Door[0];
        }

        public string nameA;
        public string nameB;
        public FacilityLayout type;
        public FacilityShape.ShapeID shapeID;
        public float[] dimensions = new float[0]; // Feet: width, length
        public Segment[] segments = new Segment[0];

        public UserFacility()
        {
        }

        public UserFacility(UserFacility clone)
        {
            CopyFrom(clone);
            nameA = clone.nameA;
            nameB = clone.nameB;
            type = clone.type;
            shapeID = clone.shapeID;
            // The dimension array is copied so that resizing one facility does not change the
            // clone.
            dimensions = (float[])clone.dimensions.Clone();
            segments = (Segment[])clone.segments.Clone();
        }

        public float[] GetDimensions()
        {
            return dimensions;
        }

        private Vector2 GetScale()
        {
            // Missing values fall back: no dimensions gives a zero scale, and a single value is
            // used for both width and length, e.g. [40] scales to 40 by 40.
            float width = dimensions.Length > 0 ? dimensions[0] : 0f;
            float length = dimensions.Length > 1 ? dimensions[1] : width;
            return new Vector2(width, length);
        }

        private Vector2[] GetUnitVertices()
        {
            FacilityShape shape = AppData.GetFacilityShapeByID(shapeID);
            return shape != null ? shape.vertices : base.GetVertices();
        }

        public override Vector2[] GetVertices()
        {
            Vector2 scale = GetScale();
            Vector2[] vertices = GetUnitVertices();
            Vector2[] scaled = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
                scaled[i] = new Vector2((vertices[i].x + 0.5f) * scale.x, (vertices[i].y + 0.5f) * scale.y);
            return scaled;
        }

        public override int[] GetTriangles()
        {
            FacilityShape shape = AppData.GetFacilityShapeByID(shapeID);
            // Triangles come from the same shape as the vertices so that their indices match.
            return shape != null ? shape.triangles : base.GetTriangles();
        }

        public override Vector2[] GetUVs()
        {
            Vector2[] vertices = GetUnitVertices();
            Vector2[] uvs = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
                uvs[i] = vertices[i] + new Vector2(0.5f, 0.5f);
            return uvs;
        }

        /// <summary>
        /// One line per outline edge, moved inward by inset
        /// </summary>
        public LineRendererUI.Line[] GetWalls(float inset, float thickness)
        {
            Vector2[] vertices = GetVertices(inset);
            LineRendererUI.Line[] walls = new LineRendererUI.Line[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
                walls[i] = new LineRendererUI.Line(vertices[i], vertices[(i + 1) % vertices.Length], thickness);
            return walls;
        }

        public Segment.Door[] GetDoors()
        {
            List<Segment.Door> doors = new List<Segment.Door>();
            // Doors are gathered in segment order, then in each segment's own order.
            foreach (Segment segment in segments)
                doors.AddRange(segment.doors);
            return doors.ToArray();
        }

        private List<UserAircraft> GetAircraft(DateTime date)
        {
            // Matches on the facility each aircraft is in on that date, so the result depends on
            // the date asked for.
            return UserProfile.currentUser.userAircraft.FindAll(aircraft => aircraft.GetFacilityID(date) == id);
        }

        private List<UserObstacle> GetObstacles(DateTime date)
        {
            return UserProfile.currentUser.userObstacles.FindAll(obstacle => obstacle.GetFacilityID(date) == id);
        }

        public float GetAircraftArea(DateTime date)
        {
            float area = 0f;
            foreach (UserAircraft aircraft in GetAircraft(date))
                area += aircraft.GetArea();
            return area;
        }

        public float GetObstacleArea(DateTime date)
        {
            float area = 0f;
            // Obstacles add their efficiency area, which is zero for those left out of efficiency.
            foreach (UserObstacle obstacle in GetObstacles(date))
                area += obstacle.GetEfficiencyArea();
            return area;
        }

        public decimal GetAircraftRevenue(DateTime date)
        {
            decimal revenue = 0m;
            foreach (UserAircraft aircraft in GetAircraft(date))
                revenue += aircraft.GetRevenue();
            return revenue;
        }

        public decimal GetObstacleRevenue(DateTime date)
        {
            decimal revenue = 0m;
            foreach (UserObstacle obstacle in GetObstacles(date))
                revenue += obstacle.GetRevenue();
            return revenue;
        }

        public float GetUsedArea(DateTime date)
        {
            return GetAircraftArea(date) + GetObstacleArea(date);
        }

        public decimal GetTotalRevenue(DateTime date)
        {
            return GetAircraftRevenue(date) + GetObstacleRevenue(date);
        }

        public decimal GetProjectedRevenue()
        {
            // Rate times the facility's area, converted to decimal for the money sums.
            return (decimal)(rate * GetArea());
        }

        public float GetAreaEfficiency(DateTime date)
        {
            float area = GetArea();
            // Percent of the facility area in use, e.g. 250 used of 1000 gives 25; a zero area
            // gives 0 rather than dividing by zero.
            return area > 0f ? GetUsedArea(date) / area * 100f : 0f;
        }

        public decimal GetRevenueEfficiency(DateTime date)
        {
            decimal projected = GetProjectedRevenue();
            // A zero projection returns 0, since decimal division by zero throws.
            return projected != 0m ? GetTotalRevenue(date) / projected * 100m : 0m;
        }
    }
}
