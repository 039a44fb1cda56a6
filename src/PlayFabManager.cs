/*
 * Runs a Unity game's PlayFab session from one persistent object. It logs the player in either
 * with the device's unique identifier as a custom ID or with a Facebook token. Each request's
 * success callback starts the next step: display-name update, account and currency fetch, full
 * user-data fetch, then game-scene load. Player statistics such as XP, wins and games played are
 * kept in fields and written back one key at a time through UpdateUserData. After the scene loads,
 * the leaderboard result creates AI opponents and starts a lookup of the next-ranked player's name
 * and Facebook ID, while static events report logins, fetched data, errors and account linking to
 * other components.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using Facebook.Unity; 
using PlayFab.ClientModels;
using UnityEngine.SceneManagement;
using PlayFab.Json;

/// <summary>
/// Only the first instance survives Awake, so the static instance and all state below belong to one
/// object across scene loads. Every PlayFab call here is asynchronous: results arrive in callbacks,
/// and the login sequence depends on each callback starting the next request.
/// </summary>
public class PlayFabManager : MonoBehaviour {
	
	/// <summary>
	/// Raised with the session ticket as the string, the login route, and whether PlayFab created
	/// the account during this login.
	/// </summary>
	public delegate void SuccessfulLoginHandler(string path, LoginType type, bool isNewAccount);
	public delegate void FailedLoginHandler(string message);
	/// <summary>
	/// Carries a readable message and the call that failed; Facebook login problems are reported
	/// through it too, with a "Facebook Error:" prefix.
	/// </summary>
	public delegate void PlayFabErrorHandler(string message, PlayFabAPIMethods method);
    public delegate void CallbackSuccess(string message, PlayFabAPIMethods method);

    /// <summary>
    /// Raised by OnGetServerTimeSuccess with the server time already converted to local time.
    /// </summary>
    public static event Action<DateTime> OnFetchedServerTimeEvent;
	public static event SuccessfulLoginHandler OnLoginSuccess;
	public static event FailedLoginHandler OnLoginFail;
	public static event PlayFabErrorHandler OnPlayFabErrorEvent;

	/// <summary>
	/// Arguments in order: whether a facebookID record was found, that ID or null, the opponent's
	/// display name, and the opponent's PlayFab ID.
	/// </summary>
	public static event Action<bool, string, string, string> OnFetchedOpponentFacebookIDEvent;

	public static event Action OnFetchedPlayerDataEvent;
	public static event Action OnFetchedTitleDataEvent;
	public static event Action OnFetchedStoreDataEvent;
	public static event Action OnLinkedToFacebookEvent;

    /// <summary>
    /// Raised after combined account info arrives; HandleCallbackSuccess listens on it.
    /// </summary>
    public static event CallbackSuccess OnPlayfabCallbackSuccess;

    /// <summary>
    /// Copied into PlayFabSettings.TitleId in Awake and also used directly in guest login requests.
    /// </summary>
    public string playFabTitleID;
	public TextAsset namesFile;

	/// <summary>
	/// Set from each login result; used to request the player's own combined info and to find the
	/// local player in leaderboard lists.
	/// </summary>
	[HideInInspector]
	public string playFabID;

	/// <summary>
	/// Maps a Facebook ID to that friend's PlayFab ID, filled by GetFriendsListSuccess; a Facebook
	/// ID already present keeps its first value.
	/// </summary>
	public Dictionary<string, string> facebookFriendsData = new Dictionary<string, string>();

	/// <summary>
	/// Replaced as a whole by each GetTitleData response, not merged.
	/// </summary>
	public Dictionary<string, string> titleData = new Dictionary<string, string>();
	/// <summary>
	/// Every user-data record of the logged-in player, keyed by data key, as last returned by
	/// GetCompleteUserData; GetUserDataValue reads from it.
	/// </summary>
	public Dictionary<string, UserDataRecord> completeUserData = new Dictionary<string, UserDataRecord>();
	/// <summary>
	/// Holds the latest GetLeaderboard result in shuffled order; both neighbour lookups search it
	/// by Position, which the shuffle does not change.
	/// </summary>
	public List<PlayerLeaderboardEntry> leaderboardAroundPlayer = new List <PlayerLeaderboardEntry> ();
	public List<PlayerLeaderboardEntry> topPlayersLeaderboard = new List <PlayerLeaderboardEntry> ();


	/// <summary>
	/// Account info from the most recent combined-info fetch; SaveUserAccountInfo serialises it.
	/// </summary>
	public static PlayFab.ClientModels.UserAccountInfo LoggedInUserInfo;

	/// <summary>
	/// Set by the first Awake; any later copy destroys itself instead of replacing it.
	/// </summary>
	public static PlayFabManager instance = null;

	protected PlayFabManager () {}

	public static bool isLoggedInAsGuest = false;
	public static string android_id = string.Empty;
	public static string ios_id = string.Empty;

	/// <summary>
	/// The getter returns the first whitespace-separated word of the full name, or the null or
	/// empty value unchanged; for example "Ana Maria Lopez" gives "Ana". The setter stores the full
	/// string as given.
	/// </summary>
	public string playerTitleDataName{
		get {
			if (string.IsNullOrEmpty(playerTitleDataFullName))
				return playerTitleDataFullName;
			string[] splitNames = playerTitleDataFullName.Split();
			return  splitNames[0];
		}
		set {
			playerTitleDataFullName = value;
		}
	}
	public string playerTitleDataFullName;
	/// <summary>
	/// Every assignment clamps negatives to zero, writes the value to user data under "playerXP"
	/// and raises OnPlayerXPModifiedEvent, so even loading XP from the server causes one write
	/// back.
	/// </summary>
	[HideInInspector]
	public int playerXP { 
		get { 
			return xp; 
		} 
		set { 
			xp = value;
			if(xp < 0)
				xp = 0;
			
			UpdateUserData ("playerXP",xp.ToString(), UserDataPermission.Private);
			if(OnPlayerXPModifiedEvent != null)
				OnPlayerXPModifiedEvent(xp);
		}
	}

	/// <summary>
	/// Raised with the clamped XP after each assignment through the playerXP setter.
	/// </summary>
	public static event Action<int> OnPlayerXPModifiedEvent;

	[HideInInspector]
	public int totalSpins, usedSpins, highScore;
	/// <summary>
	/// Set true by HandleOnLoginSuccess and false by HandleOnLoginFail; SubmitHighScore and
	/// GetTopPlayersLeaderboard do nothing while it is false.
	/// </summary>
	[HideInInspector]
	public bool loggedInToCurrentSession;

	/// <summary>
	/// Copied from the login result in HandleOnLoginSuccess and read later by GiveFacebookReward,
	/// which runs only after the display-name request has returned.
	/// </summary>
	bool isNewAccount;
	/// <summary>
	/// Backing store for playerXP; assign through the property so that the clamp, the save and the
	/// event all happen.
	/// </summary>
	int xp;

	[HideInInspector]
	public int wins;
	[HideInInspector]
	public int gamesPlayed;
	[HideInInspector]
	public int cardsPlayed;
	[HideInInspector]
	public int coinsSpent;
	/// <summary>
	/// Booster counts, either read from the "boostersData" user-data JSON or created by
	/// SetupInitialWildCards when that key is absent.
	/// </summary>
	[HideInInspector]
	public BoostersData boostersData;


	/// <summary>
	/// Subscribes this object's handlers to its own static events; because the events are static,
	/// the matching removal in OnDisable stops a disabled or destroyed object from still being
	/// called.
	/// </summary>
	void OnEnable(){
		OnLoginFail += HandleOnLoginFail;
		OnLoginSuccess += HandleOnLoginSuccess;

        OnPlayfabCallbackSuccess += HandleCallbackSuccess;


	}

    private void OnDisable() {
		OnLoginFail -= HandleOnLoginFail;
		OnLoginSuccess -= HandleOnLoginSuccess;

        OnPlayfabCallbackSuccess -= HandleCallbackSuccess;

	}

    /// <summary>
    /// The first instance sets itself as instance, survives scene loads and sets the PlayFab title
    /// ID; a later copy in a newly loaded scene destroys its own GameObject.
    /// </summary>
    private void Awake () {

        if (instance == null) {
            instance = this;

            DontDestroyOnLoad (this.gameObject);

            PlayFabSettings.TitleId = playFabTitleID;

        } else if (instance != this) {
            Destroy (this.gameObject);
        }

	}

	public void Init(){

	}
    
   /// <summary>
   /// Runs synchronously when a login success event is raised, before any pending request returns.
   /// It sets loggedInToCurrentSession before calling SubmitHighScore, which checks that flag. New
   /// accounts get zeroed statistics under the same keys GetCompleteUserData reads, and every login
   /// rewrites guestAvatarID as public data.
   /// </summary>
   private void HandleOnLoginSuccess (string message, LoginType type, bool isNewAccount) {
		this.isNewAccount = isNewAccount;
		Debug.Log ("HandleOnLoginSuccess -------------------- : " + message);
		loggedInToCurrentSession = true;
		PreferenceManager.isLoggedIn = true;

		switch (type) {
		case LoginType.Facebook:
			Debug.Log ("Logged in with Facebook");

			break;
		case LoginType.Guest:
			Debug.Log ("Logged in as Guest");

			break;
		}

		if (isNewAccount) {
			UpdateUserData ("playerXP", 0.ToString (), UserDataPermission.Private);
			UpdateUserData ("wins", 0.ToString (), UserDataPermission.Private);
			UpdateUserData ("gamePlayed", 0.ToString (), UserDataPermission.Private);
			UpdateUserData ("cardsPlayed", 0.ToString (), UserDataPermission.Private);
			UpdateUserData ("coinsSpent", 0.ToString (), UserDataPermission.Private);
		}

		UpdateUserData ("guestAvatarID", PreferenceManager.guestAvatarIndex.ToString (), UserDataPermission.Public);

		// Unity's integer Random.Range excludes its upper bound, so Facebook logins submit a Score
		// from 1 to 99998 and guest logins submit 0.
		int uRandNumber = UnityEngine.Random.Range (1, 99999);

		SubmitHighScore (type == LoginType.Facebook ? uRandNumber : 0);
		FacebookManager.instance.LogEvent ("Playfab Login Success");
	}

	/// <summary>
	/// Clears the session flag, hides the loading screen and shows the message; the dialog's button
	/// reloads the active scene through LoginErrorDialogCallback.
	/// </summary>
	void HandleOnLoginFail (string message) {
		Debug.Log ("HandleOnLoginFail -------------------- : " + message);
		loggedInToCurrentSession = false;
		if (message == "Logout") {

		}

		DialogBox.HideLoadingScreen ();

		DialogBox.Show ("Oops", message, "OK", LoginErrorDialogCallback, false, 2);

		FacebookManager.instance.LogEvent ("Playfab Login Failed", new Dictionary<string, object> () { { "Error", message } });

	}

    private void HandleCallbackSuccess(string message, PlayFabAPIMethods method) {
        Debug.Log ("HandleCallbackSuccess -------------------- : " + message);
        if (method == PlayFabAPIMethods.GetAccountInfo)
        {
        }
        else if (method == PlayFabAPIMethods.LoginWithDeviceId)
        {
            
        }
    }

    /// <summary>
    /// Error path for opponent lookups: forwards the message to OnPlayFabErrorEvent tagged Generic
    /// and shows no dialog.
    /// </summary>
    void OnPlayFabCallbackError (PlayFabError error) {
		string message = error.ErrorMessage;
		Debug.Log ("OnPlayFabCallbackError : \n" + message);
		if (OnPlayFabErrorEvent != null)
			OnPlayFabErrorEvent (message, PlayFabAPIMethods.Generic);
	}

    /// <summary>
    /// Only connection failures lead to action, hiding the loading screen and loading scene 0;
    /// other errors are just logged.
    /// </summary>
    private void OnGetCombinedAccountInfoError (PlayFabError error) {
		Debug.Log ("OnGetCombinedAccountInfoError : " + error.ErrorMessage);
		if (error.Error == PlayFabErrorCode.ConnectionError || error.Error == PlayFabErrorCode.ConnectionOpenFailed) {
			DialogBox.HideLoadingScreen ();
			SceneManager.LoadScene (0);
		}
	}

	/// <summary>
	/// Stores account info, chooses a display name and sets both currencies. An empty title display
	/// name becomes "Guest" plus a number from 101 to 998, and a currency code missing from the
	/// result leaves its value at 0. The reward is granted after Coins is assigned, so the server
	/// balance does not overwrite it. GetCompleteUserData runs through Invoke 0.01 seconds later,
	/// not inside this callback.
	/// </summary>
	private void OnGetCombinedAccountInfoSuccess (GetPlayerCombinedInfoResult result) {
		LoggedInUserInfo = result.InfoResultPayload.AccountInfo;
		playerTitleDataName = result.InfoResultPayload.AccountInfo.TitleInfo.DisplayName;
		if(string.IsNullOrEmpty(playerTitleDataName))
			playerTitleDataName = "Guest" +  UnityEngine.Random.Range (101, 999);
		
		int coins = 0;
		result.InfoResultPayload.UserVirtualCurrency.TryGetValue("CH", out coins);
		Debug.Log("OnGetCombinedAccountInfoSuccess : " + result.InfoResultPayload.AccountInfo.TitleInfo.DisplayName + "  Coins : " + coins);
		CurrencyManager.instance.Coins = coins;

		int virtualCredits = 0;
		result.InfoResultPayload.UserVirtualCurrency.TryGetValue("CR", out virtualCredits);
		Debug.Log("OnGetCombinedAccountInfoSuccess :   virtualCredits : " + virtualCredits);
		CurrencyManager.instance.Credits = virtualCredits;

		GiveFacebookReward ();

		if(OnPlayfabCallbackSuccess != null)
			OnPlayfabCallbackSuccess(string.Empty,PlayFabAPIMethods.GetCombinedAccountInfo);

		Invoke("GetCompleteUserData",0.01f);
	}
		


	/// <summary>
	/// Fetches all title data behind a loading screen. On success it replaces titleData and raises
	/// OnFetchedTitleDataEvent before hiding the screen; on failure it only logs and hides the
	/// screen.
	/// </summary>
	public void GetTitleData(){
		DialogBox.ShowLoadingScreen ("Please wait, retrieving game data...");

		Debug.Log ("GetTitleData----------------");

		GetTitleDataRequest request = new GetTitleDataRequest ();
		PlayFabClientAPI.GetTitleData (request, (GetTitleDataResult result) => {

			titleData = result.Data;



			foreach (KeyValuePair<string, string> keyValue in result.Data) {
			}

			if (OnFetchedTitleDataEvent != null)
				OnFetchedTitleDataEvent ();
			DialogBox.HideLoadingScreen ();


		}, (PlayFabError error) => {
			Debug.Log("Got error getting titleData:");
			Debug.Log(error.ErrorMessage);
			DialogBox.HideLoadingScreen ();
		});
	}

	/// <summary>
	/// Runs the getCurrentServerTime cloud script with the device's local time as its parameter;
	/// OnGetServerTimeSuccess handles the result and OnPlayFabErrorShared handles errors.
	/// </summary>
	public void GetServerTime(){
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest(){
			FunctionName = "getCurrentServerTime",
			FunctionParameter = new {date = DateTime.Now},
			GeneratePlayStreamEvent = true,
		};
		PlayFabClientAPI.ExecuteCloudScript(request, OnGetServerTimeSuccess, OnPlayFabErrorShared);
	}

	/// <summary>
	/// Expects the function result to be a JSON object whose "messageValue" holds a millisecond
	/// Unix timestamp; the value is parsed from its string form into a double and converted to
	/// local time before the event is raised.
	/// </summary>
	private void OnGetServerTimeSuccess(ExecuteCloudScriptResult result){
		Debug.Log(PlayFabSimpleJson.SerializeObject(result));
		Debug.Log(PlayFabSimpleJson.SerializeObject(result.FunctionResult));
		JsonObject jsonResult = (JsonObject)result.FunctionResult;
		object messageValue;
		jsonResult.TryGetValue("messageValue", out messageValue);
		DateTime localTime = JavaTimeStampToDateTime(Convert.ToDouble(messageValue.ToString()));
		Debug.Log("time : " + localTime);
		if (OnFetchedServerTimeEvent != null)
			OnFetchedServerTimeEvent (localTime);
	}

	/// <summary>
	/// Adds whole seconds to the Unix epoch in UTC, then converts to local time. Math.Round rounds
	/// exact halves to even, so 1234567 ms gives 1235 s and 2500 ms gives 2 s.
	/// </summary>
	private static DateTime JavaTimeStampToDateTime( double javaTimeStamp )
	{
		// Java timestamp is millisecods past epoch
		DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
		dateTime = dateTime.AddSeconds(Math.Round(javaTimeStamp / 1000d)).ToLocalTime();
		return dateTime;
	}

	/// <summary>
	/// Shared error handler for statistics, leaderboard and server-time calls; only a connection
	/// error shows a dialog, and that dialog's button quits the application.
	/// </summary>
	void OnPlayFabErrorShared(PlayFabError error){
		Debug.Log("OnErrorShared---------: " + error.Error);

		if (error.Error == PlayFabErrorCode.ConnectionError) {
			DialogBox.HideLoadingScreen ();

			DialogBox.Show ("Alert", "Connection error. Check your internet connection", "OK", (bool yes) => {
				Application.Quit ();
			}, false, 2);
		}
	}

	/// <summary>
	/// Logs the serialised result and the "messageValue" field of the function result, cast to a
	/// string.
	/// </summary>
	private static void OnCloudHelloWorld(ExecuteCloudScriptResult result){


		Debug.Log(PlayFabSimpleJson.SerializeObject(result));
		Debug.Log(PlayFabSimpleJson.SerializeObject(result.FunctionResult));
		JsonObject jsonResult = (JsonObject)result.FunctionResult;
		object messageValue;
		jsonResult.TryGetValue("messageValue", out messageValue);
		Debug.Log((string)messageValue);
	}

	/// <summary>
	/// Requests account info and virtual currency balances for playFabID. Both display-name
	/// callbacks call it, so the login chain continues even when the name update fails for a reason
	/// other than a taken name.
	/// </summary>
	void GetCombinedAccountInfo(){
		Debug.Log ("GetAccountInfo--------------------:");

		GetPlayerCombinedInfoRequestParams requestParams = new GetPlayerCombinedInfoRequestParams ();
		requestParams.GetUserAccountInfo = true;
		requestParams.GetUserVirtualCurrency = true;
		GetPlayerCombinedInfoRequest infoRequest = new GetPlayerCombinedInfoRequest () {
			PlayFabId = playFabID,
			InfoRequestParameters = requestParams
		};

		PlayFabClientAPI.GetPlayerCombinedInfo (infoRequest, OnGetCombinedAccountInfoSuccess, OnGetCombinedAccountInfoError, null, null);
	}

	/// <summary>
	/// Serialises the cached account info to JSON and stores it in PlayerPrefs under "accountInfo".
	/// </summary>
	void SaveUserAccountInfo () {

		Debug.Log("Saving Account Info...");

		string jsonResult = PlayFabSimpleJson.SerializeObject(LoggedInUserInfo);
		PlayerPrefs.SetString ("accountInfo", jsonResult);
		Debug.Log("Saved Account Info : \n" + jsonResult);
	}

	/* Method for login with facebook */
	public void LoginToFacebook () {
		// Initialises the Facebook SDK only when needed; in both cases OnInitComplete continues
		// the login.
		DialogBox.ShowLoadingScreen ("Please wait while we log you in");

		if (FB.IsInitialized == true) {
			OnInitComplete ();

		} else {
			FB.Init (this.OnInitComplete, this.OnHideUnity);
		}
	}

	/* for facebook */
	public void OnInitComplete () {
		FB.ActivateApp ();
		Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
		// A user already logged in to Facebook goes straight to PlayFab with the current token;
		// otherwise the Facebook login dialog opens first and LoginCallback continues.
		if (!FB.IsLoggedIn) {
			CallFBLogin ();
		} else {
			LoginToPlayFabWithFacebook(AccessToken.CurrentAccessToken.TokenString);
		}

	}

	/* used only for facebook */
	public void OnHideUnity (bool isGameShown) {

		Debug.Log("Is game showing? " + isGameShown);
	}

	/// <summary>
	/// Requests the public_profile, email and user_friends permissions; LoginCallback runs once
	/// Facebook answers.
	/// </summary>
	void CallFBLogin () {
		Debug.Log("CallFBLogin");
		List<string> permissions = new List<string> ();

		permissions.Add ("public_profile");
		permissions.Add ("email");
		permissions.Add ("user_friends");

		FB.LogInWithReadPermissions (permissions, LoginCallback);
	}


	/// <summary>
	/// Logs into PlayFab with the Facebook token, creating an account if none is linked. It also
	/// asks for account info in the result so that OnLoginResultSuccess can read the Facebook name
	/// and ID.
	/// </summary>
	private void LoginToPlayFabWithFacebook (string token) {

		GetPlayerCombinedInfoRequestParams requestParams = new GetPlayerCombinedInfoRequestParams ();
		requestParams.GetUserAccountInfo = true;

		Debug.Log ("LoginWithFacebook");

		LoginWithFacebookRequest request = new LoginWithFacebookRequest () {
			AccessToken = token,
			TitleId = PlayFabSettings.TitleId,
			CreateAccount = true,
			InfoRequestParameters = requestParams
		};

		PlayFabClientAPI.LoginWithFacebook (request, OnLoginResultSuccess, OnLoginError);
	}


	/// <summary>
	/// Copies the Facebook name and ID into FacebookManager and then starts two independent writes.
	/// The display-name update leads on to GetCombinedAccountInfo, and the public facebookID record
	/// is what opponents read. loginType is set before OnLoginSuccess is raised, and
	/// GiveFacebookReward reads it later in the chain.
	/// </summary>
	void OnLoginResultSuccess (LoginResult result) {
		Debug.Log("OnLoginResultSuccess " + result.InfoResultPayload.AccountInfo.FacebookInfo.FullName);
		Debug.Log("OnLoginResult >>>>>>>>>>>>> : " + result.PlayFabId + "name : " + result.InfoResultPayload.AccountInfo.FacebookInfo.FullName);

		FacebookManager.instance.facebookName = result.InfoResultPayload.AccountInfo.FacebookInfo.FullName;
		FacebookManager.instance.facebookID = result.InfoResultPayload.AccountInfo.FacebookInfo.FacebookId;

		UpdateUserTitleDisplayName (result.InfoResultPayload.AccountInfo.FacebookInfo.FullName);
		UpdateFacebookUserID (FacebookManager.instance.facebookID);

		playFabID = result.PlayFabId;
		PreferenceManager.loginType = LoginType.Facebook.ToString();
		FacebookManager.instance.GetProfilePic();
		if (result.NewlyCreated) {
			Debug.Log("(new account)");
		} else {
			Debug.Log("(existing account)");
		}

		if (OnLoginSuccess != null)
			OnLoginSuccess (string.Format ("{0}", result.SessionTicket), LoginType.Facebook, result.NewlyCreated);

	}

	/// <summary>
	/// Sends only the first whitespace-separated word as the display name, so "Ana Maria" becomes
	/// "Ana"; both callbacks below continue the login chain.
	/// </summary>
	public void UpdateUserTitleDisplayName(string name){
		UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest();
		Debug.Log ("Updating User Display name : " + name.Split()[0]);
		request.DisplayName = name.Split()[0];
		PlayFabClientAPI.UpdateUserTitleDisplayName(request, UpdateUserTitleDisplayNameCallBackSuccess, UpdateUserTitleDisplayNameCallBackError);
	}

	/// <summary>
	/// A taken name is retried with the FacebookManager name plus an underscore and a number from 0
	/// to 99 (for "Ana", for example "Ana_42"). This repeats while PlayFab reports the name as
	/// unavailable, and any other error goes on to GetCombinedAccountInfo.
	/// </summary>
	private void UpdateUserTitleDisplayNameCallBackError(PlayFabError obj) {
		Debug.Log("UpdateUserTitleDisplayNameCallBackError : " + obj.ErrorMessage + "\n " + obj.ErrorDetails);

		if (obj.ErrorMessage.Equals ("Name not available")) {
			
			string randomString = "_" + UnityEngine.Random.Range (0, 100);
			string newName = FacebookManager.instance.facebookName + randomString;
			UpdateUserTitleDisplayName (newName);
		}else{
			GetCombinedAccountInfo();

		}
	}

	/// <summary>
	/// Written with public permission so that GetOpponenetFacebookID, run by another player, can
	/// read it.
	/// </summary>
	public void UpdateFacebookUserID(string id){
		UpdateUserData ("facebookID", id, UserDataPermission.Public);
	}

	void UpdateUserTitleDisplayNameCallBackSuccess(UpdateUserTitleDisplayNameResult result) {
		Debug.Log("UpdateUserTitleDisplayNameCallBackSuccess : " + result.DisplayName);
		GetCombinedAccountInfo();
	}

	/// <summary>
	/// Maps PlayFab error codes to short messages, falling back to "Error &lt;HTTP code&gt;:
	/// &lt;message&gt;". A connection error also shows a dialog whose button quits the application.
	/// OnLoginFail is then raised with the mapped message, and the two static device ID strings are
	/// cleared.
	/// </summary>
	void OnLoginError (PlayFabError error) {
		Debug.Log("OnLoginError : " + error.ErrorMessage);
		string errorMessage = string.Empty;
		if (error.Error == PlayFabErrorCode.InvalidParams && error.ErrorDetails.ContainsKey ("Password")) {
			errorMessage = "Invalid Password";
		} else if ((error.Error == PlayFabErrorCode.InvalidParams && error.ErrorDetails.ContainsKey ("Username"))
			|| error.Error == PlayFabErrorCode.InvalidUsername) {
			errorMessage = "Invalid Username";
		} else if (error.Error == PlayFabErrorCode.AccountNotFound) {
			errorMessage = "Account Not Found, you must have a linked PlayFab account. Start by registering a new account or using your device id";
		} else if (error.Error == PlayFabErrorCode.AccountBanned) {
			errorMessage = "Account Banned";
		} else if (error.Error == PlayFabErrorCode.InvalidUsernameOrPassword) {
			errorMessage = "Invalid Username or Password";
		} else {
			errorMessage = string.Format ("Error {0}: {1}", error.HttpCode, error.ErrorMessage);
		}
		if (error.Error == PlayFabErrorCode.ConnectionError) {
			DialogBox.HideLoadingScreen ();

			DialogBox.Show ("Alert", "Connection error. Check your internet connection", "OK", (bool yes) => {
				Application.Quit ();
			}, false, 2);
		}

		if (OnLoginFail != null)
			OnLoginFail (errorMessage);


		android_id = string.Empty;
		ios_id = string.Empty;

		if (FB.IsLoggedIn) {
		}

	}
		

	/* This is the login callback for the first attempt */

	public void LoginCallback (IResult result) {
		Debug.Log ("LoginCallback : " + result.RawResult);
		// A Facebook error and a cancelled login both report through OnPlayFabErrorEvent and show
		// a dialog that reloads the active scene; only a logged-in result goes on to PlayFab.
		if (result.Error != null) {
			if (OnPlayFabErrorEvent != null)
				OnPlayFabErrorEvent ("Facebook Error: " + result.Error, PlayFabAPIMethods.Generic);
			
			DialogBox.HideLoadingScreen ();

			DialogBox.Show ("Oops", "Something went wrong", "OK", LoginErrorDialogCallback, false, 2);
		} else if (!FB.IsLoggedIn) {
			if (OnPlayFabErrorEvent != null)
				OnPlayFabErrorEvent ("Facebook Error: Login cancelled by Player", PlayFabAPIMethods.Generic);

			DialogBox.HideLoadingScreen ();

			DialogBox.Show ("Oops", "Something went wrong", "Okay", LoginErrorDialogCallback, false, 2);
		} else {

			LoginToPlayFabWithFacebook(AccessToken.CurrentAccessToken.TokenString);
		}
	}

	/// <summary>
	/// Reloads the currently active scene asynchronously, whatever the dialog response.
	/// </summary>
	void LoginErrorDialogCallback(bool response){
		SceneManager.LoadSceneAsync (SceneManager.GetActiveScene ().name);
	}
		
	void CallFBLogout () {
		FB.LogOut ();
	}

	/// <summary>
	/// Grants 1000 coins only when the account was just created and the stored login type is
	/// Facebook; guest logins and returning accounts get nothing.
	/// </summary>
	void GiveFacebookReward(){
		if (isNewAccount && Game.GetLoginTypeFromString(PreferenceManager.loginType) == LoginType.Facebook) {
			CurrencyManager.instance.AddCoins (1000);
		}
	}

	/// <summary>
	/// Yields one frame at a time until the game scene finishes loading, so the leaderboard request
	/// starts only after the load completes and only when online multiplayer is off.
	/// </summary>
	IEnumerator LoadGameScene(bool isSceneReload) {
        AsyncOperation asyncLoadGameScene = SceneManager.LoadSceneAsync(Game.gameSceneName);

        while (!asyncLoadGameScene.isDone) {
            yield return null;
        }

        Debug.Log("Game Scene Loaded");

        if (!GameManager.instance.onlineMultiplayerEnabled) {
            GetTopPlayersLeaderboard();
        }
	}

    public void LoadGame(bool isSceneReload = false) {
		Debug.Log ("Load Level");

		StartCoroutine(LoadGameScene(isSceneReload));
	}


	/// <summary>
	/// Logs in with the device's unique identifier as custom ID, so the same device maps to the
	/// same PlayFab account and the first login creates it. The name argument goes to the
	/// display-name update, which continues the chain into account info and user data. loginType is
	/// set to Guest after OnLoginSuccess is raised; the code that reads it runs in later callbacks.
	/// </summary>
	public void LoginAsGuest (string name) {
		DialogBox.ShowLoadingScreen ("Please wait, logging in...");
		Debug.Log ("LoginAsGuest");

		var deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;

		var request = new LoginWithCustomIDRequest() {
			TitleId = playFabTitleID,
			CreateAccount = true,
			CustomId = deviceUniqueIdentifier
		};

		PlayFabClientAPI.LoginWithCustomID(request, (result) => {
			playFabID = result.PlayFabId;
			Debug.Log("Got PlayFabID: " + playFabID);
			UpdateUserTitleDisplayName (name);
			if (result.NewlyCreated) {
				Debug.Log("(new account)");
			} else {
				Debug.Log("(existing account)");
			}
			isLoggedInAsGuest = true;

			if (OnLoginSuccess != null)
				OnLoginSuccess (string.Format ("{0}", result.SessionTicket), LoginType.Guest, result.NewlyCreated);

			PreferenceManager.loginType =  LoginType.Guest.ToString();

			// Initialises the Facebook SDK and activates the app without logging in to Facebook.
			FB.Init(() => {
				FB.ActivateApp();
			}, this.OnHideUnity);
		}, (error) => {
			// A connection error shows a dialog whose button quits the application; every failure
			// is reported through OnPlayFabErrorEvent as LoginFailed.
			Debug.Log("Error logging in player with custom ID:");
			Debug.Log(error.Error);
			if (error.Error == PlayFabErrorCode.ConnectionError) {
				DialogBox.HideLoadingScreen ();

				DialogBox.Show ("Alert", "Connection error. Check your internet connection", "OK", (bool yes) => {
					Application.Quit ();
				}, false, 2);
			}

			if (OnPlayFabErrorEvent != null)
				OnPlayFabErrorEvent (error.ErrorMessage, PlayFabAPIMethods.LoginFailed);

		});

	}

	/// <summary>
	/// Requests the friends list including Facebook friends; on success GetFriendsListSuccess fills
	/// facebookFriendsData.
	/// </summary>
	public void GetFriendsList(){
		Debug.Log ("GetFriendsList");
		GetFriendsListRequest request = new GetFriendsListRequest () {
			IncludeFacebookFriends = true
		};
		PlayFabClientAPI.GetFriendsList (request, GetFriendsListSuccess, GetFriendsListFailed);
	}

	private void GetFriendsListFailed (PlayFabError obj) {

	}

	private void GetFriendsListSuccess (GetFriendsListResult result) {
		Debug.Log ("GetFriendsListSuccess : " + result.Friends.Count);
		List<FriendInfo> FriendsInfo = result.Friends;
		for (int i = 0; i < FriendsInfo.Count; i++) {
			Debug.Log (FriendsInfo [i].FacebookInfo.FullName + FriendsInfo [i].FriendPlayFabId);
			if (!facebookFriendsData.ContainsKey (FriendsInfo [i].FacebookInfo.FacebookId)) {
				facebookFriendsData.Add (FriendsInfo [i].FacebookInfo.FacebookId, FriendsInfo [i].FriendPlayFabId);
			}
		}
	}

	/// <summary>
	/// Writes a single key and value with the given permission and returns at once; success and
	/// failure are only logged.
	/// </summary>
	public void UpdateUserData(string key,string value, UserDataPermission permission = UserDataPermission.Private){
		var request = new UpdateUserDataRequest {
			Data = new Dictionary<string, string> () { { key, value } }
		};

		request.Permission = permission;

		PlayFabClientAPI.UpdateUserData(request, (res) => {
			Debug.Log("Successfully updated user data " + key + " " + value);

		}, (error) => {
			Debug.Log("Got error setting user data " + key + " " + value);
			Debug.Log(error.ErrorDetails);
		});
	}
  

	/// <summary>
	/// Reads every user-data key of the logged-in player, since no key list is given. An empty or
	/// failed result shows a Retry dialog that loads scene 0. Otherwise the records replace
	/// completeUserData and OnFetchedPlayerDataEvent fires. Each known statistic is then parsed: a
	/// missing key leaves its field unchanged, and a value that does not parse sets it to 0.
	/// </summary>
	public void GetCompleteUserData(){

		var request = new GetUserDataRequest () {Keys = null};

		PlayFabClientAPI.GetUserData(request, (result) => {
			Debug.Log("Got user data: " + (result.Data != null ? result.Data.Count : 0));
			if (result.Data == null || result.Data.Count == 0) {
				Debug.Log("No user data available");

				DialogBox.Show ("Alert", "Data sync failed. Retry again", "Retry", (bool retry) => {
					SceneManager.LoadScene (0);
				}, false, 2);

			} else {

				completeUserData = result.Data;

				if (OnFetchedPlayerDataEvent != null)
					OnFetchedPlayerDataEvent ();

				// Assigning through playerXP clamps the value, writes it back and raises the XP
				// event before level data is computed.
				if (GetUserDataValue ("playerXP") != null) {
					string currentPlayerXPJson = GetUserDataValue ("playerXP").Value;
					int xp = 0;
					int.TryParse (currentPlayerXPJson, out xp);
					playerXP = xp;
					Debug.Log ("Got PLAYERDATA_PLAYERXP: " + xp);
					Game.GetLevelData (xp);
				}

				if (GetUserDataValue ("wins") != null) {
					string winsString = GetUserDataValue ("wins").Value;
					int winsCount = 0;
					int.TryParse (winsString, out winsCount);
					Debug.Log ("Got PLAYERDATA_WINS: " + winsCount);
					wins = winsCount;
				}

				if (GetUserDataValue ("gamePlayed") != null) {
					string gamesPlayedString = GetUserDataValue ("gamePlayed").Value;
					int gamePlayedCount = 0;
					int.TryParse (gamesPlayedString, out gamePlayedCount);
					Debug.Log ("Got PLAYERDATA_GAMESPLAYED: " + gamePlayedCount);
					gamesPlayed = gamePlayedCount;
				}

				if (GetUserDataValue ("cardsPlayed") != null) {
					string cardsPlayedString = GetUserDataValue ("cardsPlayed").Value;
					int cardsPlayedCount = 0;
					int.TryParse (cardsPlayedString, out cardsPlayedCount);
					Debug.Log ("Got PLAYERDATA_CARDSPLAYED: " + cardsPlayedCount);
					cardsPlayed = cardsPlayedCount;
				}

				if (GetUserDataValue ("coinsSpent") != null) {
					string coinsSpentString = GetUserDataValue ("coinsSpent").Value;
					int coinsSpentCount = 0;
					int.TryParse (coinsSpentString, out coinsSpentCount);
					Debug.Log ("Got PLAYERDATA_COINSSPENT: " + coinsSpentCount);
					coinsSpent = coinsSpentCount;
				}

				// A player without a booster record gets the starting set, which is saved and used
				// at once; both branches end by loading the game scene.
				if (GetUserDataValue ("boostersData") == null) {
					Debug.Log ("SetupInitialWildCards");
					SetupInitialWildCards ();

					LoadGame(false);
				} else {
					string boostersDataString = GetUserDataValue ("boostersData").Value;
					Debug.Log ("RetriveWildCards \n" + boostersDataString);

					// CurrencyManager's booster total comes from Amount() on the deserialised
					// data.
					boostersData = JSONHelper.DeSerializeJSON<BoostersData> (boostersDataString);

					CurrencyManager.instance.Boosters = boostersData.Amount ();

					LoadGame(false);
				}


			}


		}, (error) => {
			Debug.Log("Got error retrieving user data:");
			Debug.Log(error.Error);
			DialogBox.Show ("Alert", "Data sync failed. Retry again", "Retry", (bool retry) => {
				SceneManager.LoadScene (0);
			}, false, 2);
		});
	}


	/// <summary>
	/// Returns null when the key is absent, because TryGetValue leaves the out value at its
	/// default; callers check for null before reading Value.
	/// </summary>
	public UserDataRecord GetUserDataValue(string key){
		UserDataRecord recordValue;
		completeUserData.TryGetValue (key, out recordValue);
		return recordValue;
	}


	/// <summary>
	/// Builds the starting booster list, saves it as JSON under "boostersData", keeps the same
	/// object in boostersData and sets the booster total from it.
	/// </summary>
	void SetupInitialWildCards () {
		#region BOOSTERS

		BoostersData setupBoostersData = new BoostersData () {
			boosters = new List<Booster> () {
				new Booster (WildCardType.CoinReward, 3),
				new Booster (WildCardType.DoubleDaub, 7),
				new Booster (WildCardType.SingleDaub, 7),
				new Booster (WildCardType.DoublePayout, 2),
				new Booster (WildCardType.InstantWin, 6)
			}
		};

		UpdateUserData("boostersData", JSONHelper.SerializeJSON<BoostersData>(setupBoostersData), UserDataPermission.Private);

		boostersData = setupBoostersData;
		#endregion

		CurrencyManager.instance.Boosters = boostersData.Amount ();
	}

	/// <summary>
	/// Sends a single Score statistic only when Game reports an internet connection and this
	/// session has logged in; otherwise it does nothing.
	/// </summary>
	public void SubmitHighScore(int score)
	{
		if (Game.isConnectedToInternet && loggedInToCurrentSession) {
			StatisticUpdate stat = new StatisticUpdate ();
			stat.StatisticName = "Score";
			stat.Value = score;

			List<StatisticUpdate> stats = new List<StatisticUpdate> ();
			stats.Add (stat);

			Debug.Log ("SubmitScore : " + score);
			PlayFabClientAPI.UpdatePlayerStatistics (new UpdatePlayerStatisticsRequest () { Statistics = stats }, SubmitScoreSuccess, OnPlayFabErrorShared);
		}
	}

	private void SubmitScoreSuccess(PlayFab.ClientModels.UpdatePlayerStatisticsResult result) {
		Debug.Log("SubmitScoreSuccess");
	}

	/// <summary>
	/// Called through Invoke one second after AI players are created; it acts only in online
	/// multiplayer when PhotonManager reports this client as master client.
	/// </summary>
	void ShareCreatedAICardsToAll(){
		if (GameManager.instance.onlineMultiplayerEnabled) {
			if (PhotonManager.instance.isMasterClient) {
				GameManager.instance.ShareCreatedAICardsToAll ();
			}
		}
	}


	/// <summary>
	/// Requests the given player's account info and title data; success goes to
	/// OnGetAccountInfoWithSuccess and errors go to OnPlayFabCallbackError.
	/// </summary>
	public void GetOpponentsNameAndFacebookIDFromPlayFab(string playFabID){

		Debug.Log ("GetOpponentsNameAndFacebookIDFromPlayFab***************** " +playFabID);

		GetPlayerCombinedInfoRequestParams requestParams = new GetPlayerCombinedInfoRequestParams ();
		requestParams.GetUserAccountInfo = true;
		requestParams.GetTitleData = true;
		GetPlayerCombinedInfoRequest infoRequest = new GetPlayerCombinedInfoRequest () {
			InfoRequestParameters = requestParams,
			PlayFabId = playFabID
		};
		PlayFabClientAPI.GetPlayerCombinedInfo (infoRequest, OnGetAccountInfoWithSuccess, OnPlayFabCallbackError, null, null);
	}

	private void OnGetAccountInfoWithSuccess(GetPlayerCombinedInfoResult result){
		GetOpponenetFacebookID (result.InfoResultPayload);
	}

	/// <summary>
	/// Returns at once for guest logins, so OnFetchedOpponentFacebookIDEvent is not raised in that
	/// case. Otherwise it reads the opponent's facebookID record. An empty result still raises the
	/// event with false and a null ID, so listeners get the display name and PlayFab ID.
	/// </summary>
	void GetOpponenetFacebookID (GetPlayerCombinedInfoResultPayload payload) {
		Debug.Log ("GetOpponenetFacebookID***************** ");
		if (Game.GetLoginTypeFromString(PreferenceManager.loginType) == LoginType.Guest){
			return;
		}

		GetUserDataRequest request = new GetUserDataRequest ();
		request.PlayFabId = payload.AccountInfo.PlayFabId;
		request.Keys = new List<string> () {
			"facebookID"
		};

		PlayFabClientAPI.GetUserData (request, (result) => {

			if (result.Data == null || result.Data.Count == 0) {
				Debug.Log ("No user data available");

				if (OnFetchedOpponentFacebookIDEvent != null)
					OnFetchedOpponentFacebookIDEvent (false, null, payload.AccountInfo.TitleInfo.DisplayName, payload.AccountInfo.PlayFabId);
			} else {
				UserDataRecord facebookIDDataRecord;
				result.Data.TryGetValue ("facebookID", out facebookIDDataRecord);
				if (OnFetchedOpponentFacebookIDEvent != null)
					OnFetchedOpponentFacebookIDEvent (true, facebookIDDataRecord.Value, payload.AccountInfo.TitleInfo.DisplayName, payload.AccountInfo.PlayFabId);
			}

		}, (error) => {
			Debug.Log("Got error retrieving user data:");
			Debug.Log(error.ErrorMessage);
		});
	}
		
	/// <summary>
	/// The result size is random, and Unity's integer Random.Range excludes its upper bound; with
	/// maxPlayersPerRoom of 20 the range is 15 to 18, so the count is 15, 16 or 17.
	/// </summary>
	public void GetTopPlayersLeaderboard() {
		if (Game.isConnectedToInternet && loggedInToCurrentSession) {
			Debug.Log ("GetTopPlayersLeaderboard");
			PlayFabClientAPI.GetLeaderboard (new GetLeaderboardRequest () {

				MaxResultsCount = UnityEngine.Random.Range((PhotonManager.instance.maxPlayersPerRoom/2) + 5, PhotonManager.instance.maxPlayersPerRoom - 2),
				StatisticName = "Score"
			}, GetTopPlayersLeaderboardSuccess, OnPlayFabErrorShared);
		}
	}

	/// <summary>
	/// Shuffles the leaderboard, then turns every entry except the local player into an AI player
	/// object. If the local player is not on the board, Find returns null and Remove takes nothing
	/// out.
	/// </summary>
	private void GetTopPlayersLeaderboardSuccess(GetLeaderboardResult result){
		leaderboardAroundPlayer = result.Leaderboard;
		ExtensionUtils.Shuffle(leaderboardAroundPlayer);
		Debug.Log("GetLeaderboardAroundCurrentUserSuccess : " + leaderboardAroundPlayer.Count);

		List<PlayerLeaderboardEntry> topPlayersLocalList = new List<PlayerLeaderboardEntry> ();
		// A copy, so removing the local player below leaves it in leaderboardAroundPlayer, which
		// the later lookups search.
		topPlayersLocalList.AddRange (leaderboardAroundPlayer);
		PlayerLeaderboardEntry localPlayer = topPlayersLocalList.Find (c => c.PlayFabId == playFabID);

		topPlayersLocalList.Remove (localPlayer);

		Debug.Log("GetLeaderboardAroundCurrentUserSuccess opponents : " + topPlayersLocalList.Count);

		for (int i = 0; i < topPlayersLocalList.Count; i++) {
			GameManager.instance.CreatePlayerObject (topPlayersLocalList [i].PlayFabId, PlayerType.AI);
		}
	
		// Delayed by one second through Invoke, so sharing happens after this callback has
		// returned.
		Invoke ("ShareCreatedAICardsToAll", 1f);

		PlayerLeaderboardEntry nextPlayer = leaderboardAroundPlayer.Find (c => c.PlayFabId != playFabID);

		// Only the player ranked directly below the local one is looked up for a name and Facebook
		// ID; no lookup starts when there is no such player.
		string nextPlayersPlayFabID = GetPlayerBelowMeFromLeaderboard ();
		if (!string.IsNullOrEmpty (nextPlayersPlayFabID)) {
			GetOpponentsNameAndFacebookIDFromPlayFab (nextPlayersPlayFabID);
		}
	}

	/// <summary>
	/// Finds the local player's entry and returns the PlayFab ID at Position + 1, so Position 4
	/// looks for 5. It returns an empty string when the list is empty or when the player or
	/// neighbour is not in it.
	/// </summary>
	public string GetPlayerBelowMeFromLeaderboard(){
		string belowMePlayFabId = string.Empty;

		if (leaderboardAroundPlayer != null && leaderboardAroundPlayer.Count > 0) {
			PlayerLeaderboardEntry localPlayer = leaderboardAroundPlayer.Find (c => c.PlayFabId == playFabID);

			if (localPlayer != null) {
				PlayerLeaderboardEntry belowMePlayer = leaderboardAroundPlayer.Find (c => c.Position == localPlayer.Position+1);

				if (belowMePlayer != null) {
					belowMePlayFabId = belowMePlayer.PlayFabId;
				}
			}
		}
		return belowMePlayFabId;

	}

	/// <summary>
	/// Reads another player's "PushID" user-data record and logs it; when the ID is non-empty it
	/// also reads "LastSentPushID" from PlayerPrefs.
	/// </summary>
	public void GetOneSignalIDFromPlayFabID (string otherUserPlayFabID) {
		Debug.Log ("GetOneSignalIDFromPlayFabID " + otherUserPlayFabID);

		GetUserDataRequest request = new GetUserDataRequest ();
		request.PlayFabId = otherUserPlayFabID;
		request.Keys = new List<string> () {
			"PushID"
		};

		PlayFabClientAPI.GetUserData (request, (result) => {
			Debug.Log("GetOneSignalIDFromPlayFabID Got user data: " + (result.Data != null ? result.Data.Count : 0));
			if (result.Data == null || result.Data.Count == 0) {
				Debug.Log("No user data available");
			} else {
				UserDataRecord pushIDDataRecord ; 
				result.Data.TryGetValue ("PushID", out pushIDDataRecord); 

				string otherUserPushID= pushIDDataRecord.Value;
				Debug.Log (otherUserPlayFabID + " Push ID : " + otherUserPushID);

				if (!string.IsNullOrEmpty (otherUserPushID)) {
					string lastSentPushID = PlayerPrefs.GetString ("LastSentPushID", string.Empty);
				}

			}
		}, (error) => {
			Debug.Log("Got error retrieving user data:");
			Debug.Log(error.ErrorMessage);
		});
	}

	/// <summary>
	/// Adds or subtracts through the playerXP setter, so the result is clamped and saved; for
	/// example 50 XP minus 80 becomes 0, and level data is then computed for 0.
	/// </summary>
	public void UpdatePlayerXP(int amount, bool increase){
		Debug.Log ("playerXP : " + playerXP + " UpdatePlayerXP : " + amount);
		playerXP = increase ? playerXP + amount : playerXP - amount;
		Game.GetLevelData (playerXP);
	}

	/// <summary>
	/// Each counter update changes the local total first and then saves the whole total rather than
	/// the increment; "gamePlayed" is the same key GetCompleteUserData reads.
	/// </summary>
	public void UpdateWins(){
		wins += 1;
		UpdateUserData ("wins", wins.ToString (), UserDataPermission.Private);
	}
	public void UpdateGamesPlayed(){
		gamesPlayed += 1;
		UpdateUserData ("gamePlayed", gamesPlayed.ToString (), UserDataPermission.Private);
	}
	public void UpdateCardsPlayed(int cardsCount){
		cardsPlayed += cardsCount;
		UpdateUserData ("cardsPlayed", cardsPlayed.ToString (), UserDataPermission.Private);
	}
	public void UpdateCoinsSpent(int coinsCount){
		coinsSpent += coinsCount;
		UpdateUserData ("coinsSpent", coinsSpent.ToString (), UserDataPermission.Private);
	}

	/// <summary>
	/// Looks up Position - 1 in the same way as GetPlayerBelowMeFromLeaderboard, so Position 4
	/// looks for 3; it returns an empty string when the player or neighbour is not in the list.
	/// </summary>
	public string GetPlayerAboveMeFromLeaderboard(){
		string aboveMePlayFabId = string.Empty;
		PlayerLeaderboardEntry localPlayer = leaderboardAroundPlayer.Find (c => c.PlayFabId == playFabID);
		PlayerLeaderboardEntry aboveMePlayer = localPlayer == null ? null : leaderboardAroundPlayer.Find (c => c.Position == localPlayer.Position-1);
		if (aboveMePlayer == null) {

		} else {
			aboveMePlayFabId = aboveMePlayer.PlayFabId;
		} 
		return aboveMePlayFabId;
	}

	/// <summary>
	/// Links Facebook to the current guest PlayFab account, initialising the SDK only when needed.
	/// The path logs in to Facebook if necessary and ends in LinkFacebookAccount.
	/// </summary>
	public void LinkFacebookToGuestAccount () {
		Debug.Log ("LinkFacebookToGuestAccount -------------------- : ");
		DialogBox.ShowLoadingScreen ("Please wait while we log you in");

		if (FB.IsInitialized == true) {
			LinkFacebookToGuestAccountInitComplete ();

		} else {
			FB.Init (LinkFacebookToGuestAccountInitComplete, this.OnHideUnity);
		}

	}

	void LinkFacebookToGuestAccountInitComplete () {
		Debug.Log ("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
		if (!FB.IsLoggedIn) {
			LoginToFbAndLinkToGuestAccount ();
		} else {
			LinkFacebookAccount ();
		}
	}

	private void LoginToFbAndLinkToGuestAccount() {
		List<string> permissions = new List<string> ();

		permissions.Add ("public_profile");
		permissions.Add ("email");
		permissions.Add ("user_friends");

		FB.LogInWithReadPermissions (permissions, LinkFBCallback);
	}

	/// <summary>
	/// Same outcomes as LoginCallback, except that success links the token to the current account
	/// instead of logging in with it.
	/// </summary>
	private void LinkFBCallback (ILoginResult result) {
		Debug.Log ("LoginCallback : " + result.RawResult);
		if (result.Error != null) {
			if (OnPlayFabErrorEvent != null)
				OnPlayFabErrorEvent ("Facebook Error: " + result.Error, PlayFabAPIMethods.Generic);

			DialogBox.HideLoadingScreen ();

			DialogBox.Show ("Oops", "Something went wrong", "OK", LoginErrorDialogCallback, false, 2);
		} else if (!FB.IsLoggedIn) {
			if (OnPlayFabErrorEvent != null)
				OnPlayFabErrorEvent ("Facebook Error: Login cancelled by Player", PlayFabAPIMethods.Generic);

			DialogBox.HideLoadingScreen ();

			DialogBox.Show ("Oops", "Something went wrong", "OK", LoginErrorDialogCallback, false, 2);
		} else {
			LinkFacebookAccount();
		}
	}

	/// <summary>
	/// Links the current Facebook access token to the PlayFab account that is logged in.
	/// </summary>
	private void LinkFacebookAccount () {
		Debug.Log ("LinkFacebookAccount :---------- ");

		PlayFabClientAPI.LinkFacebookAccount(new LinkFacebookAccountRequest
		{
			AccessToken = AccessToken.CurrentAccessToken.TokenString
		}, LinkFacebookToGuestAccountSuccess, LinkFacebookToGuestAccountError);
	}


	/// <summary>
	/// Codes other than 0 go through the switch. An invalid token or an already claimed account
	/// shows a dialog whose handler does nothing, while AccountAlreadyLinked is treated as linked
	/// once its dialog is dismissed. InvalidParams and unlisted codes only hide the loading screen.
	/// </summary>
	private void LinkFacebookToGuestAccountError (PlayFabError error) {
		Debug.Log ("LinkFacebookToGuestAccountError :  " + error.Error);
		DialogBox.HideLoadingScreen ();

		if (error.Error != 0) {
			switch (error.Error) {
			case PlayFabErrorCode.InvalidParams:
				break;
			case PlayFabErrorCode.InvalidFacebookToken:
				DialogBox.Show ("Oops", "Invalid Facebook Login", "Ok", LinkedAccountAlreadyClaimedCallback, false, 2);
				break;
			case PlayFabErrorCode.LinkedAccountAlreadyClaimed:
				DialogBox.Show ("Oops", "Account is already claimed!", "Ok", LinkedAccountAlreadyClaimedCallback, false, 2);
				break;
			case PlayFabErrorCode.AccountAlreadyLinked:
				DialogBox.Show ("Alert", "Account is already Linked", "Ok", AccountAlreadyLinkedCallback, false, 2);
				break;
			default:
				break;
			}
				
		}
	}

	/// <summary>
	/// Switches the stored login type to Facebook, raises OnLinkedToFacebookEvent and asks
	/// FacebookManager for profile info, the same steps as a successful link.
	/// </summary>
	void AccountAlreadyLinkedCallback (bool yes) {
		PreferenceManager.loginType = LoginType.Facebook.ToString ();
		if(OnLinkedToFacebookEvent != null)
			OnLinkedToFacebookEvent ();
		FacebookManager.instance.GetProfileInfo ();

	}

	void LinkedAccountAlreadyClaimedCallback (bool yes) {
	}


	/// <summary>
	/// The dialog's handler does nothing, so the login type change, profile request and event run
	/// right away rather than after the dialog closes.
	/// </summary>
	private void LinkFacebookToGuestAccountSuccess (LinkFacebookAccountResult result) {
		Debug.Log ("LinkFacebookToGuestAccountSuccess :  ");
		DialogBox.HideLoadingScreen ();

		DialogBox.Show ("Success", "Account linked succesfully", "Ok", LinkedAccountAlreadyClaimedCallback, false, 2);
		PreferenceManager.loginType = LoginType.Facebook.ToString ();
		FacebookManager.instance.GetProfileInfo ();

		if(OnLinkedToFacebookEvent != null)
			OnLinkedToFacebookEvent ();
	}
}
