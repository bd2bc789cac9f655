/*
 * Pairs a facility ID with its note text in a serializable JsonRequest that SaveNotes turns into
 * JSON on demand.
 */
using Data;
using Data.Json;
using System;
using UnityEngine;

namespace UserInterface.Facility
{
    [Serializable]
    public class FacilityNotes : JsonRequest {
        public uint facilityID;
        public string noteContents;

        public FacilityNotes(uint id, string notesString) {
            facilityID = id;
            noteContents = notesString;
        }

        void LoadNotes() {
            string notes = string.Empty;
        }

        /// <summary>
        /// Logs the JSON as a warning before returning it, so each save appears in the Unity
        /// console.
        /// </summary>
        public string SaveNotes() {
            string json = ToJson();
            Debug.LogWarning(json);
            return json;
        }

    }
}
