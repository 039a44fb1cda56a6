/*
 * Shares a promotion for the game on Twitter through TwitterKit, as a singleton that survives
 * scene loads. Login records whether to attach a screenshot, then chains login, email request and
 * compose, each step starting the next from its success callback. A successful tweet pays five
 * credits only while the Game.WildCardTweetAndEarnCredit flag is set. WebTweet skips the kit and
 * opens a tweet web intent through browser JavaScript.
 */
using UnityEngine;
using TwitterKit.Unity;
using System.Collections;

/// <summary>
/// For Tweet with instructions
/// https://developer.twitter.com/en/docs/tweets/sample-realtime/api-replay/python/basic-examples.html
/// https://dev.twitter.com/reference/ios/tweetcomposer
/// https://dev.twitter.com/web/tweet-button/web-intent
/// 
/// Sent through web intents:
/// https://developer.twitter.com/en/docs/tweets/post-and-engage/overview
/// https://developer.twitter.com/en/docs/basics/getting-started.html
/// https://iphonedev.wiki/index.php/Tweeting_from_Your_App
/// https://dev.twitter.com/ios/getting-started
/// </summary>
public class TwitterManager : MonoBehaviour {
	/// <summary>
	/// Set by the first Awake. Later copies destroy themselves.
	/// </summary>
	public static TwitterManager instance = null;
	public string gameName;
	[Tooltip("Just type with hashtag without # symbol")]
	public string hashTag;

	/// <summary>
	/// Written by Login and read later in LoginCompleteWithCompose, so the most recent Login
	/// decides whether a screenshot is attached.
	/// </summary>
	bool tweetImage = false;

	//
	// For Language English
	//
	private const string TWITTER_ADDRESS = "http://twitter.com/intent/tweet";
	private const string TWEET_LANGUAGE = "en";

	public string appStoreBitlyLink;


	protected TwitterManager () {} // guarantee this will be always a singleton only - can't use the constructor!

	private void Awake () {
		// Only the first instance initializes the kit, so Init runs once even when later scenes
		// bring duplicate objects.
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
			Init();
		} else if (instance != this) {
			Destroy (gameObject);
		}
	}

	private void Init () {
        Twitter.AwakeInit();
        Twitter.Init();
    }
    
    public void Login (bool tweetImage) {
		this.tweetImage = tweetImage;
		// On failure the error is only logged and the chain stops.
		Twitter.LogIn(LoginCompleteWithEmail, (error) => {
			Debug.Log(error.message + " Code " + error.code);
		});
    }

    public void LoginCompleteWithEmail(TwitterSession session) {
		Debug.Log("LoginCompleteWithEmail()");
		Twitter.RequestEmail(session, RequestEmailComplete, (error) => {
            	Debug.Log(error.message);
            });
	}

    public void RequestEmailComplete(string email) {
		Debug.Log("email=" + email);
        // Uses the stored Twitter.Session because this callback receives only the email.
        LoginCompleteWithCompose(Twitter.Session);
	}

	public void LoginCompleteWithCompose(TwitterSession session) {
		string screenshotLocation = string.Empty;
		if (tweetImage) {
			// The name is stamped to the second, so shots taken in different seconds don't
			// overwrite each other.
			string filename = "Screenshot" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
			ScreenCapture.CaptureScreenshot(filename);
			Debug.Log("Screenshot location=" + Application.persistentDataPath + "/" + filename);
			screenshotLocation = "file://" + Application.persistentDataPath + "/" + filename;
		}

		// A null image location is passed when no screenshot was requested.
		Twitter.Compose(session, (tweetImage) ? screenshotLocation : null, "Hey check this " + gameName + " out " + appStoreBitlyLink,
			new string[] { "#" + hashTag },
			// success
			(tweetId) => {
				// The flag is cleared before paying, so later successes pay nothing until
				// something sets it again.
				if (Game.WildCardTweetAndEarnCredit) {
					Game.WildCardTweetAndEarnCredit = false;
					Debug.Log("Tweet Success, tweetId=" + tweetId);
					DialogBox.Show(gameName, "You got " + 5 + " free Credits", "OK", (bool a) => {
						// Credits are granted only from the dialog's callback, after the player
						// dismisses it.
						StartCoroutine(RewardNow(0.2f, 5));
					}, false, 2f);
				}
            },
			// failure
			(error) => {
				Debug.Log("Tweet Failed " + error.message);
            },
			// cancel
			() => {
				Debug.Log("Compose cancelled");
            }
			);
    }

	/// <summary>
	/// Waits delay seconds, then adds reward. For example, (0.2f, 5) adds five credits a fifth of a
	/// second later.
	/// </summary>
	IEnumerator RewardNow (float delay, int reward) {
		yield return new WaitForSeconds(delay);
		CurrencyManager.instance.AddCredits(reward);
	}

	/// <summary>
	/// Opens a tweet web intent in the browser via JavaScript.
	/// </summary>
	public void WebTweet () {
        string catchPhrase = "Hey check this " + gameName + " out ";
        // The whole text is escaped, so its newlines and the # survive inside the query string.
        string tweetPage = TWITTER_ADDRESS + "?text=" + WWW.EscapeURL(catchPhrase + "\n#" + hashTag + "\nGet the Game:\n" + appStoreBitlyLink);
        string jsCallBackBefore = "window.open(\"";
        string jsCallBackAfter = "\")";

        // This opens the web page via a call to some JavaScript, this works in all browsers.
		Application.ExternalEval(jsCallBackBefore + tweetPage + jsCallBackAfter);
	}

	/// <summary>
	/// Runs from the component's context menu in the editor.
	/// </summary>
	[ContextMenu("Get Bitly Link")]
	public void GoToBitly () {
		Application.OpenURL("https://bitly.com/");
	}
}
