/*
 * Base body of every request. The constructor copies the current user's identity and session token
 * plus the app version, and ToJson writes the public fields of the derived class too.
 */
using System;
using UnityEngine;
using Data.User;

namespace Data.Json
{
    [Serializable]
    public class JsonRequest
    {
        public uint userID;
        public uint orgID;
        public string sessionToken;
        public string alias;
        public string appVersion;

        public JsonRequest()
        {
            UserProfile user = UserProfile.currentUser;
            // With nobody logged in, the ids stay 0 and the strings null, but the version is still
            // set.
            if (user != null)
            {
                userID = user.userID;
                orgID = user.orgID;
                sessionToken = user.sessionToken;
                alias = user.alias;
            }
            appVersion = Application.version;
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
