using System;
using UnityEngine;

public partial class IOSManager : MonoBehaviour {

	public static IOSManager instance = null;

    public string appURL;

    public string appstoreDevURL;

    public string localNotificationMessage;

    protected IOSManager () {}

    void Awake () 
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad (gameObject);
			PreferenceManager.launchCount++;

			Invoke("RateUs", 5f);

            ResetNotifications();
            if (PreferenceManager.launchCount > 2)
            {
            }
        }
        else if (instance != this)
        {
            Destroy (gameObject);
        }
    }

	void RateUs()
	{
		

		if (PreferenceManager.launchCount == 8 && !PreferenceManager.didRate)
		{			
			ShowRateUs (appURL);
			PreferenceManager.launchCount = 3;
		}
	}

    public void ShowDialogWithOkayButton(string title, string message, string buttonText, DialogCallback callback)
    {
#if UNITY_IOS
        DialogWithOkayButton(title, message, buttonText, delegate (int value)
        {
            callback((DialogButton)value);
        });
#endif
    }

    public void ShowDialogWithYesNoButton(string title, string message, string yesText, string noText, DialogCallback callback)
    {
#if UNITY_IOS
        DialogWithYesNoButton(title, message, yesText, noText, delegate (int value)
        {
            callback((DialogButton)value);
        });
#endif

    }

	public void ShowRateUs()
	{
		ShowRateUs(appURL);
	}

    void ShowRateUs(string appID)
    {
#if UNITY_IOS
        float value = GetiOSVersion();
        if (value >= 10.3f)
            ShowRateUsInApp();
        else
            ShowRateUsInWeb(appID);
#endif
    }

    float GetiOSVersion()
    {
#if UNITY_IOS
		string[] version = GetDeviceOSVersion().Split('.');
		return Single.Parse(version.Length > 1 ? version[0] + "." + version[1] : version[0], System.Globalization.CultureInfo.InvariantCulture);
#endif
		return 0f;
    }

    void SetLocalNotification()
    {
#if UNITY_IOS
        SetLocalNotification(localNotificationMessage);
#endif
    }

	void ResetNotifications()
	{
#if UNITY_IOS
		ResetAllLocalNotifications();
#endif
	}

}
