/*
 * Checks the main menu after login: which tab buttons and panels are placed in the two columns,
 * and how opening and closing a tab slides its panel, shifts the buttons and dims their colours.
 * It also checks the quit routes. Each route logs out on the server, and the test confirms this by
 * posting the old token straight to the server. A supervisor's Quit button returns to the
 * organisation choice instead. Some tests reach private arrays through reflection or Engine.Set to
 * build unusual scenes.
 */
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Data.User;
using Scenes;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Tab;
using Xunit;

namespace Teldelix.Tests
{
    public class MainMenuTests
    {
        /// <summary>
        /// Rect and ButtonColor rely on the naming scheme where a tab's panel is "&lt;tab&gt;Tab"
        /// and its button is "btn&lt;tab&gt;".
        /// </summary>
        private static RectTransform Rect(string name)
        {
            return GameObject.Find(name).GetComponent<RectTransform>();
        }

        private static Color ButtonColor(string tab)
        {
            return GameObject.Find("btn" + tab).GetComponent<Image>().color;
        }

        /// <summary>
        /// The name is quoted so that a name with spaces, such as an organisation, reaches the
        /// click command as one argument.
        /// </summary>
        private static void WaitAndClick(TestWorld world, string name)
        {
            world.WaitUntil(() => GameObject.Find(name) != null);
            world.Run("click \"" + name + "\"");
        }

        [Fact]
        public void OnlyPermittedTabsAreLaidOutInTheirColumns()
        {
            using (TestWorld world = new TestWorld())
            {
                // crew: Facilities, Fleet, Aircraft, Reports and Help; three aliases and unread messages
                world.Start();
                world.Run("set UserName crew", "set Password secret", "click Login");
                WaitAndClick(world, "Sam");
                WaitAndClick(world, "btnOK");
                world.WaitUntil(() => TestWorld.Find<MainMenuController>() != null);

                string[] laidOut = { "Facilities", "Fleet", "Aircraft", "Reports", "Help" };
                // The first three tabs fill the left column and the last two the right, and each
                // column steps down from 240 in steps of 120.
                float[] heights = { 240, 120, 0, 240, 120 };
                for (int i = 0; i < laidOut.Length; i++)
                {
                    bool left = i < 3;
                    RectTransform button = Rect("btn" + laidOut[i]);
                    RectTransform panel = Rect(laidOut[i] + "Tab");
                    Assert.Equal(new Vector2(0, heights[i]), button.anchoredPosition);
                    // Left-column buttons anchor to their right edge and are turned 180 degrees,
                    // while right-column buttons anchor at their left edge and are not rotated.
                    Assert.Equal(new Vector2(left ? 1 : 0, 0.5f), button.anchorMin);
                    Assert.Equal(left ? 180f : 0f, button.localEulerAngles.z, 3);
                    Assert.Equal(new Vector2(left ? 0 : 1, 0.5f), panel.pivot);
                    // Each panel sits 64 units beyond its anchor, on the side of its column.
                    Assert.Equal(new Vector2(left ? -64 : 64, 0), panel.anchoredPosition);
                }
                // Tabs without permission keep a centred pivot and anchor, so the layout leaves
                // them untouched.
                foreach (string hidden in new[] { "Obstacles", "Utilities", "Options", "Admin", "Reserved2" })
                {
                    Assert.Equal(new Vector2(0.5f, 0.5f), Rect(hidden + "Tab").pivot);
                    Assert.Equal(new Vector2(0.5f, 0.5f), Rect("btn" + hidden).anchorMin);
                }

                // A scene with an eleventh tab button: laying the tabs out throws
                string logged = null;
                // The failure is read from the Unity log, so only the last message received is
                // kept.
                Application.LogCallback onLog = (condition, stackTrace, type) => logged = condition;
                Application.logMessageReceived += onLog;
                try
                {
                    Engine.Create<MainMenuController>("ElevenTabs", null, menu =>
                    {
                        // Only index 10 is filled, one past the slots the layout accepts.
                        Button[] buttons = new Button[11];
                        buttons[10] = Engine.AddChild<Button>(menu.gameObject, "btnEleventh");
                        Engine.Set(menu, "m_TabButtons", buttons);
                    });
                }
                finally
                {
                    // Unsubscribing in finally keeps the handler from catching log messages in
                    // later code even if Create throws.
                    Application.logMessageReceived -= onLog;
                }
                Assert.StartsWith("IndexOutOfRangeException: Invalid index for parameter 'tabIndex': 10", logged);
            }
        }

