/*
 * Body for saving aircraft. The constructor gathers every aircraft's event records, in array
 * order, into one list sent with them.
 */
using System;
using System.Collections.Generic;

namespace Data.Json
{
    [Serializable]
    public class ModifyUserAircraftRequest : JsonRequest
    {
        public UserAircraft[] aircraft;
        public List<EventRecordRequest> eventRecords = new List<EventRecordRequest>();

        public ModifyUserAircraftRequest(UserAircraft[] aircraft)
        {
            this.aircraft = aircraft;
            foreach (UserAircraft entity in aircraft)
            {
                eventRecords.AddRange(entity.EventRecords);
            }
        }
    }
}
