/*
 * Tests the web request layer against real local HTTP endpoints. `Replies` serves scripted bodies
 * or HTTP 500 and records each path it was asked for. `Send` runs a request as a coroutine and
 * pumps the test world until it finishes. The tests cover how network failures, HTTP failures and
 * unreadable replies are classed and shown, logout on an ended session, retry through the confirm
 * dialog, and the order of `RequestQueue`. Several tests touch process-wide state: the
 * `TELDELIX_WEB_HOST` variable, `UserProfile.currentUser` and the static `RequestQueue`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Data.Json;
using Data.User;
using Scenes;
using UnityEngine.UI;
using UserInterface.Dialogs;
using Xunit;

namespace Teldelix.Tests
{
    public class WebLayerTests
    {
        /// <summary>
        /// Code 1 is the reply the tests treat as success. An unreadable body leaves code 0, and an
        /// ended session gives code 2.
        /// </summary>
        private const string Success = "{\"error\":{\"err_numb\":1}}";

        // A tiny server: reply(path, how many times that path was asked) gives the body, or null for HTTP 500
        private sealed class Replies : IDisposable
        {
            private readonly HttpListener m_Listener = new HttpListener();
            public readonly List<string> paths = new List<string>();
            public readonly string url;

            public Replies(Func<string, int, string> reply)
            {
                // Binding to port 0 makes the OS choose a free port. The probe is stopped so that
                // the `HttpListener` can take the same port.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                m_Listener.Prefixes.Add(url);
                m_Listener.Start();
                // The background loop answers one request at a time until the listener is closed.
                Task.Run(async () =>
                {
                    while (m_Listener.IsListening)
                    {
                        HttpListenerContext context = await m_Listener.GetContextAsync();
                        string path = context.Request.Url.AbsolutePath.TrimStart('/');
                        // The count is taken under the lock because the test thread reads `paths`
                        // while the loop adds to it. It includes the current request, so the first
                        // ask for a path gets 1.
                        int count;
                        lock (paths)
                        {
                            paths.Add(path);
                            count = paths.Count(asked => asked == path);
                        }
                        string body = reply(path, count);
                        // A null body becomes status 500 with a plain-text body.
                        context.Response.StatusCode = body == null ? 500 : 200;
                        byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Internal error");
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                m_Listener.Close();
            }
        }

        /// <summary>
        /// Retry is turned off so that a failure returns at once instead of opening a confirm
        /// dialog. A missing body becomes an empty `JsonRequest`.
        /// </summary>
        private static TeldelixWebRequest<JsonResponse> Send(TestWorld world, string url, JsonRequest body = null, bool ignoreFatalErrors = false)
        {
            TeldelixWebRequest<JsonResponse> request = new TeldelixWebRequest<JsonResponse>(url, body ?? new JsonRequest());
            request.canUserRetry = false;
            request.ignoreFatalErrors = ignoreFatalErrors;
            bool done = false;
            IEnumerator Run()
            {
                yield return request.SendWebRequest();
                done = true;
            }
            Utility.CoroutineBehaviour.instance.StartCoroutine(Run());
            // The coroutine only advances while the world runs, so this blocks until the request
            // has finished.
            world.WaitUntil(() => done);
            return request;
        }

        private static string Message<T>() where T : UnityEngine.Component
        {
            // Returns the text of the first `Text` under the found component, which is the
            // dialog's message.
            return TestWorld.Find<T>().GetComponentInChildren<Text>().text;
        }

        [Fact]
        public void NetworkHttpAndUnreadableRepliesAreErrors()
        {
            using (TestWorld world = new TestWorld())
            using (Replies replies = new Replies((path, count) => path == "500" ? null : "not json"))
            {
                // Nothing listens on port 1, so the connection is refused and the request counts
                // as a network error rather than an HTTP error.
                TeldelixWebRequest<JsonResponse> request = Send(world, "http://localhost:1/api/x.php");
                Assert.True(request.isNetworkError);
                request.ShowError();
                Assert.Contains("Failed to connect", Message<InfoDialog>());
                world.Run("click btnOK");

                request = Send(world, replies.url + "500");
                Assert.True(request.isHttpError && !request.isNetworkError);
                Assert.Equal(500, request.responseCode);
                request.ShowError();
                Assert.Contains("HTTP Error: 500", Message<InfoDialog>());
                world.Run("click btnOK");

                request = Send(world, replies.url + "text");
                // "not json" is not an error at all: the response is left with its default code 0.
                Assert.False(request.isError);
                Assert.Equal(0, request.response.error.err_numb);

                // The login takes code 0 as a failed attempt
                Environment.SetEnvironmentVariable("TELDELIX_WEB_HOST", replies.url);
                // The world starts after the variable is set, so the login goes to this server and
                // gets "not json" back.
                world.Start();
                world.Run("set UserName pilot", "set Password secret", "click Login");
                world.WaitUntil(() => TestWorld.Find<InfoDialog>() != null);
                Assert.Contains("JSON Code: 0", Message<InfoDialog>());
                Assert.Single(TestWorld.Find<LoginController>().loginData);
            }
        }

        [Fact]
        public void AnEndedSessionLogsOutUnlessFatalErrorsAreIgnored()
        {
            using (TestWorld world = new TestWorld())
            {
                world.LogIn();
                JsonRequest stale = new JsonRequest();
                stale.sessionToken = "ended";
                string url = world.server.url + "api/getProfile.php";

                // With fatal errors ignored, code 2 comes back in the response, but the user stays
                // logged in at the main menu.
                TeldelixWebRequest<JsonResponse> request = Send(world, url, stale, true);
                Assert.Equal(2, request.response.error.err_numb);
                Assert.True(UserProfile.currentUser.isLoggedIn);
                Assert.NotNull(TestWorld.Find<MainMenuController>());

                // The same ended-session reply without the flag logs the user out and returns to
                // the login screen with a message.
                Send(world, url, stale);
                Assert.False(UserProfile.currentUser.isLoggedIn);
                world.WaitUntil(() => TestWorld.Find<LoginController>() != null);
                Assert.Contains("session has ended", Message<InfoDialog>());
            }
        }

        [Fact]
        public void AFailedRequestIsSentAgainOnRetry()
        {
            using (TestWorld world = new TestWorld())
            using (Replies replies = new Replies((path, count) => count == 1 ? null : Success))
            {
                // `canUserRetry` keeps its default here, so the first 500 opens a confirm dialog
                // instead of ending the request.
                TeldelixWebRequest<JsonResponse> request = new TeldelixWebRequest<JsonResponse>(replies.url + "retry", new JsonRequest());
                request.SendWebRequestNoWait();
                world.WaitUntil(() => TestWorld.Find<ConfirmDialog>() != null);
                Assert.Contains("HTTP Error: 500", Message<ConfirmDialog>());
                // Submitting resends the request. The second ask gets `Success`, so the server
                // sees exactly two requests and the dialog closes.
                world.Run("click btnSubmit");
                world.WaitUntil(() => request.response.error.err_numb == 1);
                Assert.Equal(2, replies.paths.Count);
                Assert.Null(TestWorld.Find<ConfirmDialog>());
            }
        }

        [Fact]
        public void RequestQueueSendsInOrderAndKeepsAFailedRequestFirstUntilFlushed()
        {
            using (TestWorld world = new TestWorld())
            using (Replies replies = new Replies((path, count) => path == "a" && count == 1 ? null : Success))
            {
                foreach (string path in new[] { "a", "b", "c" })
                {
                    RequestQueue.AddRequest(new TeldelixWebRequest<JsonResponse>(replies.url + path, new JsonRequest()));
                }
                world.WaitUntil(() => TestWorld.Find<ConfirmDialog>() != null);
                // The short wait gives the queue time to send "b" or "c" if it would, which shows
                // they are held back while "a" waits at the dialog.
                world.Run("wait 0.2");
                Assert.Equal(new[] { "a" }, replies.paths);
                Assert.False(RequestQueue.IsEmpty());

                // Flushing resends "a" first and then sends "b" and "c", in the order they were
                // added.
                RequestQueue.Flush();
                world.WaitUntil(RequestQueue.IsEmpty);
                Assert.Equal(new[] { "a", "a", "b", "c" }, replies.paths);
            }
        }
    }
}
