// Stand-in for the PlayFab SDK's settings, errors and JSON helper (PlayFab, PlayFab.Json).
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PlayFab
{
    public static class PlayFabSettings { public static string TitleId; }

    /// <summary>
    /// These codes are numbered in order from 0, so most differ from the SDK's, where InvalidParams
    /// and later codes are numbered in the thousands.
    /// </summary>
    public enum PlayFabErrorCode
    {
        Success = 0, Unknown, ConnectionError, ConnectionOpenFailed, InvalidParams, NotAuthenticated, AccountNotFound,
        AccountBanned, InvalidUsername, InvalidUsernameOrPassword, InvalidFacebookToken, LinkedAccountAlreadyClaimed,
        AccountAlreadyLinked, NameNotAvailable, InsufficientFunds, InvalidVirtualCurrency, CloudScriptNotFound
    }

    public class PlayFabError
    {
        public int HttpCode;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails = new Dictionary<string, List<string>>();
    }
}

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object> { }

    public static class PlayFabSimpleJson
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() }
        };

        public static string SerializeObject(object json) => JsonSerializer.Serialize(json, json?.GetType() ?? typeof(object), Options);
    }
}
