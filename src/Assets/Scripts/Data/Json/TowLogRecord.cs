/*
 * Maps a tow log entry between its JSON text fields and typed times. Unity calls OnBeforeSerialize
 * before writing, which turns startTime, endTime and duration into the start, stop and elapsed
 * strings. It calls OnAfterDeserialize after reading, which parses those strings back. The plain
 * public fields pass through unchanged.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Data.Json
{
    /// <summary>
    /// One aircraft tow, as logged by the tow crew
    /// </summary>
    [Serializable]
    public class TowLogRecord : ISerializationCallbackReceiver
    {
        public string lead;
        public string tail;
        public string make;
        public string model;
        public string equipment;
        public string origin;
        public string destination;
        public string walker1;
        public string walker2;
        public string walker3;
        public string walker4;
        public bool check1;
        public bool check2;
        public bool damage;
        public bool pictures;
        public bool check3;
        public bool statement;

        [SerializeField]
        private string start;
        [SerializeField]
        private string stop;
        [SerializeField]
        private string elapsed;

        public DateTime startTime { get; private set; }
        public DateTime endTime { get; private set; }
        public TimeSpan duration { get; private set; }

        public void OnBeforeSerialize()
        {
            start = JsonDateTime.Format(startTime);
            stop = JsonDateTime.Format(endTime);
            elapsed = duration.ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture);
        }

        public void OnAfterDeserialize()
        {
            // A missing or unreadable start becomes DateTime.MinValue, and a missing stop falls
            // back to the start, which gives a zero-length tow.
            startTime = JsonDateTime.Parse(start) ?? DateTime.MinValue;
            endTime = JsonDateTime.Parse(stop) ?? startTime;

            TimeSpan time;
            // An elapsed text that parses is used as given; otherwise the duration is worked out
            // from the two times, e.g. a stop of 10:45 minus a start of 10:15 gives 00:30:00.
            if (TimeSpan.TryParse(elapsed, CultureInfo.InvariantCulture, out time))
                duration = time;
            else
                duration = endTime - startTime;
        }
    }
}
