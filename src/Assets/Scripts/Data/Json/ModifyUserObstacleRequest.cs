/*
 * Body for saving obstacles. The constructor gathers every obstacle's event records, in array
 * order, into one list sent with them.
 */
using System;
using System.Collections.Generic;

namespace Data.Json
{
    [Serializable]
    public class ModifyUserObstacleRequest : JsonRequest
    {
        public UserObstacle[] obstacles;
        public List<EventRecordRequest> eventRecords = new List<EventRecordRequest>();

        public ModifyUserObstacleRequest(UserObstacle[] obstacles)
        {
            this.obstacles = obstacles;
            foreach (UserObstacle obstacle in obstacles)
            {
                eventRecords.AddRange(obstacle.EventRecords);
            }
        }
    }
}
