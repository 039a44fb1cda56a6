/*
 * Drives the store screen's tab buttons and its close button. The three public Show methods all go
 * through ShowTab, which leaves exactly one tab object active.
 */
using UnityEngine;

/// <summary>
/// The store screen, one tab shown at a time. Closing it returns to GameManager.prevGameState.
/// </summary>
public class UIStore : MonoBehaviour
{
    public GameObject creditsTab;
    public GameObject coinsTab;
    public GameObject boostersTab;

    public void ShowCreditsTab()
    {
        ShowTab(StoreTab.CREDITS_TAB);
    }

    public void ShowCoinsTab()
    {
        ShowTab(StoreTab.COINS_TAB);
    }

    public void ShowBoostersTab()
    {
        ShowTab(StoreTab.BOOSTERS_TAB);
    }

    void ShowTab(StoreTab tab)
    {
        creditsTab.SetActive(tab == StoreTab.CREDITS_TAB);
        coinsTab.SetActive(tab == StoreTab.COINS_TAB);
        boostersTab.SetActive(tab == StoreTab.BOOSTERS_TAB);
    }

    public void CloseStore()
    {
        SoundManager.instance.PlayOneShot(AudioClips.DialogBox);
        gameObject.SetActive(false);
        // Closing plays the dialog sound, hides the store and puts GameManager back into its
        // previous state.
        GameManager.instance.currentGameState = GameManager.instance.prevGameState;
    }
}
