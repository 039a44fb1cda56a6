/*
 * Builds the login and game scenes in code: it creates GameObjects and components and assigns
 * their fields as a scene file would. Register hands the two build methods to EngineHost under
 * their scene names. Make, Label and Button are small creation helpers. Fill reflects over a
 * component's serialized fields and supplies each unset one: empty strings and collections, blank
 * sprites, or new child objects. It recurses into game components it creates. Order matters:
 * fields a build method reads afterwards, such as ads.nativeAd or gm.winPatternScreen, exist only
 * once the matching Fill call has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NiobiumStudios;
using UnityEngine;

namespace Play
{
    /// <summary>The two scenes, built in code and wired as the scene files would be.</summary>
    public static class Scenes
    {
        /// <summary>Builds the game scene's GameManager with online multiplayer off (--offline).</summary>
        public static bool offline;

        public static void Register()
        {
            EngineHost.RegisterScene("LoginScene", BuildLogin);
            // The game scene is registered under Game.gameSceneName, the name the game uses.
            EngineHost.RegisterScene(Game.gameSceneName, BuildGame);
        }

        static void BuildLogin()
        {
            Make<PreferenceManager>("PreferenceManager");
            SoundManager sound = Make<SoundManager>("SoundManager");
            // The values set by hand before Fill are kept, because Fill skips fields that already
            // hold a value.
            sound.musicVolume = 0.5f;
            sound.sfxVolume = 0.75f;
            Fill(sound);
            SoundSystem soundSystem = sound.gameObject.AddComponent<SoundSystem>();
            // This must follow Fill(sound), which is what creates musicSource; before it, the
            // reference would be null.
            soundSystem.refBgAudioSource = sound.musicSource;
            // A looping stereo clip of 44100 × 60 samples at 44100 Hz, that is one minute of
            // audio.
            sound.musicSource.clip = AudioClip.Create("BackgroundMusic", 44100 * 60, 2, 44100, false);
            sound.musicSource.loop = true;
            Fill(soundSystem);
            PlayFabManager playFab = Make<PlayFabManager>("PlayFabManager");
            playFab.playFabTitleID = "BINGO";
            Fill(playFab);
            FacebookManager facebook = Make<FacebookManager>("FacebookManager");
            facebook.gameName = "Bingo";
            facebook.facebookAppURL = "https://example.com/bingo";
            facebook.appAccessToken = "1234567890|app-token";
            Fill(facebook);
            TwitterManager twitter = Make<TwitterManager>("TwitterManager");
            twitter.gameName = "Bingo";
            twitter.hashTag = "Bingo";
            twitter.appStoreBitlyLink = "https://example.com/bingo";
            Fill(twitter);
            Fill(Make<IOSManager>("IOSManager"));
            PhotonManager photon = Make<PhotonManager>("PhotonManager");
            photon.maxPlayersPerRoom = 20;
            Fill(photon);
            Fill(Make<CurrencyManager>("CurrencyManager"));
            AdsManager ads = Make<AdsManager>("AdsManager");
            ads.gameID = "1234567";
            Fill(ads);
            // The native ad that Fill created is hidden, so only AdsManager.ShowNativeAd reveals
            // it.
            ads.nativeAd.SetActive(false);
            DailyRewardsInterface rewards = Make<DailyRewardsInterface>("DailyRewards");
            rewards.canvas = Make<Canvas>("canvas", rewards.transform);
            rewards.canvas.gameObject.SetActive(false);
            GameObject login = Make("loginPanel");
            // PlayFabManager.instance is read when the button is clicked, not when the scene is
            // built.
            Button("guestButton", login.transform, "PLAY AS GUEST", () => PlayFabManager.instance.LoginAsGuest(PreferenceManager.guestName));
            Button("facebookButton", login.transform, "LOGIN WITH FACEBOOK", () => PlayFabManager.instance.LoginToFacebook());
            BuildDialog();
        }

        static void BuildGame()
        {
            // Objects under this inactive root are not active in the hierarchy, so the card and
            // opponent templates kept here never show in Find or Look.
            Transform prefabs = Make("Prefabs", null, false).transform;
            GameManager gm = Make<GameManager>("GameManager");
            // --offline switches online multiplayer off for the whole game scene.
            gm.onlineMultiplayerEnabled = !offline;
            gm.playStoreDevID = "BingoGames";
            gm.uiCamera = Make<Camera>("uiCamera", gm.transform);

            NumberPanel board = Make<NumberPanel>("NumberPanel", null, false);
            UIGrid boardGrid = Make<UIGrid>("grid", board.transform);
            boardGrid.maxPerLine = 15;
            boardGrid.cellWidth = boardGrid.cellHeight = 40;
            // The board's grid uses 15 per line and 40-unit cells, and starts disabled.
            boardGrid.enabled = false;
            board.grid = boardGrid.gameObject;
            UI2DSprite ball = Make<UI2DSprite>("Ball", board.transform);
            Label("number", ball.transform, "0").color = Color.black;
            board.cellPrefab = ball.gameObject;
            board.highlightColors = new[] { new Color(0.2f, 0.4f, 1f), new Color(1f, 0.2f, 0.2f), new Color(0.6f, 0.6f, 0.6f), new Color(0.2f, 0.8f, 0.3f), new Color(1f, 0.8f, 0.1f) };
            board.tabGridYPos = -20;
            board.tabGridYScale = 36;
            board.tenXSixteenGridYPos = -10;
            board.tenXSixteenGridYScale = 38;
            // Both GameManager fields refer to the same board object.
            gm.NumberPanelObject = gm.refNumberPanel = board.gameObject;

            BallSpawner spawner = Make<BallSpawner>("BallSpawner", board.transform);
            spawner.numberPanel = board;
            // Fill creates the spawner's unset references, such as its ball label, before the
            // spawner is disabled.
            Fill(spawner);
            spawner.enabled = false;
            gm.ballSpawner = spawner;

            gm.uiGameOverScreen = Make<UIGameOverScreen>("uiGameOverScreen", gm.transform);
            // Each nesting string is "parent<children". Won and lost objects, labels and icons go
            // under gameOverScreen, and standingOrdinalLabel sits one level further down, under
            // standingLabel.
            Fill(gm.uiGameOverScreen, "gameOverScreen<wonObject lostObject twitterButton standingLabel cardsPlayedLabel coinsEarnedLabel creditsEarnedLabel xpLabel twoXCoinRewardIcon twoXCreditRewardIcon", "standingLabel<standingOrdinalLabel");
            GameObject table = Make("playersTable", gm.transform);
            table.AddComponent<UIPanel>();
            gm.standingScreenScrollView = table.AddComponent<UIScrollView>();
            gm.playersTransParent = table.transform;
            gm.cardPrefab = CardPrefab(prefabs);
            UIDragScrollView opponent = Make<UIDragScrollView>("Opponent", prefabs);
            Fill(opponent.gameObject.AddComponent<Player>());
            gm.opponentPrefab = opponent.gameObject;

            // Card places: WebGL one row; tablet 3-4 cards in two rows on screen; phone 3-4 cards with the second row
            // 900 below, off screen until the board swap moves it up (GameManager.ToggleCardsPosition).
            string[] counts = { "One", "Two", "Three", "Four" }, layouts = { "", "Tab", "Phone" };
            // Twelve grids are built: 1 to 4 cards for each of the layouts "", "Tab" and "Phone".
            for (int l = 0; l < 3; l++)
                for (int n = 1; n <= 4; n++)
                {
                    // This gives names such as "cardThreeTabPositions". The name must equal a
                    // public GameManager field, which GetField looks up below.
                    string field = "card" + counts[n - 1] + layouts[l] + "Positions";
                    CardsGridPosition grid = Make<CardsGridPosition>(field, gm.transform);
                    grid.positions = new Transform[n];
                    for (int i = 0; i < n; i++)
                    {
                        Transform t = grid.positions[i] = Make<WireGizmo>("position" + (i + 1), grid.transform).transform;
                        bool twoRows = l > 0 && n > 2;
                        // In one row, x is spaced around 0: WebGL with 3 cards gives -320, 0, 320,
                        // and Tab or Phone with 2 gives -260, 260. With two rows, cards alternate
                        // -260/260, and a third card of three sits at x 0.
                        float x = twoRows ? (n == 3 && i == 2 ? 0 : (i % 2 == 0 ? -260 : 260)) : (i - (n - 1) / 2f) * (l == 0 ? 320 : 520);
                        // Tablet rows sit at y 220 and -220. The phone's second row is at -900.
                        // One-row layouts stay at y 0.
                        float y = !twoRows || i < 2 ? (l == 1 && twoRows ? 220 : 0) : (l == 1 ? -220 : -900);
                        t.localPosition = new Vector3(x, y, 0);
                        // A single card has scale 1 and tablet two-row layouts 0.7. WebGL shrinks
                        // with the count as 1.1 - 0.15n (2 cards 0.8, 4 cards 0.5). Everything
                        // else is 0.9.
                        t.localScale = Vector3.one * (n == 1 ? 1f : l == 1 && twoRows ? 0.7f : l == 0 ? 1.1f - 0.15f * n : 0.9f);
                    }
                    // The grid is stored into the GameManager field named by this string, found by
                    // reflection.
                    typeof(GameManager).GetField(field).SetValue(gm, grid);
                }

            // Fill runs after the hand-made fields are set so they are kept. The nesting places
            // each named field under its holder, for example xpLabel under xpBar under topPanel.
            Fill(gm, "topPanel<coinsLabel creditsLabel boostersLabel xpBar", "xpBar<xpBarStar xpLabel xpProgressBar",
                "statsScreen<statsScreenTitleLabel levelStatLabel winsStatLabel gamesPlayedStatLabel cardsPlayedStatLabel coinsSpentStatLabel",
                "pauseScreen<pauseScreenStatusText pauseScreenButtonsGrid", "pauseScreenButtonsGrid<linkFacebookButton",
                "wildCardObjectsParentRoot<wildCardObjectsParent useWildCardSprite wildCardLoader getBoostersButton",
                "wildCardObjectsParent<star1Sprite star2Sprite star3Sprite");
            // Objects referenced below exist only now, because Fill(gm) created them, including
            // uiStore's tabs through Fill's recursion.
            gm.winPatternScreen.SetActive(false);
            gm.boardSwapButton.transform.eulerAngles = new Vector3(0, 0, 180);
            gm.pauseScreenStatusText.text = "PAUSED";
            UIGameOverScreen over = gm.uiGameOverScreen;
            // captioned and captions are paired by index, so the two arrays must keep the same
            // length and order.
            GameObject[] captioned = { over.wonObject, over.lostObject, over.twitterButton, gm.doubleRewardPanel, gm.winPatternScreen, gm.linkFacebookButton, gm.getBoostersButton, gm.uiStore.creditsTab, gm.uiStore.coinsTab, gm.uiStore.boostersTab };
            string[] captions = { "YOU WON", "GAME OVER", "TWEET", "WATCH A VIDEO FOR DOUBLE CREDITS", "WIN PATTERNS", "LINK FACEBOOK", "GET BOOSTERS", "CREDITS", "COINS", "BOOSTERS" };
            for (int i = 0; i < captioned.Length; i++) Label("label", captioned[i].transform, captions[i]);
            // useWildCardSprite gets a RotateTransform.
            gm.useWildCardSprite.gameObject.AddComponent<RotateTransform>();
            LeaderboardItem row = Make<LeaderboardItem>("leaderboardItem", gm.statsScreen.transform);
            Fill(row);
            Label("title", gm.mainMenu.transform, "HOW MANY CARDS?");
            for (int n = 1; n <= 4; n++)
            {
                // count is copied on each pass so each button's lambda keeps its own value.
                // Capturing n would give every button 5, its value after the loop.
                int count = n;
                Button("Select_" + n, gm.mainMenu.transform, n + (n == 1 ? " CARD" : " CARDS"), () => GameManager.instance.SelectNumberOfCards(count));
            }

            ParticleCamera particles = Make<ParticleCamera>("ParticleCamera");
            // The star clips are the objects Fill(gm) created; their names end in "Clip", so each
            // one carries a ParticleSystem.
            particles.star1Clip = gm.star1Clip;
            particles.star2Clip = gm.star2Clip;
            particles.star3Clip = gm.star3Clip;
            particles.uiCamera = gm.uiCamera;
            particles.particleCamera = particles.gameObject.AddComponent<Camera>();
            // Fill comes after the shared camera and clips are set, so it only supplies the fields
            // still unset.
            Fill(particles);
            BuildDialog();
        }

        /// <summary>The card prefab: Card, its grid (laid out once Init enables it) and the cell prefab kept as a template.</summary>
        static GameObject CardPrefab(Transform prefabs)
        {
            // The card and its cell template both live under the inactive prefabs root. The cell
            // is a sibling of the card, not its child.
            Card card = Make<Card>("Card", prefabs);
            UIGrid grid = Make<UIGrid>("grid", card.transform);
            grid.maxPerLine = 5;
            grid.cellWidth = grid.cellHeight = 100;
            grid.enabled = false;
            card.gridObject = grid.gameObject;

            UI2DSprite cell = Make<UI2DSprite>("Cell", prefabs);
            cell.gameObject.AddComponent<UIButton>();
            CardCell cardCell = cell.gameObject.AddComponent<CardCell>();
            cardCell.ballNumberLabel = Label("ballNumberLabel", cell.transform, "0");
            // The label starts in textBaseColor, black, and textPressedColor is white.
            cardCell.textBaseColor = cardCell.ballNumberLabel.color = Color.black;
            cardCell.textPressedColor = Color.white;
            Fill(cardCell);
            card.cellPrefab = cell.gameObject;

            // Fill creates bingoButton, goodBingo and badBingo, with badBingo holding its status
            // text and OK button, so the captions below can be attached.
            Fill(card, "badBingo<badBingoStatusText badBingoOkayButton");
            Label("label", card.bingoButton.transform, "BINGO");
            Label("label", card.goodBingo.transform, "BINGO!");
            Label("label", card.badBingoOkayButton.transform, "OK");
            return card.gameObject;
        }

        /// <summary>The scene's Dialog: the panel with title, body and buttons, and the loading overlay with its animation.</summary>
        static void BuildDialog()
        {
            Dialog dialog = Make<Dialog>("Dialog");
            // The dialog panel and the loading screen both start inactive.
            GameObject panel = dialog.dialogPanel = Make("dialogPanel", dialog.transform, false);
            dialog.titleSprite = Make("titleSprite", panel.transform);
            dialog.title = Label("title", panel.transform, "");
            dialog.body = Label("body", panel.transform, "");
            // The dialog's buttons get no listener here.
            dialog.okButton = Button("okButton", panel.transform, "OK", null);
            dialog.yesButton = Button("yesButton", panel.transform, "YES", null);
            dialog.noButton = Button("noButton", panel.transform, "NO", null);
            GameObject loading = dialog.loadingScreen = Make("loadingScreen", dialog.transform, false);
            dialog.loadingText = Label("loadingText", loading.transform, "");
            BingoGIFPlayer gif = loading.AddComponent<BingoGIFPlayer>();
            gif.gif = Make<UI2DSprite>("gif", loading.transform);
            // Four blank 8×8 sprites serve as the loading animation frames, changing every 0.1 s.
            gif.sprites = Enumerable.Range(0, 4).Select(i => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f))).ToArray();
            gif.animationDelay = 0.1f;
        }

        static GameObject Make(string name, Transform parent = null, bool active = true)
        {
            GameObject g = new GameObject(name);
            // worldPositionStays false keeps the local position, rotation and scale as they are
            // under the new parent.
            if (parent != null) g.transform.SetParent(parent, false);
            if (!active) g.SetActive(false);
            return g;
        }

        static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
        {
            // The object is created active, the component is added, and only then is the object
            // deactivated when active is false.
            GameObject g = Make(name, parent);
            T c = g.AddComponent<T>();
            if (!active) g.SetActive(false);
            return c;
        }

        static UILabel Label(string name, Transform parent, string text)
        {
            UILabel label = Make<UILabel>(name, parent);
            label.text = text;
            return label;
        }

        /// <summary>A button with its caption; onClick runs as the NGUI button's click would.</summary>
        static GameObject Button(string name, Transform parent, string caption, Action onClick)
        {
            GameObject b = Make(name, parent);
            b.AddComponent<UIButton>();
            Label("label", b.transform, caption);
            // The listener ignores the clicked GameObject and just runs onClick.
            if (onClick != null) UIEventListener.Get(b).onClick += go => onClick();
            return b;
        }

        /// <summary>
        /// Gives a game component what a scene file would: serialized strings, arrays and lists never null, and each
        /// empty GameObject, Transform or component field a child named after the field (labels "0"; *Animation fields
        /// a GAF clip, *Clip/*Particle fields a particle system), each Sprite field a blank sprite of that name.
        /// "parent&lt;a b" puts fields a and b under field parent.
        /// </summary>
        static void Fill(Component c, params string[] nesting)
        {
            Dictionary<string, string> under = new Dictionary<string, string>();
            foreach (string n in nesting)
                foreach (string f in n.Split('<')[1].Split(' ')) under[f] = n.Split('<')[0];
            List<FieldInfo> fields = new List<FieldInfo>();
            // This walks up the type chain only while types belong to the game's assembly. It
            // takes public fields without [NonSerialized] and non-public fields with
            // [SerializeField], as Unity serializes them.
            for (Type t = c.GetType(); t != null && t.Assembly == typeof(GameManager).Assembly; t = t.BaseType)
                fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => f.IsPublic ? !f.IsDefined(typeof(NonSerializedAttribute)) : f.IsDefined(typeof(SerializeField))));

            Transform Place(string field)
            {
                string p;
                if (!under.TryGetValue(field, out p)) return c.transform;
                // The holder is filled first, which may create it and, recursively, its own
                // holder. First throws if the holder is not a serialized field of this component.
                FieldInfo holder = fields.First(f => f.Name == p);
                FillField(holder);
                object v = holder.GetValue(c);
                return v is GameObject g ? g.transform : ((Component)v).transform;
            }

            void FillField(FieldInfo f)
            {
                object v = f.GetValue(c);
                // Unity objects are tested with their bool conversion, so a destroyed object
                // counts as unset. Any other non-null value means the field is already set.
                if (v is UnityEngine.Object o ? (bool)o : v != null) return;
                Type t = f.FieldType;
                // Strings, arrays and lists are filled even under [HideInInspector]; only the
                // object-type fields below are left null for hidden fields.
                if (t == typeof(string)) f.SetValue(c, "");
                else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
                else if (f.IsDefined(typeof(HideInInspector))) return;
                else if (t == typeof(Sprite))
                {
                    Sprite s = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
                    s.name = f.Name;
                    f.SetValue(c, s);
                }
                else if (t == typeof(GameObject) || t == typeof(Transform))
                {
                    GameObject g = Make(f.Name, Place(f.Name));
                    // Names ending in "Animation" get a GAFMovieClip, and names ending in "Clip"
                    // or "Particle" get a ParticleSystem.
                    if (f.Name.EndsWith("Animation")) g.AddComponent<GAF.Core.GAFMovieClip>();
                    if (f.Name.EndsWith("Clip") || f.Name.EndsWith("Particle")) g.AddComponent<ParticleSystem>();
                    f.SetValue(c, t == typeof(GameObject) ? (object)g : g.transform);
                }
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    // Abstract component types are skipped, since AddComponent cannot create them.
                    Component k = Make(f.Name, Place(f.Name)).AddComponent(t);
                    // Created labels read "0".
                    if (k is UILabel label) label.text = "0";
                    f.SetValue(c, k);
                    // Game-assembly components are filled recursively, so their references exist
                    // too.
                    if (t.Assembly == typeof(GameManager).Assembly) Fill(k);
                }
            }

            // Fields are visited from the derived type to its bases. A field already created
            // through Place is skipped by the check at the start of FillField.
            foreach (FieldInfo f in fields) FillField(f);
        }
    }
}
