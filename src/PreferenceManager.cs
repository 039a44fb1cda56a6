/*
 * Keeps the player's settings and login state in PlayerPrefs behind static properties, so any
 * class can read or write them without an instance. Booleans are stored as 1 or 0. When the scene
 * object wakes, it wipes all prefs and writes defaults if the current version key is missing.
 */
using UnityEngine;

public class PreferenceManager : MonoBehaviour
{
    public static string loginType
    {
        get { return PlayerPrefs.GetString("loginType"); }
        set { PlayerPrefs.SetString("loginType", value); }
    }

    public static string guestName
    {
        get { return PlayerPrefs.GetString("guestName"); }
        set { PlayerPrefs.SetString("guestName", value); }
    }

    public static string lastAdDialogShowTime
    {
        // Defaults to the text of yesterday's date, so a first read counts as one day old.
        get { return PlayerPrefs.GetString("lastAdDialogShowTime",System.DateTime.Today.AddDays(-1).ToString()); }
        set { PlayerPrefs.SetString("lastAdDialogShowTime", value); }
    }

    public static bool isSFXEnabled
    {
        get
        {
            // Any stored value other than 1, or a missing key, reads as false.
            if (PlayerPrefs.GetInt("isSFXEnabled") == 1)
                return true;
            return false;
        }
        set { PlayerPrefs.SetInt("isSFXEnabled", value ? 1 : 0); }
    }

    public static bool isLoggedIn
    {
        get
        {
            if (PlayerPrefs.GetInt("isLoggedIn") == 1)
                return true;
            return false;
        }
        set { PlayerPrefs.SetInt("isLoggedIn", value ? 1 : 0); }
    }

    public static bool isMusicEnabled
    {
        get
        {
            if (PlayerPrefs.GetInt("isMusicEnabled") == 1)
                return true;
            return false;
        }
        set { PlayerPrefs.SetInt("isMusicEnabled", value ? 1 : 0); }
    }

    public static float SFXVolume
    {
        get { return PlayerPrefs.GetFloat("SFXVolume"); }
        set { PlayerPrefs.SetFloat("SFXVolume", value); }
    }

    public static int launchCount
    {
        get { return PlayerPrefs.GetInt("launchCount",0); }
        set { PlayerPrefs.SetInt("launchCount", value); }
    }

    public static int guestAvatarIndex
    {
        // Reads -1 when no index has been stored.
        get { return PlayerPrefs.GetInt("guestAvatarIndex", -1); }
        set { PlayerPrefs.SetInt("guestAvatarIndex", value); }
    }

    public static bool didRate
    {
        get
        {
            if (PlayerPrefs.GetInt("didRate", 0) == 1)
                return true;
            return false;
        }
        set { PlayerPrefs.SetInt("didRate", value ? 1 : 0); }
    }
    void Awake()
    {
        SetupGamePreferenceOnFirstLaunch();
    }

    /// <summary>
    /// The version number itself serves as the key. If it is absent, every pref is deleted, login
    /// state included, and defaults are written. A device without key "2" loses its stored settings
    /// once; later launches find the key and skip this step.
    /// </summary>
    void SetupGamePreferenceOnFirstLaunch()
    {
        int currentGameVersion = 2;
        if (!PlayerPrefs.HasKey(currentGameVersion.ToString()))
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();

            PlayerPrefs.SetInt(currentGameVersion.ToString(), currentGameVersion);

            isSFXEnabled = true;
            isMusicEnabled = true;
            SFXVolume = 0.75f;

            loginType = "None";
            guestName = "Guest";

            isLoggedIn = false;
            PlayerPrefs.Save();
        }
    }

}
