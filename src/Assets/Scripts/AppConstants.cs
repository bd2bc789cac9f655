/*
 * App-wide constants and switches: text prefixes for dialog messages, the grey used for locked
 * items, two logging flags that start off and are flipped at run time, mobile controls taken from
 * the platform, and the remember-login setting kept in PlayerPrefs.
 */
using UnityEngine;

public static class AppConstants
{
    private const string RememberLoginCredentialsKey = "RememberLoginCredentials";

    public const string errorPrefix = "Error\n\n";
    public const string infoPrefix = "Info\n\n";

    public static readonly Color lockedColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    public static bool verboseLogging { get; private set; }
    public static bool verboseWebRequestLogging { get; private set; }

    public static bool useMobileControls
    {
        get { return Application.isMobilePlatform; }
    }

    // The "Remember Password" setting: when on, the session token is saved and used to log in automatically
    public static bool rememberLoginCredentials
    {
        // Only the stored string "1" counts as on, so a missing key (read as empty) means off.
        get { return PlayerPrefs.GetString(RememberLoginCredentialsKey) == "1"; }
        set
        {
            PlayerPrefs.SetString(RememberLoginCredentialsKey, value ? "1" : "0");
            // Saving at once writes the choice to storage instead of waiting for a normal exit.
            PlayerPrefs.Save();
        }
    }

    public static void LogVerbose(string message)
    {
        if (verboseLogging)
            Debug.Log(message);
    }

    public static void ToggleVerboseLogging()
    {
        verboseLogging = !verboseLogging;
        Debug.Log("Verbose logging " + (verboseLogging ? "enabled." : "disabled."));
    }

    public static void ToggleVerboseWebRequestLogging()
    {
        verboseWebRequestLogging = !verboseWebRequestLogging;
        Debug.Log("Verbose web request logging " + (verboseWebRequestLogging ? "enabled." : "disabled."));
    }
}
