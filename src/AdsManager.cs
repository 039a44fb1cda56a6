/*
 * Puts Unity Ads behind one persistent instance. Awake keeps the first copy across scene loads and
 * initializes Advertisement; any later copy destroys itself. A video is shown only when its
 * placement is ready. A finished reward video either pays credits or sets Game's double-credits
 * flag, then raises OnRewarded.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Persistent singleton over Unity Ads: interstitials, reward videos, and the native ad shown with
/// the loading overlay.
/// </summary>
public class AdsManager : MonoBehaviour
{
    public static AdsManager instance = null;

    /// <summary>
    /// Receives the credits paid, or 0 when the reward was doubling the next game's credits.
    /// </summary>
    public static event Action<int> OnRewarded;

    public string gameID;
    public bool testMode;
    public string interstitialPlacement = "video";
    public string rewardVideoPlacement = "rewardedVideo";
    public int rewardCredits = 5;
    public GameObject nativeAd;

    public bool rewardVideoReady { get { return Advertisement.IsReady(rewardVideoPlacement); } }

    protected AdsManager() { }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            Advertisement.Initialize(gameID, testMode);
        }
        else if (instance != this)
        {
            // The first instance wins, so settings on a later scene's copy are never used.
            Destroy(gameObject);
        }
    }

    public void ShowInterstitial()
    {
        if (Advertisement.IsReady(interstitialPlacement))
            Advertisement.Show(interstitialPlacement);
    }

    public void ShowRewardVideo()
    {
        if (rewardVideoReady)
            Advertisement.Show(rewardVideoPlacement, new ShowOptions() { resultCallback = HandleRewardVideoResult });
    }

    /// <summary>
    /// A finished video pays rewardCredits when the player asked for credits, otherwise it doubles
    /// the credits of the next game.
    /// </summary>
    void HandleRewardVideoResult(ShowResult result)
    {
        Debug.Log("Reward video " + result);
        // Skipped or failed videos give nothing and do not raise OnRewarded.
        if (result != ShowResult.Finished)
            return;

        int amount = 0;
        if (Game.giveRewardCredits)
        {
            // The flag is cleared before paying, so one request pays only once.
            Game.giveRewardCredits = false;
            amount = rewardCredits;
            CurrencyManager.instance.AddCredits(amount);
        }
        else
        {
            Game.giveRewardAdDoubleCredits = true;
        }

        if (OnRewarded != null)
            OnRewarded(amount);
    }

    public void ShowNativeAd()
    {
        if (nativeAd)
            nativeAd.SetActive(true);
    }

    public void HideNativeAd()
    {
        if (nativeAd)
            nativeAd.SetActive(false);
    }
}
