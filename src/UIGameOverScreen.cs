/*
 * Shows the end-of-match results screen and pays out coins and credits. Init plays a win or lose
 * sound and, in the game scene, stores the outcome and schedules ProcessGameOver two seconds
 * later. ProcessGameOver switches the game to the result state, disconnects from Photon, fills the
 * labels, adds the rewards through the currency manager, schedules an interstitial ad, logs
 * analytics events and clears the one-match bonus values on Game. The remaining public methods
 * serve the screen's invite, share, tweet and retry buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIGameOverScreen : MonoBehaviour {

    /// <summary>
    /// For standings 1 to 5 the credits per bingo are BASECREDITREWARD minus the standing: 5 for
    /// first place down to 1 for fifth.
    /// </summary>
    private const int BASECREDITREWARD = 6;
    private const int BASECOINREWARD = 50;

    public GameObject wonObject;
    public GameObject twitterButton;
    public GameObject lostObject;
    public GameObject gameOverScreen;
    public UILabel standingLabel;
    public UILabel standingOrdinalLabel;
    public UILabel cardsPlayedLabel;
    public UILabel coinsEarnedLabel;
    public UILabel creditsEarnedLabel;
    public UILabel xpLabel;

    public GameObject twoXCoinRewardIcon;
    public GameObject twoXCreditRewardIcon;
    [HideInInspector]
    public bool gameOver = false;

    /// <summary>
    /// Stored by Init so the delayed ProcessGameOver call can read them.
    /// </summary>
    bool won;
    int standing;

    void OnEnable () {
    }

    void OnDisable()
    {
        
    }

    public void Init(bool won, int standing = 0)
    {
        SoundManager.instance.PlayOneShot(won ? AudioClips.Applause : AudioClips.Boo);
        // The sound plays on every Init. The results run once: only from GameScene, and not while
        // they are already pending, so a second Init neither schedules nor changes them.
        if (GameManager.instance.currentGameState != InGameState.GameScene || IsInvoking("ProcessGameOver"))
            return;
        twoXCoinRewardIcon.SetActive(false);
        twoXCreditRewardIcon.SetActive(false);
        this.won = won;
        this.standing = standing;
        Invoke("ProcessGameOver", 2.0f);
    }

    void ProcessGameOver()
    {
        if (won)
            SoundManager.instance.PlayOneShot(AudioClips.FireworkLevelWin);
        GameManager.instance.currentGameState = InGameState.ResultScreen;
        GameManager.instance.wildCardObjectsParentRoot.SetActive(false);
        PhotonManager.instance.DisconnectPhoton(true, 2.0f);
        gameOver = true;
        Debug.Log("Win Screen " + won+ " Standing "+ standing);
        wonObject.SetActive(won);
        lostObject.SetActive(!won);
        gameOverScreen.SetActive(true);
        standingLabel.gameObject.SetActive(won);


        int coinsReward = 0;
        int creditsReward = 0;
        // Rewards are paid only for a win with a positive standing; otherwise both stay 0 and the
        // labels read 0 Coins and 0 Credits.
        if (won && standing > 0)
        {
            PlayFabManager.instance.UpdateWins();

            standingLabel.text = standing.ToString();
            standingOrdinalLabel.text = standing.ToOrdinal();

            // Coins per bingo are 50 for standings 1 to 5 and 25 after that. Example: third place
            // with 2 bingos gives 100 coins, doubled to 200 with the double payout, and then the
            // flat WildCardCoinPayout is added after the doubling.
            if (standing <= 5)
                coinsReward = BASECOINREWARD * GameManager.instance.localPlayer.totalBingos;
            else
                coinsReward = (BASECOINREWARD / 2) * GameManager.instance.localPlayer.totalBingos;

            Debug.Log("coinsReward  " + coinsReward + " Game.giveWildCardDoublePayout " + Game.giveWildCardDoublePayout + " Game.WildCardCoinPayout " + Game.WildCardCoinPayout);

            if (Game.giveWildCardDoublePayout)
            {
                coinsReward *= 2;
                Debug.Log("coinsReward showing 2x Icon for coin reward " + coinsReward);
                twoXCoinRewardIcon.SetActive(true);
            }


            coinsReward = coinsReward+ Game.WildCardCoinPayout;

            if (standing <= 5)
            {
                // Example: standing 2 with 3 bingos gives (6 - 2) * 3 = 12 credits, while standing
                // 7 gives 1 credit per bingo.
                int mul = BASECREDITREWARD - standing;
                creditsReward = mul * GameManager.instance.localPlayer.totalBingos;
            }
            else
                creditsReward = GameManager.instance.localPlayer.totalBingos;
            
            Debug.Log("creditsReward "+ creditsReward + " Game.giveRewardAdDoubleCredits  " + Game.giveRewardAdDoubleCredits);

            if (Game.giveRewardAdDoubleCredits)
            {
                creditsReward *= 2;
                twoXCreditRewardIcon.SetActive(true);
            }
        }
        Debug.Log("coinsReward  " + coinsReward);
        Debug.Log("creditsReward  " + creditsReward);

        // The singular is used only for exactly 1, so 0 reads as plural.
        coinsEarnedLabel.text = string.Format("{0}{1}", coinsReward, coinsReward == 1 ? " Coin" : " Coins");
        creditsEarnedLabel.text = string.Format("{0}{1}", creditsReward, creditsReward == 1 ? " Credit" : " Credits");
        
        if (coinsReward > 0)
            CurrencyManager.instance.AddCoins(coinsReward);
        if (creditsReward > 0)
            CurrencyManager.instance.AddCredits(creditsReward);

        // Here the plural is used only above 1, so a count of 0 reads as 0 Card.
        cardsPlayedLabel.text = string.Format("{0}{1}", GameManager.instance.localPlayer.selectedCardsCount, GameManager.instance.localPlayer.selectedCardsCount > 1 ? " Cards" : " Card");

        // The interstitial appears two seconds after the results are filled in.
        Invoke("ShowInterstitial", 2.0f);
        FacebookManager.instance.LogEvent("Game Over", new Dictionary<string, object> { { "Won", won } });
        if(won)
            FacebookManager.instance.LogEvent("Game Over Standing ", new Dictionary<string, object> { { "Standing", standing }}) ;
        // The bonus values on Game are cleared after being applied, so each counts toward only one
        // results screen.
        Game.giveRewardAdDoubleCredits = false;
        Game.giveWildCardDoublePayout = false;
        Game.WildCardCoinPayout = 0;
    }

    void ShowInterstitial()
    {
        AdsManager.instance.ShowInterstitial();
    }

    public void HideGameOverScreen()
    {
        gameOverScreen.SetActive(false);
    }

    public void Invite()
    {
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        FacebookManager.instance.Invite();
        FacebookManager.instance.LogEvent("Game Over Screen Invite");
    }

    public void Share()
    {
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        FacebookManager.instance.LogEvent("Game Over Screen Share");
        FacebookManager.instance.Share();
    }

    public void Tweet()
    {
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        FacebookManager.instance.LogEvent("Game Over Screen Tweet");
        if (Game.currentPlantform == CurrentPlantform.WebGL)
            TwitterManager.instance.WebTweet();
        else
        {
            // On other platforms the tweet goes through a Twitter login, with
            // WildCardTweetAndEarnCredit cleared first.
            Game.WildCardTweetAndEarnCredit = false;
            TwitterManager.instance.Login(true);
        }
    }

    public void Retry()
    {
        // The loading overlay is turned on before the scene load call, so its message is up while
        // the game scene reloads.
        DialogBox.ShowLoadingScreen("Please wait, Refreshing lobby list");
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        FacebookManager.instance.LogEvent("Game Over Screen Retry");
        SceneManager.LoadScene(Game.gameSceneName);
    }
}
