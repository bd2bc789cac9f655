/*
 * Request body that sends an array of user facilities to the server to be modified.
 */
using System;
using Data.Json;

namespace Data.Web.CommonRequests
{
    [Serializable]
    public class ModifyUserFacilityRequest : JsonRequest
    {
        public UserFacility[] facilities;

        public ModifyUserFacilityRequest(UserFacility[] facilities)
        {
            this.facilities = facilities;
        }
    }
}
