// Stand-in for the PlayFab client API (PlayFab.PlayFabClientAPI): a title's backend kept in memory and in
// persistentDataPath/playfab.json, seeded from PlayFabTitle.json; each call is answered on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Facebook.Unity;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using Headers = System.Collections.Generic.Dictionary<string, string>;

namespace PlayFab;

public static class PlayFabClientAPI
{
    internal class Record { public string Value; public UserDataPermission Permission; public DateTime LastUpdated; }

    internal class Account
    {
        public string PlayFabId, CustomId, FacebookId, FacebookName, DisplayName;
        public DateTime Created;
        public Dictionary<string, Record> Data = new();
        public Dictionary<string, int> Stats = new(), Currency = new();
    }

    internal class SeedPlayer { public string PlayFabId, DisplayName, FacebookId, FacebookName; public int Score; public Headers PublicData = new(); }

    internal class Title { public Headers TitleData = new(); public Dictionary<string, int> StartingCurrency = new(); public List<SeedPlayer> Players = new(); }

    sealed class Fail(PlayFabErrorCode code, string message) : Exception(message) { public readonly PlayFabErrorCode Code = code; }

    static Title title;
    static List<Account> accounts;
    static Account session;

    static PlayFabClientAPI() { EngineHost.OnReset += () => { accounts = null; session = null; }; }

    static string StorePath => Path.Combine(Application.persistentDataPath, "playfab.json");

    static Title TitleConfig => title ??= JsonSerializer.Deserialize<Title>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFabTitle.json")), PlayFabSimpleJson.Options);

