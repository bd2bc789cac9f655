/*
 * Login body in two forms, by name and password or by user ID and session token. The base
 * constructor runs first, so the second form overwrites the ID and token it copied.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public class LoginRequest : JsonRequest
    {
        public string userName;
        public string password;

        public LoginRequest(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        public LoginRequest(uint userID, string sessionToken)
        {
            this.userID = userID;
            this.sessionToken = sessionToken;
        }
    }
}
