/*
 * Serializable record that holds login credentials together with an error code and description,
 * all set at once by its constructor.
 */
using UnityEngine;

namespace Scenes {
    [System.Serializable]
    public struct loginResponseData
    {
        public string username;
        public string password;
        public string errorCode;
        public string errorDescription;

        public loginResponseData(string name, string pwd, string code, string description)
        {
            username = name;
            password = pwd;
            errorCode = code;
            errorDescription = description;
        }
    }
}
