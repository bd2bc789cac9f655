using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Scenes.Splash;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The Unity player's part: registers the scenes and prefabs, loads "Splash", runs frames until the application quits,
/// and plays the user's actions read from standard input, one a frame
/// </summary>
public static class Program
{
    private const double FrameSeconds = 1.0 / 60.0;
    private const float StartUpSeconds = 0.5f; // the start-up scenes load before the first action

    public static void Main()
    {
        Application.SetVersion(typeof(SplashController).Assembly.GetName().Version.ToString(3));
        PlayerScenes.Register();

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        SceneManager.LoadScene("Splash");
        Engine.Run(StartUpSeconds);
        bool quitRequested = false;
        Stopwatch clock = Stopwatch.StartNew();
        while (Engine.isRunning)
        {
            double frameStart = clock.Elapsed.TotalSeconds;
            Engine.Step();
            if (lines.TryTake(out string command))
            {
                PlayerCommands.Execute(command);
            }
            else if (lines.IsCompleted && !quitRequested)
            {
                quitRequested = true;
                Application.Quit();
            }
            double rest = FrameSeconds - (clock.Elapsed.TotalSeconds - frameStart);
            if (rest > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }
    }
}
