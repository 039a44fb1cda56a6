// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): one test user from FacebookUser.json, its
// friends, fresh access tokens (checked by the PlayFab stand-in), graph paths, requests, shares, app links, events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace Facebook.Unity;

public static class FB
{
    static bool initialized;
    static JsonNode me;
    static int lastId;
    static readonly Dictionary<string, AccessToken> tokens = new();

    static FB()
    {
        EngineHost.OnReset += () => { initialized = false; AccessToken.CurrentAccessToken = null; tokens.Clear(); };
    }

    public static bool IsInitialized => initialized;
    public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

    static JsonNode Me => me ??= JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FacebookUser.json")));
    static string MyId => (string)Me["id"];
    static IEnumerable<JsonNode> Friends => Me["friends"].AsArray();
    static string NextId() => (++lastId + 1000000).ToString();

    internal static string[] TokenUser(string token) =>
        token != null && tokens.TryGetValue(token, out AccessToken t) ? new[] { t.UserId, (string)Person(t.UserId)["name"] } : null;

    internal static IEnumerable<string> FriendIds(string userId) =>
        userId == MyId ? Friends.Select(f => (string)f["id"]).ToList() : new List<string>();

    static JsonNode Person(string id) => id == MyId ? Me : Friends.FirstOrDefault(f => (string)f["id"] == id);

    static Dict Fields(JsonNode person, string fields)
    {
        var data = new Dict { { "id", (string)person["id"] } };
        foreach (string field in (fields ?? "name").Split(','))
        {
            string name = (string)person["name"];
            if (field == "name") data["name"] = name;
            else if (field == "first_name") data["first_name"] = (string)person["first_name"] ?? name.Split(' ')[0];
        }
        return data;
    }

    static void Answer<T>(FacebookDelegate<T> callback, Func<FBResult> answer) where T : IResult
    {
        ServiceQueue.Post(() =>
        {
            FBResult result = initialized ? answer() : FBResult.Fail("FB.Init() has not been called");
            callback?.Invoke((T)(object)result);
        });
    }

    public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
    {
        ServiceQueue.Post(() => { initialized = true; onInitComplete?.Invoke(); });
    }

    public static void ActivateApp() => LogAppEvent("fb_mobile_activate_app");

