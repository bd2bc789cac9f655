using System;

namespace Data.Json.App
{
    /// <summary>
    /// An aircraft manufacturer with its models (the JSON calls makes "aircraftTypes")
    /// </summary>
    [Serializable]
    public class AircraftMake
    {
        public string makeName;
        public AircraftModel[] models = new AircraftModel[0];

        public void Initialize()
        {
            foreach (AircraftModel model in models)
                model.make = this;
        }
    }
}
