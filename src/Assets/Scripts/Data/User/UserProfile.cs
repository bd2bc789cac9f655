using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Data.Json;
using Data.Json.App;

namespace Data.User
{
    /// <summary>
    /// The logged-in user: session, permissions, saved credentials and the data of the current organization
    /// </summary>
    public class UserProfile
    {
        /// <summary>
        /// GetProfile logs this value but does not send it with the request.
        /// </summary>
        public enum DataType
        {
            Essential
        }

        private const string SavedUserIDKey = "LoginCredentials_UserID";
        private const string SavedSessionTokenKey = "LoginCredentials_SessionToken";
        private const string SavedDevelopmentModeKey = "LoginCredentials_DevelopmentMode";

        /// <summary>
        /// A single instance shared app-wide. Logging out resets its contents; the instance is
        /// never replaced.
        /// </summary>
        private static readonly UserProfile m_CurrentUser = new UserProfile();

        /// <summary>
        /// Permission bitmasks tested by HasBit.
        /// </summary>
        private int m_Stufe;
        private int m_TabAccess;
        private int m_WriteAccess;

        public static UserProfile currentUser { get { return m_CurrentUser; } }

        public uint userID { get; private set; }
        public uint orgID { get; private set; }
        public string sessionToken { get; private set; }
        public string owner { get; private set; }
        public string alias { get; private set; }
        public bool isLoggedIn { get; private set; }
        public bool isSupervisor { get; set; }
        public bool supervisorHasQuit { get; set; }

        public List<UserAircraft> userAircraft { get; private set; } = new List<UserAircraft>();
        public List<UserObstacle> userObstacles { get; private set; } = new List<UserObstacle>();
        public List<UserFacility> userFacilities { get; private set; } = new List<UserFacility>();
        public UserPreferences userPrefs { get; private set; } = new UserPreferences();
        public TowLogRecord[] towRecords { get; private set; } = new TowLogRecord[0];
        public AircraftEventRecord[] aircraftEventRecords { get; private set; } = new AircraftEventRecord[0];

        #region - SESSION -
        /// <summary>
        /// This sets the session only. Aircraft, facilities and logs stay as they were until
        /// GetProfile succeeds or LogOut runs.
        /// </summary>
        public void Initialize(uint userID, uint orgID, string sessionToken, string owner, int stufe, int tabAccess, int writeAccess)
        {
            this.userID = userID;
            this.orgID = orgID;
            this.sessionToken = sessionToken;
            this.owner = owner;
            m_Stufe = stufe;
            m_TabAccess = tabAccess;
            m_WriteAccess = writeAccess;
            isLoggedIn = true;
        }

        /// <summary>
        /// A null alias clears the name.
        /// </summary>
        public void SetAlias(UserAlias alias)
        {
            this.alias = alias != null ? alias.name : null;
        }

        /// <summary>
        /// Switches to another organization (supervisors) and fetches its data
        /// </summary>
        public void SetOrgID(uint orgID)
        {
            // The org is set before fetching so the response handler captures the new org. A
            // pending response for the previous org is then dropped.
            this.orgID = orgID;
            GetProfile(Utility.CoroutineBehaviour.instance, null, DataType.Essential);
        }

        /// <summary>
        /// Ends the session locally and forgets the user's data
        /// </summary>
        public void LogOut()
        {
            userID = 0;
            orgID = 0;
            sessionToken = null;
            owner = null;
            alias = null;
            m_Stufe = 0;
            m_TabAccess = 0;
            m_WriteAccess = 0;
            isLoggedIn = false;
            isSupervisor = false;

            // Fresh collections, not Clear, so lists obtained earlier keep their contents.
            userAircraft = new List<UserAircraft>();
            userObstacles = new List<UserObstacle>();
            userFacilities = new List<UserFacility>();
            userPrefs = new UserPreferences();
            towRecords = new TowLogRecord[0];
            aircraftEventRecords = new AircraftEventRecord[0];
        }

        /// <summary>
        /// Ends the session on the server, then locally
        /// </summary>
        public void RequestLogOut(Action onCompleteCB)
        {
            // Without a session, no request is sent and the callback runs at once.
            if (!isLoggedIn)
            {
                onCompleteCB?.Invoke();
                return;
            }

            var request = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "logout.php", new JsonRequest());
            request.ignoreFatalErrors = true;
            request.canUserRetry = false;
            request.showWaitingIndicator = false;
            // The token is captured now so a later session can be told apart when the response
            // arrives.
            Utility.CoroutineBehaviour.instance.StartCoroutine(OnLogOutResponse(request, sessionToken, onCompleteCB));
        }

        private IEnumerator OnLogOutResponse(TeldelixWebRequest<JsonResponse> request, string loggedOutToken, Action onCompleteCB)
        {
            yield return request.SendWebRequest();

            // Local logout still runs when the request fails.
            if (request.isError)
                Debug.LogWarning("Log out request failed: " + request.error);

            // A new session may have started meanwhile; only the one that asked to log out ends here
            if (sessionToken == loggedOutToken)
                LogOut();

            onCompleteCB?.Invoke();
        }
        #endregion

