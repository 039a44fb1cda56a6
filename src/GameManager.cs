/*
 * Runs one bingo round on the client as a scene-wide singleton: it shows the card-count menu,
 * charges two credits per card, builds and lays out the chosen boards, counts down to the start,
 * and then tracks winners, wild-card boosters and the end-of-game screen. Control flows
 * SelectNumberOfCards → CreateSelectedCards → a room join or, offline, CreatePlayerObject directly
 * → CreateCards → StartPreGameActivities → HandlePreGameActivities, which switches to GameScene
 * and starts ball spawning. currentGameState is the shared switch that Escape handling, pause,
 * overlays and the standing screen all read. Many steps are chained through Invoke with method
 * names as strings, and GoKit tweens address the cur*Val properties by name, so renaming those
 * members breaks the chain without a compile error.
 */
using ExitGames.Client.Photon;
using GAF.Core;
using NiobiumStudios;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

using System;

public class GameManager : MonoBehaviour
{

    /// <summary>
    /// Set by the first GameManager to run Awake; any later copy destroys its own GameObject there,
    /// so other code always reaches that first instance through this field.
    /// </summary>
    public static GameManager instance = null;

    public string playStoreDevID;
    /// <summary>
    /// When false the round runs offline: Start opens the main menu at once, CreateSelectedCards
    /// builds the local player without joining a room, and the countdown and ball spawning run
    /// locally instead of through the master client.
    /// </summary>
    public bool onlineMultiplayerEnabled = true;

    public GameObject mainMenu;
    public GameObject gameScene;
    public UIGameOverScreen uiGameOverScreen;
    public UIStore uiStore;
    public GameObject cardsTable;

    [Header("WebglCards Ref")]
    public CardsGridPosition cardOnePositions;
    public CardsGridPosition cardTwoPositions;
    public CardsGridPosition cardThreePositions;
    public CardsGridPosition cardFourPositions;

    [Header("Phone Ref")]
    public CardsGridPosition cardOnePhonePositions;
    public CardsGridPosition cardTwoPhonePositions;
    public CardsGridPosition cardThreePhonePositions;
    public CardsGridPosition cardFourPhonePositions;
    public GameObject boardSwapButton;

    /// <summary>
    /// True while the lower pair of boards is on screen after a swap; ToggleCardsPosition flips it
    /// on every accepted call.
    /// </summary>
    bool toggleCardsPosition;
    /// <summary>
    /// Lock that blocks a second swap while the 0.4 second move tweens run;
    /// ResetTogglePositionButton clears it 0.5 seconds after each swap.
    /// </summary>
    bool toggleCardsButtonReady;

    [Header("Tab Ref")]
    public CardsGridPosition cardOneTabPositions;
    public CardsGridPosition cardTwoTabPositions;
    public CardsGridPosition cardThreeTabPositions;
    public CardsGridPosition cardFourTabPositions;

    [Space(20)]
    public Transform refSelectCardsIn;
    public Transform refSelectCardsOut;

    public GameObject refNumberPanel;
    public Transform refNumberPanelIn;
    public Transform refNumberPanelOut;

    /// <summary>
    /// Holds 75 flags, one per index 0 to 74; Start allocates the array fresh and clears every
    /// entry before a round.
    /// </summary>
    public bool[] spawnedBalls;

    private InGameState _currentGameState;
    /// <summary>
    /// The setter raises OnGameStateChanged on every assignment, including when the new value
    /// equals the old one, so listeners can see the same state twice, for example when TogglePause
    /// restores prevGameState.
    /// </summary>
    public InGameState currentGameState { get { return _currentGameState; } 
        set { 
            _currentGameState = value;
            if(OnGameStateChanged != null)
            {
                OnGameStateChanged(value);
            }
            }
    }

    public static event Action OnCardsSelected;
    public static event Action<InGameState> OnGameStateChanged;


    public BallSpawner ballSpawner;
    public GameObject NumberPanelObject;

    public Sprite ToggleIn;
    public Sprite ToggleOut;

    [HideInInspector]
    public bool PlayerBingoComplete = false;

    public GameObject cardPrefab;
    [HideInInspector]
    public List<Card> cards;
    public GameObject opponentPrefab;
    public List<Player> players = new List<Player>();
    public List<Player> winners = new List<Player>();

    public UILabel pauseScreenStatusText;
    public Transform playersTransParent;

    public UIPanel topPanel;

    public GameObject winPatternScreen;

    [Header("Player Stats")]
    public GameObject statsScreen;
    public UILabel levelStatLabel;
    public UILabel winsStatLabel;
    public UILabel gamesPlayedStatLabel;
    public UILabel cardsPlayedStatLabel;
    public UILabel coinsSpentStatLabel;
    public UILabel statsScreenTitleLabel;

    [Header("Wild Card")]
    public UI2DSprite star1Sprite;
    public UI2DSprite star2Sprite;
    public UI2DSprite star3Sprite;
    public Sprite disabledStarSprite;
    public Sprite enabledStarSprite;
    public UI2DSprite useWildCardSprite;
    public GameObject wildCardObjectsParent;
    public GameObject wildCardObjectsParentRoot;
    public UI2DSprite wildCardLoader;

    public Sprite InstantWinSprite;
    public Sprite DoublePayoutSprite;
    public Sprite SingleDaubSprite;
    public Sprite DoubleDaubSprite;
    public Sprite CoinRewardSprite;

    public Sprite InstantWinCellSprite;
    public Sprite DoublePayoutCellSprite;
    public Sprite SingleDaubCellSprite;
    public Sprite DoubleDaubCellSprite;
    public Sprite CoinRewardCellSprite;

    public GameObject getBoostersButton;

    /// <summary>
    /// Stars earned since the last wild card was used; HandleStars ignores calls once it passes 3,
    /// and UseWildCard sets it back to 0.
    /// </summary>
    int starsEarnedCount;
    /// <summary>
    /// Tween target addressed by the name string in AnimateWildCardFiller; each tween update copies
    /// it into wildCardLoader.fillAmount.
    /// </summary>
    public float curWildCardLoaderVal { get; set; }
    /// <summary>
    /// False from UseWildCard until ResetWildCards runs, which stops HandleStars from earning stars
    /// during the 10 second cooldown.
    /// </summary>
    public bool canUpdateWildCards = false;
    /// <summary>
    /// Starts as a SingleDaub booster with count 0 so the sprite lookups have a type before any
    /// draw; ShowWildCardButton replaces it with a random owned booster, or null when none is left.
    /// </summary>
    Booster curBooster;

    [Header("Xp Bar")]
    public GameObject xpBar;
    public GameObject xpBarStar;
    public UILabel xpLabel;
    public UIProgressBar xpProgressBar;
    /// <summary>
    /// Tween target for the XP bar; TweenXPBar seeds it from the bar's current value and copies it
    /// back on each update.
    /// </summary>
    public float curXpBarVal { get; set; }

    [Header("Remaining bingos")]
    public UILabel remainingBingosText;
    public UILabel totalPlayersText;
    /// <summary>
    /// Set to maxWinners when the countdown starts and recomputed in ReportWin as maxWinners minus
    /// the winners so far, clamped at 0.
    /// </summary>
    int remainingBingos = 0;

    [Header("Coins")]
    public UILabel coinsLabel;
    /// <summary>
    /// Tween target for the coin label; OnCoinsUpdated seeds it by parsing the label text, so the
    /// label must always hold a plain integer.
    /// </summary>
    public int curCoinsVal { get; set; }

    [Header("Credits")]
    public UILabel creditsLabel;
    public int curCreditsVal { get; set; }

    [Header("Boosters")]
    public UILabel boostersLabel;
    public int curBoostersVal { get; set; }

    [Header("PauseSCreen")]
    public GameObject pauseScreen;
    public GameObject linkFacebookButton;
    public UIGrid pauseScreenButtonsGrid;

    [HideInInspector]
    public bool gamePaused;

    [Header("Particles")]
    public GameObject star1Clip;
    public GameObject star2Clip;
    public GameObject star3Clip;
    public GameObject wildCardParticle;
    public GameObject coinsAddAnimation;
    public GameObject coinsSubtractAnimation;
    public GameObject levelUpAnimation;
    public GameObject levelUpAnimationBannerAnimation;
    public GameObject xpUpdateAnimation;
    public GameObject creditAddAnimation;
    public GameObject creditSubtractAnimation;
    public GameObject boosterSubtractAnimation;
    public GameObject boosterAddAnimation;

    [Header("Player Standing")]
    public UIScrollView standingScreenScrollView;
    public UIPanel standingScreenUIPanel;
    public GameObject standingScreenToggleButton;
    public UI2DSprite switchPanelSprite;
    /// <summary>
    /// Flipped by ToggleStandingScreen; it starts false, so the first call at game start shows the
    /// standings.
    /// </summary>
    bool standingScreenIsVisible;
    /// <summary>
    /// Debounce flag for the standings toggle, cleared 0.1 seconds after each accepted toggle.
    /// </summary>
    bool standingScreenReady;

    [Header("Sound Settings")]
    public UI2DSprite topBarMusicToggleSprite;
    public Sprite topBarSoundOnSprite;
    public Sprite topBarSoundOffSprite;

    public UI2DSprite settingsMusicToggleSprite;
    public Sprite settingsSoundOnSprite;
    public Sprite settingsSoundOffSprite;

    public UI2DSprite settingsFxToggleSprite;
    public Sprite settingsFxOnSprite;
    public Sprite settingsFxOffSprite;

    [Header("Double Reward")]
    public GameObject doubleRewardPanel;

