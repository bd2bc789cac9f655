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
            CopyFrom(clone, cloneSnapshots);
            typeID = clone.typeID;
            description = clone.description;
            includeInRevenue = clone.includeInRevenue;
            includeInEfficiency = clone.includeInEfficiency;
            dimensions = (float[])clone.dimensions.Clone();
        }

        public override Vector2[] GetVertices()
        {
            if (dimensions.Length < 2)
                return base.GetVertices();

            float halfWidth = dimensions[0] / 2f;
            float halfLength = dimensions[1] / 2f;
            return new Vector2[4]
            {
                new Vector2(-halfWidth, -halfLength), // Bottom Left
                new Vector2(-halfWidth, +halfLength), // Top Left
                new Vector2(+halfWidth, +halfLength), // Top Right
                new Vector2(+halfWidth, -halfLength), // Bottom Right
            };
        }

        public override Texture GetTexture()
        {
            ObstacleType obstacleType = AppData.GetObstacleTypeByID(typeID);
            if (obstacleType == null)
                return base.GetTexture();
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
