using System;

namespace Data.Json.App
{
    /// <summary>
    /// The reply of getAppData.php: the catalogue shared by all users
    /// </summary>
    [Serializable]
    public class AppDataResponse : JsonResponse
    {
        public ServerConstants constants = new ServerConstants();
        public ObstacleType[] obstacleTypes = new ObstacleType[0];
        public AircraftMake[] aircraftTypes = new AircraftMake[0];
        public AircraftCategory[] aircraftCategories = new AircraftCategory[0];
        public HelpAsset[] helpAssets = new HelpAsset[0];
        public AdminPermission[] adminPermissions = new AdminPermission[0];
    }

    /// <summary>
    /// Server-side constants (the server currently sends none)
    /// </summary>
    [Serializable]
    public class ServerConstants
    {
    }

    [Serializable]
    public class AircraftCategory
    {
        public int id;
        public string name;
    }

    [Serializable]
    public class HelpAsset
    {
        public string name;
        public string filePath;
    }
}
