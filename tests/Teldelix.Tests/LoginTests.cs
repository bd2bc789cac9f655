/*
 * Drives the login scene end to end through TestWorld. Each test calls world.Start to raise the
 * form, fills and submits it with world.Run commands, and waits for a dialog or the main menu. It
 * then checks UserProfile.currentUser, the pre-filled form fields and the JSON records held by
 * world.server. The environment variable TELDELIX_WEB_HOST is shared process state. Several tests
 * point it at an unreachable port to force a connection failure, and only some set it back to
 * world.server.url.
 */
using System;
using System.IO;
using System.Linq;
using Data.User;
using Newtonsoft.Json.Linq;
using Scenes;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using Xunit;

namespace Teldelix.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// This is a property, not a stored field, so each read returns whichever profile is
        /// current at that moment, including after a later login.
        /// </summary>
        private static UserProfile user => UserProfile.currentUser;

        /// <summary>
        /// GameObject.Find returns null when no active object has that name, so a missing field
        /// surfaces here as a NullReferenceException rather than as a failed assert.
        /// </summary>
        private static InputField Input(string name) => GameObject.Find(name).GetComponent<InputField>();

        private static bool InMainMenu() => TestWorld.Find<MainMenuController>() != null;

        /// <summary>
        /// Submits the form with the fixed password "secret" and returns without waiting, so each
        /// caller waits for the dialog it expects next.
        /// </summary>
        private static void StartLogin(TestWorld world, string name)
        {
            world.Start();
            world.Run("set UserName " + name, "set Password secret", "click Login");
        }

        [Fact]
        public void LogInDownloadsImagesOnceRemembersTheNameAndUsesTheDevelopmentHost()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Start();
                // RememberUserName is switched on so that the Start at 47 pre-fills the field,
                // which is checked at 48.
                world.Run("set UserName pilot", "set Password secret", "set RememberUserName on", "click Login");
                // The ProgressDialog has to appear before the menu, which shows that the first
                // login downloads with visible progress.
                world.WaitUntil(() => TestWorld.Find<ProgressDialog>() != null);
                world.WaitUntil(InMainMenu);
                Assert.Equal("Pat", user.alias);
                Assert.True(user.HasTabAccess(TabPermission.Facilities));
                Assert.NotEmpty(user.userFacilities);
                string image = Path.Combine(world.dataPath, "obstacles", "tug.png");
                Assert.True(File.Exists(Path.Combine(world.dataPath, "obstacles", "dimensions", "fueltruck.png")));
                // Overwriting tug.png with one byte marks the cached file, and the check at 51
                // finds that byte still there after the second login.
                File.WriteAllBytes(image, new byte[] { 1 });

                // A `_name_` logs in against the development host; the cached images are not fetched again
                Environment.SetEnvironmentVariable("TELDELIX_WEB_HOST", "http://localhost:1/");
                // The host was just set to port 1, where nothing listens, so this login can only
                // reach the main menu if a name wrapped in underscores does not use that host.
                world.Start();
                Assert.Equal("pilot", Input("UserName").text);
                world.Run("set UserName _pilot_", "set Password secret", "click Login");
                world.WaitUntil(InMainMenu);
                Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(image));

                // A profile that arrives after logging out is not taken
                user.GetProfile(Utility.CoroutineBehaviour.instance, null, UserProfile.DataType.Essential);
                user.LogOut();
                world.WaitUntil(() => TestWorld.Find<WaitingDialog>() == null);
                Assert.Empty(user.userFacilities);

                world.Start();
                // The name is remembered exactly as typed, underscores included.
                Assert.Equal("_pilot_", Input("UserName").text);
                // Turning the toggle off forgets the stored name, so the next Start shows an empty
                // field.
                world.Run("set RememberUserName off");
                world.Start();
                Assert.Equal("", Input("UserName").text);
            }
        }

        [Fact]
        public void FailuresShowTheirMessageRecordTheAttemptAndBringTheEmptyFormBack()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Start();
                // The controller is fetched once because the form is never restarted, so its
                // loginData builds up across all five attempts.
                LoginController login = TestWorld.Find<LoginController>();
                (string name, string password, string message, Action before)[] cases =
                {
                    ("pilot", "wrong", "Incorrect username or password", null),
                    ("locked", "secret", "This account has been locked", null),
                    ("disabled", "secret", "This account has been disabled", null),
                    ("pilot", "secret", "no longer supported", () => world.server.data["minAppVersion"] = "9.0"),
                    ("pilot", "secret", "Failed to connect", () => Environment.SetEnvironmentVariable("TELDELIX_WEB_HOST", "http://localhost:1/")),
                };
                foreach ((string name, string password, string message, Action before) in cases)
                {
                    before?.Invoke();
                    world.Run("set UserName " + name, "set Password " + password, "click Login");
                    world.WaitUntil(() => TestWorld.Find<InfoDialog>() != null);
                    // Contains matches only a fragment of the dialog text, such as "no longer
                    // supported".
                    Assert.Contains(message, TestWorld.Find<InfoDialog>().GetComponentInChildren<Text>().text);
                    // An attempt is recorded under the name that was typed, even when it fails.
                    Assert.Equal(name, login.loginData.Last().username);
                    // Joining both fields checks in one assert that the name and the password were
                    // both cleared.
                    Assert.Equal("", Input("UserName").text + Input("Password").text);
                    // Closing the dialog is needed because otherwise the next case's WaitUntil
                    // would find this stale InfoDialog at once.
                    world.Run("click btnOK");
                }
                // There is exactly one record per attempt, with none added by the retries or the
                // dialogs.
                Assert.Equal(cases.Length, login.loginData.Count);
                Assert.False(InMainMenu());
            }
        }

        [Fact]
        public void SavedSessionLogsInWithTheTokenUntilTheServerRefusesIt()
        {
            using (TestWorld world = new TestWorld())
            {
                // With this flag set, LogIn stores a session token that GetSavedLoginCredentials
                // can read back.
                AppConstants.rememberLoginCredentials = true;
                world.Start();
                world.LogIn();
                Assert.True(UserProfile.GetSavedLoginCredentials(out _, out string firstToken, out _));

                // The next start logs in with the token, without the form
                world.Start();
                Assert.Null(GameObject.Find("LoginForm"));
                world.WaitUntil(InMainMenu);
                UserProfile.GetSavedLoginCredentials(out _, out string token, out _);
                // A token login replaces the saved token with a new one.
                Assert.NotEqual(firstToken, token);

                bool loggedOut = false;
                // Logging out on the server invalidates the token, but the saved copy stays on
                // disk for the next Start to try.
                user.RequestLogOut(() => loggedOut = true);
                world.WaitUntil(() => loggedOut);
                world.Start();
                // The server refuses the stale token, so an InfoDialog appears, the form comes
                // back and the saved credentials are cleared (checked at 120).
                world.WaitUntil(() => TestWorld.Find<InfoDialog>() != null);
                Assert.NotNull(GameObject.Find("LoginForm"));
                Assert.False(UserProfile.GetSavedLoginCredentials(out _, out _, out _));
            }
        }

        [Fact]
        public void AliasAndInboxMessagesAreChosenAndReadMessagesStayRead()
        {
            using (TestWorld world = new TestWorld())
            {
                // "crew" has several aliases, so the login stops at the alias dialog.
                StartLogin(world, "crew");
                world.WaitUntil(() => TestWorld.Find<UserAliasDialog>() != null);
                world.Run("click Alex");
                Assert.Equal("Alex", user.alias);
                // Clicking a message title opens its body in txtMessagePro.
                world.Run("click \"Maintenance window\"");
                Assert.Contains("maintenance on Sunday", GameObject.Find("txtMessagePro").GetComponent<TMPro.TextMeshProUGUI>().text);
                // The bracketed index picks one of several buttons that share the name btnOK.
                world.Run("click btnOK[2]");
                // message is a live JToken in the server's data, so the wait below polls until the
                // server marks it read.
                JToken message = world.server.GetUser("crew")["messages"][1];
                world.WaitUntil(() => (bool)message["read"]);
                world.Run("click btnOK");
                world.WaitUntil(InMainMenu);

                StartLogin(world, "crew");
                world.WaitUntil(() => TestWorld.Find<UserAliasDialog>() != null);
                world.Run("click Sam");
                Assert.NotNull(GameObject.Find("Welcome"));
                // The message read during the first login is no longer offered, while the unread
                // Welcome message still is.
                Assert.Null(GameObject.Find("Maintenance window"));

                // A message that denies login shows, then the form comes back
                StartLogin(world, "blocked");
                // Unity appends "(Clone)" to the name of an instantiated prefab.
                world.WaitUntil(() => GameObject.Find("UserInboxMessageDialog(Clone)") != null);
                world.Run("click btnOK");
                Assert.NotNull(GameObject.Find("LoginForm"));
            }
        }

        [Fact]
        public void DataUpdateIsConfirmedOrDeclined()
        {
            using (TestWorld world = new TestWorld())
            {
                // The organisation is held as a live JObject, so the asserts at 179 and 183 see
                // the server's own changes.
                JObject organisation = world.server.GetOrganisation(3);
                StartLogin(world, "legacy");
                world.WaitUntil(() => TestWorld.Find<ConfirmDialog>() != null);
                // Declining the update returns to the form and ends the session.
                world.Run("click btnCancel");
                Assert.NotNull(GameObject.Find("LoginForm"));
                world.WaitUntil(() => !user.isLoggedIn);

                // An update that fails brings the form back
                StartLogin(world, "legacy");
                world.WaitUntil(() => TestWorld.Find<ConfirmDialog>() != null);
                // The host becomes unreachable only after the dialog is up, so the login succeeds
                // and only the update request fails.
                Environment.SetEnvironmentVariable("TELDELIX_WEB_HOST", "http://localhost:1/");
                world.Run("click btnSubmit");
                world.WaitUntil(() => TestWorld.Find<InfoDialog>() != null);
                Assert.NotNull(GameObject.Find("LoginForm"));
                world.Run("click btnOK");
                // The host is restored so that the third attempt can reach the server again.
                Environment.SetEnvironmentVariable("TELDELIX_WEB_HOST", world.server.url);

                StartLogin(world, "legacy");
                world.WaitUntil(() => TestWorld.Find<ConfirmDialog>() != null);
                Assert.True((bool)organisation["needsConversion"]);
                PlayerCommands.Execute("click btnSubmit");
                // The ProgressDialog is checked straight after the submit, before any wait.
                Assert.NotNull(TestWorld.Find<ProgressDialog>());
                world.WaitUntil(InMainMenu);
                // A successful conversion clears the server's needsConversion flag.
                Assert.False((bool)organisation["needsConversion"]);
            }
        }

        [Fact]
        public void SupervisorChoosesAnOrganisationOrGoesStraightToItsOnlyOne()
        {
            using (TestWorld world = new TestWorld())
            {
                StartLogin(world, "super");
                world.WaitUntil(() => TestWorld.Find<SupervisorDialog>() != null);
                world.Run("click \"Southfield Jet Center\"");
                // Both conditions are awaited because the menu can appear before the chosen
                // organisation's facilities arrive.
                world.WaitUntil(() => InMainMenu() && user.userFacilities.Count == 1);
                Assert.Equal(2u, user.orgID);
                Assert.True(user.isSupervisor);
                Assert.Equal("B", user.userFacilities[0].nameB);

                // new JArray(1) makes an array holding just the id 1, so the supervisor has a
                // single organisation and skips the choice dialog.
                world.server.GetUser("super")["orgs"] = new JArray(1);
                StartLogin(world, "super");
                world.WaitUntil(() => InMainMenu() && user.userFacilities.Count == 2);
                Assert.Equal(1u, user.orgID);
                Assert.Null(TestWorld.Find<SupervisorDialog>());
            }
        }
    }
}
