// Stand-in for Unity Ads (UnityEngine.Advertisements): ready once initialised; a shown ad ends Finished on a later frame.
using System;
using System.Collections;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }
        public static bool isShowing { get; private set; }
        static AdsRunner runner;

        static Advertisement() { EngineHost.OnReset += () => { isInitialized = isShowing = false; runner = null; }; }

        public static void Initialize(string gameId, bool testMode = false)
        {
            isInitialized = true;
            Debug.Log("Unity Ads initialised: game " + gameId + (testMode ? " (test mode)" : ""));
        }

        /// <summary>
        /// placementId is ignored in this stub; the real Unity Ads checks readiness of the given
        /// placement.
        /// </summary>
        public static bool IsReady(string placementId = null) { return isInitialized && !isShowing; }

        public static void Show(ShowOptions options) { Show(null, options); }

        public static void Show(string placementId = null, ShowOptions options = null)
        {
            bool ok = IsReady(placementId);
            if (ok) { isShowing = true; Debug.Log("Unity Ads: showing " + (placementId ?? "default") + " ad"); }
            if (runner == null)
            {
                var go = new GameObject("UnityAds");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<AdsRunner>();
            }
            runner.StartCoroutine(End(ok, options));
        }

        static IEnumerator End(bool ok, ShowOptions options)
        {
            // Ends one frame later, with Finished, or Failed if not ready, and never Skipped,
            // whereas the real Unity Ads reports only after the player closes a displayed ad.
            yield return null;
            if (ok) isShowing = false;
            if (options != null && options.resultCallback != null) options.resultCallback(ok ? ShowResult.Finished : ShowResult.Failed);
        }
    }

    internal class AdsRunner : MonoBehaviour { }
}
