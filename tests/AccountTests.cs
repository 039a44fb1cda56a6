/*
 * Drives the game end to end through the Run helper and checks both what the player sees and what
 * the backend account stores: preferences, currencies, the active scene, dialog text and captured
 * log output. Each test starts with Run.Start, sometimes with a --platform argument. It then acts
 * through Run.Do strings such as "GameManager TogglePause" or "click Dialog/okButton", lets game
 * time pass with Run.Wait, and reads results back with Run.Text, Run.Shown, Run.Account and
 * Run.Printed. Run.Restart splits a test into phases, so the assertions after it check what
 * survives a relaunch. Every test ends with Run.NoExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Facebook.Unity;
using NiobiumStudios;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AccountTests
{
    [Fact]
    public void BootSetsFirstLaunchPreferencesPlaysMusicAndKeepsManagersInGameScene()
    {
        Run.Start();
        Run.Wait(0.1f);
        // These checks run before any login, so they expect the first-launch defaults: both sound
        // flags on, login type "None", guest name "Guest" and a launch count of 1.
        Assert.True(PreferenceManager.isMusicEnabled);
        Assert.True(PreferenceManager.isSFXEnabled);
        Assert.Equal("None", PreferenceManager.loginType);
        Assert.Equal("Guest", PreferenceManager.guestName);
        Assert.Equal(1, PreferenceManager.launchCount);
        Assert.True(SoundManager.instance.musicSource.isPlaying);
        // The managers are captured before login so that the checks after the scene change test
        // the same instances. A manager destroyed by the load would fail m != null, because that
        // comparison uses Unity's null rule for Object.
        Component[] managers = { SoundManager.instance, PlayFabManager.instance, FacebookManager.instance, TwitterManager.instance,
            IOSManager.instance, PhotonManager.instance, CurrencyManager.instance, AdsManager.instance, DailyRewardsInterface.instance };

        Run.LoginAsGuest();
        Assert.Equal(Game.gameSceneName, SceneManager.GetActiveScene().name);
        Assert.All(managers, m => Assert.True(m != null && m.gameObject.activeInHierarchy));
        // Run.Get<PlayFabManager>() has to return the instance captured before login, not another
        // copy.
        Assert.Same(managers[1], Run.Get<PlayFabManager>());
        Assert.True(SoundManager.instance.musicSource.isPlaying);

        // After one relaunch the count must be 2, and the login type written by the guest login
        // ("Guest") must persist instead of going back to "None".
        Run.Restart();
        Assert.Equal(2, PreferenceManager.launchCount);
        Assert.Equal("Guest", PreferenceManager.loginType);
        Run.NoExceptions();
    }

    [Fact]
    public void GuestLoginMakesDeviceAccountWithStartingStatsAndShowsMainMenu()
    {
        Run.Start();
        // The first guest login must log "(new account)" and the one after Run.Restart must log
        // "(existing account)" with the same PlayFab ID. This works because the account's CustomId
        // is the device identifier.
        Assert.Contains("(new account)", Run.Printed(() => Run.LoginAsGuest("Sam")));
        string id = PlayFabManager.instance.playFabID;
        JsonElement account = Run.Account(id);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, Field(account, "CustomId"));
        Assert.Equal("Sam", Field(account, "DisplayName"));
        foreach (string key in new[] { "playerXP", "wins", "gamePlayed", "cardsPlayed", "coinsSpent" })
            Assert.Equal("0", Data(account, key));
        // boostersData is a JSON string inside the user data. Its deserialized Amount() must be
        // 25, the same figure the boosters label shows.
        Assert.Equal(25, JSONHelper.DeSerializeJSON<BoostersData>(Data(account, "boostersData")).Amount());
        // These are the starting balances: 500 coins, 20 credits and 25 boosters. The XP label
        // shows level 1 even though playerXP is 0.
        Assert.Equal("500", Run.Text("coinsLabel"));
        Assert.Equal("20", Run.Text("creditsLabel"));
        Assert.Equal("25", Run.Text("boostersLabel"));
        Assert.Equal("1", Run.Text("xpLabel"));
        Assert.Equal(Game.gameSceneName, SceneManager.GetActiveScene().name);
        Assert.True(PhotonNetwork.insideLobby);
        Assert.Equal("HOW MANY CARDS?", Run.Text("mainMenu/title"));

        Run.Restart();
        Assert.Contains("(existing account)", Run.Printed(() => Run.LoginAsGuest("Sam")));
        Assert.Equal(id, PlayFabManager.instance.playFabID);
        Run.NoExceptions();
    }

    [Fact]
    public void FacebookLoginPaysNewAccountThousandCoinsAndQueriesDeepLinkRequests()
    {
        Run.Start();
        // The link's request_ids value "111%2C222" holds the two IDs 111 and 222. They are
        // expected to be queried in reverse order, so InvitationIds gives 222 and then 111.
        string output = WithAppLink("https://example.com/bingo?ref=notif&request_ids=111%2C222", () => Run.Printed(LoginToFacebook));
        JsonElement account = Run.Account();
        Assert.Equal("100000000000001", Field(account, "FacebookId"));
        Assert.Equal("Jamie", Field(account, "DisplayName"));
        // The new Facebook account holds 1500 coins (CH): the 500 that a guest account starts with
        // plus the 1000 named in the test.
        Assert.Equal(1500, account.GetProperty("Currency").GetProperty("CH").GetInt32());
        Assert.Equal("1500", Run.Text("coinsLabel"));
        Assert.Equal("Facebook", PreferenceManager.loginType);
        Assert.Equal(new[] { "222", "111" }, InvitationIds(output));
        Assert.True(Run.Shown("mainMenu"));

        // Logging in again after a relaunch must leave the balance at 1500, so the 1000 is paid
        // only to a new account.
        Run.Restart();
        LoginToFacebook();
        Assert.Equal("1500", Run.Text("coinsLabel"));
        Run.NoExceptions();
    }

    [Fact]
    public void LinkingFacebookFromPauseScreenHidesButtonAndReportsLinkErrors()
    {
        Run.Start();
        Run.LoginAsGuest("Sam");
        // The link button lives on the pause screen, so pausing comes first.
        Run.Do("GameManager TogglePause");
        Assert.True(Run.Shown("pauseScreen/linkFacebookButton"));
        Run.Do("GameManager LinkFacebook");
        Run.Wait(0.1f);
        // The success text is read after 0.1 s. The account is read only after a further 3 s, and
        // by then it must carry the Facebook ID and name.
        Assert.Equal("Account linked succesfully", Run.Text("Dialog/body"));
        Run.Wait(3);
        JsonElement account = Run.Account();
        Assert.Equal("100000000000001", Field(account, "FacebookId"));
        Assert.Equal("Jamie", Field(account, "DisplayName"));
        Assert.Equal("Facebook", PreferenceManager.loginType);
        Assert.False(GameManager.instance.linkFacebookButton.activeSelf);

        // Same device, second attempt: the account is already linked. After OK, the pause screen
        // stays up with the link button hidden.
        Run.Restart();
        Run.LoginAsGuest("Sam");
        Run.Do("GameManager TogglePause");
        Run.Do("GameManager LinkFacebook");
        Run.Wait(1);
        Assert.Equal("Account is already Linked", Run.Text("Dialog/body"));
        Run.Do("click Dialog/okButton");
        Assert.True(Run.Shown("pauseScreen"));
        Assert.False(Run.Shown("pauseScreen/linkFacebookButton"));

        // Deleting device_id under Run.dataDir is expected to give the next launch a different
        // guest account (Max). That account's link attempt fails, since the Facebook user already
        // has an account, and it is left with no FacebookId.
        File.Delete(Path.Combine(Run.dataDir, "device_id"));
        Run.Restart();
        Run.LoginAsGuest("Max");
        Run.Do("GameManager TogglePause");
        Run.Do("GameManager LinkFacebook");
        Run.Wait(1);
        Assert.Equal("Account is already claimed!", Run.Text("Dialog/body"));
        Run.Do("click Dialog/okButton");
        Assert.True(Run.Shown("pauseScreen/linkFacebookButton"));
        Assert.Null(Field(Run.Account(), "FacebookId"));
        Run.NoExceptions();
    }

    [Fact]
    public void ChoosingCardsCostsTwoCreditsEachAndCountsGameAndCards()
    {
        Run.Start();
        Run.LoginAsGuest();
        // Three cards at two credits each take the starting 20 credits to 14. gamePlayed becomes 1
        // and cardsPlayed becomes 3.
        Run.Do("GameManager SelectNumberOfCards 3");
        Run.Wait(2);
        Assert.Equal("14", Run.Text("creditsLabel"));
        JsonElement account = Run.Account();
        Assert.Equal(14, account.GetProperty("Currency").GetProperty("CR").GetInt32());
        Assert.Equal("1", Data(account, "gamePlayed"));
        Assert.Equal("3", Data(account, "cardsPlayed"));
        Assert.False(Run.Shown("mainMenu"));
        Run.NoExceptions();
    }

    [Fact]
    public void SelectNumberOfCardsWithTooFewCreditsShowsPlatformAlertAndChargesNothing()
    {
        Run.Start();
        Run.LoginAsGuest();
        // Subtracting 14 from 20 leaves 6 credits. Four cards would cost 8, so the dialog appears
        // and the balance stays 6. Three cards then cost exactly 6 and bring it to 0.
        Run.Do("CurrencyManager SubtractCredits 14");
        Run.Do("GameManager SelectNumberOfCards 4");
        Run.Wait(1);
        Assert.Equal("Looks like you ran out of Credits", Run.Text("Dialog/body"));
        Assert.Equal("Get Credits", Run.Text("Dialog/yesButton/label"));
        Assert.Equal("6", Run.Text("creditsLabel"));
        Assert.Equal("0", Data(Run.Account(), "gamePlayed"));
        Run.Do("click Dialog/noButton");
        Run.Do("GameManager SelectNumberOfCards 3");
        Run.Wait(2);
        Assert.Equal("0", Run.Text("creditsLabel"));

        // On WebGLPlayer the same shortfall is worded in coins, and the dialog is read at once,
        // with no Run.Wait.
        Run.Start("--platform", "WebGLPlayer");
        Run.LoginAsGuest();
        Run.Do("CurrencyManager SubtractCredits 14");
        Run.Do("GameManager SelectNumberOfCards 4");
        Assert.Equal("Looks like you ran out of coins", Run.Text("Dialog/body"));
        Assert.Equal("Get Coins", Run.Text("Dialog/yesButton/label"));
        Run.NoExceptions();
    }

    [Fact]
    public void LevelUpPaysCreditsEqualToNewLevel()
    {
        Run.Start();
        Run.LoginAsGuest();
        // XP accumulates as 60, 100 and 200, and the label shows levels 1, 2 and 3. Level 2 adds 2
        // credits (20 to 22) and level 3 adds 3 (22 to 25), so each level-up pays its new level in
        // credits.
        Run.Do("PlayFabManager UpdatePlayerXP 60 true");
        Run.Wait(1);
        Assert.Equal("1", Run.Text("xpLabel"));
        Assert.Equal("20", Run.Text("creditsLabel"));
        Run.Do("PlayFabManager UpdatePlayerXP 40 true");
        Run.Wait(1);
        Assert.Equal("2", Run.Text("xpLabel"));
        Assert.Equal("22", Run.Text("creditsLabel"));
        Run.Do("PlayFabManager UpdatePlayerXP 100 true");
        Run.Wait(1);
        Assert.Equal("3", Run.Text("xpLabel"));
        Assert.Equal("25", Run.Text("creditsLabel"));
        JsonElement account = Run.Account();
        Assert.Equal("200", Data(account, "playerXP"));
        Assert.Equal(25, account.GetProperty("Currency").GetProperty("CR").GetInt32());
        Run.NoExceptions();
    }

    [Fact]
    public void DailyRewardIsCheckedOnceASession()
    {
        Run.Start();
        Run.LoginAsGuest();
        // The first session shows the reward canvas. It is switched off directly so that only the
        // later session is tested.
        Assert.True(Run.Shown("DailyRewards/canvas"));
        Run.Get<DailyRewardsInterface>().canvas.gameObject.SetActive(false);

        Run.Restart();
        Run.LoginAsGuest();
        Assert.True(Run.Shown("mainMenu"));
        Assert.False(Run.Shown("DailyRewards/canvas"));
        // A day passes within the session: only the once-a-session check keeps the reward from showing again.
        PlayerPrefs.SetString("DailyRewardLastClaim", DateTime.Now.AddDays(-1).ToString("o"));
        // One card and 320 s of play are expected to end the round on the game over screen. Retry
        // and closing the double reward panel then lead back to the main menu, which must still
        // show no reward canvas despite the back-dated claim.
        Run.PlayCards(1);
        Run.Wait(320);
        Assert.True(Run.Shown("gameOverScreen"));
        Run.Do("uiGameOverScreen Retry");
        Run.Wait(5);
        Run.Do("GameManager HideDoubleRewardPanel");
        Run.Wait(1);
        Assert.True(Run.Shown("mainMenu"));
        Assert.False(Run.Shown("DailyRewards/canvas"));
        Run.NoExceptions();
    }

    [Fact]
    public void RatePromptFromFifthLaunchRateNowOrLater()
    {
        Run.Start();
        // Run.Start is launch 1 and Launches(3) brings the count to 4, with no prompt yet. One
        // more relaunch makes 5, and the prompt appears.
        Launches(3);
        Run.LoginAsGuest();
        Assert.False(RatePromptShown());
        Launches(1);
        Run.LoginAsGuest();
        Assert.True(RatePromptShown());
        // Choosing "no" resets launchCount to 0, so five more relaunches are needed to reach 5 and
        // bring the prompt back.
        Run.Do("click Dialog/noButton");
        Assert.Equal(0, PreferenceManager.launchCount);

        Launches(5);
        Run.LoginAsGuest();
        Assert.True(RatePromptShown());
        // Rating opens the Play Store page for Application.identifier, seen in the captured
        // output. It also sets didRate, so the next launch shows no prompt.
        Assert.Contains("Application.OpenURL: http://play.google.com/store/apps/details?id=" + Application.identifier,
            Run.Printed(() => Run.Do("click Dialog/yesButton")));
        Launches(1);
        Run.LoginAsGuest();
        Assert.True(PreferenceManager.didRate);
        Assert.False(RatePromptShown());
        Run.NoExceptions();
    }

    [Fact]
    public void LeaderboardRowCutsLongNamesAtAWord()
    {
        Run.Start();
        Run.LoginAsGuest();
        Run.Do("GameManager ShowPlayerStatsScreen");
        LeaderboardItem row = Run.Get<LeaderboardItem>();
        string Row(string name)
        {
            row.UpdateNameAndScore("1", name, "900");
            return row.playerName.text;
        }
        // The expected values fit this rule: a name of 20 characters or fewer is kept whole. A
        // longer one is cut to its first 17 characters, then back to the last space or comma in
        // them, and "..." is appended. "Bartholomew-Fitzgerald" has no space or comma in its first
        // 17, so all 17 stay. The rank is followed by three spaces.
        Assert.Equal("1   Christopher Robinson", Row("Christopher Robinson"));
        Assert.Equal("900", row.score.text);
        Assert.Equal("1   Christopher...", Row("Christopher Robinson Jr"));
        Assert.Equal("1   Robinson...", Row("Robinson,Christopher,Jr"));
        Assert.Equal("1   Bartholomew-Fitzg...", Row("Bartholomew-Fitzgerald"));
        Run.NoExceptions();
    }

    [Fact]
    public void FacebookProfileNotifiesPlayerBelowOnceSharesScreenshotAndTweetsOnWeb()
    {
        Run.Start();
        LoginToFacebook();
        // After the name is changed to Jay, GetProfileInfo must restore the Facebook name Jamie.
        Run.Do("PlayFabManager UpdateUserTitleDisplayName Jay");
        Run.Wait(1);
        Run.Do("FacebookManager GetProfileInfo");
        Run.Wait(1);
        Assert.Equal("Jamie", Field(Run.Account(), "DisplayName"));
        string output = Run.Printed(() =>
        {
            // The same opponent is looked up twice, yet exactly one notification to that friend is
            // expected.
            Run.Do("PlayFabManager GetOpponentsNameAndFacebookIDFromPlayFab 5EED000000000001");
            Run.Wait(1);
            Run.Do("PlayFabManager GetOpponentsNameAndFacebookIDFromPlayFab 5EED000000000001");
            Run.Wait(1);
            Run.Do("FacebookManager ShareScreenshot");
            Run.Wait(1);
        });
        Assert.Single(Regex.Matches(output, "Facebook notification to 100000000000002: Greetings Alice. Let's play Bingo"));
        Assert.Contains("Facebook photo posted by 100000000000001", output);
        Assert.DoesNotContain("ReadPixels", output);

        // With the iPhone platform argument, the screenshot share must still post the photo.
        Run.Start("--platform", "IPhonePlayer");
        LoginToFacebook();
        Assert.Contains("Facebook photo posted by 100000000000001", Run.Printed(() =>
        {
            Run.Do("FacebookManager ShareScreenshot");
            Run.Wait(1);
        }));
        Run.NoExceptions();

        Run.Start("--platform", "WebGLPlayer");
        Run.LoginAsGuest();
        // On WebGL, the tweet goes through Application.ExternalEval, opening a tweet intent URL.
        Assert.Contains("Application.ExternalEval: window.open(\"http://twitter.com/intent/tweet?text=Hey+check+this+Bingo+out",
            Run.Printed(() => Run.Do("uiGameOverScreen Tweet")));
        Run.NoExceptions();
    }

    [Fact]
    public void BackendCallsGiveServerTimeTitleDataFriendsAndPushId()
    {
        Run.Start();
        LoginToFacebook();
        DateTime fetched = default;
        Action<DateTime> onTime = t => fetched = t;
        // The event is static, so the handler is removed in finally; otherwise a failed wait would
        // leave it attached for later tests.
        PlayFabManager.OnFetchedServerTimeEvent += onTime;
        try
        {
            Run.Do("PlayFabManager GetServerTime");
            Run.Wait(1);
        }
        finally
        {
            PlayFabManager.OnFetchedServerTimeEvent -= onTime;
        }
        // Server time must arrive as local time with whole seconds. It may be up to 1 s ahead of
        // the test clock or up to 2 s behind it.
        Assert.Equal(DateTimeKind.Local, fetched.Kind);
        Assert.Equal(0, fetched.Millisecond);
        Assert.InRange((DateTime.Now - fetched).TotalSeconds, -1, 2);

        PlayFabManager.instance.GetTitleData();
        // The loading text is read straight after the call, before any wait. The loading screen
        // must be hidden once title data has arrived.
        Assert.Equal("Please wait, retrieving game data...", Run.Text("Dialog/loadingScreen/loadingText"));
        Run.Wait(1);
        Assert.Equal("Bingo", PlayFabManager.instance.titleData["GameName"]);
        Assert.False(Run.Shown("Dialog/loadingScreen"));

        Run.Do("PlayFabManager GetFriendsList");
        Run.Wait(1);
        // Each friend's Facebook ID maps to that friend's PlayFab ID.
        Assert.Equal(new Dictionary<string, string>
        {
            { "100000000000002", "5EED000000000001" }, { "100000000000003", "5EED000000000002" }, { "100000000000004", "5EED000000000005" }
        }, PlayFabManager.instance.facebookFriendsData);

        string output = Run.Printed(() =>
        {
            Run.Do("PlayFabManager GetOneSignalIDFromPlayFabID 5EED000000000001");
            Run.Do("PlayFabManager GetOneSignalIDFromPlayFabID 5EED000000000003");
            Run.Wait(1);
        });
        // One PlayFab ID has push data and the other has none, so the output holds both the push
        // ID line and "No user data available".
        Assert.Contains("5EED000000000001 Push ID : push-5eed-0001", output);
        Assert.Contains("No user data available", output);
        Run.NoExceptions();
    }

    [Fact]
    public void LoginErrorsShowTheirMessageAndTakenNameIsRetriedWithSuffix()
    {
        Run.Start();
        // OnLoginError answers a failed PlayFab Facebook login, which the backend stand-in never gives: each Facebook token it sees is fresh.
        MethodInfo onLoginError = typeof(PlayFabManager).GetMethod("OnLoginError", BindingFlags.NonPublic | BindingFlags.Instance);
        // Builds a PlayFabError with HTTP 400 and, if asked, marks one ErrorDetails field as
        // invalid. It then invokes the private handler and returns the dialog body it produced.
        string Error(PlayFabErrorCode code, string detail = null, string message = "Bad request")
        {
            PlayFabError error = new PlayFabError { HttpCode = 400, Error = code, ErrorMessage = message };
            if (detail != null)
                error.ErrorDetails[detail] = new List<string> { "invalid" };
            onLoginError.Invoke(PlayFabManager.instance, new object[] { error });
            return Run.Text("Dialog/body");
        }
        // InvalidParams takes its message from the field named in ErrorDetails. A code without its
        // own message is expected to fall back to "Error 400: " plus ErrorMessage.
        Assert.Equal("Invalid Password", Error(PlayFabErrorCode.InvalidParams, "Password"));
        Assert.Equal("Invalid Username", Error(PlayFabErrorCode.InvalidParams, "Username"));
        Assert.Equal("Invalid Username", Error(PlayFabErrorCode.InvalidUsername));
        Assert.StartsWith("Account Not Found, you must have a linked PlayFab account", Error(PlayFabErrorCode.AccountNotFound));
        Assert.Equal("Account Banned", Error(PlayFabErrorCode.AccountBanned));
        Assert.Equal("Invalid Username or Password", Error(PlayFabErrorCode.InvalidUsernameOrPassword));
        Assert.Equal("Error 400: Invalid Facebook token", Error(PlayFabErrorCode.InvalidFacebookToken, null, "Invalid Facebook token"));
        Assert.Equal("OOPS", Run.Text("Dialog/title"));

        // A Facebook result with an error string shows "Something went wrong" with an OK button. A
        // null error still opens a dialog, now labelled "Okay", and dismissing it leads back to
        // the guest login button.
        PlayFabManager.instance.LoginCallback(new FacebookResult("Login failed"));
        Assert.Equal("Something went wrong", Run.Text("Dialog/body"));
        Assert.Equal("OK", Run.Text("Dialog/okButton/label"));
        PlayFabManager.instance.LoginCallback(new FacebookResult(null));
        Assert.Equal("Okay", Run.Text("Dialog/okButton/label"));
        Run.Do("click Dialog/okButton");
        Run.Wait(1);
        Assert.True(Run.Shown("loginPanel/guestButton"));
        Assert.False(Run.Shown("Dialog/dialogPanel"));

        // The name Alice is already taken in the backend, so the stored name must end in an
        // underscore and one or two digits.
        Run.LoginAsGuest("Alice");
        string name = Field(Run.Account(), "DisplayName");
        Assert.NotEqual("Alice", name);
        Assert.Matches(@"_\d{1,2}$", name);
        Assert.True(Run.Shown("mainMenu"));

        // A guest account named Jamie is made first. The device file is then deleted, so the
        // Facebook login makes a new account whose name Jamie is taken and comes back as Jamie_
        // plus digits.
        Run.Restart();
        Run.LoginAsGuest("Jamie");
        File.Delete(Path.Combine(Run.dataDir, "device_id"));
        Run.Restart();
        LoginToFacebook();
        Assert.Matches(@"^Jamie_\d{1,2}$", Field(Run.Account(), "DisplayName"));
        Assert.True(Run.Shown("mainMenu"));
        Run.NoExceptions();
    }

    [Fact]
    public void DeepLinkQueriesAtMostThreeLatestRequestsAndNeedsRequestIds()
    {
        Run.Start();
        string[] Queried(string link)
        {
            return WithAppLink(link, () => InvitationIds(Run.Printed(LoginToFacebook)));
        }
        Assert.Equal(new[] { "1" }, Queried("https://example.com/bingo?ref=notif&request_ids=1%252C2%252C3"));
        // Five IDs yield only the last three, in reverse order: 5, 4, 3.
        Assert.Equal(new[] { "5", "4", "3" }, Queried("https://example.com/bingo?ref=notif&request_ids=1%2C2%2C3%2C4%2C5"));
        // Without request_ids, no invitation is queried.
        Assert.Empty(Queried("https://example.com/bingo?ref=notif"));
        Run.NoExceptions();
    }

    static void LoginToFacebook()
    {
        // Waits 5 s after starting the login so that callers can read the results straight away.
        Run.Do("PlayFabManager LoginToFacebook");
        Run.Wait(5);
    }

    static bool RatePromptShown()
    {
        // True only when the dialog body ends with the rate request, so any other dialog, or a
        // missing body (null), counts as no prompt.
        string body = Run.Text("Dialog/body");
        return body != null && body.EndsWith("please take a moment to Rate us. Thanks!");
    }

    /// <summary>
    /// Each Restart counts as one launch, as the launchCount assertions show.
    /// </summary>
    static void Launches(int count)
    {
        for (int i = 0; i < count; i++)
            Run.Restart();
    }

    static T WithAppLink<T>(string link, Func<T> action)
    {
        // The link is set only for the length of the action and cleared in finally, so a failing
        // action leaves none behind for later tests.
        Environment.SetEnvironmentVariable("FB_APP_LINK", link);
        try
        {
            return action();
        }
        finally
        {
            Environment.SetEnvironmentVariable("FB_APP_LINK", null);
        }
    }

    static string[] InvitationIds(string output)
    {
        // Each queried request appears as an "invitationCallback" line whose path ends in the
        // request ID, an underscore and the player's Facebook ID. The \w+ group captures that
        // request ID, in output order.
        return Regex.Matches(output, @"invitationCallback .*?/(\w+)_100000000000001").Select(m => m.Groups[1].Value).ToArray();
    }

    static string Field(JsonElement account, string name)
    {
        JsonElement value;
        // A property the account lacks gives null, so a missing FacebookId can be checked with
        // Assert.Null.
        return account.TryGetProperty(name, out value) ? value.GetString() : null;
    }

    static string Data(JsonElement account, string key)
    {
        // User data sits under Data, then the key, then Value, as a string. A missing key throws
        // instead of giving null.
        return account.GetProperty("Data").GetProperty(key).GetProperty("Value").GetString();
    }

    /// <summary>
    /// A minimal IResult for LoginCallback: only Error varies. It is never cancelled and carries
    /// "{}" and an empty dictionary.
    /// </summary>
    sealed class FacebookResult : IResult
    {
        public FacebookResult(string error) { Error = error; }
        public string Error { get; }
        public bool Cancelled { get { return false; } }
        public string RawResult { get { return "{}"; } }
        public IDictionary<string, object> ResultDictionary { get { return new Dictionary<string, object>(); } }
    }
}
