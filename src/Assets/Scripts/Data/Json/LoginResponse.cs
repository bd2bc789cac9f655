/*
 * Fields of the login reply as JsonUtility maps them: ids, a session token, three integer
 * permission values, and arrays of messages and aliases.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public class LoginResponse : JsonResponse
    {
        public uint id;
        public uint orgID;
        public string sessionToken;
        public string owner;
        public int stufe;
        public int tabAccess;
        public int writeAccess;
        public UserMessage[] messages;
        public UserAlias[] aliases;
    }

    [Serializable]
    public class UserMessage
    {
        public uint id;
        public string subject;
        public string body;
        public string buttonText;
        public bool denyLogin;
    }

    [Serializable]
    public class UserAlias
    {
        public uint id;
        public string name;
    }
}
