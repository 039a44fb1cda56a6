/*
 * Drives online multiplayer through Photon: it connects, joins a random room or creates one when
 * none is free, and relays game events between clients as RPCs on a single network view added in
 * Awake. StartPhoton begins the flow, and Photon callbacks move it along from there. On joining a
 * room each client sends a buffered RPC so every peer creates its player object, and the master
 * client also shuffles the balls and sends the order to the others. Ball spawns, winners, AI card
 * data, countdown ticks and card-selection counts reach all clients through RPCs whose handlers
 * call into GameManager and its ball spawner. The disconnectButDontQuit flag, set before a
 * disconnect, decides whether the disconnect callback reloads the scene.
 */
using UnityEngine;
using Photon;
using System.Collections;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;

public class PhotonManager : Photon.PunBehaviour
{
    /// <summary>
    /// Single surviving instance, set in Awake; other components reach the manager through it.
    /// </summary>
    public static PhotonManager instance;
    /// <summary>
    /// Used as the room size when this client has to create a room.
    /// </summary>
    public byte maxPlayersPerRoom;
    private string gameVersion = "1";
    /// <summary>
    /// Seconds of pre-game countdown. It is reset to 10 on joining a room and overwritten by each
    /// countdown RPC. If this client becomes master during pre-game activities, it restarts them
    /// from this value.
    /// </summary>
    private int countdownTimer = 10;
    /// <summary>
    /// Set once the master hands mastership to a player reporting card selection, so the handover
    /// is not repeated. It is cleared on disconnect and when the countdown expires.
    /// </summary>
    private bool switchedMasterClientToStart;
    /// <summary>
    /// When true, the next OnDisconnectedFromPhoton leaves the scene as it is. When false, it shows
    /// a loading screen and reloads the active scene.
    /// </summary>
    private bool disconnectButDontQuit;

    protected PhotonManager() { }

    public PhotonPlayer player
    {
        get
        {
            return PhotonNetwork.player;
        }
    }

    public bool isMasterClient
    {
        get
        {
            return PhotonNetwork.isMasterClient;
        }
    }

    /// <summary>
    /// Counts the players in the current room, this client included.
    /// </summary>
    public int totalPlayersInRooms
    {
        get
        {
            return PhotonNetwork.playerList.Length;
        }
    }

    public bool isInRoom
    {
        get
        {
            return PhotonNetwork.inRoom;
        }
    }

    public Room currentRoom
    {
        get
        {
            return PhotonNetwork.room;
        }
    }

    /// <summary>
    /// Raised at the end of OnJoinedRoom, after the join RPC has been sent and the custom
    /// properties published.
    /// </summary>
    public static event Action OnJoinedRoomEvent;

    /// <summary>
    /// Custom-property keys under which each client publishes its PlayFab ID and display name; they
    /// are read back when a player leaves or becomes master.
    /// </summary>
    public static string PHOTON_CUST_PROP_PLAYFABID = "pID", PHOTON_CUST_PROP_PLAYFABNAME = "pName";

    /// <summary>
    /// Subscribes to the ball spawner's events so the master client can rebroadcast each spawn. The
    /// matching removal in OnDisable stops a disabled manager from receiving them.
    /// </summary>
    void OnEnable()
    {
        BallSpawner.OnBallSpawnedEvent += OnBallSpawned;
        BallSpawner.OnBallSpawnFinishedEvent += OnBallSpawnedFinished;
    }

    void OnDisable()
    {
        BallSpawner.OnBallSpawnedEvent -= OnBallSpawned;
        BallSpawner.OnBallSpawnFinishedEvent -= OnBallSpawnedFinished;
    }

    /// <summary>
    /// Keeps the first manager across scene loads and destroys later copies. The kept one gets a
    /// PhotonView at runtime, set to observe this component.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            gameObject.AddComponent<PhotonView>();
            List<Component> observedComponent = new List<Component>();
            observedComponent.Add(this);
            gameObject.GetComponent<PhotonView>().ObservedComponents = observedComponent;
            // A fixed view ID, identical on every client, so an RPC sent on this view reaches the
            // manager on each peer.
            gameObject.GetComponent<PhotonView>().viewID = 1;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Does nothing unless online play is enabled in GameManager.
    /// </summary>
    public void StartPhoton()
    {
        if (GameManager.instance.onlineMultiplayerEnabled)
            Init();
    }

    private void PrintLog(string message, Color color)
    {
        Debug.Log(message);
    }

