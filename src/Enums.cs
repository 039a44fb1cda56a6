public enum InGameState
{
    Init,
    CardSelection,
    PreGameActivity,
    GameScene,
    ResultScreen,
    PauseScreen,
    WinPatternScreen,
    StatsScreen,
    StoreScreen
}

public enum CurrentPlantform
{
    Android,
    Ios,
    WebGL
}

public enum LoginType
{
    None,
    Guest,
    Facebook
}

/// <summary>
/// Human is another person in the room, Player is this device's player, AI an opponent played here.
/// </summary>
public enum PlayerType
{
    Human,
    Player,
    AI
}

public enum BingoType
{
    None,
    row1,
    row2,
    row3,
    row4,
    row5,
    column1,
    column2,
    column3,
    column4,
    column5,
    diagLeft,
    diagRight,
    corners
}

public enum WildCardType
{
    None = 0,
    NONE = None,
    InstantWin,
    DoublePayout,
    SingleDaub,
    DoubleDaub,
    CoinReward
}

public enum StoreTab
{
    CREDITS_TAB,
    COINS_TAB,
    BOOSTERS_TAB
}

/// <summary>
/// Each name is a clip under Resources/SFXClips.
/// </summary>
public enum AudioClips
{
    Button_Tap,
    DialogBox,
    Coin_Jingle,
    CardSelect_Sound,
    Ball_Draw,
    BingoNumberXP,
    StarEarned,
    BigStarEarned,
    StarDaub,
    Bingo,
    BadBingo,
    Applause,
    Boo,
    FireworkLevelWin
}

public enum PlayFabAPIMethods
{
    Generic,
    LoginWithDeviceId,
    LoginFailed,
    GetAccountInfo,
    GetCombinedAccountInfo
}

/// <summary>
/// The three forms the Dialog serves.
/// </summary>
public enum DialogType
{
    Ok,
    YesNo,
    Loading
}
