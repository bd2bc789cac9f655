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
            AircraftModel model = aircraftModel;
            if (model == null)
                return base.GetVertices();

            float halfWidth = model.wingspan / 2f;
            float halfLength = model.bodyLength / 2f;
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
