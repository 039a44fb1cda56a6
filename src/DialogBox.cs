using System.Collections;
using UnityEngine;

/// <summary>
/// Static access to the current scene's Dialog. It is looked up again whenever the cached one is
/// gone, as after a scene load.
/// </summary>
public static class DialogBox
{
    static Dialog cachedDialog;

    static Dialog dialog
    {
        get
        {
            if (cachedDialog == null)
                cachedDialog = Object.FindObjectOfType<Dialog>();
            return cachedDialog;
        }
    }

    public static bool showingDialog { get { return dialog.showingDialogScreen; } }

    public static bool showingLoadingScreen { get { return dialog.showingLoadingScreen; } }

    /// <summary>
    /// The OK form. With autoClose there is no button: the dialog closes itself after delay seconds
    /// and reports true to the callback.
    /// </summary>
    public static void Show(string title, string body, string okText, Dialog.Callback callback = null, bool autoClose = false, float delay = 2f)
    {
        Dialog d = Prepare(callback);
        d.Show(title, body, okText, autoClose);
        if (autoClose)
            d.StartCoroutine(CloseAfter(d, delay));
    }

    public static void Show(string title, string body, string yesText, string noText, Dialog.Callback callback)
    {
        Prepare(callback).Show(title, body, yesText, noText);
    }

    public static void ShowLoadingScreen(string status)
    {
        Prepare(null).ShowLoading(status);
    }

    public static void HideLoadingScreen()
    {
        dialog.HideLoading();
    }

    public static void CloseDialog()
    {
        Prepare(null).HideDialog();
    }

    /// <summary>
    /// Cancels a pending auto-close, so it cannot close whatever is shown next.
    /// </summary>
    static Dialog Prepare(Dialog.Callback callback)
    {
        Dialog d = dialog;
        d.StopAllCoroutines();
        d.callback = callback;
        return d;
    }

    static IEnumerator CloseAfter(Dialog d, float delay)
    {
        yield return new WaitForSeconds(delay);
        d.HideDialog();
        if (d.callback != null)
            d.callback(true);
    }
}
