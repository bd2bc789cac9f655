/*
 * Gives an obstacle its footprint, its texture and its share of a facility's revenue and
 * efficiency area. The includeInRevenue and includeInEfficiency flags zero out those shares, which
 * the facility totals then add up.
 */
using System;
using UnityEngine;
using Data.Json.App;

namespace Data.Json
{
    /// <summary>
    /// An obstacle placed in facilities, optionally counted in the facility's revenue and efficiency
    /// </summary>
    [Serializable]
    public class UserObstacle : UserEntity
    {
        public int typeID;
        public string description;
        public bool includeInRevenue;
        public bool includeInEfficiency;
        public float[] dimensions = new float[0]; // Feet: width, length

        public float[] Dimensions
        {
            get { return dimensions; }
        }

        public UserObstacle()
        {
        }

        public UserObstacle(UserObstacle clone, bool cloneSnapshots)
        {
            // cloneSnapshots is handed to CopyFrom, and the dimension array is copied so the clone
            // can be resized on its own.
            CopyFrom(clone, cloneSnapshots);
            typeID = clone.typeID;
            description = clone.description;
            includeInRevenue = clone.includeInRevenue;
            includeInEfficiency = clone.includeInEfficiency;
            dimensions = (float[])clone.dimensions.Clone();
        }

        public override Vector2[] GetVertices()
        {
            // The unit square scaled by the width and length
            Vector2[] vertices = base.GetVertices();
            // Fewer than two dimensions leaves the base vertices unscaled; otherwise x is scaled
            // by the width and y by the length.
            if (dimensions.Length < 2)
                return vertices;

            for (int i = 0; i < vertices.Length; i++)
                vertices[i] = new Vector2(vertices[i].x * dimensions[0], vertices[i].y * dimensions[1]);
            return vertices;
        }

        public override Texture GetTexture()
        {
            ObstacleType obstacleType = AppData.GetObstacleTypeByID(typeID);
            if (obstacleType == null)
                return base.GetTexture();
            // The texture is looked up by the type's file name under the obstacles folder; an
            // unknown type falls back to the base texture.
            return AppData.GetTextureFromCache("obstacles/" + obstacleType.fileName);
        }

        public override decimal GetRevenue()
        {
            return includeInRevenue ? base.GetRevenue() : 0m;
        }

        public override float GetEfficiencyArea()
        {
            return includeInEfficiency ? base.GetEfficiencyArea() : 0f;
        }
    }
}