    [Header("Swipe")]
    Vector2 fingerStart = new Vector2();
    Vector2 fingerEnd = new Vector2();
    /// <summary>
    /// Cap on how many bingos are ranked; HandlePreGameActivities lowers it to the player count
    /// when fewer players are in the round, so 4 players and a cap of 10 give a cap of 4.
    /// </summary>
    public int maxWinners = 10;

    public enum Movement { Left, Right, Up, Down };

    /// <summary>
    /// Swipe directions appended by HandleGuesture in order; only a cancelled touch clears the
    /// list.
    /// </summary>
    public List<Movement> movements = new List<Movement>();

    [Space(20)]
    public Camera uiCamera;

    bool isGamePaused;
    public bool didSelectCards;
    bool initComplete;
    bool NumberPanelToggled;
    /// <summary>
    /// Turned on at game start only for three or four cards on a phone outside WebGL, the layouts
    /// that show the board swap button.
    /// </summary>
    bool canUseSwipe;

    [HideInInspector]
    public InGameState prevGameState;

    //Table Ref Switch 
    float initTablePos;

    bool showingTopCards = true;
    /// <summary>
    /// Set when CreateCards starts the countdown and cleared when the round begins;
    /// CheckForInvalidGameStart disconnects if it is still set 30 seconds later.
    /// </summary>
    bool pressedPlayAndGameDidNotStart;

    /// <summary>
    /// Vertical spacing, in local units, between rows of the standings table.
    /// </summary>
    const float TABLEITEMOFFSET = 60;

    DateTime pauseTime;
    /// <summary>
    /// Card count of the current selection, kept so the pause handler can compute the credits to
    /// refund and CreatePlayerObject can size the local player's boards.
    /// </summary>
    int tmpSelectedCardCount = 0;

    /// <summary>
    /// Linear search that returns the first player of type Player, or null before the local player
    /// exists; every caller dereferences it directly, so it is only valid after CreatePlayerObject
    /// has added that player.
    /// </summary>
    public Player localPlayer { get { return players.Find(c => c.playerType == PlayerType.Player); } }


    /// <summary>
    /// Protected so other code cannot construct it with new; Unity creates the component from the
    /// scene instead.
    /// </summary>
    protected GameManager() { }

