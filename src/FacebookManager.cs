/*
 * Wraps the Facebook Unity SDK as one persistent component that holds the signed-in player's name,
 * ID and profile picture, and offers invites, link and screenshot sharing, app event logging and
 * Graph API lookups. PlayFab login events drive it: a Facebook login fetches the app's deep link,
 * whose request IDs are looked up on the Graph API, and a fetched opponent ID triggers a
 * notification. GetProfileInfo stores the name and ID, passes both to PlayFabManager, and only
 * then loads the picture, whose URL is built from facebookID. Share and invite callbacks grant 5
 * credits through a dialog when the matching Game flag is set, and clear that flag so the reward
 * is given once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using System.IO;
using System.Linq;

public class FacebookManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake; later copies destroy themselves in Awake, so other
	/// classes reach the live component through this field.
	/// </summary>
	public static FacebookManager instance = null;
	[HideInInspector]
	public Texture2D profilePic;
	[HideInInspector]
	public string facebookID, fbFullName;

	public string facebookAppURL;

    public string gameName;

	[Tooltip ("Refer https://developers.facebook.com/tools/access_token/")]
	public string appAccessToken;


    /// <summary>
    /// The getter returns the text before the first whitespace of fbFullName, so "Ana Maria Lee"
    /// gives "Ana". The setter stores the whole string, so a one-word name reads back unchanged.
    /// </summary>
    public string facebookName
    {
        get
        {
            var arr = fbFullName.Split();
            return arr[0];
        }
        set { fbFullName = value; }
    }

    protected FacebookManager()
	{
	}

	/// <summary>
	/// Subscribes to PlayFabManager's static events. OnDisable removes the same handlers, so a
	/// disabled or destroyed copy, including a duplicate removed in Awake, is no longer called.
	/// </summary>
	void OnEnable()
	{
		PlayFabManager.OnLoginFail += HandleOnLoginFail;
		PlayFabManager.OnLoginSuccess += HandleOnLoginSuccess;
		PlayFabManager.OnFetchedOpponentFacebookIDEvent += OnFetchedOpponentFacebookData;
	}

	void OnDisable()
	{
		PlayFabManager.OnLoginFail -= HandleOnLoginFail;
		PlayFabManager.OnLoginSuccess -= HandleOnLoginSuccess;
		PlayFabManager.OnFetchedOpponentFacebookIDEvent -= OnFetchedOpponentFacebookData;
	}

	/// <summary>
	/// Only a successful fetch reaches SendNotification, which still decides whether anything is
	/// actually sent.
	/// </summary>
	void OnFetchedOpponentFacebookData(bool success, string facebookID, string displayName, string playFabID)
	{
		if (success)
		{
			SendNotification(facebookID, displayName);
		}
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (instance != this)
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Deep links are checked only after a Facebook login, because the request lookups use the
	/// current access token's user ID and token string.
	/// </summary>
	void HandleOnLoginSuccess(string path, LoginType type, bool isNewAccount)
	{
		if (type == LoginType.Facebook)
		{
			GetDeepLink();
		}
	}

	void HandleOnLoginFail(string message)
	{
	}

	void GetDeepLink()
	{
		FB.GetAppLink(GetDeepLinkCallback);
	}

	/// <summary>
	/// A result with an error is dropped silently; ParseDeepLink also returns early on a null or
	/// empty target URL.
	/// </summary>
	void GetDeepLinkCallback(IAppLinkResult result)
	{
		if (String.IsNullOrEmpty(result.Error))
		{
			Debug.Log("On FB Deep Link Success: " + result.RawResult);
			ParseDeepLink(result.TargetUrl);
		}
	}

	/// <summary>
	/// Pulls invite request IDs from the link's query and fetches up to three of them, starting
	/// from the last one listed. For a decoded query "?ref=x&amp;request_ids=111,222,333,444", the
	/// matching segment becomes "111,222,333,444". The split on %2C leaves one element, because the
	/// URL was already unescaped, and the comma split then yields four IDs. The IDs 444, 333 and
	/// 222 are requested; 111 is not.
	/// </summary>
	void ParseDeepLink(String url)
	{
		try
		{
			if (String.IsNullOrEmpty(url))
				return;
			Debug.Log("url: " + url);
			String decodedUrl = WWW.UnEscapeURL(url);
			Debug.Log("On FB Deep Link Success: " + decodedUrl);

			// A decoded URL that is not a valid absolute URI throws UriFormatException, which the
			// catch below logs so it does not escape the SDK callback.
			System.Uri uri = new System.Uri(decodedUrl);

			var destIndex = uri.Query.IndexOf("request_ids");

			if (destIndex != -1)
			{
				Debug.Log("First Index: " + destIndex);

				string reqStr = string.Empty;

				string[] reqIDs = new string[] { };

				string[] arr = uri.Query.Split(new string[] { "&" }, StringSplitOptions.None);
				Debug.Log("arr: " + arr.Length);
				for (int i = 0; i < arr.Length; i++)
				{
					var str = arr[i];
					if (str.Contains("request_ids"))
					{
						str = str.Replace("request_ids=", string.Empty);
						reqStr = str;
						reqIDs = reqStr.Split(new string[] { "%2C" }, StringSplitOptions.None);
						break;
					}
				}

				Debug.Log("REQIDS: " + reqIDs[0]);

				string[] tempReqID = reqIDs[0].Split(new string[] { "," }, StringSplitOptions.None);

				if (tempReqID.Length > 0)
				{
					int totalReq = tempReqID.Length;

					int processed = 0;

					for (int i = totalReq - 1; i >= 0; i--)
					{
						// Each request is addressed as "<requestID>_<userID>" with the current
						// token in the query, and its response is only logged.
						FB.API("/" + tempReqID[i] + "_" + AccessToken.CurrentAccessToken.UserId + "?access_token=" + AccessToken.CurrentAccessToken.TokenString, HttpMethod.GET, invitationCallback);
						processed++;

						if (processed == 3)
						{
							break;
						}
					}
				}
				else
				{
					Debug.Log("Index not found!!!!!");
				}
			}
		}
		catch (UriFormatException e)
		{
			Debug.Log("UriFormatException: " + e.Message);
		}
	}

	void invitationCallback(IResult result)
	{
		Debug.Log("invitationCallback " + result.RawResult);
	}

	/// <summary>
	/// Returns only the Minutes component of now minus the parsed t1, so a gap of 1 hour 5 minutes
	/// gives 5. A t1 that DateTime.Parse cannot read throws.
	/// </summary>
	int GetDiffInTimeFromNow(string t1)
	{
		DateTime d1 = DateTime.Now;
		DateTime d2 = System.DateTime.Parse(t1);

		TimeSpan diffResult = d1.Subtract(d2);
		return diffResult.Minutes;
	}



	/// <summary>
	/// Does nothing unless logged in. facebookID must already be set, as ProfileInfoCallback does,
	/// or the URL contains an empty ID.
	/// </summary>
	public void GetProfilePic()
	{
		if (FB.IsLoggedIn)
		{
			string url = "https://graph.facebook.com/" + facebookID + "/picture?width=300&height=300";

			StartCoroutine(FetchProfilePic(url));
		}
	}

	public void GetProfileInfo()
	{
		if (FB.IsLoggedIn)
			FB.API("/me?fields=first_name", HttpMethod.GET, ProfileInfoCallback);
	}

	/// <summary>
	/// facebookName is assigned before the PlayFab update reads it, and facebookID before
	/// GetProfilePic builds its URL from it.
	/// </summary>
	void ProfileInfoCallback(IGraphResult result)
	{
		if (String.IsNullOrEmpty(result.Error) && !result.Cancelled)
		{
			string _facebookName;
			Utilities.TryGetValue<string>(result.ResultDictionary, "first_name", out _facebookName);

			facebookName = _facebookName;

			Utilities.TryGetValue<string>(result.ResultDictionary, "id", out facebookID);

			PlayFabManager.instance.UpdateUserTitleDisplayName(facebookName);
			PlayFabManager.instance.UpdateFacebookUserID(facebookID);

			GetProfilePic();
		}
	}

	IEnumerator FetchProfilePic(string url)
	{
		WWW www = new WWW(url);
		yield return www;

		// Assigned only when the download succeeded.
		if (String.IsNullOrEmpty(www.error))
			profilePic = www.texture;
		www.Dispose();
	}


	//-------Used for FB Invite---------

	public void GetInvitableFriends(FacebookDelegate<IGraphResult> callback)
	{
		FB.API("/me/invitable_friends", HttpMethod.GET, callback);
	}

	public void GetAppUsers(FacebookDelegate<IGraphResult> callback)
	{
		FB.API("/me/friends?app_user", HttpMethod.GET, callback);
	}

	public void GetUserNameFromID(string facebookID, FacebookDelegate<IGraphResult> callback)
	{
		string url = "https://graph.facebook.com/" + facebookID;

		FB.API(url, HttpMethod.GET, callback);
	}

	/// <summary>
	/// Opens the request dialog for at most 1000 recipients, with gameName as its title;
	/// InviteFrindsToGameCallback handles any reward.
	/// </summary>
	public void Invite()
	{
		List<object> filter = new List<object>() { "non_app_users","all" };

		FB.AppRequest(
			"Come Play " + gameName + " with me",
			null,
			null,
			null,
			1000,
			null,
			gameName,
			InviteFrindsToGameCallback
		);
	}

	//-------FB Invite End---------



	public void Share()
	{
		// The Uri constructor throws if facebookAppURL is empty or not an absolute URL, so the
		// share dialog never opens in that case.
		Uri url = new Uri(facebookAppURL);

		FB.ShareLink(url, gameName,
					   "Hey Check this new " + gameName + " game out. Its addictive", null, ShareCallback);
	}

	/// <summary>
	/// A non-cancelled share while Game.WildCardShareAndEarnCredit is set clears that flag and
	/// giveRewardCredits. It then adds 5 credits through RewardNow once the dialog's OK callback
	/// runs.
	/// </summary>
	void ShareCallback(IShareResult result)
	{
		Debug.Log("ShareCallback " + result.RawResult);

		if (Game.WildCardShareAndEarnCredit)
		{
			if (!result.Cancelled)
			{
				Game.giveRewardCredits = false;
				Game.WildCardShareAndEarnCredit = false;

                DialogBox.Show(gameName, "You got " + 5 + " free Credits", "OK", (bool animated) => {
                    StartCoroutine(RewardNow(0.2f, 5));
                }, false, 2f);
            }
		}
	}

	/// <summary>
	/// Asks for publish_actions first. The capture and upload run only from the login callback, and
	/// only when it reports no error.
	/// </summary>
	public void ShareScreenshot()
	{
		LogInWithPublishPermissions();
	}

	public void LogInWithPublishPermissions()
	{
		List<string> permissions = new List<string>();
		permissions.Add("publish_actions");
		FB.LogInWithPublishPermissions(permissions, LogInWithPublishPermissionsCallback);
	}

	void LogInWithPublishPermissionsCallback(ILoginResult result)
	{
		Debug.Log("LogInWithPublishPermissionsCallback " + result.RawResult);

		// Platforms other than Android and iOS do nothing after the login.
		if (String.IsNullOrEmpty(result.Error))
		{
			// Android reads the back buffer at the end of the frame. iOS writes a file to
			// persistentDataPath and reads it back.
			if (Game.currentPlantform == CurrentPlantform.Android)
			{
				StartCoroutine(ShareBackBufferScreenshot());
			}
			else if (Game.currentPlantform == CurrentPlantform.Ios)
			{
				ScreenCapture.CaptureScreenshot("Screenshot.png");
				StartCoroutine(ShareCapturedScreenshot());
			}
		}
	}

	IEnumerator ShareBackBufferScreenshot()
	{
		// ReadPixels reads the screen only inside the drawing frame.
		yield return new WaitForEndOfFrame();

		Texture2D screenTex = new Texture2D(Screen.width, Screen.height
							, TextureFormat.RGB24, false);
		screenTex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		screenTex.Apply();

		ShareScreenShot(screenTex);
	}

	IEnumerator ShareCapturedScreenshot()
	{
		// CaptureScreenshot writes the file at the end of the frame, so it is read on the next one.
		yield return null;

		string path = Path.Combine(Application.persistentDataPath, "Screenshot.png");

		var bytes = File.ReadAllBytes(path);
		// LoadImage replaces this texture's size and format with those of the PNG file, so the
		// screen-sized construction is only a starting value.
		Texture2D screenTex = new Texture2D(Screen.width, Screen.height
							, TextureFormat.RGB24, false);

		screenTex.LoadImage(bytes);
		ShareScreenShot(screenTex);
	}

	/// <summary>
	/// Encodes to PNG and destroys the texture at once, since only the bytes are uploaded. The
	/// image and a message containing facebookAppURL are posted as a multipart form to the user's
	/// photos.
	/// </summary>
	void ShareScreenShot(Texture2D screenShot)
	{
		byte[] bytes = screenShot.EncodeToPNG();
		Destroy(screenShot);

		var wwwForm = new WWWForm();
		wwwForm.AddBinaryData("image", bytes, "ScreenShot.png");
		wwwForm.AddField("message", "Friends Check this new game out " + facebookAppURL);
		FB.API("me/photos", HttpMethod.POST, ShareScreenShotCallback, wwwForm);
	}

	void ShareScreenShotCallback(IResult result)
	{
		Debug.Log("ShareScreenShotCallback " + result.RawResult + " result.Error " + result.Error);
		if (String.IsNullOrEmpty(result.Error))
		{
		}
	}



    /// <summary>
    /// Rewards only when there is no error, at least one recipient, and
    /// Game.WildCardInviteAndEarnCredit is still set. Clearing that flag means later invites earn
    /// nothing until it is set again.
    /// </summary>
    void InviteFrindsToGameCallback(IAppRequestResult result)
	{
		Debug.Log("InviteFrindsToGameCallback " + result.Error);
		if (String.IsNullOrEmpty(result.Error))
		{
			if (result != null && result.To != null)
			{
				
                List<String> facebookIDs = result.To.ToList();
				
				Debug.Log("Invite Success " + facebookIDs.Count );

								
				int reward = 5;
				if (facebookIDs.Count > 0)
				{
                    if (Game.WildCardInviteAndEarnCredit)
                    {
						Game.WildCardInviteAndEarnCredit = false;
						
						DialogBox.Show(gameName, "You got " + reward + " free Credits", "OK", (bool animated) => {
							StartCoroutine(RewardNow(0.2f, reward));
						}, false, 2f);
                    }
				}
			}
		}
	}

	/// <summary>
	/// Waits the given seconds, then adds the credits once; both callers pass 0.2 and 5.
	/// </summary>
	IEnumerator RewardNow(float delay, int reward)
	{
		yield return new WaitForSeconds(delay);
		CurrencyManager.instance.AddCredits(reward);
	}

	/// <summary>
	/// Skips an ID equal to the one stored under LastSentFBNotificationID. The ID is saved before
	/// sending, so it counts as sent even when the random draw below skips the post.
	/// </summary>
	public void SendNotification(string fbID, string userName)
	{
        string lastID = PlayerPrefs.GetString("LastSentFBNotificationID", string.Empty);
        if (!lastID.Equals(fbID))
        {
            PlayerPrefs.SetString("LastSentFBNotificationID", fbID);

        }
        else
        {
            return;
        }

		print("SendNotification : " + fbID + " \nuserName " + userName);

		if (!string.IsNullOrEmpty(fbID))
		{
            Dictionary<string, string> formData = new Dictionary<string, string>();
			formData["og:title"] = gameName;
			formData["template"] = "Greetings " + userName + ". Let's play " + gameName;
			formData["notif_ids"] = fbID;

            // Integer Range(0, 10) yields 0 to 9, so draws of 3 to 9 post the notification with
            // the app access token: 7 chances in 10.
            int random = UnityEngine.Random.Range(0, 10);

            if (random > 2)
            {
                FB.API(fbID + "/notifications?access_token=" + appAccessToken,
                    HttpMethod.POST, SendNotificationCallback, formData);
            }
		}
	}

	void SendNotificationCallback(IGraphResult result)
	{
		Debug.Log("SendNotificationCallback : result.RawResult " + result.RawResult);
	}

	[ContextMenu ("Get Access Token")]
	public void GetAccessToken()
	{
		Application.OpenURL("https://developers.facebook.com/tools/access_token/");
	}


	public void LogEvent(string logEvent)
	{
		if (FB.IsInitialized)
			FB.LogAppEvent(logEvent);
	}

	/// <summary>
	/// Passes 0 as the value argument alongside the parameters. Like the other overload, it does
	/// nothing before FB is initialized.
	/// </summary>
	public void LogEvent(string logEvent, Dictionary<string, object> parameters)
	{
		if (FB.IsInitialized)
			FB.LogAppEvent(logEvent, 0, parameters);
	}
}