    /// <summary>
    /// Because the lobby is auto-joined, a fresh connection ends in OnJoinedLobby rather than in a
    /// room. The flag is set right after Connect, before any callback can run, so a later
    /// disconnect keeps the scene unless DisconnectWithDelay changes the flag.
    /// </summary>
    private void Init()
    {
        PrintLog("Photon Init", Color.red);
        PhotonNetwork.autoJoinLobby = true;
        Connect();
        disconnectButDontQuit = true;
    }

    /// <summary>
    /// If already connected, this goes straight to a random room. Otherwise it connects with the
    /// project settings and this game version, and the lobby callback takes over. The loading
    /// screen stays up until a callback hides it.
    /// </summary>
    public void Connect()
    {
        DialogBox.ShowLoadingScreen("Please wait, searching for rooms");
        if (PhotonNetwork.connected)
        {
            PrintLog("Trying to join random room", Color.red);
            PhotonNetwork.JoinRandomRoom();
        }
        else
        {
            PrintLog("Connect to photon using settings", Color.red);
            PhotonNetwork.ConnectUsingSettings(gameVersion);
        }
    }

    /// <summary>
    /// The disconnect runs in a coroutine after delay seconds. For example, DisconnectPhoton(false,
    /// 2) waits 2 s, clears the flag and disconnects, and the callback then reloads the scene.
    /// </summary>
    public void DisconnectPhoton(bool disconnectButDontQuit = true, float delay = 0)
    {
        PrintLog("DisconnectPhoton :  disconnectButDontQuit " + disconnectButDontQuit + " Delay " + delay, Color.red);
        StartCoroutine(DisconnectWithDelay(disconnectButDontQuit, delay));
    }

    IEnumerator DisconnectWithDelay(bool disconnectButDontQuit, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The flag is overwritten only if a connection still exists after the wait, so a
        // disconnect that already happened in the meantime is left alone.
        if (PhotonNetwork.connected)
        {
            this.disconnectButDontQuit = disconnectButDontQuit;
            PhotonNetwork.Disconnect();
            PrintLog("DisconnectPhoton", Color.red);
        }
    }

