/*
 * Profile reply carrying the user's aircraft, obstacles, facilities, preferences, tow log and
 * aircraft audit rows together.
 */
using System;
using Data.User;

namespace Data.Json
{
    [Serializable]
    public class ProfileResponse : JsonResponse
    {
        public UserAircraft[] aircraft;
        public UserObstacle[] obstacles;
        public UserFacility[] facilities;
        public UserPreferences preferences;
        public TowLogRecord[] towRecords;
        public AircraftEventRecord[] aircraftEventRecords;
    }
}
