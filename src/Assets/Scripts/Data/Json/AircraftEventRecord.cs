/*
 * Maps one audit row from JSON, with JsonUtility filling the private serialized fields. The
 * serialization callbacks convert the date between its text field and ActionDateTime, and
 * GetActionTypeString gives a short label for the action.
 */
using System;
using UnityEngine;

namespace Data.Json
{
    /// <summary>
    /// An audit-log row: an aircraft added to, removed from or updated in a facility
    /// </summary>
    [Serializable]
    public class AircraftEventRecord : ISerializationCallbackReceiver
    {
        [SerializeField]
        private uint id;
        [SerializeField]
        private string aircraftTail;
        /// <summary>
        /// This field holds the text form; ActionDateTime holds the parsed value that callers read.
        /// </summary>
        [SerializeField]
        private string actionDateTime;
        [SerializeField]
        private EventRecordActionType actionType;
        [SerializeField]
        private string facilityName;
        [SerializeField]
        private string userName;

        public uint Id { get { return id; } }
        public string AircraftTail { get { return aircraftTail; } }
        public DateTime ActionDateTime { get; private set; }
        public string FacilityName { get { return facilityName; } }
        public string UserName { get { return userName; } }

        public string GetActionTypeString()
        {
            switch (actionType)
            {
                case EventRecordActionType.AddedToFacility:
                    return "Added";
                case EventRecordActionType.RemovedFromFacility:
                    return "Removed";
                case EventRecordActionType.UpdatedInFacility:
                    return "Updated";
                default:
                    // A number outside the three named actions falls back to the enum's own text.
                    return actionType.ToString();
            }
        }

        public void OnBeforeSerialize()
        {
            actionDateTime = JsonDateTime.Format(ActionDateTime);
        }

        public void OnAfterDeserialize()
        {
            // Empty or unparsable text becomes DateTime.MinValue instead of staying null.
            ActionDateTime = JsonDateTime.Parse(actionDateTime) ?? DateTime.MinValue;
        }
    }
}
