#if UNITY_IOS
using System.Runtime.InteropServices;
#endif

/// <summary>
/// IOSManager's side of the iOS plug-in: native dialogs, the rating prompt, the OS version and local
/// notifications. The plug-in exists only in iOS builds.
/// </summary>
public partial class IOSManager
{
    public enum DialogButton
    {
        Ok,
        Yes,
        No
    }

    public delegate void DialogCallback(DialogButton button);

#if UNITY_IOS
    delegate void NativeDialogCallback(int button);

    [DllImport("__Internal")]
    static extern void DialogWithOkayButton(string title, string message, string buttonText, NativeDialogCallback callback);

    [DllImport("__Internal")]
    static extern void DialogWithYesNoButton(string title, string message, string yesText, string noText, NativeDialogCallback callback);

    [DllImport("__Internal")]
    static extern void ShowRateUsInApp();

    [DllImport("__Internal")]
    static extern void ShowRateUsInWeb(string appID);

    [DllImport("__Internal")]
    static extern string GetDeviceOSVersion();

    [DllImport("__Internal")]
    static extern void SetLocalNotification(string message);

    [DllImport("__Internal")]
    static extern void ResetAllLocalNotifications();
#endif
}
