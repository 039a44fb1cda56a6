using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Game-wide settings, the flags that last one game or one session, levels and helpers.
/// </summary>
public static class Game
{
    public const string gameSceneName = "GameScene";
    public const int XPPerLevel = 100;

    public static event Action<int, float, bool> OnPlayerXPUpdatedEvent;

    // Bonuses for the current game, cleared by the game-over screen.
    public static bool giveWildCardDoublePayout;
    public static int WildCardCoinPayout;
    public static bool giveRewardAdDoubleCredits;
    public static bool giveRewardCredits;
    public static bool WildCardShareAndEarnCredit;
    public static bool WildCardInviteAndEarnCredit;
    public static bool WildCardTweetAndEarnCredit;

    // Once a round has started, and once the daily reward was checked, in this session.
    public static bool canShowRewardAd;
    public static bool didCheckForReward;

    // What a pause interrupted, for the refund when the player comes back late.
    public static InGameState stateWhenGamePaused;
    public static bool disSelectCardWhenGamePaused;
    public static int chipsDeductedWhenGameWasPaused;

    static int currentLevel;

    public static CurrentPlantform currentPlantform
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return CurrentPlantform.Ios;
                case RuntimePlatform.WebGLPlayer:
                    return CurrentPlantform.WebGL;
                default:
                    return CurrentPlantform.Android;
            }
        }
    }

    public static bool isConnectedToInternet
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    /// <summary>
    /// Screens from 4:3 up to 3:2, in either orientation, count as tablets.
    /// </summary>
    public static bool isTablet(Camera camera)
    {
        float aspect = camera.aspect < 1 ? 1 / camera.aspect : camera.aspect;
        return aspect <= 1.5f;
    }

    /// <summary>
    /// The UI camera draws both the transform and what is placed there, so its own world position serves.
    /// </summary>
    public static Vector3 GetWorldPosOfTransform(Camera camera, Transform trans)
    {
        return trans.position;
    }

    public static LoginType GetLoginTypeFromString(string type)
    {
        LoginType loginType;
        return Enum.TryParse(type, out loginType) ? loginType : LoginType.None;
    }

    /// <summary>
    /// Every XPPerLevel XP is a level, starting at level 1. Reports the level, the progress into it
    /// (0 to 1) and whether the level rose since the last report.
    /// </summary>
    public static void GetLevelData(int xp)
    {
        int level = xp / XPPerLevel + 1;
        bool didLevelup = currentLevel > 0 && level > currentLevel;
        currentLevel = level;
        if (OnPlayerXPUpdatedEvent != null)
            OnPlayerXPUpdatedEvent(level, (xp % XPPerLevel) / (float)XPPerLevel, didLevelup);
    }

    public static byte[] ObjectToByteArray(object obj)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            new BinaryFormatter().Serialize(stream, obj);
            return stream.ToArray();
        }
    }

    public static object ByteArrayToObject(byte[] bytes)
    {
        using (MemoryStream stream = new MemoryStream(bytes))
        {
            return new BinaryFormatter().Deserialize(stream);
        }
    }
}
