// Stand-in for the Facebook SDK for Unity (Facebook.Unity): delegates, access token, result interfaces, helpers.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace Facebook.Unity;

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate<T>(T result) where T : IResult;

public enum HttpMethod { GET, POST, DELETE }

public interface IResult
{
    string Error { get; }
    bool Cancelled { get; }
    string RawResult { get; }
    IDictionary<string, object> ResultDictionary { get; }
}

public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
public interface IGraphResult : IResult { }
public interface IAppRequestResult : IResult { string RequestID { get; } IEnumerable<string> To { get; } }
public interface IShareResult : IResult { string PostId { get; } }
public interface IAppLinkResult : IResult { string Url { get; } string TargetUrl { get; } }

/// <summary>
/// Holds only the token string, user id and permissions; the SDK's AccessToken also carries
/// expiration and last-refresh times.
/// </summary>
public class AccessToken
{
    public static AccessToken CurrentAccessToken { get; internal set; }
    public string TokenString { get; }
    public string UserId { get; }
    public IEnumerable<string> Permissions { get; }

    internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
    {
        TokenString = tokenString; UserId = userId; Permissions = permissions;
    }
}

public static class Utilities
{
    public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
    {
        if (dictionary != null && dictionary.TryGetValue(key, out object found) && found is T typed)
        {
            value = typed;
            return true;
        }
        value = default(T);
        return false;
    }
}

internal sealed class FBResult : ILoginResult, IGraphResult, IAppRequestResult, IShareResult, IAppLinkResult
{
    public string Error { get; set; }
    public bool Cancelled { get; set; }
    public string RawResult { get; set; }
    public IDictionary<string, object> ResultDictionary { get; set; }
    public AccessToken AccessToken { get; set; }
    public string RequestID { get; set; }
    public IEnumerable<string> To { get; set; }
    public string PostId { get; set; }
    public string Url { get; set; }
    public string TargetUrl { get; set; }

    public static FBResult Ok(Dict data) =>
        new FBResult { ResultDictionary = data, RawResult = JsonSerializer.Serialize(data) };

    public static FBResult Fail(string error)
    {
        var data = new Dict { { "error", new Dict { { "message", error } } } };
        return new FBResult { Error = error, ResultDictionary = data, RawResult = JsonSerializer.Serialize(data) };
    }
}
