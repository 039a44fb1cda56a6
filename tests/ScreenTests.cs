/*
 * Tests here cover pause and quit, time spent away, sound settings, the side screens, reward ads,
 * Photon failure callbacks, card and board layouts by platform and screen size, and small animated
 * parts. Each test launches fresh through Run.Start and, after a guest login, drives the game with
 * console commands such as key, click, swipe, pause, resume and wait. Time away is faked by
 * writing GameManager's private pauseTime between pause and resume. A reload shows up as a new
 * GameManager.instance, and ads, sounds, quitting and Photon messages are checked in the captured
 * console output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Pause and quit, coming back after a while, sound, the side screens, the reward video, Photon failures, card layouts and the small components.</summary>
public class ScreenTests
{
    /// <summary>
    /// Read from GameManager.instance on every use, so after a reload it returns the new instance.
    /// </summary>
    static GameManager Gm { get { return GameManager.instance; } }

    /// <summary>What the program prints while the commands run.</summary>
    static string Printed(params string[] commands)
    {
        // Each command runs through Run.Do, so one frame follows each command while the console is
        // captured.
        return Run.Printed(() =>
        {
            foreach (string command in commands)
                Run.Do(command);
        });
    }

    /// <summary>The app goes to the background and comes back that many seconds later.</summary>
    static void ComeBackAfter(int seconds)
    {
        Run.Do("pause");
        // OnApplicationPause measures the time away with DateTime.Now, which the simulated clock does not move.
        typeof(GameManager).GetField("pauseTime", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(Gm, DateTime.Now.AddSeconds(-seconds));
        // With pauseTime moved back, resume sees that many seconds away. In these tests 31 s is
        // over the half-minute limit and 29 s is under it.
        Run.Do("resume");
    }

    static int KeptCredits()
    {
        // CR is the credit balance kept in the backend record.
        return Run.Account().GetProperty("Currency").GetProperty("CR").GetInt32();
    }

    /// <summary>Pays for one card, draws the four numbers of its middle row first, daubs them and claims.</summary>
    static void WinWithOneCard()
    {
        Run.Do("GameManager SelectNumberOfCards 1");
        Run.Wait(3);
        // Indexes 10–14 are one line in the column-by-column layout, and 12 is the free centre. So
        // these four numbers complete the line, like 0–4 in the IsBingo test.
        int[] row = new[] { 10, 11, 13, 14 }.Select(i => Gm.cards[0].myCells[i]).ToArray();
        Gm.ballSpawner.shuffledBalls = row.Concat(Enumerable.Range(1, 75).Except(row)).ToArray();
        // A fixed 26 s covers the rest of the countdown and the four leading balls, so the taps
        // daub drawn numbers.
        Run.Wait(26);
        foreach (int number in row)
            Run.Do("Card_1/Cell_" + number + " OnCellTap");
        Run.Do("Card_1 BingoChecker");
        Run.Wait(3);
    }

    [Fact]
    public void PauseDuringPlayResumesAndAbandonReloadsTheGame()
    {
        Run.Start();
        Run.LoginAsGuest();
        Run.Do("GameManager SelectNumberOfCards 2");
        Run.Wait(4);
        // Four seconds in, the countdown is still running, and Escape does not pause.
        Run.Do("key Escape");
        Assert.False(Run.Shown("pauseScreen"));
        Run.Wait(10);
        // Ten seconds later play has begun, so Escape opens the pause screen.
        Run.Do("key Escape");
        Assert.Equal("PAUSED", Run.Text("pauseScreen/pauseScreenStatusText"));
        Assert.Equal(InGameState.PauseScreen, Gm.currentGameState);
        // Escape on the pause screen resumes, just as ResumeGame does.
        Run.Do("key Escape");
        Assert.False(Run.Shown("pauseScreen"));
        Assert.Equal(InGameState.GameScene, Gm.currentGameState);
        Run.Do("key Escape");
        Run.Do("GameManager ResumeGame");
        Assert.False(Run.Shown("pauseScreen"));
        Assert.Equal(InGameState.GameScene, Gm.currentGameState);

        Run.Do("key Escape");
        Run.Do("GameManager QuitGame");
        Assert.Equal("Are you sure you want to abandon the game?", Run.Text("Dialog/body"));
        GameManager abandoned = Gm;
        // Confirming the abandon reloads the game at once, with no game-over screen or store.
        string printed = Printed("click Dialog/yesButton");
        Assert.NotSame(abandoned, Gm);
        Assert.False(Run.Shown("pauseScreen") || Run.Shown("gameOverScreen") || Run.Shown("uiStore"));
        // Within three seconds Photon disconnects and a video ad plays.
        printed += Printed("wait 3");
        Assert.Contains("Photon: disconnected", printed);
        Assert.Contains("Unity Ads: showing video ad", printed);
        Assert.NotSame(abandoned, Gm);
        Assert.True(Run.Shown("mainMenu"));
        // 16 = 20 − 4 for the two cards. Abandoning a round that is in play refunds nothing, and
        // the app is not quit.
        Assert.Equal("16", Run.Text("creditsLabel"));
        Assert.False(EngineHost.quitRequested);
        Run.NoExceptions();
    }

    [Fact]
    public void EscapeAsksToQuitOnTheMenuAndClosesWhatIsOpen()
    {
        Run.Start();
        Run.LoginAsGuest();
        // On the menu Escape asks to quit. Escape again, or No, closes the dialog.
        Run.Do("key Escape");
        Assert.Equal("Are you sure you want to quit the game?", Run.Text("Dialog/body"));
        Run.Do("key Escape");
        Assert.False(Run.Shown("dialogPanel"));
        Run.Do("key Escape");
        Run.Do("click Dialog/noButton");
        Assert.False(Run.Shown("dialogPanel"));
        Run.Do("GameManager ShowPlayerStatsScreen");
        // Escape closes the stats and win-patterns screens and leaves the game in card selection.
        Run.Do("key Escape");
        Assert.False(Run.Shown("statsScreen"));
        Run.Do("GameManager ShowWinPatternsScreen");
        Run.Do("key Escape");
        Assert.False(Run.Shown("winPatternScreen"));
        Assert.Equal(InGameState.CardSelection, Gm.currentGameState);
        Assert.False(EngineHost.quitRequested);

        Run.Do("key Escape");
        // Only a Yes on the quit dialog calls Application.Quit.
        Assert.Contains("Application.Quit", Printed("click Dialog/yesButton"));
        Assert.True(EngineHost.quitRequested);
        Run.NoExceptions();
    }

    [Fact]
    public void AwayOverHalfAMinuteDuringCountdownRefundsAndReloads()
    {
        Run.Start();
        Run.LoginAsGuest();
        Run.Do("GameManager SelectNumberOfCards 2");
        Run.Wait(4);
        // Four seconds after paying, the game is still in the countdown.
        Assert.Equal(InGameState.PreGameActivity, Gm.currentGameState);
        GameManager left = Gm;
        // 31 s away during the countdown refunds both cards: 2 × 2 = 4 credits.
        ComeBackAfter(31);
        Assert.Equal("4 Credits refunded", Run.Text("Dialog/body"));
        // Resuming a second time does not refund again, and credits stay at 20 in the game and in
        // the backend.
        Run.Do("resume");
        Run.Wait(1);
        Assert.Equal("20", Run.Text("creditsLabel"));
        Assert.Equal(20, KeptCredits());
        Run.Do("click Dialog/okButton");
        Run.Wait(3);
        // Closing the refund dialog reloads the game back to the menu.
        Assert.NotSame(left, Gm);
        Assert.True(Run.Shown("mainMenu"));
        Assert.Equal(20, CurrencyManager.instance.Credits);
        Run.NoExceptions();
    }

    [Fact]
    public void RefundTheCreditsOnlyForCardsPaidAndNotYetInPlay()
    {
        Run.Start();
        Run.LoginAsGuest();
        GameManager menu = Gm;
        // Time away on the menu shows no dialog but still reloads, with credits unchanged.
        ComeBackAfter(31);
        Assert.False(Run.Shown("dialogPanel"));
        Run.Wait(3);
        Assert.NotSame(menu, Gm);
        Assert.Equal(20, CurrencyManager.instance.Credits);

        Run.Do("GameManager SelectNumberOfCards 2");
        // 29 s away is under the limit, so the four credits stay spent.
        ComeBackAfter(29);
        Assert.False(Run.Shown("dialogPanel"));
        Assert.Equal(16, CurrencyManager.instance.Credits);
        ComeBackAfter(31);
        Assert.Equal("4 Credits refunded", Run.Text("Dialog/body"));
        Assert.Equal(20, CurrencyManager.instance.Credits);
        // The refund dialog stays open until OK is clicked.
        Run.Wait(2);
        Assert.Equal("4 Credits refunded", Run.Text("Dialog/body"));
        Run.Do("click Dialog/okButton");
        Run.Wait(3);
        Assert.Equal("20", Run.Text("creditsLabel"));

        Run.PlayCards(2);
        GameManager playing = Gm;
        // Once the cards are in play, time away reloads the game without a refund, so 16 credits
        // are kept in the game and the backend.
        ComeBackAfter(31);
        Assert.False(Run.Shown("dialogPanel"));
        Run.Wait(3);
        Assert.NotSame(playing, Gm);
        Assert.Equal(16, CurrencyManager.instance.Credits);
        Assert.Equal(16, KeptCredits());
        Run.NoExceptions();
    }

    [Fact]
    public void MusicAndEffectsTogglesSwitchSpritesMuteAndAreKept()
    {
        Run.Start();
        Run.LoginAsGuest();
        Assert.Same(Gm.settingsSoundOnSprite, Gm.settingsMusicToggleSprite.sprite2D);
        Assert.Same(Gm.settingsFxOnSprite, Gm.settingsFxToggleSprite.sprite2D);
        // With effects on, opening and closing a screen plays the dialog sound.
        Assert.Contains("[audio] play DialogBox", Printed("GameManager ShowWinPatternsScreen", "GameManager HideWinPatternsScreen"));

        Run.Do("GameManager ToggleMusic");
        Assert.Same(Gm.settingsSoundOffSprite, Gm.settingsMusicToggleSprite.sprite2D);
        Assert.True(SoundManager.instance.musicSource.mute);
        // With effects off, no sound is printed at all.
        string muted = Printed("GameManager ToggleFX", "GameManager ShowWinPatternsScreen", "GameManager HideWinPatternsScreen");
        Assert.Same(Gm.settingsFxOffSprite, Gm.settingsFxToggleSprite.sprite2D);
        Assert.DoesNotContain("[audio] play", muted);

        // Both settings survive a restart in PlayerPrefs as 0.
        Run.Restart();
        Assert.Equal(0, PlayerPrefs.GetInt("isMusicEnabled"));
        Assert.Equal(0, PlayerPrefs.GetInt("isSFXEnabled"));
        Run.LoginAsGuest();
        Assert.Same(Gm.settingsSoundOffSprite, Gm.settingsMusicToggleSprite.sprite2D);
        Assert.Same(Gm.settingsFxOffSprite, Gm.settingsFxToggleSprite.sprite2D);
        Run.Do("GameManager ToggleMusic");
        Assert.False(SoundManager.instance.musicSource.mute);
        // Once effects are back on, taps sound again and the setting is stored as 1.
        Assert.Contains("[audio] play Button_Tap", Printed("GameManager ToggleFX", "GameManager ToggleStandingScreen"));
        Assert.Equal(1, PlayerPrefs.GetInt("isSFXEnabled"));
        Run.NoExceptions();
    }

    [Fact]
    public void StatsWinPatternsAndStoreScreensOpenAndClose()
    {
        Run.Start();
        Run.LoginAsGuest();
        Run.PlayCards(2);
        Run.Do("GameManager ShowPlayerStatsScreen");
        Assert.Equal("HELLO SAM", Run.Text("statsScreen/statsScreenTitleLabel"));
        // Once play begins, stats count one game and the two cards.
        Assert.Equal("1", Run.Text("statsScreen/levelStatLabel"));
        Assert.Equal("0", Run.Text("statsScreen/winsStatLabel"));
        Assert.Equal("1", Run.Text("statsScreen/gamesPlayedStatLabel"));
        Assert.Equal("2", Run.Text("statsScreen/cardsPlayedStatLabel"));
        Assert.Equal(InGameState.StatsScreen, Gm.currentGameState);
        Run.Do("GameManager HidePlayerStatsScreen");
        Assert.False(Run.Shown("statsScreen"));
        Assert.Equal(InGameState.GameScene, Gm.currentGameState);

        Run.Do("GameManager ShowWinPatternsScreen");
        Assert.Equal("WIN PATTERNS", Run.Text("winPatternScreen/label"));
        Run.Do("GameManager HideWinPatternsScreen");
        Assert.False(Run.Shown("winPatternScreen"));

        string[] tabs = { "creditsTab", "coinsTab", "boostersTab" };
        for (int open = 0; open < tabs.Length; open++)
        {
            // The store index picks the tab: 0 is credits, 1 coins and 2 boosters. Only that tab
            // is shown.
            Run.Do("GameManager OpenStore " + open);
            Assert.Equal(InGameState.StoreScreen, Gm.currentGameState);
            for (int tab = 0; tab < tabs.Length; tab++)
                Assert.Equal(tab == open, Run.Shown("uiStore/" + tabs[tab]));
            // The close button and Escape both close the store and return to GameScene.
            Run.Do(open == 0 ? "uiStore CloseStore" : "key Escape");
            Assert.False(Run.Shown("uiStore"));
            Assert.Equal(InGameState.GameScene, Gm.currentGameState);
        }
        Run.NoExceptions();
    }

    [Fact]
    public void RewardVideosPayCreditsOrDoubleTheNextWin()
    {
        Run.Start();
        Run.LoginAsGuest();
        Assert.False(Run.Shown("doubleRewardPanel"));
        // 20 − 15 leaves 5 credits, which is too few for three cards at 2 each, so the
        // out-of-credits dialog opens.
        Run.Do("CurrencyManager SubtractCredits 15");
        Run.Do("GameManager SelectNumberOfCards 3");
        Assert.Equal("Looks like you ran out of Credits", Run.Text("Dialog/body"));
        Assert.Equal("Get Credits", Run.Text("Dialog/yesButton/label"));
        Run.Do("click Dialog/yesButton");
        Run.Wait(1);
        // The Get Credits path brings the balance to 10, both shown and kept.
        Assert.Equal("10", Run.Text("creditsLabel"));
        Assert.Equal(10, KeptCredits());

        Run.PlayCards(1);
        // The 310 s wait outlasts the round. The next menu offers the double-credits video.
        Run.Wait(310);
        Run.Do("uiGameOverScreen Retry");
        Run.Wait(3);
        Assert.Equal("WATCH A VIDEO FOR DOUBLE CREDITS", Run.Text("doubleRewardPanel/label"));
        // Watching the rewarded video hides the offer.
        Assert.Contains("Unity Ads: showing rewardedVideo ad", Printed("GameManager GetDoubleReward", "wait 1"));
        Assert.False(Run.Shown("doubleRewardPanel"));

        WinWithOneCard();
        // The next win shows its credits with the 2x icon.
        Assert.Equal("10 Credits", Run.Text("gameOverScreen/creditsEarnedLabel"));
        Assert.True(Run.Shown("gameOverScreen/twoXCreditRewardIcon"));
        Run.Do("uiGameOverScreen Retry");
        Run.Wait(3);
        Assert.True(Run.Shown("mainMenu"));
        // The offer is not shown again once spent.
        Assert.False(Run.Shown("doubleRewardPanel"));
        Run.NoExceptions();
    }

    [Fact]
    public void PhotonFailuresReloadOrShowTheConnectionError()
    {
        Run.Start();
        Run.LoginAsGuest();
        // With one client the stand-in never loses its connection: it is dropped here and the callback called as Photon would.
        PhotonNetwork.Disconnect();
        Commands.Run("PhotonManager OnConnectionFail DisconnectByServerTimeout");
        Assert.Equal("Please wait. Refreshing lobby list", Run.Text("Dialog/loadingScreen/loadingText"));
        Run.Wait(2);
        // After a connection failure the game goes back to the login scene within two seconds.
        Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
        Assert.Equal("PLAY AS GUEST", Run.Text("loginPanel/guestButton/label"));

        Run.LoginAsGuest();
        GameManager before = Gm;
        PhotonNetwork.Disconnect();
        Commands.Run("PhotonManager OnFailedToConnectToPhoton DisconnectByServerTimeout");
        // A failure to reconnect with a timeout reloads the game to the menu, and the loading text
        // differs by one comma.
        Assert.Equal("Please wait, Refreshing lobby list", Run.Text("Dialog/loadingScreen/loadingText"));
        Run.Wait(3);
        Assert.NotSame(before, Gm);
        Assert.True(Run.Shown("mainMenu"));

        // A countdown RPC reaching a client still choosing cards needs another player's room: not reachable with one client.
        before = Gm;
        // DisconnectPhoton with false reloads back to the menu.
        Run.Do("PhotonManager DisconnectPhoton false");
        Run.Wait(3);
        Assert.NotSame(before, Gm);
        Assert.True(Run.Shown("mainMenu"));

        PhotonNetwork.Disconnect();
        Run.Do("PhotonManager OnFailedToConnectToPhoton ExceptionOnConnect");
        // A connect exception shows an error dialog, and its OK button quits the app.
        Assert.Equal("Connection error. Check your internet connection", Run.Text("Dialog/body"));
        Assert.Contains("Application.Quit", Printed("click Dialog/okButton"));
        Run.NoExceptions();
    }

    [Fact]
    public void BoardSwapAndSwipesMoveTheSecondRowOnAPhone()
    {
        Run.Start();
        Run.LoginAsGuest();
        Run.PlayCards(4);
        Assert.True(Run.Shown("boardSwapButton"));
        Transform top = Gm.cards[0].transform, bottom = Gm.cards[2].transform, swap = Gm.boardSwapButton.transform;
        // With the default launch, four cards put the second row at −900 and turn the swap button
        // 180°.
        Assert.Equal(-900, bottom.localPosition.y, 1);
        Assert.Equal(180, swap.eulerAngles.z, 1);
        // A swipe at x = 300 does nothing. An upward swipe at x = 960 raises the second row to 0
        // and moves the first row to 900.
        Run.Do("swipe 300 300 300 800");
        Run.Wait(1);
        Assert.Equal(-900, bottom.localPosition.y, 1);
        Run.Do("swipe 960 300 960 800");
        Run.Wait(0.6f);
        Assert.Equal(0, bottom.localPosition.y, 1);
        Assert.Equal(900, top.localPosition.y, 1);
        Assert.Equal(0, swap.eulerAngles.z, 1);
        Run.Do("swipe 960 800 960 300");
        Run.Wait(0.6f);
        Assert.Equal(-900, bottom.localPosition.y, 1);
        Assert.Equal(180, swap.eulerAngles.z, 1);
        // The second toggle comes while the first is still moving and is ignored, so the cards end
        // in the raised position.
        Run.Do("GameManager ToggleCardsPosition");
        Run.Do("GameManager ToggleCardsPosition");
        Run.Wait(0.6f);
        Assert.Equal(0, bottom.localPosition.y, 1);

        UIPanel standing = Gm.standingScreenScrollView.GetComponent<UIPanel>();
        Assert.Equal(2, standing.sortingOrder);
        Run.Do("GameManager ToggleStandingScreen");
        // The standing screen toggles its sorting order between 2 and −2. A toggle within 0.2 s of
        // the last one is ignored.
        Assert.Equal(-2, standing.sortingOrder);
        Run.Do("GameManager ToggleStandingScreen");
        Assert.Equal(-2, standing.sortingOrder);
        Run.Wait(0.2f);
        Run.Do("GameManager ToggleStandingScreen");
        Assert.Equal(2, standing.sortingOrder);
        Run.NoExceptions();
    }

    [Fact]
    public void CardsTakeTheWebGLTabletOrPhoneLayout()
    {
        var launches = new[] { ("WebGLPlayer", "1920x1080", "cardThreePositions"), ("Android", "1024x768", "cardThreeTabPositions"), ("Android", "1920x1080", "cardThreePhonePositions") };
        // Each launch passes platform and screen size. The expected layout field is read from
        // GameManager by name.
        foreach ((string platform, string screen, string layout) in launches)
        {
            Run.Start("--platform", platform, "--screen", screen);
            Run.LoginAsGuest();
            Run.Do("GameManager SelectNumberOfCards 3");
            Run.Wait(3);
            Transform[] places = ((CardsGridPosition)typeof(GameManager).GetField(layout).GetValue(Gm)).positions;
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(places[i].localPosition, Gm.cards[i].transform.localPosition);
                Assert.Equal(places[i].localScale, Gm.cards[i].transform.localScale);
            }
            // The swap button is shown only with the phone layout.
            Assert.Equal(layout == "cardThreePhonePositions", Run.Shown("boardSwapButton"));
            Run.NoExceptions();
        }
    }

    [Fact]
    public void LoadingGifWildCardSpinAndParticleCameraAnimate()
    {
        Run.Start();
        Run.LoginAsGuest();
        Run.Do("GameManager SelectNumberOfCards 2");
        // Part way into the countdown the loading animation is on screen.
        Run.Wait(3.3f);
        UI2DSprite gif = Run.Get<BingoGIFPlayer>().gif;
        HashSet<Sprite> shown = new HashSet<Sprite>();
        for (int i = 0; i < 6; i++)
        {
            Run.Wait(0.1f);
            shown.Add(gif.sprite2D);
        }
        // Over 0.6 s at least three different frames show, all taken from the player's sprite
        // list.
        Assert.True(shown.Count >= 3);
        Assert.Subset(new HashSet<Sprite>(Run.Get<BingoGIFPlayer>().sprites), shown);

        Run.Wait(11);
        // Three star hits during play bring up the booster offer with its particle.
        for (int i = 0; i < 3; i++)
            Run.Do("GameManager HandleStars");
        Run.Wait(1.5f);
        Assert.True(Gm.wildCardParticle.activeInHierarchy && Gm.wildCardParticle.GetComponent<ParticleSystem>().isPlaying);
        Transform wildCard = Gm.useWildCardSprite.transform;
        Assert.True(wildCard.gameObject.activeInHierarchy);
        Quaternion before = wildCard.localRotation;
        Run.Wait(1);
        // The offered booster spins about 20° a second around y.
        Assert.InRange((Quaternion.Inverse(before) * wildCard.localRotation).eulerAngles.y, 19.5f, 20.5f);

        ParticleCamera particles = Run.Get<ParticleCamera>();
        GameObject clip = particles.wildCardParticle;
        Transform from = Gm.cards[0].cells[0].transform, to = Gm.cards[1].cells[24].transform;
        // ShowClip plays the clip on the Particles layer at the source cell. TweenClipTo reaches
        // the target within 0.6 s, and HideClip deactivates it.
        particles.ShowClip(clip, ParticleCamera.ParticleType.Particle, from);
        Assert.True(clip.activeInHierarchy);
        Assert.True(clip.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(LayerMask.NameToLayer("Particles"), clip.layer);
        Assert.Equal(from.position, clip.transform.position);
        particles.TweenClipTo(clip, to, 0.5f);
        Run.Wait(0.6f);
        Assert.Equal(to.position, clip.transform.position);
        particles.HideClip(clip);
        Assert.False(clip.activeInHierarchy);
        Run.NoExceptions();
    }

    [Fact]
    public void NumberBoardFitsTabletAndSixteenByTenScreens()
    {
        foreach (string screen in new[] { "1024x768", "1920x1200" })
        {
            Run.Start("--screen", screen);
            Run.LoginAsGuest();
            Run.PlayCards(1);
            NumberPanel board = Run.Get<NumberPanel>();
            bool tablet = screen == "1024x768";
            // A 1024x768 screen takes the tablet grid position and row height, and 1920x1200 takes
            // the 10:16 values.
            Assert.Equal(tablet ? board.tabGridYPos : board.tenXSixteenGridYPos, board.grid.transform.localPosition.y);
            Assert.Equal(tablet ? board.tabGridYScale : board.tenXSixteenGridYScale, board.grid.GetComponent<UIGrid>().cellHeight);
            Run.NoExceptions();
        }
    }
}
