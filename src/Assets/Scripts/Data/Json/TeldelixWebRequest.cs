/*
 * Wraps one web call: a GET without a body, or a POST of JSON. SendWebRequest is a coroutine that
 * can show a cancellable waiting dialog, then sorts the outcome into network or HTTP errors,
 * parses the reply into T, and logs the user out on the session-invalid code. ShowError turns that
 * state into a dialog, offering Retry for transport failures. The same object can be sent again,
 * and each send builds a fresh request from the stored JSON.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Data.User;
using UserInterface.Dialogs;

namespace Data.Json
{
    public class TeldelixWebRequest<T> where T : JsonResponse, new()
    {
        /// <summary>
        /// shouldShowError treats only err_numb 1 as success.
        /// </summary>
        private const int SessionInvalidErrorCode = 2;

        private readonly string m_Url;
        private readonly string m_Json;
        private bool m_WasSent;
        private bool m_WasCancelled;
        private bool m_DidLogOut;

        public bool canUserRetry = true;
        public bool ignoreFatalErrors;
        public bool showWaitingIndicator = true;
        /// <summary>
        /// When set, Retry calls this instead of resending directly.
        /// </summary>
        internal Action onRetryCB;

        public UnityWebRequest request { get; private set; }
        public T response { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public bool isError { get { return isNetworkError || isHttpError; } }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        internal bool didLogOut { get { return m_DidLogOut; } }
        /// <summary>
        /// An empty reply yields a default T whose err_numb is 0, so it counts as an error and
        /// shows "Error code 0".
        /// </summary>
        internal bool shouldShowError { get { return !m_WasCancelled && !m_DidLogOut && (isError || response.error.err_numb != 1); } }

        public TeldelixWebRequest(string url, JsonRequest body = null)
        {
            m_Url = url;
            // Serialized once: serializing an entity hands over its changed snapshots, so a resend must reuse this text.
            m_Json = body?.ToJson();
            request = CreateRequest();
        }

        private UnityWebRequest CreateRequest()
        {
            UnityWebRequest webRequest;
            if (m_Json == null)
            {
                webRequest = UnityWebRequest.Get(m_Url);
            }
            else
            {
                // Put sends the bytes as given, and the method is then switched to POST.
                webRequest = UnityWebRequest.Put(m_Url, Encoding.UTF8.GetBytes(m_Json));
                webRequest.method = UnityWebRequest.kHttpVerbPOST;
                webRequest.SetRequestHeader("Content-Type", "application/json");
            }
            return webRequest;
        }

        public IEnumerator SendWebRequest()
        {
            // A UnityWebRequest runs once and is disposed below, so a resend needs a new one.
            if (m_WasSent)
            {
                request = CreateRequest();
            }
            m_WasSent = true;
            m_WasCancelled = false;
            m_DidLogOut = false;

            // The local copy keeps the abort handler on this attempt's request even after the
            // property is replaced.
            UnityWebRequest webRequest = request;
            WaitingDialog waitingDialog = null;
            if (showWaitingIndicator)
            {
                waitingDialog = WaitingDialog.Create(() =>
                {
                    m_WasCancelled = true;
                    webRequest.Abort();
                });
            }
            if (AppConstants.verboseWebRequestLogging)
            {
                Debug.Log("Web request " + m_Url + "\n" + m_Json);
            }

            UnityWebRequestAsyncOperation operation = webRequest.SendWebRequest();
            // Checks once per frame. A cancel ends the wait without waiting for the abort to
            // finish.
            while (!operation.isDone && !m_WasCancelled)
            {
                yield return null;
            }

            if (waitingDialog != null)
            {
                UnityEngine.Object.Destroy(waitingDialog.gameObject);
            }
            // A cancel counts as a network error, so ShowError offers Retry.
            isNetworkError = m_WasCancelled || webRequest.result == UnityWebRequest.Result.ConnectionError;
            // The two error flags never are both true.
            isHttpError = !isNetworkError && webRequest.result == UnityWebRequest.Result.ProtocolError;
            error = m_WasCancelled ? "Request aborted" : webRequest.error;
            responseCode = webRequest.responseCode;
            // The reply text is read before Dispose releases the download handler.
            string reply = m_WasCancelled ? null : webRequest.downloadHandler?.text;
            webRequest.Dispose();
            if (AppConstants.verboseWebRequestLogging)
            {
                Debug.Log("Web response " + m_Url + " (" + responseCode + ")\n" + reply);
            }
            response = ReadReply(reply);

            // Logout runs only after a delivered reply. Replies from login.php are excluded, so a
            // login attempt answered with code 2 does not run it.
            if (!isError && !ignoreFatalErrors && response.error.err_numb == SessionInvalidErrorCode && !m_Url.EndsWith("login.php"))
            {
                m_DidLogOut = true;
                LogOut();
            }
        }

        private T ReadReply(string json)
        {
            // On a transport error, an empty reply, unreadable JSON or a missing error block, a
            // default T is returned. Callers can therefore read response.error without null
            // checks.
            if (!isError && !string.IsNullOrEmpty(json))
            {
                try
                {
                    T parsed = JsonUtility.FromJson<T>(json);
                    if (parsed != null && parsed.error != null)
                    {
                        return parsed;
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogWarning("Unreadable reply from " + m_Url + ": " + exception.Message);
                }
            }
            return new T();
        }

        public void SendWebRequestNoWait()
        {
            // The send runs on the shared coroutine behaviour, and an error dialog follows when
            // one is due.
            Utility.CoroutineBehaviour.instance.StartCoroutine(SendAndReportError());
        }

        private IEnumerator SendAndReportError()
        {
            yield return SendWebRequest();
            if (shouldShowError)
            {
                ShowError();
            }
        }

        public void ShowError()
        {
            string text;
            // Message priority: connection failure, then HTTP status, then the server's
            // description, then its bare code.
            if (isNetworkError)
            {
                text = "Failed to connect, please try again.\n\nDetails: " + error;
            }
            else if (isHttpError)
            {
                text = "HTTP Error: " + responseCode;
            }
            else if (!string.IsNullOrEmpty(response.error.err_desc))
            {
                text = response.error.err_desc;
            }
            else
            {
                text = "Error code " + response.error.err_numb;
            }

            // Retry is offered only for transport errors; server-side errors get a plain dialog.
            if (canUserRetry && isError)
            {
                ConfirmDialog.Create(AppConstants.errorPrefix + text, "Retry", OnConfirm_Retry);
            }
            else
            {
                InfoDialog.Create(AppConstants.errorPrefix + text);
            }
        }

        private void OnConfirm_Retry(bool didConfirm)
        {
            // Dismissing does nothing, so a queued request stays at the head until the next Flush.
            if (!didConfirm)
            {
                return;
            }
            if (onRetryCB != null)
            {
                onRetryCB();
            }
            else
            {
                SendWebRequestNoWait();
            }
        }

        public void LogOut()
        {
            // The order is: end the session, delete saved credentials, show the message, then load
            // the Login scene.
            UserProfile.currentUser.LogOut();
            UserProfile.DeleteSavedLoginCredentials();
            // Kept across the scene change, or loading the login scene would take the message with it.
            InfoDialog dialog = InfoDialog.Create(AppConstants.errorPrefix + "Your session has ended. Please log in again.");
            UnityEngine.Object.DontDestroyOnLoad(dialog.gameObject);
            SceneManager.LoadScene("Login");
        }
    }
}
