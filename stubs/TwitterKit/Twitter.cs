// Stand-in for TwitterKit for Unity: login, e-mail and compose succeed at once and print what would be posted.
using System;
using UnityEngine;

namespace TwitterKit.Unity
{
    public class TwitterSession
    {
        public long id;
        public string userName;
        public string authToken;
    }

    public class ApiError
    {
        public string message;
        public int code;
    }

    public static class Twitter
    {
        public static TwitterSession Session { get; private set; }
        static bool initialized;

        static Twitter() { EngineHost.OnReset += () => { Session = null; initialized = false; }; }

        public static void AwakeInit() { }

        public static void Init() { initialized = true; }

        /// <summary>
        /// Login succeeds at once with no prompt and always uses the same made-up account.
        /// TwitterKit shows a login flow that the user can fail or cancel.
        /// </summary>
        public static void LogIn(Action<TwitterSession> successCallback, Action<ApiError> failureCallback)
        {
            if (!initialized) { failureCallback(new ApiError { message = "Twitter is not initialized", code = -1 }); return; }
            if (Session == null)
                Session = new TwitterSession { id = 1001, userName = "bingo_player", authToken = Guid.NewGuid().ToString("N") };
            Debug.Log("Twitter: logged in as @" + Session.userName);
            successCallback(Session);
        }

        public static void RequestEmail(TwitterSession session, Action<string> successCallback, Action<ApiError> failureCallback)
        {
            if (session == null) { failureCallback(new ApiError { message = "Not logged in", code = 401 }); return; }
            successCallback(session.userName + "@example.com");
        }

        /// <summary>
        /// No composer appears, so cancelCallback is never called.
        /// </summary>
        public static void Compose(TwitterSession session, string imageUri, string text, string[] hashtags,
            Action<string> successCallback, Action<ApiError> failureCallback, Action cancelCallback)
        {
            if (session == null) { failureCallback(new ApiError { message = "Not logged in", code = 401 }); return; }
            Debug.Log("Twitter: @" + session.userName + " tweets \"" + text + " " + string.Join(" ", hashtags ?? new string[0]) + "\""
                + (string.IsNullOrEmpty(imageUri) ? "" : " with image " + imageUri));
            successCallback(DateTime.UtcNow.Ticks.ToString());
        }
    }
}