    /// <summary>
    /// Clears the mastership-handover flag on every disconnect. With the flag false, it swaps the
    /// loading text, reloads the active scene and hides the daily-rewards canvas; in either case
    /// the flag ends false.
    /// </summary>
    public override void OnDisconnectedFromPhoton()
    {
        switchedMasterClientToStart = false;
        if (!disconnectButDontQuit)
        {
            DialogBox.HideLoadingScreen();
            DialogBox.ShowLoadingScreen("Please wait. Refreshing lobby list");
            SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);

            if (NiobiumStudios.DailyRewardsInterface.instance.canvas.gameObject.activeSelf)
            {
                NiobiumStudios.DailyRewardsInterface.instance.canvas.gameObject.SetActive(false);
            }
            disconnectButDontQuit = true;
        }
        disconnectButDontQuit = false;
    }

    /// <summary>
    /// An exception while connecting is treated as having no network: the user sees an alert whose
    /// button quits the app. Any other cause reloads the active scene to start over.
    /// </summary>
    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        PrintLog("OnFailedToConnectToPhoton : " + cause, Color.red);
        if (cause == DisconnectCause.ExceptionOnConnect)
        {
            DialogBox.HideLoadingScreen();
            DialogBox.Show("Alert", "Connection error. Check your internet connection", "OK", (yes) =>
            {
                Application.Quit();
            }, false, 2f);
        }
        else
        {
            DialogBox.ShowLoadingScreen("Please wait, Refreshing lobby list");
            if (NiobiumStudios.DailyRewardsInterface.instance.canvas.gameObject.activeSelf)
            {
                NiobiumStudios.DailyRewardsInterface.instance.canvas.gameObject.SetActive(false);
            }
            SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
        }
    }

    /// <summary>
    /// A lost live connection sends the player back to the login scene rather than reloading the
    /// current one. It also sets the flag so that a following disconnect callback does not start a
    /// second load.
    /// </summary>
    public override void OnConnectionFail(DisconnectCause cause)
    {
        PrintLog("OnConnectionFail : " + cause, Color.red);
        DialogBox.HideLoadingScreen();
        DialogBox.ShowLoadingScreen("Please wait. Refreshing lobby list");
        SceneManager.LoadSceneAsync("LoginScene");

        if (NiobiumStudios.DailyRewardsInterface.instance.canvas.gameObject.activeSelf)
        {
            NiobiumStudios.DailyRewardsInterface.instance.canvas.gameObject.SetActive(false);
        }
        disconnectButDontQuit = true;
    }

    public override void OnConnectedToPhoton()
    {
        PrintLog("OnConnectedToPhoton : ", Color.red);
    }

    /// <summary>
    /// Logs each listed room and shows the main menu. If the lobby was not actually entered, the
    /// active scene is reloaded. The menu and loading-screen calls after the branch run in both
    /// cases.
    /// </summary>
    public override void OnJoinedLobby()
    {
        if (PhotonNetwork.insideLobby)
        {
            PrintLog("OnJoinedLobby : " + PhotonNetwork.GetRoomList().Length, Color.red);
            foreach (RoomInfo roomInfo in PhotonNetwork.GetRoomList())
            {
                PrintLog(roomInfo.Name + " " + roomInfo.PlayerCount + " " + roomInfo.MaxPlayers, Color.green);
            }
            GameManager.instance.ShowMainMenu();
            DialogBox.HideLoadingScreen();
        }
        else
        {
            PrintLog("OnJoinedLobby  Not in lobby: ", Color.red);
            SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
        }

        GameManager.instance.ShowMainMenu();
        DialogBox.HideLoadingScreen();
    }

    /// <summary>
    /// Joins only when the client can send operations; otherwise it reloads the active scene
    /// instead of queuing the request.
    /// </summary>
    public void JoinRandomRoom()
    {
        if (PhotonNetwork.connectedAndReady)
        {
            PhotonNetwork.JoinRandomRoom();
        }
        else
        {
            Debug.LogError("JoinRandomRoom Photon not ready yet");
            SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
        }
    }

    /// <summary>
    /// There is no open room to join, so this client creates one and becomes its master client.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        PrintLog("OnPhotonRandomJoinFailed " + codeAndMsg[0].ToString(), Color.red);
        CreateRoom();
    }

    /// <summary>
    /// A null name lets the server assign one. The room is listed and stays open until LockTheRoom
    /// closes it.
    /// </summary>
    void CreateRoom()
    {
        PrintLog("CreateRoom ", Color.red);
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.MaxPlayers = maxPlayersPerRoom;
        roomOptions.IsVisible = true;
        roomOptions.IsOpen = true;
        PhotonNetwork.CreateRoom(null, roomOptions, null);
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        PrintLog("OnPhotonCreateRoomFailed " + codeAndMsg[0].ToString(), Color.red);
        SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// The order matters. The master first initialises the shuffle, so the buffered
    /// SendShuffledBallsToAll RPC carries it and later joiners receive it on arrival. Then every
    /// client announces itself with a buffered RPC, so each peer, including later ones, creates its
    /// player object. Finally it publishes its PlayFab ID and name before raising
    /// OnJoinedRoomEvent.
    /// </summary>
    public override void OnJoinedRoom()
    {
        countdownTimer = 10;
        PrintLog("OnJoinedRoom " + isMasterClient + " PlayerCount " + currentRoom.PlayerCount, Color.red);

        if (isMasterClient)
        {
            GameManager.instance.ballSpawner.InitBallSpawner();
            photonView.RPC("SendShuffledBallsToAll", PhotonTargets.OthersBuffered, GameManager.instance.ballSpawner.shuffledBalls);
            PlayFabManager.instance.GetTopPlayersLeaderboard();
        }

        photonView.RPC("CreatePlayerObjectForJoinedPlayer", PhotonTargets.AllBuffered, PlayFabManager.instance.playFabID);
        UpdatePlayerCustomProperties(PHOTON_CUST_PROP_PLAYFABID, PlayFabManager.instance.playFabID, PhotonNetwork.player);
        UpdatePlayerCustomProperties(PHOTON_CUST_PROP_PLAYFABNAME, PlayFabManager.instance.playerTitleDataName, PhotonNetwork.player);

        if (OnJoinedRoomEvent != null)
        {
            OnJoinedRoomEvent();
        }
    }

    /// <summary>
    /// Only logs; new players make themselves known through their own join RPC.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer other)
    {
        PrintLog("OnPhotonPlayerConnected" + other.ID, Color.red);

        if (PhotonNetwork.isMasterClient)
        {
            Debug.Log("OnPhotonPlayerConnected isMasterClient " + PhotonNetwork.isMasterClient);
        }
    }

    /// <summary>
    /// Reads the leaving player's published name for the log, then asks GameManager to rebuild the
    /// players table.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer other)
    {
        string nameOfPlayerLeft = (string)GetPlayerCustomProperties(PHOTON_CUST_PROP_PLAYFABNAME, other);
        PrintLog("OnPhotonPlayerDisconnected " + nameOfPlayerLeft + " was MC ? " + other.IsMasterClient, Color.red);
        PrintLog("OnPhotonPlayerDisonnected isMasterClient " + PhotonNetwork.isMasterClient, Color.red);
        GameManager.instance.UpdatePlayersTableNow();
    }

    /// <summary>
    /// Runs on every client, but only the new master acts. When there is no
    /// leaderboard-around-player data, it removes AI players and, if cards are not selected yet,
    /// requests the top-players leaderboard again. It then takes over the master's duties for the
    /// current state: reshuffling and resending balls in the early states, restarting the pre-game
    /// countdown from the last received value, or resuming spawning in the game scene.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        string mcName = (string)GetPlayerCustomProperties(PHOTON_CUST_PROP_PLAYFABNAME, newMasterClient);
        PrintLog("OnMasterClientSwitched " + mcName, Color.red);

        if (isMasterClient)
        {
            if (PlayFabManager.instance.leaderboardAroundPlayer == null || PlayFabManager.instance.leaderboardAroundPlayer.Count == 0)
            {
                // Remove Ai Players
                for (int i = 0; i < GameManager.instance.players.Count; i++)
                {
                    if (GameManager.instance.players[i].playerType == PlayerType.AI)
                    {
                        Player p = GameManager.instance.players[i];
                        if (p != null)
                        {
                            GameManager.instance.players.Remove(p);
                            Destroy(p.gameObject);
                            // Steps back after a removal so the player that shifts into slot i is
                            // checked next. With [AI, AI, Human], index 0 is removed twice and the
                            // Human stays.
                            i--;
                        }
                    }
                }

                if (!GameManager.instance.didSelectCards)
                {
                    PlayFabManager.instance.GetTopPlayersLeaderboard();
                }
            }
            switch (GameManager.instance.currentGameState)
            {
                case InGameState.Init:
                    GameManager.instance.ballSpawner.InitBallSpawner();
                    // Sent to Others without buffering, so only players already in the room
                    // receive the new order.
                    photonView.RPC("SendShuffledBallsToAll", PhotonTargets.Others, GameManager.instance.ballSpawner.shuffledBalls);
                    break;
                case InGameState.CardSelection:
                    GameManager.instance.ballSpawner.InitBallSpawner();
                    photonView.RPC("SendShuffledBallsToAll", PhotonTargets.Others, GameManager.instance.ballSpawner.shuffledBalls);
                    break;
                case InGameState.PreGameActivity:
                    GameManager.instance.ballSpawner.InitBallSpawner();
                    photonView.RPC("SendShuffledBallsToAll", PhotonTargets.Others, GameManager.instance.ballSpawner.shuffledBalls);
                    // Restarts the countdown from the last value heard from the previous master.
                    StartCoroutine(GameManager.instance.StartPreGameActivities(countdownTimer));
                    break;
                case InGameState.GameScene:
                    GameManager.instance.ballSpawner.StartSpawningBalls();
                    break;
                case InGameState.ResultScreen:
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Only logs the two strings it receives.
    /// </summary>
    [PunRPC]
    private void ChatMessage(string a, string b)
    {
        Debug.Log(string.Format("ChatMessage {0} {1}", a, b));
    }

    /// <summary>
    /// Replaces the local ball order with the master's, so every client draws the same sequence.
    /// </summary>
    [PunRPC]
    private void SendShuffledBallsToAll(int[] suffledBalls)
    {
        GameManager.instance.ballSpawner.shuffledBalls = suffledBalls;
    }

    /// <summary>
    /// The master relays each spawned ball here, and every client, the master included, handles the
    /// number.
    /// </summary>
    [PunRPC]
    private void SendCurrentSpawnedBallToAll(int currentBall)
    {
        GameManager.instance.ballSpawner.HandleCurrentSpawnedBall(currentBall);
    }


    /// <summary>
    /// Runs on every peer for each joiner. The ID is compared with the local PlayFab ID, so the
    /// local player's object is built as Player and everyone else's as Human.
    /// </summary>
    [PunRPC]
    private void CreatePlayerObjectForJoinedPlayer(string playFabId)
    {
        PrintLog("CreatePlayerObjectForJoinedPlayer > " + playFabId, Color.green);
        GameManager.instance.CreatePlayerObject(playFabId, playFabId.Equals(PlayFabManager.instance.playFabID) ? PlayerType.Player : PlayerType.Human);
        GameManager.instance.OnJoinedRoom();
    }

    /// <summary>
    /// Looks up the winner by PlayFab ID in the local players list; a missing entry is only logged.
    /// </summary>
    [PunRPC]
    private void ReportPlayerWinner(string playFabId)
    {
        Player winner = GameManager.instance.players.Find(p => p.playfabID.Equals(playFabId));
        if (winner != null)
        {
            GameManager.instance.ReportWin(winner);
        }
        else
        {
            PrintLog("Winner Not Found. Something went wrong...", Color.red);
        }
    }

    /// <summary>
    /// Received by the non-master clients. It drops the local AI players, then rebuilds them from
    /// the master's card data, which arrives as the byte array produced by Game.ObjectToByteArray.
    /// </summary>
    [PunRPC]
    private void UpdateAICardsDataToOthers(object obj)
    {
        //Remove Ai Players
        for (int i = 0; i < GameManager.instance.players.Count; i++)
        {
            if (GameManager.instance.players[i].playerType == PlayerType.AI)
            {
                Player p = GameManager.instance.players[i];
                if (p != null)
                {
                    GameManager.instance.players.Remove(p);
                    Destroy(p.gameObject);
                    i--;
                }
            }
        }

        AIPlayerCards[] cards = (AIPlayerCards[])Game.ByteArrayToObject((byte[])obj);
        GameManager.instance.CreateAiPlayerObjects(cards);
    }

    /// <summary>
    /// Forwards the master's end-of-spawning signal to the local ball spawner.
    /// </summary>
    [PunRPC]
    private void UpdateAllAboutOnBallSpawnedFinished()
    {
        PrintLog("UpdateAllAboutOnBallSpawnedFinished", Color.green);

        GameManager.instance.ballSpawner.HandleBallSpawnFinished();
    }

    /// <summary>
    /// Each tick from the master updates the countdown, and during pre-game it drives the pre-game
    /// activities. While cards are still being chosen, a value below 2 abandons the match: counter
    /// 1 in CardSelection disconnects, hides the daily-rewards canvas and reloads, while 2 does
    /// nothing. The default DisconnectPhoton keeps the disconnect callback from starting a second
    /// reload.
    /// </summary>
    [PunRPC]
    private void UpdateCountDownTimerToAll(int counter)
    {
        countdownTimer = counter;
        if (GameManager.instance.currentGameState == InGameState.PreGameActivity)
        {
            GameManager.instance.HandlePreGameActivities(countdownTimer);
        }

        if (GameManager.instance.currentGameState == InGameState.CardSelection || !GameManager.instance.didSelectCards)
        {
            if (countdownTimer < 2)
            {
                switchedMasterClientToStart = false;
                DisconnectPhoton();
                if (NiobiumStudios.DailyRewardsInterface.instance.canvas.gameObject.activeSelf)
                {
                    NiobiumStudios.DailyRewardsInterface.instance.canvas.gameObject.SetActive(false);
                }
                SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
            }
        }
    }

    /// <summary>
    /// Buffered to all, so it runs on each client. Before the game starts, the current master hands
    /// mastership to the reporting player once. Every client then updates the card count of that
    /// player, found by PlayFab ID.
    /// </summary>
    [PunRPC]
    private void UpdatePlayerCardSelected(PhotonPlayer player, int numberOfCardsSelected, string playFabId)
    {
        if (isMasterClient && !switchedMasterClientToStart
            && GameManager.instance.currentGameState != InGameState.GameScene
            && GameManager.instance.currentGameState != InGameState.PreGameActivity
            && GameManager.instance.currentGameState != InGameState.ResultScreen)
        {
            PrintLog("Switched MasterClient to " + player.UserId, Color.red);
            PhotonNetwork.SetMasterClient(player);
            switchedMasterClientToStart = true;
        }
        Player p = GameManager.instance.players.Find(c => c.playfabID == playFabId);
        if (p != null)
        {
            PrintLog("UpdatePlayerCardSelected " + player.UserId + " numberOfCardsSelected " + numberOfCardsSelected, Color.red);
            p.UpdateCardsCount(numberOfCardsSelected);
        }
    }

    /// <summary>
    /// Sent to the other clients when a game starts. A client still in Init or card selection
    /// disconnects because it did not start in time.
    /// </summary>
    [PunRPC]
    private void OnGameStarted()
    {
        if (GameManager.instance.currentGameState == InGameState.CardSelection || GameManager.instance.currentGameState == InGameState.Init)
        {
            Debug.Log("Disconnecting because player did not start in time");
            DisconnectPhoton();
        }
    }

    /// <summary>
    /// Sets or replaces one entry in the player's property table, then submits the table through
    /// SetCustomProperties, which shares it with the room.
    /// </summary>
    public void UpdatePlayerCustomProperties(string key, object value, PhotonPlayer player)
    {
        var hash = player.CustomProperties;
        if (hash.ContainsKey(key))
        {
            hash[key] = value;
        }
        else
        {
            hash.Add(key, value);
        }
        player.SetCustomProperties(hash);
    }

    /// <summary>
    /// Returns null and logs when the key is absent, so callers that cast to string get null rather
    /// than an exception.
    /// </summary>
    public object GetPlayerCustomProperties(string key, PhotonPlayer player)
    {
        object outPut = null;
        if (player.CustomProperties.ContainsKey(key))
        {
            outPut = player.CustomProperties[key];
        }
        else
        {
            PrintLog("Key " + key + " Not Found PlayerID : " + player, Color.red);
        }
        return outPut;
    }

    /// <summary>
    /// Same pattern as the player version, applied to the current room, so the client must be in a
    /// room.
    /// </summary>
    public void UpdateRoomCustomProperties(string key, object value)
    {
        var hash = currentRoom.CustomProperties;
        if (hash.ContainsKey(key))
        {
            hash[key] = value;
        }
        else
        {
            hash.Add(key, value);
        }
        currentRoom.SetCustomProperties(hash);
    }

    /// <summary>
    /// Only the master turns a local spawn into an RPC to all clients, so every client follows one
    /// spawn sequence.
    /// </summary>
    private void OnBallSpawned(int currentSpawnedBall)
    {
        if (isMasterClient)
        {
            photonView.RPC("SendCurrentSpawnedBallToAll", PhotonTargets.All, currentSpawnedBall);
        }
    }

    private void OnBallSpawnedFinished()
    {
        if (isMasterClient)
        {
            photonView.RPC("UpdateAllAboutOnBallSpawnedFinished", PhotonTargets.All);
        }
    }

    /// <summary>
    /// Announces a winner to all clients after delay seconds, using a coroutine.
    /// </summary>
    public void ReportALLAboutPlayerBingo(string playFabID, float delay = 0)
    {
        StartCoroutine(ReportALLAboutPlayerBingoDelayed(playFabID, delay));
    }

    private IEnumerator ReportALLAboutPlayerBingoDelayed(string playFabID, float delay)
    {
        yield return new WaitForSeconds(delay);
        photonView.RPC("ReportPlayerWinner", PhotonTargets.All, playFabID);
    }

    /// <summary>
    /// Closing the room stops new players from joining; only the master changes it.
    /// </summary>
    public void LockTheRoom()
    {
        if (isMasterClient)
            currentRoom.IsOpen = false;
    }

    /// <summary>
    /// Serialises the AI cards to bytes for the RPC. The call is buffered so that later joiners
    /// also receive them.
    /// </summary>
    public void UpdateAICardsDataToAll(AIPlayerCards[] aiCards)
    {
        object content = Game.ObjectToByteArray(aiCards);
        photonView.RPC("UpdateAICardsDataToOthers", PhotonTargets.OthersBuffered, content);
    }

    /// <summary>
    /// Skipped when not connected, since the RPC needs a connection.
    /// </summary>
    public void UpdateCoutDownTimer(int counter)
    {
        if (PhotonNetwork.connected)
            photonView.RPC("UpdateCountDownTimerToAll", PhotonTargets.All, counter);
    }

    public void UpdatePlayerCardSelectedToAll(PhotonPlayer player, int numberOfCardsSelected, string playFabId)
    {
        photonView.RPC("UpdatePlayerCardSelected", PhotonTargets.AllBuffered, player, numberOfCardsSelected, playFabId);
    }

    /// <summary>
    /// Buffered to the other clients, so a player who joins later also runs OnGameStarted and
    /// disconnects if it is still before the game.
    /// </summary>
    public void ReportGameStartedToAll(PhotonPlayer player)
    {
        photonView.RPC("OnGameStarted", PhotonTargets.OthersBuffered);
    }
}
