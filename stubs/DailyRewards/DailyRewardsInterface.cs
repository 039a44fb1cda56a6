// Stand-in for the DailyRewards asset (NiobiumStudios): shows its canvas when a daily reward is due, once a day.
using System;
using System.Globalization;
using UnityEngine;

namespace NiobiumStudios
{
    public class DailyRewardsInterface : MonoBehaviour
    {
        const string LastClaimKey = "DailyRewardLastClaim";
        public static DailyRewardsInterface instance;
        public Canvas canvas;

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
                Destroy(gameObject);
        }

        /// <summary>Shows the canvas when a reward is due (never given, or 24 hours since the last) and records it as given.</summary>
        public void Init()
        {
            DateTime last;
            bool due = !DateTime.TryParse(PlayerPrefs.GetString(LastClaimKey, ""), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out last)
                || (DateTime.Now - last).TotalHours >= 24;
            if (!due) return;
            PlayerPrefs.SetString(LastClaimKey, DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
            canvas.gameObject.SetActive(true);
            canvas.enabled = true;
        }
    }
}