    void InitPhoton()
    {
        // Reached through Invoke by name one second after the first Awake.
        PhotonManager.instance.StartPhoton();
    }
    void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so a disabled manager stops
        // updating labels and sprites; AdsManager.OnRewarded is handled separately around the
        // reward video.
        Game.OnPlayerXPUpdatedEvent += OnPlayerXPUpdated;
        CurrencyManager.OnCoinsUpdatedEvent += OnCoinsUpdated;
        CurrencyManager.OnBoostersUpdatedEvent += OnBoostersUpdated;
        CurrencyManager.OnCreditsUpdatedEvent += OnCreditsUpdated;
        SoundManager.onMusicToggleEvent += onMusicToggle;
        SoundManager.onFXToggleEvent += onFXToggle;
        PlayFabManager.OnLinkedToFacebookEvent += OnLinkedToFacebook;

    }

    void OnDisable()
    {
        Game.OnPlayerXPUpdatedEvent -= OnPlayerXPUpdated;
        CurrencyManager.OnCoinsUpdatedEvent -= OnCoinsUpdated;
        CurrencyManager.OnBoostersUpdatedEvent -= OnBoostersUpdated;
        CurrencyManager.OnCreditsUpdatedEvent -= OnCreditsUpdated;
        SoundManager.onMusicToggleEvent -= onMusicToggle;
        SoundManager.onFXToggleEvent -= onFXToggle;
        PlayFabManager.OnLinkedToFacebookEvent -= OnLinkedToFacebook;
    }

    void OnDestroy()
    {
        AdsManager.OnRewarded -= OnWatchedRewardVideo;
    }

    void Awake()
    {
        // Only the first instance schedules the Photon start; a duplicate is destroyed before it
        // can subscribe to anything or touch the UI.
        if (instance == null)
        {
            instance = this;
            Invoke("InitPhoton", 1.0f);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Puts every panel into its pre-round state, hiding the store, stats, pause and wild-card
        // objects and the card and opponent templates, and shows a loading screen that stays up
        // until the main menu or the countdown replaces it.
        uiStore.gameObject.SetActive(false);

        curBooster = new Booster(WildCardType.SingleDaub, 0);

        doubleRewardPanel.SetActive(false);
        settingsMusicToggleSprite.sprite2D = PreferenceManager.isMusicEnabled ? settingsSoundOnSprite : settingsSoundOffSprite;
        settingsFxToggleSprite.sprite2D = PreferenceManager.isSFXEnabled ? settingsFxOnSprite : settingsFxOffSprite;

        didSelectCards = false;
        toggleCardsButtonReady = true;
        toggleCardsPosition = false;
        standingScreenIsVisible = false;
        standingScreenReady = true;
        canUpdateWildCards = true;

        wildCardObjectsParent.SetActive(false);
        wildCardObjectsParentRoot.SetActive(false);
        if (boardSwapButton)
            boardSwapButton.SetActive(false);
        statsScreen.SetActive(false);
        mainMenu.SetActive(false);
        remainingBingosText.text = string.Empty;
        pauseScreen.SetActive(false);
        gamePaused = false;
        DialogBox.ShowLoadingScreen("Preparing the game...");

        cardPrefab.SetActive(false);
        useWildCardSprite.gameObject.SetActive(false);
        opponentPrefab.SetActive(false);
        // Init makes Escape offer to quit until the card menu switches the state to CardSelection.
        currentGameState = InGameState.Init;
        NumberPanelToggled = false;
        // A fresh array, so the loop below only restates the default false for all 75 entries.
        spawnedBalls = new bool[75];
        for (int i = 0; i < 75; i++)
        {
            spawnedBalls[i] = false;
        }
       
        uiGameOverScreen.HideGameOverScreen();
      
        // Offline play goes straight to the card menu; with multiplayer enabled the menu is left
        // hidden here.
        if (!onlineMultiplayerEnabled)
        {
            ShowMainMenu();
        }

        InitXP();
        // Pushes the stored balances through the same handlers the currency events use, so the
        // labels tween from their current text to the real values and play the add animations.
        OnCoinsUpdated(CurrencyManager.instance.Coins, true);
        OnBoostersUpdated(CurrencyManager.instance.Boosters, true);
        OnCreditsUpdated(CurrencyManager.instance.Credits, true);
        SoundManager.instance.StopAllSFX();

        // Accounts that already sign in with Facebook do not need the link button, so it is
        // removed and the pause grid is laid out again to close the gap.
        if (Game.GetLoginTypeFromString(PreferenceManager.loginType) == LoginType.Facebook)
        {
            linkFacebookButton.SetActive(false);
            pauseScreenButtonsGrid.Reposition();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Escape first closes an open dialog unless only the loading screen is up; otherwise it
        // acts by state: pause or unpause in play, quit from the menu, init and result screens,
        // close overlays, and nothing during the countdown.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (DialogBox.showingDialog && !DialogBox.showingLoadingScreen)
            {
                DialogBox.CloseDialog();
            }
            else
            {
                switch (currentGameState)
                {
                    case InGameState.PauseScreen:
                        TogglePause();
                        break;
                    case InGameState.Init:
                        QuitGame();
                        break;
                    case InGameState.CardSelection:
                        QuitGame();
                        break;
                    case InGameState.PreGameActivity:
                        break;
                    case InGameState.GameScene:
                        TogglePause();
                        break;
                    case InGameState.ResultScreen:
                        QuitGame();
                        break;
                    case InGameState.WinPatternScreen:
                        HideWinPatternsScreen();
                        break;
                    case InGameState.StatsScreen:
                        HidePlayerStatsScreen();
                        break;
                    case InGameState.StoreScreen:
                        uiStore.CloseStore();
                        break;
                }
            }
        }

        // Runs every frame, but does nothing unless swipe control was enabled at game start.
        HandleGuesture();
    }

    void OnApplicationPause(bool paused)
    {
        Debug.Log("OnApplicationPause " + currentGameState + " didSelectCards " + didSelectCards + " credits " + CurrencyManager.instance.Credits);
        Debug.Log("OnApplicationPause > " + PhotonManager.instance.isMasterClient + " Player.GetNext() available " + (PhotonManager.instance.player.GetNext() !=  null) + " paused " + paused );
        // On pause the handler records the state, whether cards were paid for, and the credits
        // spent, 2 per card, so 3 cards store 6; these values feed RefundTheCredits when the app
        // returns.
        if (paused )
        {
            pauseTime = DateTime.Now;
            Game.stateWhenGamePaused = currentGameState;
            Game.disSelectCardWhenGamePaused = didSelectCards;
            Game.chipsDeductedWhenGameWasPaused = tmpSelectedCardCount * 2;

            // A master client that is about to be suspended hands the master role to the next
            // player and flushes the outgoing commands at once, so the change reaches the server
            // before the app stops running.
            if(PhotonManager.instance.isMasterClient == true && PhotonManager.instance.player.GetNext() != null)
            {
                Debug.Log("Switching MC to " + PhotonManager.instance.player.GetNext().ID);
                PhotonNetwork.SetMasterClient(PhotonManager.instance.player.GetNext());
                PhotonNetwork.networkingPeer.SendOutgoingCommands();
            }
        }
        else
        {
            // Only the menu, countdown and playing states can time out; in any other state a
            // resume simply continues.
            if(currentGameState == InGameState.CardSelection ||
                currentGameState == InGameState.PreGameActivity || 
                currentGameState == InGameState.GameScene)
            {
                DateTime curTime = DateTime.Now;
                TimeSpan t1 = curTime - pauseTime;
                Debug.Log("OnApplicationPause Resume t.Seconds " + t1.TotalSeconds);
                // Away for more than 30 seconds, the client leaves the room and reloads the game
                // scene; the refund check runs first and the reload waits until its dialog is
                // dismissed.
                if (t1.TotalSeconds > 30)
                {
                    RefundTheCredits(() =>
                    {
                        PhotonManager.instance.DisconnectPhoton(true);
                        SceneManager.LoadScene(Game.gameSceneName);
                        DialogBox.ShowLoadingScreen("Please wait...");
                    });
                }
            }
        }
    }

    /// <summary>
    /// Decides from the values stored at pause time whether credits were spent on a round that
    /// never began, refunds them, and calls back once the player closes the alert; in every other
    /// case the callback runs at once.
    /// </summary>
    void RefundTheCredits(System.Action callback)
    {
        Debug.Log("OnDisconnectedFromPhoton  " + currentGameState + " didSelectCards " + Game.disSelectCardWhenGamePaused + " stateWhenGamePaused " + Game.stateWhenGamePaused);


        // Refunds only when the pause came during the countdown, or on the card menu after paying;
        // a pause during play keeps the charge.
        if (Game.stateWhenGamePaused == InGameState.PreGameActivity ||
            (Game.stateWhenGamePaused == InGameState.CardSelection && Game.disSelectCardWhenGamePaused))
        {
            DialogBox.HideLoadingScreen();
            // Stops the countdown coroutine and any pending CreateSelectedCards so the refunded
            // selection cannot still build cards or join a room.
            StopAllCoroutines();
            CancelInvoke("CreateSelectedCards");
            Debug.Log("OnDisconnectedFromPhoton returning money " + Game.chipsDeductedWhenGameWasPaused);
            CurrencyManager.instance.AddCredits(Game.chipsDeductedWhenGameWasPaused);
            DialogBox.Show("Alert",
                Game.chipsDeductedWhenGameWasPaused + " Credits refunded", "OK",
                   delegate (bool okay)
                   {
                       callback?.Invoke();
                   }, false, 2);
            // Clears the stored pause values after showing the alert, so a second resume cannot
            // refund the same credits again.
            Game.stateWhenGamePaused = currentGameState;
            Game.disSelectCardWhenGamePaused = false;
            Game.chipsDeductedWhenGameWasPaused = 0;
        }
        else
        {
            callback?.Invoke();
        }

    }

    /// <summary>
    /// Reads finished touches as swipes: a vertical swipe of more than 10 pixels swaps between the
    /// top and bottom boards, while horizontal swipes are only recorded in movements.
    /// </summary>
    void HandleGuesture()
    {
        if (canUseSwipe)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    fingerStart = touch.position;
                    fingerEnd = touch.position;
                }
                if (touch.phase == TouchPhase.Ended)
                {
                    // Swipes that start in the outer fifth of either side are ignored; on a 1080
                    // pixel wide screen that means x below 216 or above 864. The return leaves the
                    // method, so any other touches in the same frame are skipped too.
                    if (fingerStart.x < (Screen.width * .2) || fingerStart.x > (Screen.width * .8))
                        return;

                    fingerEnd = touch.position;
                    // The larger of the horizontal and vertical distance picks the axis; a swipe
                    // from (500, 300) to (520, 700) moves 20 across and 400 up, so it counts as
                    // Up.
                    if (Mathf.Abs(fingerStart.x - fingerEnd.x) > Mathf.Abs(fingerStart.y - fingerEnd.y))
                    {
                        if (fingerEnd.x - fingerStart.x > 0)
                        {
                            movements.Add(Movement.Right);
                        }
                        else
                        {
                            movements.Add(Movement.Left);
                        }
                    }
                    else
                    {
                        // Up reveals the bottom boards only while the top ones are showing, and
                        // Down does the reverse, so repeated swipes in one direction do not swap
                        // back and forth.
                        if (fingerEnd.y - fingerStart.y > 10)
                        {
                            movements.Add(Movement.Up);
                            if (showingTopCards && toggleCardsButtonReady)
                            {
                                ToggleCardsPosition();
                            }
                        }
                        else if (fingerEnd.y - fingerStart.y < -10)
                        {
                            movements.Add(Movement.Down);
                            if (!showingTopCards && toggleCardsButtonReady)
                            {
                                ToggleCardsPosition();
                            }
                        }
                    }
                    // Resetting the start point to the end point keeps the next Ended phase in the
                    // same touch from measuring the swipe again.
                    fingerStart = touch.position;
                }
                if (touch.phase == TouchPhase.Canceled)
                {
                    // A cancelled touch discards the start point and clears the whole recorded
                    // movement list.
                    fingerStart = Vector2.zero;
                    fingerEnd = Vector2.zero;
                    movements.Clear();
                }
            }
        }
    }

    void OnLinkedToFacebook()
    {
        if (Game.GetLoginTypeFromString(PreferenceManager.loginType) == LoginType.Facebook)
        {
            linkFacebookButton.SetActive(false);
            pauseScreenButtonsGrid.Reposition();
        }
    }

    /// <summary>
    /// The music event passes true when muted, so muted shows the off sprite; the change is also
    /// logged as an analytics event.
    /// </summary>
    void onMusicToggle(bool muted)
    {
        Debug.Log("onMusicToggle " + muted);
        settingsMusicToggleSprite.sprite2D = muted ? settingsSoundOffSprite : settingsSoundOnSprite;
        FacebookManager.instance.LogEvent("Toggle Music", new Dictionary<string, object>() { { "muted", muted } });
    }

    void onFXToggle(bool muted)
    {
        Debug.Log("onFXToggle " + muted);
        settingsFxToggleSprite.sprite2D = muted ? settingsFxOffSprite : settingsFxOnSprite;
        FacebookManager.instance.LogEvent("Toggle FX", new Dictionary<string, object>() { { "muted", muted } });
    }

    /// <summary>
    /// The music sprite updates through onMusicToggle when SoundManager raises its toggle event,
    /// not here.
    /// </summary>
    public void ToggleMusic()
    {
        Debug.Log("ToggleMusic " + PreferenceManager.isMusicEnabled);

        SoundManager.instance.ToggleMusic();
    }

    /// <summary>
    /// Flips the pause flag and panel together; pausing saves the current state in prevGameState
    /// and restoring puts it back, so QuitGame can tell whether the pause came from active play.
    /// </summary>
    public void TogglePause()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        gamePaused = !gamePaused;
        pauseScreen.SetActive(gamePaused);
        if (gamePaused)
        {
            prevGameState = currentGameState;
            currentGameState = InGameState.PauseScreen;
        }
        else
        {
            currentGameState = prevGameState;
        }
    }

    public void ResumeGame()
    {
        TogglePause();
    }

    /// <summary>
    /// Asks for confirmation and then either abandons the round or closes the application; the
    /// prompt says abandon when the pause came from GameScene.
    /// </summary>
    public void QuitGame()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);

        FacebookManager.instance.LogEvent("QuitGame", new Dictionary<string, object>() {{ "Game State",  prevGameState} });

        DialogBox.Show("Quit Game", "Are you sure you want to" + (prevGameState == InGameState.GameScene ? " abandon" : " quit") + " the game?", "Yes", "No", delegate (bool yes) { 
                
            if(yes)
            {
                FacebookManager.instance.LogEvent("QuitGame Confirmed", new Dictionary<string, object>() { { "Game State", prevGameState } });

                Debug.Log("Quit Game Dialog " + currentGameState);
                // Leaving a round in progress or the result screen, with a paid selection,
                // disconnects from Photon, reloads the game scene and shows an interstitial ad;
                // without a selection it quits the application.
                if (prevGameState == InGameState.GameScene || currentGameState == InGameState.ResultScreen)
                {
                    if (didSelectCards)
                    {
                        PhotonManager.instance.DisconnectPhoton(true);
                        SceneManager.LoadScene(Game.gameSceneName);
                        DialogBox.ShowLoadingScreen("Please wait...");

                        AdsManager.instance.ShowInterstitial();
                    }
                    else
                    {
                        Application.Quit();
                    }
                }
                else
                {
                    Application.Quit();
                }
            }
            else
            {
                FacebookManager.instance.LogEvent("QuitGame Canceled", new Dictionary<string, object>() { { "Game State", prevGameState } });
            }
            
        });
    }

    public void LinkFacebook()
    {
       PlayFabManager.instance.LinkFacebookToGuestAccount();
    }

    public void MoreGames()
    {
        // Opens the store developer page built from playStoreDevID, which is set in the Inspector.
        Application.OpenURL("https://play.google.com/store/apps/dev?id=" + playStoreDevID);
    }

    public void ToggleFX()
    {
        SoundManager.instance.ToggleFX();
    }

    /// <summary>
    /// Sets the level label and tweens the bar; on a level-up it pops the label to twice its size
    /// for 0.3 seconds, plays both level-up clips, and grants credits equal to the new level, so
    /// reaching level 7 adds 7 credits.
    /// </summary>
    void OnPlayerXPUpdated(int curLevel, float normalizedXP, bool didLevelup)
    {
        xpLabel.text = curLevel.ToString();
        TweenXPBar(normalizedXP);
        if (didLevelup)
        {
            xpLabel.transform.scaleTo(0.3f, new Vector3(2, 2, 0)).setOnCompleteHandler((a) =>
                {
                    xpLabel.transform.scaleTo(0.1f, Vector3.one);
                });
            levelUpAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
            levelUpAnimationBannerAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
            CurrencyManager.instance.AddCredits(curLevel);
        }
    }

    /// <summary>
    /// Tweens the coin label from its current text to the new balance over half a second and plays
    /// the add or subtract clip chosen by isIncrement.
    /// </summary>
    void OnCoinsUpdated(int coins, bool isIncrement)
    {
        // Parsing the label gives the tween its start value; text that is not an integer throws
        // here and stops the update.
        curCoinsVal = int.Parse(coinsLabel.text);
        // The jingle plays only when the label already showed more than zero, so the first update
        // from an empty balance is silent.
        if (curCoinsVal > 0)
            SoundManager.instance.PlayOneShot(AudioClips.Coin_Jingle);
        // GoKit finds curCoinsVal by its name string, and the update handler copies each step into
        // the label.
        Go.to(this, 0.5f, new GoTweenConfig().intProp("curCoinsVal", coins)).
        setOnUpdateHandler((a) =>
        {
            coinsLabel.text = curCoinsVal.ToString();
        });
        Debug.Log("OnCoinsUpdated at " + currentGameState + " Coins " + coins);

        if (isIncrement)
        {
            coinsAddAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
        else
        {
            coinsSubtractAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
    }

    void OnCreditsUpdated(int credits, bool isIncrement)
    {
        // Same pattern as coins: the label text is the start value and must be an integer, and the
        // tween writes each step back to the label.
        curCreditsVal = int.Parse(creditsLabel.text);
        if (curCreditsVal > 0)
            SoundManager.instance.PlayOneShot(AudioClips.Coin_Jingle);
        Go.to(this, 0.5f, new GoTweenConfig().intProp("curCreditsVal", credits)).
        setOnUpdateHandler((a) =>
        {
            creditsLabel.text = curCreditsVal.ToString();
        });

        Debug.Log("OnCreditsUpdated at " + currentGameState + " credits " + credits);
        if (isIncrement)
        {
            creditAddAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
        else
        {
            creditSubtractAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
    }

    void OnBoostersUpdated(int boosters, bool isIncrement)
    {
        // Unlike coins and credits there is no tween: the old value is read only to decide on the
        // jingle, and the label jumps straight to the new count.
        curBoostersVal = int.Parse(boostersLabel.text);
        boostersLabel.text = boosters.ToString();

        if (curBoostersVal > 0)
            SoundManager.instance.PlayOneShot(AudioClips.Coin_Jingle);
        // With no boosters left the button to get more replaces the star row and loader; with at
        // least one, the wild-card row is shown again.
        if (boosters < 1)
        {
            getBoostersButton.SetActive(true);
            wildCardObjectsParent.SetActive(false);
            wildCardLoader.gameObject.SetActive(false);
        }
        else
        {
            getBoostersButton.SetActive(false);
            wildCardObjectsParent.SetActive(true);
            wildCardLoader.gameObject.SetActive(true);
        }
        if (isIncrement)
        {
            boosterAddAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
        else
        {
            boosterSubtractAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        }
    }

    /// <summary>
    /// Tweens the XP bar from its current value to the new normalized value and plays the XP clip
    /// each time.
    /// </summary>
    void TweenXPBar(float normalizedXP)
    {
        curXpBarVal = xpProgressBar.value;

        xpUpdateAnimation.GetComponent<GAFMovieClip>().gotoAndPlay(1);
        // A drop in value, such as 0.9 falling to 0.2 after a level-up, runs in 0.1 seconds; any
        // rise takes a full second.
        Go.to(this, normalizedXP < curXpBarVal ? 0.1f : 1f, new GoTweenConfig().floatProp("curXpBarVal", normalizedXP)).
        setOnUpdateHandler((a) =>
        {
            xpProgressBar.value = curXpBarVal;
        });
    }

    void InitXP()
    {
        Game.GetLevelData(PlayFabManager.instance.playerXP);
    }

    /// <summary>
    /// Opens the card-count menu, sets the state to CardSelection, raises the top bar's draw order
    /// above the menu and schedules the rating prompt two seconds later.
    /// </summary>
    public void ShowMainMenu()
    {
        Invoke("Rate", 2f);
        DialogBox.HideLoadingScreen();
        mainMenu.SetActive(true);
        currentGameState = InGameState.CardSelection;
        topPanel.depth = 4;
        topPanel.sortingOrder = 4;
        topPanel.SetDirty();
        star1Clip.SetActive(false);
        star2Clip.SetActive(false);
        star3Clip.SetActive(false);



        //Show DOuble Reward
        DateTime lastDialogShow = DateTime.Now;
        // TryParse overwrites the out value with DateTime.MinValue when the stored text is missing
        // or unparseable, so the elapsed time becomes very large and the panel qualifies on a
        // first run.
        DateTime.TryParse(PreferenceManager.lastAdDialogShowTime, out lastDialogShow);
        TimeSpan t1 = DateTime.Now - lastDialogShow;
        print("can Show Ads Dialog  ? " + t1.TotalMinutes);
        Debug.Log("rewardVideoReady ? " + AdsManager.instance.rewardVideoReady);

        Debug.Log("canShowRewardAd ? " + Game.canShowRewardAd);
        // The double-reward panel needs a loaded reward video, more than 5 minutes since it last
        // appeared, and the Game flag set; when shown it records the time, otherwise daily rewards
        // are started instead.
        if (AdsManager.instance.rewardVideoReady && t1.TotalMinutes > 5 && Game.canShowRewardAd)
        {
            Debug.Log("Show Ads Dialog " + t1.TotalMinutes);
            doubleRewardPanel.SetActive(true);
            PreferenceManager.lastAdDialogShowTime = DateTime.Now.ToString();
        }
        else
        {
            Debug.Log("InitRewards");
            Invoke("InitRewards", 0.01f);
        }
    }

    void InitRewards()
    {
        // The Game flag limits the daily-rewards check to once for as long as that flag stays set.
        if (!Game.didCheckForReward)
        {
            DailyRewardsInterface.instance.Init();
            Game.didCheckForReward = true;
        }
    }

    public void HideDoubleRewardPanel()
    {
        FacebookManager.instance.LogEvent("HideDoubleRewardPanel");
        Invoke("InitRewards", 0.01f);
        doubleRewardPanel.SetActive(false);
    }

    /// <summary>
    /// Closes the panel, plays the reward video and subscribes OnWatchedRewardVideo, then starts
    /// daily rewards in either case.
    /// </summary>
    public void GetDoubleReward()
    {
        doubleRewardPanel.SetActive(false);
        AdsManager.instance.ShowRewardVideo();
        // The handler unsubscribes itself when it fires, or when this GameManager is destroyed, so
        // each request is paired with at most one reward callback.
        AdsManager.OnRewarded += OnWatchedRewardVideo;
        Invoke("InitRewards", 0.01f);
        FacebookManager.instance.LogEvent("GetDoubleReward");
    }

    /// <summary>
    /// Only removes itself from the event and logs analytics; the amount is not used here.
    /// </summary>
    void OnWatchedRewardVideo(int amount)
    {
        AdsManager.OnRewarded -= OnWatchedRewardVideo;
        FacebookManager.instance.LogEvent("OnWatchedRewardVideo");
    }

    /// <summary>
    /// Each call after a paid selection is ignored because didSelectCards stays true; a selection
    /// costs 2 credits per card, so 3 cards need at least 6 credits, and the cards are built one
    /// second later.
    /// </summary>
    public void SelectNumberOfCards(int count)
    {
        if (!didSelectCards)
        {
            tmpSelectedCardCount = count;
            int chips = (count * 2);
            if (chips <= CurrencyManager.instance.Credits)
            {
                SoundManager.instance.PlayOneShot(AudioClips.CardSelect_Sound);
                FacebookManager.instance.LogEvent("SelectNumberOfCards", new Dictionary<string, object>() { { "Count", count } });
                CurrencyManager.instance.SubtractCredits(chips);
                PlayFabManager.instance.UpdateGamesPlayed();
                PlayFabManager.instance.UpdateCardsPlayed(count);
                Invoke("CreateSelectedCards", 1);
                didSelectCards = true;
            }
            else
            {
                // Out of credits on mobile, the dialog offers a reward video, or the credits tab
                // of the store when no video is loaded; other platforms offer a friend invite,
                // with giveRewardCredits set before either reward path starts.
                if (Game.currentPlantform == CurrentPlantform.Android || Game.currentPlantform == CurrentPlantform.Ios)
                {
                    DialogBox.Show("Alert", "Looks like you ran out of Credits", "Get Credits", "Later", delegate (bool watchVideo)
                    {
                        if (watchVideo)
                        {
                            if (AdsManager.instance.rewardVideoReady)
                            {
                                Game.giveRewardCredits = true;
                                AdsManager.instance.ShowRewardVideo();
                            }
                            else
                            {
                                OpenStore((int)StoreTab.CREDITS_TAB);
                            }
                        }
                    });
                }
                else
                {
                    DialogBox.Show("Alert", "Looks like you ran out of coins", "Get Coins", "Later", delegate (bool invite)
                    {
                        if (invite)
                        {
                            Game.giveRewardCredits = true;
                            FacebookManager.instance.Invite();
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Reached by Invoke one second after payment; online it joins a random room, and offline it
    /// builds the local player at once, which in turn creates the cards and the countdown.
    /// </summary>
    void CreateSelectedCards()
    {
        if (onlineMultiplayerEnabled)
            PhotonManager.instance.JoinRandomRoom();
        else
            CreatePlayerObject(PlayFabManager.instance.playFabID, PlayerType.Player);

        if (OnCardsSelected != null)
        {
            // Listeners hear about the selection before the loading text and the menu change, and
            // in online mode before any room has been joined.
            OnCardsSelected();
        }

        DialogBox.ShowLoadingScreen("Playing with " + tmpSelectedCardCount + (tmpSelectedCardCount == 1 ? " Card" : " Cards"));

        mainMenu.SetActive(false);
        topPanel.sortingOrder = 0;
        topPanel.SetDirty();
    }

    /// <summary>
    /// Sends the local card count and PlayFab ID to the room; localPlayer has to exist by this
    /// point, since the lookup returns null otherwise.
    /// </summary>
    public void OnJoinedRoom()
    {
        PhotonManager.instance.UpdatePlayerCardSelectedToAll(PhotonManager.instance.player, localPlayer.selectedCardsCount, PlayFabManager.instance.playFabID);
        Debug.Log("OnJoinedRoom " + PhotonManager.instance.isMasterClient);
    }

    /// <summary>
    /// Adds count new boards to cards, places each in the slot layout for WebGL, tablet or phone,
    /// arms a 30 second start watchdog, and starts the ten-second countdown.
    /// </summary>
    public void CreateCards(int count)
    {
        DialogBox.ShowLoadingScreen("Connecting to Game Room");

        pressedPlayAndGameDidNotStart = true;
        // If the round has not started within 30 seconds, CheckForInvalidGameStart disconnects
        // from Photon.
        Invoke("CheckForInvalidGameStart", 30);

        currentGameState = InGameState.PreGameActivity;

        Debug.Log("CreateCards " + count);
        // Cards are appended without clearing the list first, so the layout below checks
        // cards.Count, the total, not count.
        for (int i = 0; i < count; i++)
        {
            cards.Add(NGUITools.AddChild(cardsTable.gameObject, cardPrefab).GetComponent<Card>());
        }

        // A second pass activates, initialises and names each board Card_1, Card_2 and so on,
        // which assumes cards held only these new boards.
        for (int i = 0; i < count; i++)
        {
            cards[i].gameObject.SetActive(true);
            cards[i].Init();
            cards[i].name = "Card_" + (i + 1);
        }

        // Each layout set gives slot i the position and scale of positions[i]; a total above 4
        // matches no branch and keeps the spawn position.
        if (Game.currentPlantform == CurrentPlantform.WebGL)
        {
            if (cards.Count == 1)
            {
                cards[0].transform.localPosition = cardOnePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardOnePositions.positions[0].localScale;
            }
            else if (cards.Count == 2)
            {
                cards[0].transform.localPosition = cardTwoPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardTwoPositions.positions[0].localScale;

                cards[1].transform.localPosition = cardTwoPositions.positions[1].localPosition;
                cards[1].transform.localScale = cardTwoPositions.positions[1].localScale;
            }
            else if (cards.Count == 3)
            {
                cards[0].transform.localPosition = cardThreePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardThreePositions.positions[0].localScale;

                cards[1].transform.localPosition = cardThreePositions.positions[1].localPosition;
                cards[1].transform.localScale = cardThreePositions.positions[1].localScale;

                cards[2].transform.localPosition = cardThreePositions.positions[2].localPosition;
                cards[2].transform.localScale = cardThreePositions.positions[2].localScale;
            }
            else if (cards.Count == 4)
            {
                cards[0].transform.localPosition = cardFourPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardFourPositions.positions[0].localScale;

                cards[1].transform.localPosition = cardFourPositions.positions[1].localPosition;
                cards[1].transform.localScale = cardFourPositions.positions[1].localScale;

                cards[2].transform.localPosition = cardFourPositions.positions[2].localPosition;
                cards[2].transform.localScale = cardFourPositions.positions[2].localScale;

                cards[3].transform.localPosition = cardFourPositions.positions[3].localPosition;
                cards[3].transform.localScale = cardFourPositions.positions[3].localScale;
            }
        }
        else if (Game.isTablet(uiCamera))
        {
            if (cards.Count == 1)
            {
                cards[0].transform.localPosition = cardOneTabPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardOneTabPositions.positions[0].localScale;
            }
            else if (cards.Count == 2)
            {
                cards[0].transform.localPosition = cardTwoTabPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardTwoTabPositions.positions[0].localScale;

                cards[1].transform.localPosition = cardTwoTabPositions.positions[1].localPosition;
                cards[1].transform.localScale = cardTwoTabPositions.positions[1].localScale;
            }
            else if (cards.Count == 3)
            {
                cards[0].transform.localPosition = cardThreeTabPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardThreeTabPositions.positions[0].localScale;

                cards[1].transform.localPosition = cardThreeTabPositions.positions[1].localPosition;
                cards[1].transform.localScale = cardThreeTabPositions.positions[1].localScale;

                cards[2].transform.localPosition = cardThreeTabPositions.positions[2].localPosition;
                cards[2].transform.localScale = cardThreeTabPositions.positions[2].localScale;
            }
            else if (cards.Count == 4)
            {
                cards[0].transform.localPosition = cardFourTabPositions.positions[0].localPosition;
                cards[0].transform.localScale = cardFourTabPositions.positions[0].localScale;

                cards[1].transform.localPosition = cardFourTabPositions.positions[1].localPosition;
                cards[1].transform.localScale = cardFourTabPositions.positions[1].localScale;

                cards[2].transform.localPosition = cardFourTabPositions.positions[2].localPosition;
                cards[2].transform.localScale = cardFourTabPositions.positions[2].localScale;

                cards[3].transform.localPosition = cardFourTabPositions.positions[3].localPosition;
                cards[3].transform.localScale = cardFourTabPositions.positions[3].localScale;
            }
        }
        else
        {
            if (cards.Count == 1)
            {
                cards[0].transform.localPosition = cardOnePhonePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardOnePhonePositions.positions[0].localScale;
            }
            else if (cards.Count == 2)
            {
                cards[0].transform.localPosition = cardTwoPhonePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardTwoPhonePositions.positions[0].localScale;

                cards[1].transform.localPosition = cardTwoPhonePositions.positions[1].localPosition;
                cards[1].transform.localScale = cardTwoPhonePositions.positions[1].localScale;
            }
            else if (cards.Count == 3)
            {
                cards[0].transform.localPosition = cardThreePhonePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardThreePhonePositions.positions[0].localScale;

                cards[1].transform.localPosition = cardThreePhonePositions.positions[1].localPosition;
                cards[1].transform.localScale = cardThreePhonePositions.positions[1].localScale;

                cards[2].transform.localPosition = cardThreePhonePositions.positions[2].localPosition;
                cards[2].transform.localScale = cardThreePhonePositions.positions[2].localScale;
                // Three or four boards do not all fit on a phone, so the swap button is shown for
                // those layouts only.
                boardSwapButton.SetActive(true);
            }
            else if (cards.Count == 4)
            {
                cards[0].transform.localPosition = cardFourPhonePositions.positions[0].localPosition;
                cards[0].transform.localScale = cardFourPhonePositions.positions[0].localScale;

                cards[1].transform.localPosition = cardFourPhonePositions.positions[1].localPosition;
                cards[1].transform.localScale = cardFourPhonePositions.positions[1].localScale;

                cards[2].transform.localPosition = cardFourPhonePositions.positions[2].localPosition;
                cards[2].transform.localScale = cardFourPhonePositions.positions[2].localScale;

                cards[3].transform.localPosition = cardFourPhonePositions.positions[3].localPosition;
                cards[3].transform.localScale = cardFourPhonePositions.positions[3].localScale;
                boardSwapButton.SetActive(true);
            }
        }

        // The countdown starts at 10 whether this client is the master, a plain online client or
        // offline.
        StartCoroutine(StartPreGameActivities(10));
    }
    /// <summary>
    /// Reached by Invoke 30 seconds after CreateCards; HandlePreGameActivities clears the flag when
    /// the round begins, so this only fires for a round that never started.
    /// </summary>
    void CheckForInvalidGameStart()
    {
        if(pressedPlayAndGameDidNotStart == true)
        {
            Debug.Log("Disconnecting because game did not start in time");
            FacebookManager.instance.LogEvent("TimeoutDisconnect");
            PhotonManager.instance.DisconnectPhoton();
        }
    }

    /// <summary>
    /// Swaps the visible pair of boards on phone layouts with three or four cards: the visible pair
    /// slides 900 units off screen while the other pair moves into its slots over 0.4 seconds, and
    /// the arrow button rotates to match.
    /// </summary>
    public void ToggleCardsPosition()
    {

        if (!toggleCardsButtonReady)
        {
            return;
        }
        toggleCardsPosition = !toggleCardsPosition;

        if (toggleCardsPosition)
        {
            // The hidden boards take the current positions of boards 0 and 1, which is why a swap
            // must wait for the previous tweens to settle.
            cards[2].transform.localPositionTo(0.4f, cards[0].transform.localPosition);
            if (cards.Count == 4)
            {
                cards[3].transform.localPositionTo(0.4f, cards[1].transform.localPosition);
            }
            cards[0].transform.localPositionTo(0.4f, new Vector3(cards[0].transform.localPosition.x, cards[0].transform.localPosition.y + 900, 0));
            cards[1].transform.localPositionTo(0.4f, new Vector3(cards[1].transform.localPosition.x, cards[1].transform.localPosition.y + 900, 0));
            boardSwapButton.transform.eulerAnglesTo(0.4f, new Vector3(0, 0, 0));
            toggleCardsButtonReady = false;
            showingTopCards = false;
        }
        else
        {
            // Swapping back puts board 0 where board 2 sits now; with only three boards, board 1
            // keeps its x and takes board 2's y, so it lands in the same row.
            cards[0].transform.localPositionTo(0.4f, cards[2].transform.localPosition);
            if (cards.Count == 4)
            {
                cards[1].transform.localPositionTo(0.4f, cards[3].transform.localPosition);
            }
            else
            {
                cards[1].transform.localPositionTo(0.4f, new Vector3(cards[1].transform.localPosition.x, cards[2].transform.localPosition.y, 0));
            }
            cards[2].transform.localPositionTo(0.4f, new Vector3(cards[2].transform.localPosition.x, cards[2].transform.localPosition.y - 900, 0));
            if (cards.Count == 4)
            {
                cards[3].transform.localPositionTo(0.4f, new Vector3(cards[3].transform.localPosition.x, cards[3].transform.localPosition.y - 900, 0));
            }
            boardSwapButton.transform.eulerAnglesTo(0.4f, new Vector3(0, 0, 180));
            toggleCardsButtonReady = false;
            showingTopCards = true;
        }

        // The lock lasts 0.5 seconds, longer than the 0.4 second move, so the next swap reads
        // settled positions.
        Invoke("ResetTogglePositionButton", 0.5f);
    }

    void ResetTogglePositionButton()
    {
        toggleCardsButtonReady = true;
    }

    /// <summary>
    /// Drives the one-second countdown: online, only the master client broadcasts the values;
    /// offline, the steps run locally. An online client that is not the master runs neither branch,
    /// and the coroutine ends at once.
    /// </summary>
    public IEnumerator StartPreGameActivities(int counter)
    {
        remainingBingos = maxWinners;
        Debug.Log("StartPreGameActivities onlineMultiplayerEnabled " + onlineMultiplayerEnabled + " isMasterClient " + PhotonManager.instance.isMasterClient);
        if (onlineMultiplayerEnabled && PhotonManager.instance.isMasterClient)
        {
            Debug.Log("Online Game Preactivities");
            // Starting from 10 the master sends 10 down to 0, eleven updates one second apart;
            // after sending 2 it locks the room, so no one can join in the last two seconds.
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            PhotonManager.instance.LockTheRoom();
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
            yield return new WaitForSeconds(1);
            PhotonManager.instance.UpdateCoutDownTimer(counter--);
        }

        // Offline the fixed values 10 down to 0 are used, whatever counter was passed in.
        if (!onlineMultiplayerEnabled)
        {
            Debug.Log("Offline Game Preactivities");
            HandlePreGameActivities(10);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(9);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(8);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(7);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(6);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(5);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(4);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(3);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(2);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(1);
            yield return new WaitForSeconds(1);
            HandlePreGameActivities(0);
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Called once per countdown step: values of 1 and above show the count and tick, and the first
    /// call with a value below 1 starts the round.
    /// </summary>
    public void HandlePreGameActivities(int counter)
    {
        DialogBox.ShowLoadingScreen("Game starts in " + (counter));

        if (counter >= 1)
        {
            Debug.Log("HandlePreGameActivities Playing tick sound " + counter + " isMaster " + PhotonManager.instance.isMasterClient);
            SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        }
        // initComplete keeps the round from starting twice if a second zero arrives.
        if (counter < 1 && !initComplete)
        {
            initComplete = true;
            DialogBox.HideLoadingScreen();
            NumberPanelObject.SetActive(true);
            ballSpawner.enabled = true;
            currentGameState = InGameState.GameScene;
            // Only one source draws balls: the master client online, or this client offline.
            if (PhotonManager.instance.isMasterClient && onlineMultiplayerEnabled)
            {
                ballSpawner.StartSpawningBalls();
            }
            if (!onlineMultiplayerEnabled)
            {
                ballSpawner.StartSpawningBalls();
            }

            if (players.Count < maxWinners)
            {
                maxWinners = players.Count;
            }

            remainingBingosText.text = maxWinners + " BINGOS REMAINING";

            // Every pair of players is compared once by PlayFab ID; for each match, the entry that
            // is not the local player is queued for removal.
            List<Player> duplicatePlayers = new List<Player>();
            // Checks every pair of players once for a shared PlayFab ID, and queues the entry of
            // the pair that is not the local player.
            for (int i = 0, curCount = players.Count; i < curCount; i++)
            {
                for (int j = i + 1; j < curCount; j++)
                {
                    if (players[i].playfabID == players[j].playfabID)
                    {
                        duplicatePlayers.Add(players[i].playerType == PlayerType.Player ? players[j] : players[i]);
                    }
                }
            }

            Debug.Log("Player count " + players.Count + " duplicates Count " + duplicatePlayers.Count);
            // If the queue would empty the whole list, nothing is removed and the error is logged
            // instead.
            if (duplicatePlayers.Count >= players.Count)
            {
                Debug.LogError("Something went wrong while removing duplicate entries");
            }
            else
            {
                for (int i = 0; i < duplicatePlayers.Count; i++)
                {
                    // Find by reference returns null for an entry already removed by an earlier
                    // match, and those entries are skipped.
                    Player player = players.Find(c => c == duplicatePlayers[i]);
                    if (player != null)
                    {
                        Debug.Log("Removing Duplicate " + player.playerName + " Type " + player.playerType);
                        players.Remove(player);
                        Destroy(player.gameObject);
                    }
                }
            }

            totalPlayersText.text = players.Count.ToString();
            // Lays out the standings now and then every 5 seconds while the round lasts.
            InvokeRepeating("UpdatePlayersTableNow", 0.01f, 5);

            if (Game.currentPlantform == CurrentPlantform.Android || Game.currentPlantform == CurrentPlantform.Ios)
            {
                standingScreenScrollView.UpdatePosition();
                standingScreenScrollView.ResetPosition();
                standingScreenScrollView.GetComponent<UIPanel>().sortingOrder = -2;
                if (standingScreenUIPanel)
                {
                    standingScreenUIPanel.sortingOrder = -2;
                }
            }
            // Clearing this flag tells the 30 second watchdog that the round did start.
            pressedPlayAndGameDidNotStart = false;
            if (CurrencyManager.instance.Boosters > 0)
            {
                wildCardObjectsParent.SetActive(true);
            }

            Game.canShowRewardAd = true;
            wildCardObjectsParentRoot.SetActive(true);
            // Swiping is turned on only for phone layouts outside WebGL with three or four cards,
            // the same cases that show the swap button.
            if (Game.currentPlantform != CurrentPlantform.WebGL && localPlayer.selectedCardsCount > 2 && !Game.isTablet(uiCamera))
            {
                canUseSwipe = true;
            }
            // Runs after the state has become GameScene, so the toggle is accepted; since the
            // standings start hidden, this shows them at the start of play without a tap sound.
            ToggleStandingScreen(false);
        }
    }

    /// <summary>
    /// Awards one star per call while wild cards can be earned and at least one booster is owned;
    /// the third star schedules the wild-card button one second later, and further calls only raise
    /// the counter.
    /// </summary>
    public void HandleStars()
    {
        if (!canUpdateWildCards)
        {
            return;
        }
        if (CurrencyManager.instance.Boosters < 1)
        {
            return;
        }
        starsEarnedCount++;
        if (starsEarnedCount > 3)
        {
            return;
        }

        // All three sprites are reset to disabled on every call; the particle clip placed over
        // each slot marks the stars already earned.
        useWildCardSprite.gameObject.SetActive(false);
        star1Sprite.sprite2D = disabledStarSprite;
        star2Sprite.sprite2D = disabledStarSprite;
        star3Sprite.sprite2D = disabledStarSprite;

        switch (starsEarnedCount)
        {
            case 1:
                star1Clip.SetActive(true);
                star1Clip.transform.localPosition = star1Sprite.transform.localPosition;
                star1Clip.GetComponent<ParticleSystem>().Play();
                break;
            case 2:
                star2Clip.SetActive(true);
                star2Clip.transform.localPosition = star2Sprite.transform.localPosition;
                star2Clip.GetComponent<ParticleSystem>().Play();
                break;
            case 3:
                star3Clip.SetActive(true);
                star3Clip.transform.localPosition = star3Sprite.transform.localPosition;
                star3Clip.GetComponent<ParticleSystem>().Play();
                Invoke("ShowWildCardButton", 1);
                break;
        }
    }

    /// <summary>
    /// Maps curBooster's type to its button sprite; a type without a case, such as None, returns
    /// null.
    /// </summary>
    public Sprite GetWildCardSprite()
    {
        Sprite wildCardSprite = null;
        switch (curBooster.type)
        {
            case WildCardType.InstantWin:
                wildCardSprite = InstantWinSprite;
                break;
            case WildCardType.DoublePayout:
                wildCardSprite = DoublePayoutSprite;
                break;
            case WildCardType.SingleDaub:
                wildCardSprite = SingleDaubSprite;
                break;
            case WildCardType.DoubleDaub:
                wildCardSprite = DoubleDaubSprite;
                break;
            case WildCardType.CoinReward:
                wildCardSprite = CoinRewardSprite;
                break;
        }

        return wildCardSprite;
    }

    /// <summary>
    /// Same mapping as GetWildCardSprite but for the sprite drawn on a card cell.
    /// </summary>
    public Sprite GetWildCardCellSprite()
    {
        Sprite wildCardSprite = null;
        switch (curBooster.type)
        {
            case WildCardType.InstantWin:
                wildCardSprite = InstantWinCellSprite;
                break;
            case WildCardType.DoublePayout:
                wildCardSprite = DoublePayoutCellSprite;
                break;
            case WildCardType.SingleDaub:
                wildCardSprite = SingleDaubCellSprite;
                break;
            case WildCardType.DoubleDaub:
                wildCardSprite = DoubleDaubCellSprite;
                break;
            case WildCardType.CoinReward:
                wildCardSprite = CoinRewardCellSprite;
                break;
        }

        return wildCardSprite;
    }

    /// <summary>
    /// Picks a booster type uniformly at random among those with a count of at least 1, or returns
    /// null when none is owned.
    /// </summary>
    Booster GetRandomWildCard()
    {
        Booster wildCard = null;
        List<Booster> remainingBoosters = new List<Booster>();
        Debug.Log("GetRandomWildCard boostersData " + PlayFabManager.instance.boostersData.boosters.Count);
        // Copying into a local list lets RemoveAll drop empty entries without changing the shared
        // PlayFab booster data.
        remainingBoosters.AddRange(PlayFabManager.instance.boostersData.boosters);
        Debug.Log("GetRandomWildCard 1 : " + remainingBoosters.Count);
        for (int i = 0; i < remainingBoosters.Count; i++)
        {
            Debug.Log("GetRandomWildCard 2 :  " + remainingBoosters[i].count);
        }
        remainingBoosters.RemoveAll(c => c.count < 1);
        Debug.Log("GetRandomWildCard 3 : " + remainingBoosters.Count);

        if (remainingBoosters.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so the index lies between
            // 0 and Count minus 1.
            wildCard = remainingBoosters[UnityEngine.Random.Range(0, remainingBoosters.Count)];
        }

        return wildCard;
    }

    /// <summary>
    /// Draws the booster to offer; with none left it stops and the earned stars stay on screen
    /// until the next use resets them.
    /// </summary>
    void ShowWildCardButton()
    {
        curBooster = GetRandomWildCard();
        if (curBooster == null)
        {
            Debug.Log("No boosters remaining");
            return;
        }
        useWildCardSprite.sprite2D = GetWildCardSprite();
        useWildCardSprite.gameObject.SetActive(true);
        // The button grows from zero to full size over 0.3 seconds while the outer star clips
        // slide onto the middle star, and HideStars then clears them.
        useWildCardSprite.transform.localScale = Vector3.zero;
        useWildCardSprite.transform.scaleTo(0.3f, Vector3.one);
        star1Sprite.gameObject.SetActive(false);
        star2Sprite.gameObject.SetActive(false);
        star3Sprite.gameObject.SetActive(false);
        star1Clip.transform.localPositionTo(0.2f, star2Sprite.transform.localPosition);
        star3Clip.transform.localPositionTo(0.2f, star2Sprite.transform.localPosition);
        Invoke("HideStars", 0.2f);
        SoundManager.instance.PlayOneShot(AudioClips.BigStarEarned);
    }

    void HideStars()
    {
        wildCardParticle.GetComponent<ParticleSystem>().Play();
        star1Clip.SetActive(false);
        star2Clip.SetActive(false);
        star3Clip.SetActive(false);
    }

    /// <summary>
    /// Spends one booster of the drawn type, resets the stars, applies the reward to every card,
    /// and starts a 10 second cooldown before stars can be earned again.
    /// </summary>
    public void UseWildCard()
    {
        CurrencyManager.instance.SubtractBoosters(1, curBooster);
        switch (curBooster.type)
        {
            case WildCardType.None:
                break;
            case WildCardType.InstantWin:
                break;
            case WildCardType.DoublePayout:
                break;
            case WildCardType.SingleDaub:
                break;
            case WildCardType.DoubleDaub:
                break;
            case WildCardType.CoinReward:
                break;
        }

        // With stars reset and canUpdateWildCards false, HandleStars does nothing until
        // ResetWildCards runs.
        starsEarnedCount = 0;
        useWildCardSprite.gameObject.SetActive(false);
        star1Sprite.gameObject.SetActive(true);
        star2Sprite.gameObject.SetActive(true);
        star3Sprite.gameObject.SetActive(true);
        star1Sprite.sprite2D = disabledStarSprite;
        star2Sprite.sprite2D = disabledStarSprite;
        star3Sprite.sprite2D = disabledStarSprite; 
        RewardWildCard();
        wildCardObjectsParent.SetActive(false);
        wildCardLoader.fillAmount = 1;
        AnimateWildCardFiller(10);
        canUpdateWildCards = false;
        FacebookManager.instance.LogEvent("UseWildCard");
    }

    /// <summary>
    /// Tweens the loader's fill from its current value down to 0 over duration seconds and ends the
    /// cooldown one second after that, so a 10 second fill ends it at 11 seconds.
    /// </summary>
    void AnimateWildCardFiller(float duration)
    {
        curWildCardLoaderVal = wildCardLoader.fillAmount;
        Go.to(this, duration, new GoTweenConfig().floatProp("curWildCardLoaderVal", 0)).
        setOnUpdateHandler((a) =>
        {
            wildCardLoader.fillAmount = curWildCardLoaderVal;
        });
        Invoke("ResetWildCards", duration + 1);
    }

    /// <summary>
    /// Wild cards come back only while boosters remain; otherwise canUpdateWildCards stays false.
    /// </summary>
    void ResetWildCards()
    {
        if (CurrencyManager.instance.Boosters < 1)
        {
            return;
        }
        wildCardObjectsParent.SetActive(true);
        canUpdateWildCards = true;
    }

    /// <summary>
    /// Every type except DoubleDaub and None gives each card one wild cell of that type; DoubleDaub
    /// gives each card two, and None gives nothing.
    /// </summary>
    void RewardWildCard()
    {
        Debug.Log("Rewarding " + curBooster);
        switch (curBooster.type)
        {
            case WildCardType.None:
                break;
            case WildCardType.InstantWin:
            case WildCardType.DoublePayout:
            case WildCardType.SingleDaub:
            case WildCardType.CoinReward:
                RewardDaub();
                break;
            case WildCardType.DoubleDaub:
                RewardDoubleDaub();
                break;
        }
    }

    void RewardDaub()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].GiveRandomWildCard(curBooster.type);
        }
    }

    /// <summary>
    /// Two full passes over the cards, so every card gets two DoubleDaub cells, the first on all
    /// cards before the second on any.
    /// </summary>
    void RewardDoubleDaub()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].GiveRandomWildCard(WildCardType.DoubleDaub);
        }
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].GiveRandomWildCard(WildCardType.DoubleDaub);
        }
    }

    /// <summary>
    /// Builds one AI opponent per entry, passing that entry's PlayFab ID and card data.
    /// </summary>
    public void CreateAiPlayerObjects(AIPlayerCards[] aiCards)
    {
        Debug.Log("CreateAiPlayerObjects " + aiCards.Length);
        for (int i = 0; i < aiCards.Length; i++)
        {
            CreatePlayerObject(aiCards[i].aiPlayerPlayfabID, PlayerType.AI, aiCards[i].cards);
        }
    }

    /// <summary>
    /// Adds a standings row from the opponent template under the players parent, sets its PlayFab
    /// ID before the name lookup, and connects it to the scroll view; AI entries also build their
    /// cards.
    /// </summary>
    public void CreatePlayerObject(string playFabID, PlayerType type, AICardData[] aiCardData = null)
    {
        GameObject go = NGUITools.AddChild(playersTransParent.gameObject, opponentPrefab);
        Player player = go.GetComponent<Player>();
        player.playfabID = playFabID;
        go.transform.localPosition = Vector3.zero;
        go.SetActive(true);
        players.Add(player);
        player.GetOpponentsNameAndFacebookIDFromPlayFab(playFabID);
        player.playerType = type;
        go.GetComponent<UIDragScrollView>().scrollView = playersTransParent.GetComponent<UIScrollView>();
        if (aiCardData != null)
        {
            player.CreateCardsInOtherPlayersGame(aiCardData);
        }

        // For the local player this also sets the card count from the paid selection and builds
        // the boards, so this is the step that leads to CreateCards.
        if (type == PlayerType.Player)
        {
            localPlayer.selectedCardsCount = tmpSelectedCardCount;
            CreateCards(localPlayer.selectedCardsCount);
            localPlayer.UpdateCardsCount(localPlayer.selectedCardsCount);
        }
    }

    /// <summary>
    /// Gathers the card data of every AI player in list order, updates each row's card count, and
    /// sends the whole array to the room in one call.
    /// </summary>
    public void ShareCreatedAICardsToAll()
    {
        List<Player> aiPlayer = players.FindAll(c => c.playerType == PlayerType.AI);
        Debug.Log("ShareCreatedAICardsToAll " + aiPlayer.Count);
        AIPlayerCards[] aiCards = new AIPlayerCards[aiPlayer.Count];
        for (int i = 0; i < aiPlayer.Count; i++)
        {
            aiCards[i] = aiPlayer[i].aiPlayerCards;
            aiPlayer[i].UpdateCardsCount(aiCards[i].cards.Length);
        }

        PhotonManager.instance.UpdateAICardsDataToAll(aiCards);

        Debug.Log("ShareCreatedAICardsToAll Done " + aiCards.Length);
    }

    /// <summary>
    /// Puts every row back at zero before the layout pass, then pulses the winner's row to 1.2
    /// times its size and back over 0.5 seconds each way.
    /// </summary>
    public void UpadatePlayersTable(Player winner)
    {
        for (int i = 0; i < players.Count; i++)
        {
            players[i].transform.localPosition = Vector3.zero;
        }
        UpdatePlayersTableNow();
        winner.transform.scaleTo(0.5f, 1.2f).setOnCompleteHandler((a) =>
        {
            winner.transform.scaleTo(0.5f, 1);
        });
    }

    /// <summary>
    /// Places rows 60 units apart going down: the first at y 0, the second at -60, the third at
    /// -120, in the order of the players list.
    /// </summary>
    public void UpdatePlayersTableNow()
    {
        Debug.Log("UpadatePlayersTableNow");
        initTablePos = TABLEITEMOFFSET;
        for (int i = 0; i < players.Count; i++)
        {
            float y = initTablePos - TABLEITEMOFFSET;
            players[i].transform.localPosition = new Vector3(0, y, 0);
            initTablePos -= TABLEITEMOFFSET;
        }
    }

    /// <summary>
    /// Ranks a reported bingo and decides whether the local player's game is over; a repeat report,
    /// or one after the cap is reached, is not ranked again but still runs the end checks.
    /// </summary>
    public void ReportWin(Player player)
    {
        Debug.Log("ReportWin " + player.name + " ID " + player.playfabID + " player.playerType " + player.playerType);

        // The standing is the winner's position in the list, so with a cap of 4 the third winner
        // gets standing 3 and leaves 1 bingo remaining.
        if (winners.Count < maxWinners && !winners.Contains(player))
        {
            winners.Add(player);
            Debug.Log("Adding Player to the winner list " + winners.Count);
            int standingNumber = winners.Count;
            remainingBingos = maxWinners - standingNumber;
            Debug.Log("remainingBingos " + remainingBingos);
            player.UpdateStandingUI(standingNumber);
            if (player.playerType == PlayerType.Player)
            {
                ProcessLocalWinner(true);
            }
            else
            {
                // An opponent's bingo ends the local game only once no bingos remain.
                if (remainingBingos <= 0)
                {
                    remainingBingos = 0;
                    Debug.Log("Reached max winners count " + standingNumber);
                    ProcessLocalWinner(false);
                }
            }

            // Singular text is used for 1 and for 0.
            remainingBingosText.text = remainingBingos + (remainingBingos <= 1 ? " BINGO REMAINING" : " BINGOS REMAINING");
            Debug.Log("Winners " + standingNumber);
        }
        else
        {
            if (player.playerType == PlayerType.Player)
            {
                ProcessLocalWinner(true);
            }
            else
            {
                if (remainingBingos <= 0)
                {
                    remainingBingos = 0;                 
                    ProcessLocalWinner(false);
                }
            }
        }
    }

    /// <summary>
    /// Offline the local player is ranked directly; online the bingo is sent to every client,
    /// including this one, with the player's PlayFab ID.
    /// </summary>
    public void PlayerReportWin()
    {
        if (!onlineMultiplayerEnabled)
        {
            ReportWin(localPlayer);
        }
        else
        {
            FacebookManager.instance.LogEvent("PlayerReportWin");
            PhotonManager.instance.ReportALLAboutPlayerBingo(PlayFabManager.instance.playFabID);
        }
    }

    /// <summary>
    /// Counts a bingo for the local player when didBingo is true and shows the game-over screen
    /// once every card has a bingo or the winner list is full.
    /// </summary>
    void ProcessLocalWinner(bool didBingo)
    {
        Debug.Log("Processing local winner didBingo " + didBingo);
        if (didBingo)
        {
            localPlayer.totalBingos++;
        }
        Debug.Log("ProcessLocalWinner " +
            "\nmaxWinners " + maxWinners
            + " \nlocalPlayer.totalBingos " + localPlayer.totalBingos
            + " \nlocalPlayer.earnedRank " + localPlayer.earnedRank
            + " \nlocalPlayer.selectedCardsCount " + localPlayer.selectedCardsCount +
            "\nWinners count " + winners.Count);
        if (localPlayer.totalBingos == localPlayer.selectedCardsCount || winners.Count >= maxWinners)
        {
            // A rank within the cap shows a win with that rank.
            if (localPlayer.earnedRank <= maxWinners)
            {
                Debug.Log("Player Won ");
                uiGameOverScreen.Init(true, localPlayer.earnedRank);
            }
            else
            {
                if (winners.Count >= maxWinners)
                {
                    Debug.Log("Player Lost ");
                    // If the list filled on this very bingo, the player is shown as winning at the
                    // last place; otherwise the result is a loss with rank 0.
                    if (didBingo && winners.Count == maxWinners)
                    {
                        uiGameOverScreen.Init(true, maxWinners);
                    }
                    else
                    {
                        uiGameOverScreen.Init(false, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills the stats labels from the PlayFab values, copying the level from the XP label, and
    /// greets the player by name when one is stored.
    /// </summary>
    public void ShowPlayerStatsScreen()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        FacebookManager.instance.LogEvent("ShowPlayerStatsScreen");
        if (!string.IsNullOrEmpty(PlayFabManager.instance.playerTitleDataName))
        {
            statsScreenTitleLabel.text = ("Hello " + PlayFabManager.instance.playerTitleDataName).ToUpper();
        }
        levelStatLabel.text = xpLabel.text;
        winsStatLabel.text = PlayFabManager.instance.wins.ToString();
        gamesPlayedStatLabel.text = PlayFabManager.instance.gamesPlayed.ToString();
        cardsPlayedStatLabel.text = PlayFabManager.instance.cardsPlayed.ToString();
        coinsSpentStatLabel.text = PlayFabManager.instance.coinsSpent.ToString();
        statsScreen.SetActive(true);

        prevGameState = currentGameState;
        currentGameState = InGameState.StatsScreen;
    }

    public void HidePlayerStatsScreen()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        statsScreen.SetActive(false);
        currentGameState = prevGameState;
    }

    public void ShowWinPatternsScreen()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        FacebookManager.instance.LogEvent("ShowWinPatternsScreen");
        winPatternScreen.SetActive(true);
        prevGameState = currentGameState;
        currentGameState = InGameState.WinPatternScreen;
    }

    public void HideWinPatternsScreen()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        winPatternScreen.SetActive(false);
        currentGameState = prevGameState;
    }

    /// <summary>
    /// Shows the store on the tab whose StoreTab value matches index; any other value opens it on
    /// its current tab.
    /// </summary>
    public void OpenStore(int index)
    {
        // Whatever state was current, closing the store is set up to return to GameScene.
        prevGameState = InGameState.GameScene;
        currentGameState = InGameState.StoreScreen;
        uiStore.gameObject.SetActive(true);
        switch (index)
        {
            case (int)StoreTab.CREDITS_TAB:
                uiStore.ShowCreditsTab();
                break;
            case (int)StoreTab.COINS_TAB:
                uiStore.ShowCoinsTab();
                break;
            case (int)StoreTab.BOOSTERS_TAB:
                uiStore.ShowBoostersTab();
                break;
        }
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
    }

    /// <summary>
    /// Shows or hides the standings by moving its panels to draw order 2 or -2, with a quick squash
    /// of the toggle button; a 0.1 second lock blocks repeat toggles.
    /// </summary>
    public void ToggleStandingScreen(bool playSound = true)
    {
        Debug.Log("ToggleStandingScreen " + currentGameState);
        // The tap sound plays before the state check, so it is heard even when the toggle is
        // refused.
        if (playSound)
        {
            SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        }
        
        // Outside GameScene, or within 0.1 seconds of the last toggle, nothing changes.
        if (currentGameState != InGameState.GameScene || !standingScreenReady)
        {
            return;
        }
        standingScreenIsVisible = !standingScreenIsVisible;

        standingScreenScrollView.UpdatePosition();
        standingScreenScrollView.ResetPosition();
        if (standingScreenIsVisible)
        {
            standingScreenScrollView.GetComponent<UIPanel>().sortingOrder = 2;
            if (standingScreenUIPanel)
            {
                standingScreenUIPanel.sortingOrder = 2;
            }
            if (standingScreenToggleButton)
            {
                standingScreenToggleButton.transform.scaleTo(0.1f, new Vector3(0.1f, 1, 1)).setOnCompleteHandler((a) =>
                {
                    standingScreenToggleButton.transform.scaleTo(0.1f, new Vector3(1, 1, 1));
                });
            }
            standingScreenReady = false;
        }
        else
        {
            standingScreenScrollView.GetComponent<UIPanel>().sortingOrder = -2;
            if (standingScreenUIPanel)
            {
                standingScreenUIPanel.sortingOrder = -2;
            }
            if (standingScreenToggleButton)
            {
                standingScreenToggleButton.transform.scaleTo(0.1f, new Vector3(0.1f, 1, 1)).setOnCompleteHandler((a) =>
                {
                    standingScreenToggleButton.transform.scaleTo(0.1f, new Vector3(1, 1, 1));
                });
            }
            standingScreenReady = false;
        }

        Invoke("ResetStadingScreen", 0.1f);
    }

    void ResetStadingScreen()
    {
        standingScreenReady = true;
    }
    /// <summary>
    /// After at least 5 recorded launches, and only if the player has not rated, asks for a rating;
    /// choosing Later sets the launch count back to 0, so the count has to reach 5 again before the
    /// next prompt.
    /// </summary>
    private void Rate()
    {
        print("Rate..........!!!!!" + PreferenceManager.launchCount + " PreferenceManager.didRate " + PreferenceManager.didRate);
        if (PreferenceManager.launchCount >= 5)
        {
            if (!PreferenceManager.didRate)
            {
                DialogBox.Show("Bingo Party", "If you enjoy playing Bingo Party, please take a moment to Rate us. Thanks!", "Rate now", "Later", delegate (bool rateNow)
                {
                    if (rateNow)
                    {
                        RateNow();
                    }
                    else
                    {
                        PreferenceManager.launchCount = 0;
                    }
                });
            }
        }
        else
            return;
    }

    /// <summary>
    /// Marks the game as rated, so Rate will not ask again, and opens the store page for this
    /// application's identifier.
    /// </summary>
    public void RateNow()
    {
        PreferenceManager.didRate = true;
        print("RateMe..........!!!!!" + Application.identifier);
        Application.OpenURL("http://play.google.com/store/apps/details?id=" + Application.identifier);
    }

}
