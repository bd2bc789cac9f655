/*
 * Records where an entity stands from a given date: its facility, position, rotation and optional
 * in and out times. Callers read the typed values. Before Unity serializes, OnBeforeSerialize
 * writes the date and times into their JSON strings. After reading, OnAfterDeserialize parses them
 * back and joins the day with the attime text. Each constructor ends with OnBeforeSerialize so
 * both forms agree from the start.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Data.Json
{
    /// <summary>
    /// Holds the snapshot's "date" JSON text, so that UserEntitySnapshot can show it as a DateTime under the same name
    /// </summary>
    [Serializable]
    public abstract class UserEntitySnapshotJson
    {
        [SerializeField]
        private string date;

        /// <summary>
        /// Lets the derived class reach the serialized date text, since the derived class's own
        /// date property hides that name.
        /// </summary>
        protected string jsonDate
        {
            get { return date; }
            set { date = value; }
        }
    }

    /// <summary>
    /// Where an entity is (facility, position, rotation) from its date on
    /// </summary>
    [Serializable]
    public class UserEntitySnapshot : UserEntitySnapshotJson, ISerializationCallbackReceiver
    {
        public string attime;
        public int actionType;

        [SerializeField]
        private uint facilityID;
        [SerializeField]
        private Vector3 position;
        [SerializeField]
        private float rotation;
        [SerializeField]
        private string timeIn;
        [SerializeField]
        private string timeOut;
        [SerializeField]
        private bool deleted;

        public DateTime date { get; private set; }
        public uint FacilityID { get { return facilityID; } }
        public Vector3 Position { get { return position; } }
        public float Rotation { get { return rotation; } }
        public DateTime? TimeIn { get; private set; }
        public DateTime? TimeOut { get; private set; }
        /// <summary>
        /// Set equal to date on every construction and load path; callers may later set it apart
        /// from date.
        /// </summary>
        public DateTime ConsolidatedDateTime { get; set; }

        public UserEntitySnapshot()
        {
        }

        public UserEntitySnapshot(DateTime date, uint facilityID, Vector3 position, float rotation, DateTime? timeIn, DateTime? timeOut, TimeSpan time, int actionType)
        {
            this.date = date;
            this.facilityID = facilityID;
            this.position = position;
            this.rotation = rotation;
            this.TimeIn = timeIn;
            this.TimeOut = timeOut;
            // Kept as hours and minutes only, e.g. 9 hours 5 minutes becomes 09:05.
            this.attime = time.ToString("hh\\:mm", CultureInfo.InvariantCulture);
            this.actionType = actionType;
            ConsolidatedDateTime = date;
            OnBeforeSerialize();
        }

        /// <summary>
        /// A marker telling the server to delete (or keep) its snapshot of that day and time
        /// </summary>
        public UserEntitySnapshot(DateTime date, string attime, bool deleted)
        {
            this.date = date;
            this.attime = attime;
            this.deleted = deleted;
            ConsolidatedDateTime = date;
            OnBeforeSerialize();
        }

        public UserEntitySnapshot(UserEntitySnapshot other)
        {
            date = other.date;
            attime = other.attime;
            actionType = other.actionType;
            facilityID = other.facilityID;
            position = other.position;
            rotation = other.rotation;
            TimeIn = other.TimeIn;
            TimeOut = other.TimeOut;
            deleted = other.deleted;
            ConsolidatedDateTime = other.ConsolidatedDateTime;
            OnBeforeSerialize();
        }

        /// <summary>
        /// Compares placement data. The date is compared only when compareDate is set, position
        /// exactly component by component, and rotation within float tolerance. attime, deleted and
        /// ConsolidatedDateTime are not compared.
        /// </summary>
        public bool DataEquals(UserEntitySnapshot other, bool compareDate)
        {
            if (other == null)
                return false;

            if (compareDate && date != other.date)
                return false;

            return facilityID == other.facilityID
                && position.Equals(other.position)
                && Mathf.Approximately(rotation, other.rotation)
                && TimeIn == other.TimeIn
                && TimeOut == other.TimeOut
                && actionType == other.actionType;
        }

        public override string ToString()
        {
            return $"Snapshot {JsonDateTime.Format(date)} at {attime}: facility {facilityID}, position {position}, rotation {rotation}, "
                + $"in '{JsonDateTime.Format(TimeIn)}', out '{JsonDateTime.Format(TimeOut)}', action {actionType}" + (deleted ? ", deleted" : "");
        }

        /// <summary>
        /// Only the date and the two optional times need text forms; the other fields serialize
        /// directly.
        /// </summary>
        public void OnBeforeSerialize()
        {
            jsonDate = JsonDateTime.Format(date);
            timeIn = JsonDateTime.Format(TimeIn);
            timeOut = JsonDateTime.Format(TimeOut);
        }

        public void OnAfterDeserialize()
        {
            // An unreadable or missing date becomes DateTime.MinValue; missing in and out times
            // stay null.
            date = JsonDateTime.Parse(jsonDate) ?? DateTime.MinValue;
            TimeIn = JsonDateTime.Parse(timeIn);
            TimeOut = JsonDateTime.Parse(timeOut);

            TimeSpan time;
            if (TimeSpan.TryParse(attime, CultureInfo.InvariantCulture, out time))
            {
                // Normalizes the text, e.g. 9:5 becomes 09:05. A date at midnight then gains that
                // time of day, so 09:05 is added, while a date that already holds a time keeps it.
                attime = time.ToString("hh\\:mm", CultureInfo.InvariantCulture);
                // The server keeps only the day; the time of day comes back in attime
                if (date.TimeOfDay == TimeSpan.Zero)
                    date += time;
            }
            else
            {
                // With no readable attime, the text is rebuilt from the date's own hour and
                // minute.
                attime = date.ToString("HH:mm", CultureInfo.InvariantCulture);
            }

            ConsolidatedDateTime = date;
        }
    }
}
