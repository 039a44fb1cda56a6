/*
 * Drives one modal overlay that shows a message with a single OK button, a yes/no question, or a
 * loading screen with status text and a native ad. Each Show and ShowLoading first calls
 * HideDialog, which turns off the panel, all three buttons and the loading screen, so only the
 * newly requested parts end up visible. A button click hides the overlay and then passes true or
 * false to the callback field, which callers set beforehand.
 */
using UnityEngine;

public class Dialog : MonoBehaviour
{
    /// <summary>
    /// Callers set this before showing; it receives true from OK or Yes and false from No. It is
    /// never cleared here, so a later dialog reuses it unless it is replaced.
    /// </summary>
    public Callback callback;
    public UILabel title;
    public UILabel body;
    public GameObject okButton;
    public GameObject yesButton;
    public GameObject noButton;
    public GameObject loadingScreen;
    public UILabel loadingText;

    public GameObject dialogPanel;

    public GameObject titleSprite;
    private DialogType dialogType;

    public bool showingDialogScreen { get { return showingDialog; } }
    public bool showingLoadingScreen { get { return showingLoading; } }

    public delegate void Callback(bool response);

    private bool showingDialog = false;
    private bool showingLoading = false;

    void OnEnable()
    {
        titleSprite.SetActive(false);
    }

    void Awake()
    {
        // OK and Yes share a handler, so both report true.
        UIEventListener.Get(okButton).onClick += OnButtonYes;
        UIEventListener.Get(yesButton).onClick += OnButtonYes;
        UIEventListener.Get(noButton).onClick += OnButtonNo;
    }
	
	void Start ()
    {
	}

    void OnButtonYes(GameObject go)
    {
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        HideDialog();

        // The callback runs after hiding, so a callback that opens another dialog keeps that new
        // dialog visible.
        if (callback != null)
            callback(true);
        
    }

    void OnButtonNo(GameObject go)
    {
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        HideDialog();

        if (callback != null)
            callback(false);
    }

    public void HideDialog()
    {
        showingDialog = false;
        NGUITools.SetActive(dialogPanel, false);

        NGUITools.SetActive(okButton, false);
        NGUITools.SetActive(yesButton, false);
        NGUITools.SetActive(noButton, false);
        NGUITools.SetActive(loadingScreen, false);
        showingLoading = false;
        AdsManager.instance.HideNativeAd();
    }

    private void ShowDialog()
    {
        showingDialog = true;
    }

    /// <summary>
    /// With autoClose true no button is activated and okText is ignored; the message stays until
    /// HideDialog is called.
    /// </summary>
    public void Show(string titleText, string bodyText, string okText, bool autoClose = false)
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        HideDialog();
        ShowDialog();

        NGUITools.SetActive(dialogPanel, true);
        if (!autoClose)
        {
            NGUITools.SetActive(okButton, true);
        }
        title.text = titleText.ToUpper();
        body.text = bodyText;
        if (!autoClose)
        {
            okButton.GetComponentInChildren<UILabel>().text = okText;
        }
        UICamera.selectedObject = okButton;
    }

    public void Show(string titleText, string bodyText, string yesText, string noText)
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        HideDialog();
        ShowDialog();
        NGUITools.SetActive(dialogPanel, true);
        NGUITools.SetActive(yesButton, true);
        NGUITools.SetActive(noButton, true);

        title.text = titleText.ToUpper();
        body.text = bodyText;
        yesButton.GetComponentInChildren<UILabel>().text = yesText;
        noButton.GetComponentInChildren<UILabel>().text = noText;
        UICamera.selectedObject = yesButton;
    }

    /// <summary>
    /// Sets both the dialog and loading flags, so showingDialogScreen also reads true while
    /// loading.
    /// </summary>
    public void ShowLoading(string status)
    {
        HideDialog();
        ShowDialog();
        showingLoading = true;
        // The native ad is tied to the overlay and is hidden again in HideDialog.
        AdsManager.instance.ShowNativeAd();
        NGUITools.SetActive(loadingScreen, true);
        loadingText.text = status;
    }

    public void HideLoading()
    {
        HideDialog();
    }

    public void UpdateLoadingScreenText(string status)
    {
        loadingText.text = status;
    }
}