    static List<Account> Accounts
    {
        get
        {
            if (accounts != null) return accounts;
            if (File.Exists(StorePath))
                return accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(StorePath), PlayFabSimpleJson.Options);
            accounts = new List<Account>();
            foreach (SeedPlayer p in TitleConfig.Players)
            {
                Account a = NewAccount(p.PlayFabId);
                a.DisplayName = p.DisplayName; a.FacebookId = p.FacebookId; a.FacebookName = p.FacebookName;
                a.Stats["Score"] = p.Score;
                foreach (var kv in p.PublicData)
                    a.Data[kv.Key] = new Record { Value = kv.Value, Permission = UserDataPermission.Public, LastUpdated = a.Created };
            }
            return accounts;
        }
    }

    static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(StorePath, JsonSerializer.Serialize(accounts, PlayFabSimpleJson.Options));
    }

    static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();

    static Account NewAccount(string id = null)
    {
        Account a = new Account { PlayFabId = id ?? NewId(), Created = DateTime.UtcNow };
        foreach (var kv in TitleConfig.StartingCurrency) a.Currency[kv.Key] = kv.Value;
        Accounts.Add(a);
        return a;
    }

    static Account Find(string playFabId) => string.IsNullOrEmpty(playFabId) ? session
        : Accounts.Find(a => a.PlayFabId == playFabId) ?? throw new Fail(PlayFabErrorCode.AccountNotFound, "User not found");

    /// <summary>
    /// A call made before login reaches err on a later frame as NotAuthenticated with HTTP code
    /// 401. The SDK instead throws a PlayFabException at once when no client is logged in.
    /// </summary>
    static void Call<T>(bool needsLogin, Func<T> answer, Action<T> ok, Action<PlayFabError> err, object customData) where T : PlayFabResultCommon
    {
        ServiceQueue.Post(() =>
        {
            T result;
            try
            {
                if (needsLogin && session == null) throw new Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                result = answer();
            }
            catch (Fail f)
            {
                int http = f.Code == PlayFabErrorCode.NotAuthenticated ? 401 : 400;
                err?.Invoke(new PlayFabError { HttpCode = http, Error = f.Code, ErrorMessage = f.Message });
                return;
            }
            result.CustomData = customData;
            ok?.Invoke(result);
        });
    }

    static GetPlayerCombinedInfoResultPayload Payload(Account a, GetPlayerCombinedInfoRequestParams p) => p == null ? null : new()
    {
        AccountInfo = !p.GetUserAccountInfo ? null : new UserAccountInfo
        {
            PlayFabId = a.PlayFabId, Created = a.Created, TitleInfo = new UserTitleInfo { DisplayName = a.DisplayName },
            FacebookInfo = a.FacebookId == null ? null : new UserFacebookInfo { FacebookId = a.FacebookId, FullName = a.FacebookName }
        },
        UserVirtualCurrency = p.GetUserVirtualCurrency && a == session ? new Dictionary<string, int>(a.Currency) : null,
        TitleData = p.GetTitleData ? new Dictionary<string, string>(TitleConfig.TitleData) : null
    };

    static LoginResult Login(Account a, bool create, Action<Account> fill, GetPlayerCombinedInfoRequestParams p)
    {
        bool created = a == null;
        if (created)
        {
            if (!create) throw new Fail(PlayFabErrorCode.AccountNotFound, "User not found");
            fill(a = NewAccount());
            Save();
        }
        session = a;
        return new LoginResult { PlayFabId = a.PlayFabId, SessionTicket = a.PlayFabId + "-" + NewId(), NewlyCreated = created, InfoResultPayload = Payload(a, p) };
    }

    static string[] FacebookUser(string token) => FB.TokenUser(token) ?? throw new Fail(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook token");

    /// <summary>
    /// The extraHeaders argument is ignored here and in every other call. The SDK sends it as extra
    /// HTTP headers.
    /// </summary>
    public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(false, () =>
        {
            if (string.IsNullOrEmpty(request.CustomId)) throw new Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
            return Login(Accounts.Find(x => x.CustomId == request.CustomId), request.CreateAccount == true,
                a => a.CustomId = request.CustomId, request.InfoRequestParameters);
        }, ok, err, customData);

    public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(false, () =>
        {
            string[] fb = FacebookUser(request.AccessToken);
            return Login(Accounts.Find(x => x.FacebookId == fb[0]), request.CreateAccount == true,
                a => { a.FacebookId = fb[0]; a.FacebookName = fb[1]; }, request.InfoRequestParameters);
        }, ok, err, customData);

    public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () =>
        {
            string[] fb = FacebookUser(request.AccessToken);
            bool force = request.ForceLink == true;
            if (session.FacebookId != null && !force)
                throw new Fail(PlayFabErrorCode.AccountAlreadyLinked, "This account is already linked to a Facebook account");
            Account other = Accounts.Find(x => x.FacebookId == fb[0] && x != session);
            if (other != null && !force) throw new Fail(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Linked account already claimed");
            if (other != null) other.FacebookId = other.FacebookName = null;
            session.FacebookId = fb[0];
            session.FacebookName = fb[1];
            Save();
            return new LinkFacebookAccountResult();
        }, ok, err, customData);

    public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () =>
        {
            Account a = Find(request.PlayFabId);
            return new GetPlayerCombinedInfoResult { PlayFabId = a.PlayFabId, InfoResultPayload = Payload(a, request.InfoRequestParameters) };
        }, ok, err, customData);

    /// <summary>
    /// The only check is for a non-empty name, while the service also rejects display names shorter
    /// than 3 or longer than 25 characters.
    /// </summary>
    public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () =>
        {
            string name = request.DisplayName;
            if (string.IsNullOrEmpty(name)) throw new Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
            if (Accounts.Exists(x => x != session && string.Equals(x.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                throw new Fail(PlayFabErrorCode.NameNotAvailable, "Name not available");
            session.DisplayName = name;
            Save();
            return new UpdateUserTitleDisplayNameResult { DisplayName = name };
        }, ok, err, customData);

    public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () =>
        {
            foreach (var kv in request.Data ?? new Headers())
            {
                if (kv.Value == null) session.Data.Remove(kv.Key);
                else session.Data[kv.Key] = new Record { Value = kv.Value, Permission = request.Permission ?? UserDataPermission.Private, LastUpdated = DateTime.UtcNow };
            }
            Save();
            return new UpdateUserDataResult();
        }, ok, err, customData);

    public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () =>
        {
            Account a = Find(request.PlayFabId);
            return new GetUserDataResult
            {
                Data = a.Data.Where(kv => (a == session || kv.Value.Permission == UserDataPermission.Public) && (request.Keys == null || request.Keys.Contains(kv.Key)))
                    .ToDictionary(kv => kv.Key, kv => new UserDataRecord { Value = kv.Value.Value, LastUpdated = kv.Value.LastUpdated, Permission = kv.Value.Permission })
            };
        }, ok, err, customData);

    /// <summary>
    /// Each statistic is accepted and overwritten. The service refuses client-side statistic
    /// updates unless the title's API settings allow them.
    /// </summary>
    public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () =>
        {
            foreach (StatisticUpdate s in request.Statistics ?? new List<StatisticUpdate>()) session.Stats[s.StatisticName] = s.Value;
            Save();
            return new UpdatePlayerStatisticsResult();
        }, ok, err, customData);

    public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () =>
        {
            string stat = request.StatisticName;
            var board = Accounts.Where(a => a.Stats.ContainsKey(stat)).OrderByDescending(a => a.Stats[stat])
                .Select((a, i) => new PlayerLeaderboardEntry { PlayFabId = a.PlayFabId, DisplayName = a.DisplayName, StatValue = a.Stats[stat], Position = i });
            return new GetLeaderboardResult { Leaderboard = board.Skip(Math.Max(0, request.StartPosition)).Take(request.MaxResultsCount ?? 10).ToList() };
        }, ok, err, customData);

    /// <summary>
    /// The request is not read, so all title data comes back. The service returns only the
    /// requested Keys when the request lists any.
    /// </summary>
    public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () => new GetTitleDataResult { Data = new Headers(TitleConfig.TitleData) }, ok, err, customData);

    /// <summary>
    /// Only getCurrentServerTime is answered, and any other name fails with CloudScriptNotFound.
    /// The service runs whichever handler of that name the title's uploaded CloudScript defines.
    /// </summary>
    public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () =>
        {
            if (request.FunctionName != "getCurrentServerTime")
                throw new Fail(PlayFabErrorCode.CloudScriptNotFound, "No function named " + request.FunctionName + " was found to execute");
            var now = new JsonObject { { "messageValue", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() } };
            return new ExecuteCloudScriptResult { FunctionName = request.FunctionName, FunctionResult = now };
        }, ok, err, customData);

    public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () => new GetFriendsListResult
        {
            Friends = (request.IncludeFacebookFriends == true && session.FacebookId != null ? FB.FriendIds(session.FacebookId) : new string[0])
                .Select(id => Accounts.Find(a => a.FacebookId == id)).Where(f => f != null)
                .Select(f => new FriendInfo
                {
                    FriendPlayFabId = f.PlayFabId, TitleDisplayName = f.DisplayName,
                    FacebookInfo = new UserFacebookInfo { FacebookId = f.FacebookId, FullName = f.FacebookName }
                }).ToList()
        }, ok, err, customData);

    /// <summary>
    /// The currency is always added. The service refuses client-side grants unless the title's API
    /// settings allow them.
    /// </summary>
    public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () => ChangeCurrency(request.VirtualCurrency, request.Amount), ok, err, customData);

    public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> ok, Action<PlayFabError> err, object customData = null, Headers extraHeaders = null) =>
        Call(true, () => ChangeCurrency(request.VirtualCurrency, -request.Amount), ok, err, customData);

    static ModifyUserVirtualCurrencyResult ChangeCurrency(string code, int change)
    {
        if (code == null || !TitleConfig.StartingCurrency.ContainsKey(code))
            throw new Fail(PlayFabErrorCode.InvalidVirtualCurrency, "Invalid virtual currency " + code);
        int balance = session.Currency.GetValueOrDefault(code) + change;
        if (balance < 0) throw new Fail(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
        session.Currency[code] = balance;
        Save();
        return new ModifyUserVirtualCurrencyResult { PlayFabId = session.PlayFabId, VirtualCurrency = code, Balance = balance, BalanceChange = change };
    }
}
