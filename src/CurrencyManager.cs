/*
 * Keeps the player's coin, credit and booster counts in one object that lasts across scene loads,
 * and reports each change through a static event carrying the new value and whether it rose.
 * AddCoins, AddCredits and SubtractCredits change the local value first, which raises the event at
 * once, and then ask PlayFab to change the virtual currency balance. PlayFab's reply is only
 * logged and does not touch the local value. SubtractBoosters instead edits PlayFabManager's
 * booster list and saves it as user data. Callers reach the object through instance, which the
 * first Awake sets.
 */
using System;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Persistent singleton for the player's coins (PlayFab virtual currency "CH"), credits ("CR") and
/// booster count. Every change is sent to PlayFab and raises the matching event with the new value
/// and whether it went up.
/// </summary>
public class CurrencyManager : MonoBehaviour
{
    /// <summary>
    /// Null until the first Awake runs.
    /// </summary>
    public static CurrencyManager instance = null;

    public static event Action<int, bool> OnCoinsUpdatedEvent;
    public static event Action<int, bool> OnCreditsUpdatedEvent;
    public static event Action<int, bool> OnBoostersUpdatedEvent;

    const string COINS = "CH", CREDITS = "CR";

    int coins, credits, boosters;

    public int Coins
    {
        get { return coins; }
        set
        {
            // An unchanged value also counts as an increment, so setting 5 when coins is already 5
            // raises the event with true.
            bool isIncrement = value >= coins;
            coins = value;
            // The check skips the call when nothing has subscribed.
            if (OnCoinsUpdatedEvent != null)
                OnCoinsUpdatedEvent(coins, isIncrement);
        }
    }

    public int Credits
    {
        get { return credits; }
        set
        {
            bool isIncrement = value >= credits;
            credits = value;
            if (OnCreditsUpdatedEvent != null)
                OnCreditsUpdatedEvent(credits, isIncrement);
        }
    }

    /// <summary>
    /// The total of PlayFabManager.boostersData's counts.
    /// </summary>
    public int Boosters
    {
        get { return boosters; }
        set
        {
            bool isIncrement = value >= boosters;
            boosters = value;
            if (OnBoostersUpdatedEvent != null)
                OnBoostersUpdatedEvent(boosters, isIncrement);
        }
    }

    protected CurrencyManager() { }

    void Awake()
    {
        // The first copy is kept across scenes, and any later copy destroys its own object, so
        // instance keeps pointing to the first.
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

    public void AddCoins(int amount)
    {
        // The += goes through the setter, so subscribers see the new total before PlayFab answers.
        // A negative amount raises the event with false.
        Coins += amount;
        AddVirtualCurrency(COINS, amount);
    }

    public void AddCredits(int amount)
    {
        Credits += amount;
        AddVirtualCurrency(CREDITS, amount);
    }

    public void SubtractCredits(int amount)
    {
        Credits -= amount;
        PlayFabClientAPI.SubtractUserVirtualCurrency(new SubtractUserVirtualCurrencyRequest() { VirtualCurrency = CREDITS, Amount = amount }, OnVirtualCurrencyChanged, OnVirtualCurrencyError);
    }

    /// <summary>
    /// Takes amount from the stock of the booster's type (not below 0) and saves the counts to
    /// PlayFab user data.
    /// </summary>
    public void SubtractBoosters(int amount, Booster booster)
    {
        BoostersData boostersData = PlayFabManager.instance.boostersData;
        // Find matches by type only. If the player holds none of that type, nothing is subtracted,
        // but the total is still recomputed, the event is still raised and the data is still
        // saved.
        Booster stock = boostersData.boosters.Find(c => c.type == booster.type);
        if (stock != null)
            stock.count = Mathf.Max(0, stock.count - amount);
        Boosters = boostersData.Amount();
        PlayFabManager.instance.UpdateUserData("boostersData", JSONHelper.SerializeJSON<BoostersData>(boostersData), UserDataPermission.Private);
    }

    void AddVirtualCurrency(string currency, int amount)
    {
        PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest() { VirtualCurrency = currency, Amount = amount }, OnVirtualCurrencyChanged, OnVirtualCurrencyError);
    }

    /// <summary>
    /// Both the add and the subtract requests answer here. The returned balance is logged but not
    /// copied into coins or credits.
    /// </summary>
    void OnVirtualCurrencyChanged(ModifyUserVirtualCurrencyResult result)
    {
        Debug.Log("Virtual currency " + result.VirtualCurrency + " balance " + result.Balance);
    }

    void OnVirtualCurrencyError(PlayFabError error)
    {
        Debug.Log("Virtual currency update failed: " + error.ErrorMessage);
    }
}
