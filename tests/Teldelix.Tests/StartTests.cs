/*
 * Starts the Player from its Splash scene inside a TestWorld and checks its start-up behaviour:
 * the asset cache and frame rate, the optional splash animation, the crash log, the debug console
 * and its commands, and the text dump of the scene. StartApp loads Splash and steps the engine
 * until a LoginController appears, and most tests begin from that point. Text and Rows read label
 * text and console row text from the live scene. One test instead launches the built Player in a
 * separate dotnet process with -uninstall and checks the data folder it leaves behind.
 * BuildConfig.current and the verbose flags are shared beyond a single world, so the tests that
 * change them put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Data.Config;
using MelnoZo.Console;
using Scenes;
using Scenes.Splash;
using Systems;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UserInterface;
using Xunit;
using Debug = UnityEngine.Debug;

namespace Teldelix.Tests
{
    public class StartTests
    {
        private static void StartApp(TestWorld world)
        {
            world.LoadScene("Splash");
            // Uses TestWorld's default 20-second limit and throws TimeoutException if the login
            // screen never appears.
            world.WaitUntil(() => TestWorld.Find<LoginController>() != null);
        }

        /// <summary>
        /// GameObject.Find returns null when no active object has the name, so a missing label
        /// fails with NullReferenceException.
        /// </summary>
        private static string Text(string path) => GameObject.Find(path).GetComponent<Text>().text;

        /// <summary>
        /// Reads every active LogRowView under the first active DebugConsole, in hierarchy order,
        /// and returns each row's text with its colour markup.
        /// </summary>
        private static List<string> Rows() => TestWorld.Find<DebugConsole>().GetComponentsInChildren<LogRowView>().Select(row => row.GetComponentInChildren<TextMeshProUGUI>().text).ToList();

        [Fact]
        public void SplashLoadsTheCacheAndGoesOnToLoginWithTheBackground()
        {
            using (TestWorld world = new TestWorld())
            {
                // The file content is never checked here. The cache list says start.png is at
                // version 7, and after start-up the cache must report that pair, so the cache list
                // is read from the TELDELIX_DATA folder that the world set.
                File.WriteAllText(Path.Combine(world.dataPath, "start.png"), "png");
                File.WriteAllText(Path.Combine(world.dataPath, "cache_versions.txt"), "{\"cachedAssets\":[{\"path\":\"start.png\",\"version\":7}]}");
                // Setting the rate to -1 first means the 60 checked afterwards must come from
                // start-up.
                Application.targetFrameRate = -1;

                StartApp(world);

                Assert.True(AssetCache.IsAssetCached("start.png", 7));
                Assert.Equal(60, Application.targetFrameRate);
                Assert.Equal(Application.version + " Release", Text("txtVersion"));
                Assert.Equal("© Teldelix", Text("txtCopyright"));
            }
        }

        [Fact]
        public void EnabledSplashWaitsForItsAnimationOrWarnsWithoutPrefab()
        {
            // BuildConfig.current outlives each world, so the flag and prefab are saved here and
            // restored in finally.
            BuildConfig config = BuildConfig.current;
            GameObject prefab = config.splashScreenPrefab;
            List<string> warnings = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) => { if (type == LogType.Warning) warnings.Add(condition); };
            Application.logMessageReceived += onLog;
            try
            {
                config.splashScreenEnabled = true;
                using (TestWorld world = new TestWorld())
                {
                    world.LoadScene("Splash");
                    // After 0.3 s the splash object exists and login has not appeared, which shows
                    // the scene is waiting. The call command then fires OnAnimationComplete by
                    // hand.
                    Engine.Run(0.3f);
                    Assert.NotNull(TestWorld.Find<SplashEventForwarding>());
                    Assert.Null(TestWorld.Find<LoginController>());
                    world.Run("call SplashEventForwarding.OnAnimationComplete");
                    world.WaitUntil(() => TestWorld.Find<LoginController>() != null);
                }

                config.splashScreenPrefab = null;
                using (TestWorld world = new TestWorld())
                {
                    StartApp(world);
                    // The warnings list spans both worlds. The single entry therefore means the
                    // first run logged no warning, and with no prefab the app warns once and still
                    // reaches login.
                    Assert.Equal(new[] { "Splash screen is enabled, but no prefab was found." }, warnings);
                }
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                config.splashScreenEnabled = false;
                config.splashScreenPrefab = prefab;
            }
        }

        [Fact]
        public void LoggedExceptionsGoToTheCrashLogAndASecondBackgroundThrows()
        {
            using (TestWorld world = new TestWorld())
            {
                StartApp(world);
                // This ordinary log is written just before the failing creation and must not reach
                // the crash log, which is expected to hold only exception entries.
                Debug.Log("not a crash");
                // StartApp's scenes already contain a BackgroundController, so this second one
                // makes Awake throw. The crash log is read immediately afterwards, so the entry is
                // expected to be written during this call.
                Engine.Create<BackgroundController>("SecondBackground");

                string log = File.ReadAllText(Path.Combine(world.dataPath, "crash_log.txt"));
                Assert.Contains("Exception: There is more than one BackgroundController on the scene!", log);
                Assert.Contains("BackgroundController.Awake", log);
                Assert.DoesNotContain("not a crash", log);
            }
        }

        [Fact]
        public void UninstallClearsTheCacheAndPrefsThenQuits()
        {
            // The Player runs as a separate process, so the test makes its own data folder instead
            // of using a TestWorld.
            string dataPath = Path.Combine(Path.GetTempPath(), "teldelix-uninstall-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dataPath, "models"));
            File.WriteAllText(Path.Combine(dataPath, "models", "c172.png"), "png");
            File.WriteAllText(Path.Combine(dataPath, "cache_versions.txt"), "{\"cachedAssets\":[{\"path\":\"models/c172.png\",\"version\":1}]}");
            File.WriteAllText(Path.Combine(dataPath, "prefs.json"), "{\"LoginCredentials_UserName\":\"pilot\"}");
            // Reuses the dotnet host running the tests when there is one; otherwise it uses dotnet
            // from PATH.
            string dotnet = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet";
            ProcessStartInfo start = new ProcessStartInfo(dotnet) { RedirectStandardInput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            start.ArgumentList.Add("-uninstall");
            // The data folder is passed only in the child process's environment, not in the test
            // process's.
            start.Environment["TELDELIX_DATA"] = dataPath;
            try
            {
                // Standard input stays open: only -uninstall can make the Player quit
                using (Process player = Process.Start(start))
                {
                    Assert.True(player.WaitForExit(60000), "the Player did not quit");
                    Assert.Equal(0, player.ExitCode);
                }
                // Uninstall is expected to delete the cached model folder and the cache list, and
                // to reduce prefs.json to an empty object.
                Assert.False(Directory.Exists(Path.Combine(dataPath, "models")));
                Assert.False(File.Exists(Path.Combine(dataPath, "cache_versions.txt")));
                Assert.Equal("{}", File.ReadAllText(Path.Combine(dataPath, "prefs.json")));
            }
            finally
            {
                // The recursive delete removes the folder even if the Player left files in it.
                Directory.Delete(dataPath, true);
            }
        }

        [Fact]
        public void DebugConsoleTogglesAndShowsTheLatestRowsWithDetails()
        {
            using (TestWorld world = new TestWorld())
            {
                StartApp(world);
                DebugConsole console = TestWorld.Find<DebugConsole>();
                ScrollRect scroll = console.GetComponentInChildren<ScrollRect>(true);
                GameObject consoleUI = scroll.transform.parent.gameObject;
                // Shift+BackQuote alone does not show the console; Control must also be held. The
                // same chord toggles it again.
                world.Run("key LeftShift+BackQuote");
                Assert.False(consoleUI.activeSelf);
                world.Run("key LeftControl+LeftShift+BackQuote");
                Assert.True(consoleUI.activeSelf);
                Assert.Equal("<color=white>Console initialized.</color>", Rows()[0]);

                // The scroll is moved to the top so that the 0 checked later shows that new rows
                // scroll the view to the bottom.
                scroll.verticalNormalizedPosition = 1;
                for (int i = 0; i < 120; i++)
                {
                    Debug.Log("row " + i);
                }
                Debug.LogWarning("careful");
                Debug.LogError("broken");
                // The wait gives the console time to turn the queued messages into rows.
                world.Run("wait 0.1");
                List<string> rows = Rows();
                // 1 initial row, 120 logged rows, a warning and an error make 123 rows. Keeping
                // 100 drops the oldest 23 (the initial row and rows 0 to 21), so row 22 comes
                // first and the warning and error fill the last two slots.
                Assert.Equal(100, rows.Count);
                Assert.Equal("<color=white>row 22</color>", rows[0]);
                Assert.Equal(new[] { "<color=yellow>careful</color>", "<color=red>broken</color>" }, rows.Skip(98));
                Assert.Equal(0, scroll.verticalNormalizedPosition);

                world.Run("click LogRow(Clone)[99]");
                LogDetailsView details = console.GetComponentInChildren<LogDetailsView>();
                string[] lines = details.GetComponentInChildren<TextMeshProUGUI>().text.Split(Environment.NewLine);
                // The details start with a bracketed hh:mm:ss time line, then the coloured
                // message, then a stack trace that includes this test's method.
                Assert.Matches(@"^\[\d\d:\d\d:\d\d\]$", lines[0]);
                Assert.Equal("<color=yellow>careful</color>", lines[1]);
                Assert.Contains(lines, line => line.Contains("StartTests.DebugConsole"));

                world.Run("key LeftControl+LeftShift+BackQuote");
                Assert.False(consoleUI.activeSelf);
                // Closing the console also hides an open details view.
                Assert.False(details.gameObject.activeSelf);
            }
        }

        [Fact]
        public void DebugConsoleCommandsPrintHelpAndToggleVerboseLogging()
        {
            using (TestWorld world = new TestWorld())
            {
                try
                {
                    StartApp(world);
                    world.Run("key LeftControl+LeftShift+BackQuote", "set InputCommands help");
                    // The command field is expected to be cleared once a command has run.
                    Assert.Equal("", GameObject.Find("InputCommands").GetComponent<InputField>().text);
                    // Verbose logging starts off, so this message must not appear.
                    AppConstants.LogVerbose("hidden");
                    world.Run("set InputCommands VerboseLogging");
                    AppConstants.LogVerbose("shown");
                    // Command names are matched regardless of case. The second VerboseLogging
                    // turns it off again, and VerboseWebLogs turns web logging on.
                    world.Run("set InputCommands verboselogging", "set InputCommands verboseweblogs");
                    AppConstants.LogVerbose("hidden again");
                    world.Run("wait 0.1");

                    Assert.Equal(new[]
                    {
                        "<color=white>List of commands:\nVerboseLogging - Enables additional logging.\nVerboseWebLogs - Enables printing json request/response data. (Development only)</color>",
                        "<color=white>Verbose logging enabled.</color>", "<color=white>shown</color>", "<color=white>Verbose logging disabled.</color>",
                        "<color=white>Verbose web request logging enabled.</color>"
                    }, Rows().Skip(2));
                    // Only the verbose logging flag ends up off, and the web request flag stays
                    // on, so the finally block below still has to reset it.
                    Assert.False(AppConstants.verboseLogging);
                    Assert.True(AppConstants.verboseWebRequestLogging);
                }
                finally
                {
                    // The flags are static and outlive the world, so they are switched back off
                    // for later tests.
                    if (AppConstants.verboseLogging)
                        AppConstants.ToggleVerboseLogging();
                    if (AppConstants.verboseWebRequestLogging)
                        AppConstants.ToggleVerboseWebRequestLogging();
                }
            }
        }

        [Fact]
        public void LookShowsTheLoginFormAfterStart()
        {
            using (TestWorld world = new TestWorld())
            {
                StartApp(world);
                TextWriter console = Console.Out;
                StringWriter output = new StringWriter();
                // The look command writes to Console.Out, so output is captured here and the
                // original writer is restored in finally.
                Console.SetOut(output);
                try
                {
                    world.Run("look");
                }
                finally
                {
                    Console.SetOut(console);
                }
                string[] lines = output.ToString().Split(Environment.NewLine);
                string form = "LoginController/InputFieldContainer/LoginForm/";
                // Each dump line is the object path, two spaces, then its input, toggle or text
                // state.
                Assert.Contains(form + "UserName  input=\"\"", lines);
                Assert.Contains(form + "Password  input=\"\"", lines);
                Assert.Contains(form + "RememberUserName  [off]", lines);
                Assert.Contains("LoginController/Login/Text  text=\"Login\"", lines);
            }
        }
    }
}
