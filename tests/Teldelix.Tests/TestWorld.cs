using System;
using System.IO;
using System.Linq;
using Data.User;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebServer;

namespace Teldelix.Tests
{
    /// <summary>
    /// One test's world: a fresh data folder, the web API stand-in on a free port, and the Player's scenes and prefabs
    /// </summary>
    public sealed class TestWorld : IDisposable
    {
        public readonly TeldelixWebServer server = new TeldelixWebServer();
        /// <summary>
        /// Each test gets a new folder, so no files carry over between tests.
        /// </summary>
        public readonly string dataPath = Path.Combine(Path.GetTempPath(), "teldelix-test-" + Guid.NewGuid().ToString("N"));

        public TestWorld()
        {
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable("TELDELIX_DATA", dataPath);
            // Port 0 picks a free port, so server.url is known only after Start and must be read
            // after it.
            server.Start(0);
            Environment.SetEnvironmentVariable("TELDELIX_WEB_HOST", server.url);
            Environment.SetEnvironmentVariable("TELDELIX_WEB_HOST_DEV", server.url);
            // The environment is set before Engine.Reset and PlayerScenes.Register so the Player
            // code reads this test's folder and server.
            Engine.Reset();
            PlayerScenes.Register();
            // The user is logged out so a login from an earlier test does not carry over.
            UserProfile.currentUser.LogOut();
        }

        public void LoadScene(string name)
        {
            SceneManager.LoadScene(name);
            // The step lets the scene's objects wake before the caller looks at them.
            Engine.Step();
        }

        public void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                PlayerCommands.Execute(command);
                // Each command gets a step, so its effect shows before the next command runs.
                Engine.Step();
            }
        }

        public void WaitUntil(Func<bool> condition, float timeoutSeconds = 20f)
        {
            if (!Engine.RunUntil(condition, timeoutSeconds))
                throw new TimeoutException("The condition was not met in time");
        }

        public static T Find<T>() where T : Component
        {
            // Only active roots are searched. Null is returned when nothing matches.
            return Engine.roots.Where(root => root.activeInHierarchy).SelectMany(root => root.GetComponentsInChildren<T>()).FirstOrDefault();
        }

        /// <summary>
        /// Starts from the Splash scene as the Player does (or, once its objects are kept, from Login), and waits for the Login scene
        /// </summary>
        public void Start()
        {
            LoadScene(Engine.roots.Any(root => root.name == "DebugConsole") ? "Login" : "Splash");
            WaitUntil(() => Find<Scenes.LoginController>() != null);
        }

        /// <summary>
        /// Logs in from the Login scene as the Player would, and waits for the main menu
        /// </summary>
        public void LogIn(string userName = "pilot", string password = "secret")
        {
            Start();
            Run("set UserName " + userName, "set Password " + password, "click Login");
            WaitUntil(() => Find<Scenes.MainMenuController>() != null);
        }

        public void Dispose()
        {
            Engine.Reset();
            server.Stop();
            // The folder is deleted with everything in it.
            Directory.Delete(dataPath, true);
        }
    }
}
