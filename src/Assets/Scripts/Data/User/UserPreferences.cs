/*
 * Holds one user's preferences and converts foot-based values into the chosen unit.
 * SavePreferences queues a request that sends the whole object to the server.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Data.Json;

namespace Data.User
{
    [Serializable]
    public class StatusCategory
    {
        public string statusName;
        public Color backgroundColor;
    }

    /// <summary>
    /// Per-user display and collision settings, status categories and the password lock of revenue fields
    /// </summary>
    [Serializable]
    public class UserPreferences
    {
        public enum Units
        {
            Feet = 0,
            Meters = 1
        }

        public Units units;
        public float collisionBuffer;      // Feet
        public float collisionMaxDistance; // Feet
        public int labelTagSize;           // 0 to 3
        public List<StatusCategory> statusCategories = new List<StatusCategory>();
        public bool inventoryLocked;
        public bool facilitiesLocked;
        public string unlockPassword = "";

        public float ConvertFeetToPreferredUnit(float feet)
        {
            return units == Units.Meters ? Utility.MathUtility.FeetToMeters(feet) : feet;
        }

        public float ConvertSquareFeetToPreferredUnit(float squareFeet)
        {
            // Area needs the length conversion applied twice, because square feet scale by the
            // square of the foot-to-metre factor.
            return units == Units.Meters ? Utility.MathUtility.FeetToMeters(Utility.MathUtility.FeetToMeters(squareFeet)) : squareFeet;
        }

        public string GetPreferredUnitSymbol()
        {
            // Any value other than Meters is shown in feet.
            return units == Units.Meters ? "m" : "ft";
        }

        public void SavePreferences()
        {
            // The request is added to RequestQueue rather than sent here, and it carries this
            // preferences object as its body.
            RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "updatePreferences.php", new UpdatePreferencesRequest(this)));
        }
    }
}
