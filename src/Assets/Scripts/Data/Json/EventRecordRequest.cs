using System;
using UnityEngine;

namespace Data.Json
{
    public enum EventRecordActionType
    {
        AddedToFacility = 0,
        RemovedFromFacility = 1,
        UpdatedInFacility = 2
    }

    /// <summary>
    /// An audit record ("entity X added to / removed from / updated in facility Y") sent with the entity's next save
    /// </summary>
    [Serializable]
    public class EventRecordRequest
    {
        [SerializeField]
        private uint entityID;
        [SerializeField]
        private uint facilityID;
        [SerializeField]
        private EventRecordActionType actionType;

        public uint EntityID { get { return entityID; } }
        public uint FacilityID { get { return facilityID; } }

        public EventRecordRequest(uint entityID, uint facilityID, EventRecordActionType actionType)
        {
            this.entityID = entityID;
            this.facilityID = facilityID;
            this.actionType = actionType;
        }
    }
}