    public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) =>
        LogIn(permissions, callback);

    public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) =>
        LogIn(permissions, callback);

    /// <summary>
    /// No login dialog appears in this stub. The callback always gets a new token for the file's
    /// user, with the asked permissions added to any already granted, whereas the real SDK lets the
    /// user cancel or decline.
    /// </summary>
    static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
    {
        Answer(callback, () =>
        {
            var granted = (AccessToken.CurrentAccessToken?.Permissions ?? new string[0]).Union(permissions ?? new string[0]).ToList();
            var token = new AccessToken(Guid.NewGuid().ToString("N"), MyId, granted);
            tokens[token.TokenString] = token;
            AccessToken.CurrentAccessToken = token;
            FBResult result = FBResult.Ok(new Dict
            {
                { "access_token", token.TokenString }, { "user_id", token.UserId }, { "permissions", string.Join(",", granted) }
            });
            result.AccessToken = token;
            return result;
        });
    }

    public static void LogOut() => AccessToken.CurrentAccessToken = null;

    public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) =>
        Answer(callback, () => Graph(query, method, formData));

    /// <summary>
    /// The WWWForm is ignored in this stub, unlike the real SDK, which sends its fields with the
    /// request.
    /// </summary>
    public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData) =>
        Answer(callback, () => Graph(query, method, null));

    /// <summary>
    /// Only a few paths answer here: a user's fields, friends or invitable_friends, photo posts and
    /// notifications. Anything else fails, whereas the real SDK sends the query to the Graph API.
    /// </summary>
    static FBResult Graph(string query, HttpMethod method, IDictionary<string, string> form)
    {
        int q = query.IndexOf('?');
        string path = q < 0 ? query : query.Substring(0, q);
        var args = (q < 0 ? "" : query.Substring(q + 1)).Split('&').Select(a => a.Split(new[] { '=' }, 2))
            .GroupBy(a => a[0]).ToDictionary(g => g.Key, g => g.First().Length > 1 ? g.First()[1] : "");
        if (path.StartsWith("https://graph.facebook.com")) path = path.Substring("https://graph.facebook.com".Length);
        string[] seg = path.Trim('/').Split('/');
        string tokenString = args.TryGetValue("access_token", out string given) ? given : AccessToken.CurrentAccessToken?.TokenString;
        bool post = method == HttpMethod.POST;

        if (seg.Length == 2 && seg[1] == "notifications" && post)
        {
            if (string.IsNullOrEmpty(tokenString)) return FBResult.Fail("An access token is required to request this resource.");
            if (Person(seg[0]) == null) return FBResult.Fail("(#100) Unknown user " + seg[0]);
            string template = form != null && form.TryGetValue("template", out string t) ? t : "";
            Debug.Log("Facebook notification to " + seg[0] + ": " + template);
            return FBResult.Ok(new Dict { { "success", true } });
        }
        if (tokenString == null || !tokens.TryGetValue(tokenString, out AccessToken token))
            return FBResult.Fail("(#190) An active access token must be used to query information about the current user.");
        if (seg[0] == "me") seg[0] = token.UserId;

        if (seg.Length == 1 && !post && Person(seg[0]) != null)
            return FBResult.Ok(Fields(Person(seg[0]), args.TryGetValue("fields", out string f) ? f : null));
        if (seg.Length == 2 && seg[0] == token.UserId && !post && (seg[1] == "friends" || seg[1] == "invitable_friends"))
        {
            bool installed = seg[1] == "friends";
            var data = Friends.Where(fr => ((bool?)fr["installed"] == true) == installed).Select(fr => (object)Fields(fr, null)).ToList();
            return FBResult.Ok(new Dict
            {
                { "data", data }, { "summary", new Dict { { "total_count", data.Count } } }
            });
        }
        if (seg.Length == 2 && seg[0] == token.UserId && seg[1] == "photos" && post)
        {
            if (!token.Permissions.Contains("publish_actions")) return FBResult.Fail("(#200) Requires publish_actions permission");
            string id = NextId();
            Debug.Log("Facebook photo posted by " + token.UserId + ": " + id);
            return FBResult.Ok(new Dict { { "id", id }, { "post_id", token.UserId + "_" + id } });
        }
        return FBResult.Fail("Unsupported " + method + " request: " + query);
    }

    public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
        IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
        FacebookDelegate<IAppRequestResult> callback = null)
    {
        // No friend picker appears in this stub. When no recipients are given, every friend of the
        // file's user is picked, and Cancelled is set only when none remain.
        Answer(callback, () =>
        {
            if (!IsLoggedIn) return FBResult.Fail("App requests need a logged-in user");
            List<string> picked = (to != null && to.Any() ? to : FriendIds(MyId))
                .Except(excludeIds ?? new string[0]).Take(maxRecipients ?? int.MaxValue).ToList();
            string id = NextId();
            Debug.Log("Facebook app request \"" + message + "\" to " + string.Join(", ", picked));
            FBResult result = FBResult.Ok(new Dict { { "request", id }, { "to", string.Join(",", picked) } });
            result.RequestID = id;
            result.To = picked;
            result.Cancelled = picked.Count == 0;
            return result;
        });
    }

    public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
        FacebookDelegate<IShareResult> callback = null)
    {
        // Succeeds at once without a share dialog, so, unlike the real SDK, it never reports a
        // cancel.
        Answer(callback, () =>
        {
            string postId = MyId + "_" + NextId();
            Debug.Log("Facebook share " + postId + ": " + contentURL + " \"" + contentTitle + "\" " + contentDescription);
            FBResult result = FBResult.Ok(new Dict { { "postId", postId } });
            result.PostId = postId;
            return result;
        });
    }

    public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
    {
        Answer(callback, () =>
        {
            string url = Environment.GetEnvironmentVariable("FB_APP_LINK") ?? "";
            FBResult result = FBResult.Ok(new Dict { { "url", url }, { "target_url", url } });
            result.Url = result.TargetUrl = url;
            return result;
        });
    }

    /// <summary>
    /// This stub only writes the event to the log, whereas the real SDK sends it to Facebook.
    /// </summary>
    public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
    {
        string extra = parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + ": " + p.Value)) + "}";
        Debug.Log("Facebook event: " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + extra);
    }
}
