/*
 * Request body that carries a user's preferences object to the server as JSON.
 */
using System;
using Data.User;

namespace Data.Json
{
    [Serializable]
    public class UpdatePreferencesRequest : JsonRequest
    {
        public UserPreferences preferences;

        public UpdatePreferencesRequest(UserPreferences preferences)
        {
            this.preferences = preferences;
        }
    }
}
