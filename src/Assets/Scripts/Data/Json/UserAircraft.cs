using System;
using UnityEngine;
using Data.Json.App;

namespace Data.Json
{
    /// <summary>
    /// An aircraft owned by the user, placed in facilities over time through its snapshots
    /// </summary>
    [Serializable]
    public class UserAircraft : UserEntity
    {
        public int modelID;
        public bool inFleet;

        public AircraftModel aircraftModel
        {
            get { return AppData.GetAircraftTypeByID(modelID); }
        }

        public UserAircraft()
        {
        }

        public UserAircraft(UserAircraft clone)
        {
            CopyFrom(clone);
            modelID = clone.modelID;
            inFleet = clone.inFleet;
        }

        /// <summary>
        /// The aircraft's footprint: wingspan by body length, centred on its position
        /// </summary>
        public override Vector2[] GetVertices()
        {
            // The unit square scaled by the model's wingspan and length
            AircraftModel model = aircraftModel;
            Vector2[] vertices = base.GetVertices();
            if (model == null)
                return vertices;

            for (int i = 0; i < vertices.Length; i++)
                vertices[i] = new Vector2(vertices[i].x * model.wingspan, vertices[i].y * model.bodyLength);
            return vertices;
        }

        public override Texture GetTexture()
        {
            if (aircraftModel == null)
                return base.GetTexture();
            return AppData.GetAircraftTexture(this);
        }

        public string GetFileName()
        {
            return aircraftModel.GetFileName();
        }

        public string GetFilePath()
        {
            return aircraftModel.filePath;
        }
    }
}
