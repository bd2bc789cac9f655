/*
 * Runs the login screen. It sends either typed credentials or a saved session token to the login
 * endpoint, then follows a chain of callbacks until the main menu scene loads. Each request runs
 * in a coroutine, and the server's error number decides the next step: a dialog followed by a
 * reset of the form, or the next stage. The stages are alias choice, inbox, app data, obstacle
 * images and profile, plus an organization request when the profile's organization ID is zero. The
 * static password outlives scene reloads, so a supervisor who returns from the main menu to choose
 * another organization is logged in again without retyping.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using System.Collections.Generic;

using UserInterface;
using UserInterface.Dialogs;

using Data;
using Data.User;
using Data.Json;

namespace Scenes
{
    public class LoginController : MonoBehaviour
    {
        /// <summary>
        /// Container whose height LateUpdate forces every frame, overriding any layout that resizes
        /// it.
        /// </summary>
        [SerializeField] 
        private RectTransform m_InputFieldContainer;
        [SerializeField] 
        private GameObject m_LoginForm;
        [SerializeField] 
        private InputField m_InputUserName;
        [SerializeField] 
        private InputField m_InputPassword;
        [SerializeField] 
        private Toggle m_RememberUserName;
        [SerializeField] 
        private Button m_btnLogin;

        /// <summary>
        /// One field shared by the data-conversion dialog and the image-download dialog; each flow
        /// closes the instance it created before the next is stored here.
        /// </summary>
        private ProgressDialog m_ProgressDialog;

        // Kept in memory only, to log a supervisor in again after choosing to change organization
        private static string m_Password;



        //Stores a list of the entered credentials, error code and description for each failed login attempt
        [SerializeField]
        public List<loginResponseData> loginData = new List<loginResponseData>();
        /// <summary>
        /// Filled only by the incorrect-credentials branch and copied into loginData by
        /// OnLoginFailed, which then clears it, so other kinds of failure are recorded with null
        /// code and description.
        /// </summary>
        [SerializeField]
        private string errorCode;
        [SerializeField]
        private string errorDesc;



        /// <summary>
        /// Order matters here: the supervisor re-login starts before the logout and the form setup,
        /// and nothing returns early, so a saved-token login can also start in the same call.
        /// </summary>
        private void Awake()
        {
            // Set by the main menu's quit button for supervisors; the stored user name and
            // in-memory password rebuild the login, and the flag is cleared so the next load of
            // this scene does not repeat it.
            if (UserProfile.currentUser.supervisorHasQuit)
            {
                Login(PlayerPrefs.GetString("UserName"), m_Password);
                UserProfile.currentUser.supervisorHasQuit = false;
            }
            // Clears any session still held by the shared user profile before the form or an
            // automatic login is shown.
            UserProfile.currentUser.LogOut();
            BackgroundController.visible = true;

            //If 'Remember Password' is enabled and the password is saved, try to automatically log in
            if (AppConstants.rememberLoginCredentials && UserProfile.GetSavedLoginCredentials(out uint userID, out string sessionToken, out bool isDevelopmentMode))
            {
                // Restores the mode saved with the token before LoginWithToken builds its request
                // from WebConfig.webHostAPI.
                WebConfig.SetDevelopmentMode(isDevelopmentMode);
                LoginWithToken(userID, sessionToken);
            }
            //Otherwise, try to autofill the username
            else
            {
                // PlayerPrefs.GetString returns an empty string when the key is absent, so the
                // field is simply left blank.
                m_InputUserName.text = PlayerPrefs.GetString("LoginCredentials_UserName");

                // With a name already filled in, focus goes straight to the password field.
                if (PlayerPrefs.GetString("LoginCredentials_UserName").Length > 0)
                    EventSystem.current.SetSelectedGameObject(m_InputPassword.gameObject);

                // Updates the toggle to match whether a name was restored, without invoking
                // OnToggle_RememberUserName.
                m_RememberUserName.SetIsOnWithoutNotify(!string.IsNullOrEmpty(m_InputUserName.text));
            }
        }


        /// <summary>
        /// Runs after all Update calls, so the fixed height wins over any change made earlier in
        /// the frame.
        /// </summary>
        private void LateUpdate()
        {
            const float height = 1244;
            m_InputFieldContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }


        /// <summary>
        /// Turning the toggle off deletes the saved name at once; turning it on saves nothing until
        /// a successful login writes the name.
        /// </summary>
        public void OnToggle_RememberUserName(bool isOn)
        {
            if(!isOn)
            {
                PlayerPrefs.DeleteKey("LoginCredentials_UserName");
            }
        }

        /// <summary>
        /// End-edit also fires when the field just loses focus; only a Return press in this frame
        /// submits.
        /// </summary>
        public void OnEndEdit_InputField()
        {
            if (!Input.GetKeyDown(KeyCode.Return))
                return;

            OnClick_Login();
        }

        /// <summary>
        /// The button's interactable state doubles as an in-progress guard: Login clears it and
        /// OnLoginFailed restores it, so Return presses during a request are ignored.
        /// </summary>
        public void OnClick_Login()
        {
            if (!m_btnLogin.interactable)
                return;

            string username = m_InputUserName.text.ToLowerInvariant();

            // A name wrapped in underscores switches to development mode and is unwrapped:
            // "_tester_" becomes "tester". The length check excludes a lone "_", while "__"
            // becomes an empty name.
            if(username.Length > 1 && username.StartsWith("_") && username.EndsWith("_"))
            {
                WebConfig.SetDevelopmentMode(true);
                username = username.Substring(1, username.Length - 2);
            }
            else
            {
                WebConfig.SetDevelopmentMode(false);
            }

            // The password is passed exactly as typed; only the user name is lowercased.
            Login(username, m_InputPassword.text);
        }




        /// <summary>
        /// Hides the form and locks the button until the response coroutine either succeeds or
        /// calls OnLoginFailed.
        /// </summary>
        private void Login(string userName, string password)
        {
            AppConstants.LogVerbose("Login initiated.");

            m_LoginForm.SetActive(false);
            m_btnLogin.interactable = false;

            var request = new TeldelixWebRequest<LoginResponse>(WebConfig.webHostAPI + "login.php", new LoginRequest(userName, password));
            request.canUserRetry = false;
            request.ignoreFatalErrors = true;

            // The name and password kept here are what Awake uses to log a supervisor in again
            // after they return from the main menu.
            PlayerPrefs.SetString("UserName", userName);
            m_Password = password;
            StartCoroutine(OnLoginResponse(request));
        }


        /// <summary>
        /// Same flow as Login, but it authenticates with a saved user ID and session token and
        /// leaves the stored name and password untouched.
        /// </summary>
        private void LoginWithToken(uint userID, string sessionToken)
        {
            AppConstants.LogVerbose("Login with token initiated.");

            m_LoginForm.SetActive(false);
            m_btnLogin.interactable = false;

            var request = new TeldelixWebRequest<LoginResponse>(WebConfig.webHostAPI + "login.php", new LoginRequest(userID, sessionToken));
            request.canUserRetry = false;
            request.ignoreFatalErrors = true;
            StartCoroutine(OnLoginResponse(request));
        }


        /// <summary>
        /// Shared by both login paths. Transport and HTTP errors are handled first; otherwise the
        /// server's err_numb selects a branch, and every branch other than success, update-needed
        /// and inbox-without-block calls OnLoginFailed directly.
        /// </summary>
        System.Collections.IEnumerator OnLoginResponse(TeldelixWebRequest<LoginResponse> request)
        {
            // We aren't using the currently logged in account - that account has logged out
            UserProfile.currentUser.LogOut();

            // StartCoroutine runs the lines above this yield at once, so the logout happens before
            // control returns to the caller.
            yield return request.SendWebRequest();

            if (request.isNetworkError)
            {
                Debug.LogWarning("Network Error: " + request.error);
                InfoDialog.Create($"{AppConstants.errorPrefix}Failed to connect, please try again.\n\nDetails: {request.error}");
                OnLoginFailed();
            }
            else if (request.isHttpError)
            {
                Debug.LogWarning("HTTP Code: " + request.responseCode);
                InfoDialog.Create($"{AppConstants.errorPrefix}HTTP Error: {request.responseCode}");
                OnLoginFailed();
            }
            else
            {
                AppConstants.LogVerbose("Login response received.");
                LoginResponse responseData = request.response;

                AppConstants.LogVerbose("Login response json code: " + responseData.error.err_numb);
                switch(responseData.error.err_numb)
                {
                    // parsing error
                    case 0:
                        InfoDialog.Create($"{AppConstants.errorPrefix}Failed to connect, please try again.\nJSON Code: 0");
                        OnLoginFailed();
                        break;

                    // SUCCESS
                    case 1:
                        // The profile must hold the ID, organization and token before alias
                        // selection and data fetching, which read from it.
                        UserProfile.currentUser.Initialize(responseData.id, responseData.orgID, responseData.sessionToken, responseData.owner, responseData.stufe, responseData.tabAccess, responseData.writeAccess);

                        // Saves the raw field text, not the lowercased and unwrapped name, so a
                        // development-mode name keeps its underscores when autofilled next time.
                        if (m_RememberUserName.isOn)
                        {
                            PlayerPrefs.SetString("LoginCredentials_UserName", m_InputUserName.text);
                            PlayerPrefs.Save();
                        }

                        if(responseData.messages != null && responseData.messages.Length > 0)
                        {
                            // check if a message denies login
                            UserMessage blockingMessage = null;
                            // The first message with denyLogin set wins; any later ones are not
                            // shown.
                            foreach(UserMessage message in responseData.messages)
                            {
                                if(message.denyLogin)
                                {
                                    blockingMessage = message;
                                    break;
                                }
                            }

                            // a blocking message was found - show it
                            if(blockingMessage != null)
                            {
                                // Closing the blocking message runs OnLoginFailed, so the user is
                                // returned to the form.
                                InfoDialog.Create("Dialogs/UserInboxMessageDialog", blockingMessage.body, blockingMessage.buttonText, OnLoginFailed);
                            }
                            // there are messages, but none of them prevent login - proceed as usual
                            else
                            {
                                // Order here is alias choice, then the inbox dialog, then
                                // FetchAppData when the inbox is dismissed.
                                TrySelectAlias(responseData, () =>
                                {
                                    AppConstants.LogVerbose("View inbox.");
                                    UserInboxDialog.Create(responseData.messages, FetchAppData);
                                });
                            }
                        }
                        else
                        {
                            // Fetch app data before fetching user profile
                            TrySelectAlias(responseData, FetchAppData);
                        }

                        // save login credentials if 'Remember Password' is enabled
                        UserProfile.currentUser.SaveLoginCredentials();
                        // The credential save above runs as soon as the chosen branch returns,
                        // before any alias, inbox or blocking dialog it opened is answered.
                        break;

                    // INCORRECT CREDENTIALS
                    case 2:
                        InfoDialog.Create($"{AppConstants.errorPrefix}Incorrect username or password");
                        Debug.Log(responseData.id.ToString());
                        // Captured for the loginData record that OnLoginFailed adds next.
                        errorCode = responseData.error.err_numb.ToString();
                        errorDesc = AppConstants.errorPrefix + "Incorrect username or password";
                        OnLoginFailed();
                        break;

                    // UPDATED NEEDED
                    case 3:
                        // ** Store orgID ** - Required before we can complete the update
                        UserProfile.currentUser.Initialize(responseData.id, responseData.orgID, responseData.sessionToken, responseData.owner, responseData.stufe, responseData.tabAccess, responseData.writeAccess);

                        // Prompt the user to convert their data
                        ConfirmDialog.Create(  $"We must update your organization's data to work with this version of uTeldelix."
                                             + "\n\nOlder versions of uTeldelix will no longer be compatible."
                                             + "\n\nDo you want to update now?",
                                             "Update", OnUpdateDataCallback);
                        // The conversion prompt continues in OnUpdateDataCallback; the profile was
                        // initialized first so the conversion request can use the organization.
                        break;

                    // APP VERSION OUTDATED
                    case 4:
                        InfoDialog.Create($"{AppConstants.errorPrefix}This version of uTeldelix is no longer supported. Please upgrade.");
                        OnLoginFailed();
                        break;

                    // ACCOUNT LOCKED
                    case 5:
                        InfoDialog.Create($"{AppConstants.errorPrefix}This account has been locked.\n\nPlease try again later.");
                        OnLoginFailed();
                        break;

                    // GENERIC ERROR
                    case 6:
                        InfoDialog.Create(AppConstants.errorPrefix + responseData.error.err_desc);
                        OnLoginFailed();
                        break;

                    // default - display the message returned from the server
                    default:
                        // For numbers not listed above, the request object presents the server's
                        // own message.
                        request.ShowError();
                        OnLoginFailed();
                        break;
                }
            }
        }


        // Called when any part of login fails - user will have to re-enter credentials
        void OnLoginFailed()
        {

            AppConstants.LogVerbose("Login failed.");
            // Must run before the fields are cleared below, since the record copies the current
            // field text.
            loginData.Add(new loginResponseData(m_InputUserName.text, m_InputPassword.text, errorCode, errorDesc));
            // Reset so a later failure of another kind does not carry this code and description.
            errorCode = null;
            errorDesc = null;
            // Removes the saved token, so the next Awake shows the form instead of retrying the
            // automatic login.
            UserProfile.DeleteSavedLoginCredentials();

            m_InputUserName.text = "";
            m_InputPassword.text = "";

            m_LoginForm.SetActive(true);
            m_btnLogin.interactable = true;
        }


        // User chose to Update Data
        void OnUpdateDataCallback(bool didConfirm)
        {
            // Confirming starts the data-conversion request. Declining resets the form and also
            // requests a logout, because the update-needed branch had already initialized the user
            // profile.
            if (didConfirm)
            {
                var request = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "convertData.php", new JsonRequest());
                request.canUserRetry = false;
                request.ignoreFatalErrors = true;

                // The dialog follows the progress of the underlying request and is closed in
                // OnUpdateResponse.
                m_ProgressDialog = ProgressDialog.Create("Updating Data...");
                m_ProgressDialog.SetProgress(request.request);
                StartCoroutine(OnUpdateResponse(request));
            }
            else
            {
                OnLoginFailed();
                UserProfile.currentUser.RequestLogOut(null);
            }
        }


        /// <summary>
        /// Only err_numb 1 continues; any transport or server error shows the error and resets the
        /// form.
        /// </summary>
        System.Collections.IEnumerator OnUpdateResponse(TeldelixWebRequest<JsonResponse> request)
        {
            yield return request.SendWebRequest();

            // Closed before branching, so the dialog is gone on every path.
            m_ProgressDialog.Close();

            if (request.isError)
            {
                request.ShowError();
                OnLoginFailed();
            }
            // Continue to login
            else if (request.response.error.err_numb == 1)
            {
                // After a conversion, alias selection and the inbox are skipped and data fetching
                // starts directly.
                FetchAppData();
            }
            // Generic Error
            else
            {
                request.ShowError();
                OnLoginFailed();
            }
        }


        /// <summary>
        /// With several aliases, the callback runs only once the user picks one in the dialog. With
        /// none, an error is logged but the login still continues with no alias set. With exactly
        /// one, it is applied without asking.
        /// </summary>
        void TrySelectAlias(LoginResponse responseData, System.Action onSelectCompleteCB)
        {
            if (responseData.aliases.Length > 1)
            {
                AppConstants.LogVerbose("Select alias.");

                // Prompt the user to select an alias if they have multiple
                UserAliasDialog.Create(responseData.aliases, delegate (UserAlias alias)
                {
                    UserProfile.currentUser.SetAlias(alias);
                    AppConstants.LogVerbose($"Alias set to '{alias.name}'.");

                    onSelectCompleteCB?.Invoke();
                });
            }
            // No aliases associated with this account
            else if(responseData.aliases.Length < 1)
            {
                Debug.LogError("No alias found.");
                onSelectCompleteCB?.Invoke();
            }
            else
            {
                UserProfile.currentUser.SetAlias(responseData.aliases[0]);
                AppConstants.LogVerbose($"Alias set to '{responseData.aliases[0].name}'.");

                onSelectCompleteCB?.Invoke();
            }
        }


        /// <summary>
        /// Passes this controller to AppData and continues in OnFetchDataComplete when the data is
        /// ready.
        /// </summary>
        void FetchAppData()
        {
            AppConstants.LogVerbose("Fetching app data...");

            AppData.Initialize(this, OnFetchDataComplete);
        }


        /// <summary>
        /// The progress dialog follows the handle returned by DownloadObstacleImages;
        /// OnFetchObstacleImagesComplete closes it.
        /// </summary>
        void OnFetchDataComplete()
        {
            AppConstants.LogVerbose("App data fetched.");

            AppConstants.LogVerbose("Downloading obstacle images...");
            m_ProgressDialog = ProgressDialog.Create("Downloading Images...");
            m_ProgressDialog.SetProgress(AppData.DownloadObstacleImages(OnFetchObstacleImagesComplete));
        }


        /// <summary>
        /// Only the Essential profile data is requested before the menu loads.
        /// </summary>
        void OnFetchObstacleImagesComplete()
        {
            m_ProgressDialog.Close();

            AppConstants.LogVerbose("Fetching user profile...");
            UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.Essential);
        }


        /// <summary>
        /// Last step of the chain: credentials are saved or deleted according to the global
        /// remember setting, whatever the toggle says.
        /// </summary>
        void OnFetchProfileComplete()
        {
            AppConstants.LogVerbose("User profile fetched.");

            // always save if 'Remember Password' is enabled
            if (AppConstants.rememberLoginCredentials)
                UserProfile.currentUser.SaveLoginCredentials();

            // delete login credentials otherwise
            else
                UserProfile.DeleteSavedLoginCredentials();

            // An organization ID of zero sends the login through the supervisor path: the
            // organizations are fetched and one must be chosen before the menu loads.
            if (UserProfile.currentUser.orgID == 0)
            {
                Debug.Log("Supervisor Account FOUND: " + UserProfile.currentUser.userID);
                JsonRequest orgIDRequest = new JsonRequest();
                TeldelixWebRequest<SupervisorResponse> supervisorRequest = new TeldelixWebRequest<SupervisorResponse>(WebConfig.webHostAPI + "getSupervisorOrgIDs.php", orgIDRequest);
                StartCoroutine(OnSupervisorResponse(supervisorRequest));
            }
            else 
            {
                Debug.Log("USER ID LOGIN: " + UserProfile.currentUser.userID);
                Debug.Log("ORG ID LOGIN: " + UserProfile.currentUser.orgID);
                AppConstants.LogVerbose("Loading main menu...");
                SceneManager.LoadScene("MainMenu");
            }
                

        }

        /// <summary>
        /// Mirrors OnLoginResponse, but most failure branches also log the user out, because by
        /// this stage the profile is initialized. Cases 0 and 2 only reset the form.
        /// </summary>
        System.Collections.IEnumerator OnSupervisorResponse(TeldelixWebRequest<SupervisorResponse> request)
        {
            yield return request.SendWebRequest();

            if (request.isNetworkError)
            {
                Debug.LogWarning("Network Error: " + request.error);
                InfoDialog.Create($"{AppConstants.errorPrefix}Failed to connect, please try again.\n\nDetails: {request.error}");
                UserProfile.currentUser.LogOut();
                OnLoginFailed();
            }
            else if (request.isHttpError)
            {
                Debug.LogWarning("HTTP Code: " + request.responseCode);
                InfoDialog.Create($"{AppConstants.errorPrefix}HTTP Error: {request.responseCode}");
                UserProfile.currentUser.LogOut();
                OnLoginFailed();
            }
            else
            {
                SupervisorResponse supervisorData = request.response;
                switch (supervisorData.error.err_numb)
                {
                    // parsing error
                    case 0:
                        InfoDialog.Create($"{AppConstants.errorPrefix}Failed to connect, please try again.\nJSON Code: 0");
                        OnLoginFailed();
                        break;

                    // SUCCESS
                    case 1:
                        Debug.Log("Org Select Response 1");
                        // SceneManager.LoadScene completes on a later frame, so the flag below is
                        // set before the main menu's Awake reads it.
                        SelectOrg(supervisorData);
                        UserProfile.currentUser.isSupervisor = true;
                        break;

                    // INCORRECT CREDENTIALS
                    case 2:
                        InfoDialog.Create($"{AppConstants.errorPrefix}Incorrect username or password");
                        OnLoginFailed();
                        break;

                    // UPDATED NEEDED
                    case 3:
                        Debug.Log("Org Select Response 3");
                        // Selects an organization like case 1 but leaves isSupervisor unchanged.
                        SelectOrg(supervisorData);
                        break;


                    // APP VERSION OUTDATED
                    case 4:
                        InfoDialog.Create($"{AppConstants.errorPrefix}This version of uTeldelix is no longer supported. Please upgrade.");
                        UserProfile.currentUser.LogOut();

                        OnLoginFailed();
                        break;

                    // ACCOUNT LOCKED
                    case 5:
                        InfoDialog.Create($"{AppConstants.errorPrefix}This account has been locked.\n\nPlease try again later.");
                        UserProfile.currentUser.LogOut();
                        OnLoginFailed();
                        break;

                    // GENERIC ERROR
                    case 6:
                        InfoDialog.Create(AppConstants.errorPrefix + supervisorData.error.err_desc);
                        UserProfile.currentUser.LogOut();
                        OnLoginFailed();
                        break;

                    // default - display the message returned from the server
                    default:
                        request.ShowError();
                        UserProfile.currentUser.LogOut();
                        OnLoginFailed();
                        break;
                }

                
            }
            
        }

        /// <summary>
        /// With several organizations, the main menu loads only after one is picked in the dialog.
        /// With none, the form is reset. With exactly one, it is applied and the menu loads at
        /// once.
        /// </summary>
        void SelectOrg(SupervisorResponse responseData)
        {
            Debug.Log("Orgs found under supervisor: " + responseData.orgs.Length);
            if (responseData.orgs.Length > 1)
            {
                AppConstants.LogVerbose("Select alias.");

                SupervisorDialog.Create(responseData.orgs, delegate (SupervisorOrg org)
                {
                    UserProfile.currentUser.SetOrgID(org.id);

                    Debug.Log("USER ID LOGIN: " + UserProfile.currentUser.userID);
                    Debug.Log("ORG ID LOGIN: " + UserProfile.currentUser.orgID);
                    AppConstants.LogVerbose("Loading main menu...");
                    SceneManager.LoadScene("MainMenu");
                });
            }
            // No orgs associated with this account
            else if (responseData.orgs.Length < 1)
            {
                Debug.LogError("No OrgIDs found.");

                OnLoginFailed();
            }
            else
            {
                UserProfile.currentUser.SetOrgID(responseData.orgs[0].id);
                AppConstants.LogVerbose($"Org set to '{responseData.orgs[0].name}'.");
                Debug.Log("USER ID LOGIN: " + UserProfile.currentUser.userID);
                Debug.Log("ORG ID LOGIN: " + UserProfile.currentUser.orgID);
                AppConstants.LogVerbose("Loading main menu...");
                SceneManager.LoadScene("MainMenu");
            }
        }
    }
}