        #region - SAVED CREDENTIALS -
        public void SaveLoginCredentials()
        {
            // Saving is a no-op when remembering credentials is turned off.
            if (!AppConstants.rememberLoginCredentials)
                return;

            PlayerPrefs.SetString(SavedUserIDKey, userID.ToString());
            PlayerPrefs.SetString(SavedSessionTokenKey, sessionToken);
            PlayerPrefs.SetString(SavedDevelopmentModeKey, WebConfig.isDevelopmentMode ? "1" : "0");
            PlayerPrefs.Save();
        }

        public static bool GetSavedLoginCredentials(out uint userID, out string sessionToken, out bool isDevelopmentMode)
        {
            sessionToken = PlayerPrefs.GetString(SavedSessionTokenKey);
            isDevelopmentMode = PlayerPrefs.GetString(SavedDevelopmentModeKey) == "1";
            // True only when the stored user ID parses as a uint and the token is non-empty. All
            // out values are set either way, with userID 0 on a failed parse.
            return uint.TryParse(PlayerPrefs.GetString(SavedUserIDKey), out userID) && !string.IsNullOrEmpty(sessionToken);
        }

        public static void DeleteSavedLoginCredentials()
        {
            PlayerPrefs.DeleteKey(SavedUserIDKey);
            PlayerPrefs.DeleteKey(SavedSessionTokenKey);
            PlayerPrefs.DeleteKey(SavedDevelopmentModeKey);
            PlayerPrefs.Save();
        }
        #endregion

        #region - PROFILE -
        /// <summary>
        /// Downloads the current organization's aircraft, obstacles, facilities, preferences and logs
        /// </summary>
        public void GetProfile(MonoBehaviour coroutineOwner, Action onCompleteCB, DataType dataType)
        {
            AppConstants.LogVerbose($"Requesting {dataType} profile data.");

            var request = new TeldelixWebRequest<ProfileResponse>(WebConfig.webHostAPI + "getProfile.php", new JsonRequest());
            request.canUserRetry = false;
            // Token and org are captured at request time to detect a session or org change before
            // the response arrives.
            coroutineOwner.StartCoroutine(OnGetProfileResponse(request, sessionToken, orgID, onCompleteCB));
        }

        private IEnumerator OnGetProfileResponse(TeldelixWebRequest<ProfileResponse> request, string requestedToken, uint requestedOrgID, Action onCompleteCB)
        {
            yield return request.SendWebRequest();

            // err_numb 1 is the only success code accepted. Errors are shown only while still
            // logged in.
            if (request.isError || request.response.error.err_numb != 1)
            {
                // A session that ended has already been logged out
                if (isLoggedIn)
                    request.ShowError();
                yield break;
            }

            // The data of a session that ended, or of an organization left meanwhile, is not the current user's
            if (sessionToken != requestedToken || orgID != requestedOrgID)
                yield break;

            ProfileResponse response = request.response;
            userAircraft = new List<UserAircraft>(response.aircraft);
            userObstacles = new List<UserObstacle>(response.obstacles);
            userFacilities = new List<UserFacility>(response.facilities);
            userPrefs = response.preferences;
            towRecords = response.towRecords;
            aircraftEventRecords = response.aircraftEventRecords;

            onCompleteCB?.Invoke();
        }
        #endregion

        #region - PERMISSIONS -
        public bool HasPermission(UserPermission permission)
        {
            // The permission is looked up by its enum name. The first entry with that name
            // decides, and an unknown name gives false. With mask 5, bit 4 is granted and bit 2 is
            // not.
            return HasBit(AppData.stufePermissions, permission.ToString(), m_Stufe);
        }

        public bool HasTabAccess(TabPermission permission)
        {
            return HasBit(AppData.tabAccessPermissions, permission.ToString(), m_TabAccess);
        }

        public bool HasWriteAccess(WritePermission permission)
        {
            return HasBit(AppData.writeAccessPermissions, permission.ToString(), m_WriteAccess);
        }

        private static bool HasBit(IEnumerable<AdminPermission> permissions, string name, int mask)
        {
            foreach (AdminPermission permission in permissions)
            {
                if (permission.name == name)
                    return (mask & permission.bit) != 0;
            }
            return false;
        }
        #endregion

        #region - QUERIES -
        public UserFacility GetUserFacilityByID(uint facilityID)
        {
            // Returns null when no facility has that ID.
            return userFacilities.Find(facility => facility.id == facilityID);
        }

        public IEnumerable<UserAircraft> GetAircraftInFacilityOnAnyDate(uint facilityID)
        {
            return userAircraft.FindAll(aircraft => aircraft.GetFacilityIDs().Contains(facilityID));
        }

        public UserAircraft[] GetAircraftInFacility(DateTime date, uint facilityID)
        {
            return userAircraft.FindAll(aircraft => aircraft.GetFacilityID(date) == facilityID).ToArray();
        }

        public UserAircraft[] GetAircraftForStatus(int status)
        {
            // status is an index into the preference status categories.
            return userAircraft.FindAll(aircraft => aircraft.status == status).ToArray();
        }
        #endregion
    }
}