        [Fact]
        public void TabsOpenCloseFogAndMove()
        {
            using (TestWorld world = new TestWorld())
            {
                world.LogIn();
                TabController fleet = GameObject.Find("FleetTab").GetComponent<TabController>();
                TabController reports = GameObject.Find("ReportsTab").GetComponent<TabController>();

                world.Run("click btnFleet");
                Assert.True(fleet.isOpen);
                // The open tab's panel slides out to x = 1986.
                world.WaitUntil(() => Rect("FleetTab").anchoredPosition == new Vector2(1986, 0));
                // Buttons below Fleet in its column move down (Aircraft from 0 to -50), while
                // Facilities, above it, stays at 240.
                Assert.Equal(new Vector2(0, -50), Rect("btnAircraft").anchoredPosition);
                Assert.Equal(new Vector2(0, -290), Rect("btnUtilities").anchoredPosition);
                Assert.Equal(new Vector2(0, 240), Rect("btnFacilities").anchoredPosition);
                // The other buttons are dimmed to alpha 0.5, and the open tab's button takes that
                // tab's own colour.
                Assert.Equal(0.5f, ButtonColor("Facilities").a);
                Assert.Equal(0.5f, ButtonColor("Help").a);
                Assert.Equal(fleet.m_tabButtonColor, ButtonColor("Fleet"));

                // Opening another tab closes the open one and moves its buttons back
                world.Run("click btnReports");
                Assert.False(fleet.isOpen);
                Assert.True(reports.isOpen);
                // Fleet's column returns to its places, and Options in the other column drops from
                // 120 to 70 under the open Reports tab.
                Assert.Equal(new Vector2(0, 0), Rect("btnAircraft").anchoredPosition);
                Assert.Equal(new Vector2(0, 70), Rect("btnOptions").anchoredPosition);
                Assert.Equal(0.5f, ButtonColor("Fleet").a);
                // The right-column panel slides the other way, to -1986, while Fleet's panel
                // returns to its resting -64.
                world.WaitUntil(() => Rect("ReportsTab").anchoredPosition == new Vector2(-1986, 0) && Rect("FleetTab").anchoredPosition == new Vector2(-64, 0));

                // Clicking the open tab closes it and restores every colour
                world.Run("click btnReports");
                Assert.False(reports.isOpen);
                Assert.Equal(new Vector2(0, 120), Rect("btnOptions").anchoredPosition);
                foreach (string tab in new[] { "Facilities", "Fleet", "Reports", "Help" })
                {
                    Assert.Equal(reports.m_tabButtonColor, ButtonColor(tab));
                }
                world.WaitUntil(() => Rect("ReportsTab").anchoredPosition == new Vector2(64, 0));

                // A scene may leave a tab's slot empty: the other buttons still take their colours
                FieldInfo tabsField = typeof(MainMenuController).GetField("m_Tabs", BindingFlags.Instance | BindingFlags.NonPublic);
                ((TabController[])tabsField.GetValue(TestWorld.Find<MainMenuController>()))[8] = null;
                // Two clicks open and close Fleet, and Help still gets its colour, so the empty
                // slot is skipped rather than stopping the loop.
                world.Run("click btnFleet", "click btnFleet");
                Assert.Equal(fleet.m_tabButtonColor, ButtonColor("Help"));
            }
        }

        /// <summary>
        /// There are three ways to quit, and only the "quit" command keeps the saved credentials.
        /// </summary>
        [Theory]
        [InlineData("click Quit", false)]
        [InlineData("key LeftControl+Q", false)]
        [InlineData("quit", true)]
        public void QuittingLogsOutOnTheServerFirst(string command, bool credentialsKept)
        {
            using (TestWorld world = new TestWorld())
            {
                AppConstants.rememberLoginCredentials = true;
                world.LogIn();
                // The token is read before quitting so that it can be tried against the server
                // afterwards.
                string token = UserProfile.currentUser.sessionToken;
                Assert.True(UserProfile.GetSavedLoginCredentials(out _, out _, out _));

                world.Run(command);
                // Each route ends with the engine stopped, which is awaited because the server
                // logout comes first.
                world.WaitUntil(() => !Engine.isRunning);

                Assert.False(UserProfile.currentUser.isLoggedIn);
                Assert.Equal(credentialsKept, UserProfile.GetSavedLoginCredentials(out _, out _, out _));
                // A raw POST with the old token proves the server session ended; the test expects
                // "err_numb":2 in the reply.
                using (HttpClient client = new HttpClient())
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, world.server.url + "api/getProfile.php");
                    request.Content = new StringContent("{\"userID\":1,\"sessionToken\":\"" + token + "\"}", Encoding.UTF8, "application/json");
                    string reply = new StreamReader(client.Send(request).Content.ReadAsStream()).ReadToEnd();
                    Assert.Contains("\"err_numb\":2", reply);
                }
            }
        }

        [Fact]
        public void SupervisorChoosesAnotherOrgOrExits()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Start();
                world.Run("set UserName super", "set Password secret", "click Login");
                WaitAndClick(world, "Southfield Jet Center");
                world.WaitUntil(() => TestWorld.Find<MainMenuController>() != null);
                Assert.Equal(2u, UserProfile.currentUser.orgID);
                // For a supervisor the Quit button is relabelled and leads back to the
                // organisation choice.
                Assert.Equal("Choose Org", GameObject.Find("Quit").GetComponentInChildren<Text>().text);
                string token = UserProfile.currentUser.sessionToken;

                // Back to Login, which logs in again with the kept name and password and offers the organisations
                world.Run("click Quit");
                world.WaitUntil(() => TestWorld.Find<SupervisorDialog>() != null);
                Assert.True(Engine.isRunning);
                Assert.NotNull(TestWorld.Find<LoginController>());
                Assert.True(UserProfile.currentUser.isLoggedIn);
                // A new token shows that a fresh login happened with the kept name and password.
                Assert.NotEqual(token, UserProfile.currentUser.sessionToken);
                Assert.Equal("super", PlayerPrefs.GetString("UserName"));
                // The name is stored in PlayerPrefs, but the password is not.
                Assert.False(PlayerPrefs.HasKey("Password"));

                // Exiting from the organisation dialog stops the engine and removes both keys.
                world.Run("click btnExit");
                Assert.False(Engine.isRunning);
                Assert.False(PlayerPrefs.HasKey("UserName") || PlayerPrefs.HasKey("Password"));
            }
        }
    }
}
