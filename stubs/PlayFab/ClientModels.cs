// Stand-in for the PlayFab SDK's client models (PlayFab.ClientModels): the requests and results the game uses.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels;

public enum UserDataPermission { Private, Public }

public class PlayFabResultCommon { public object CustomData; }

/// <summary>
/// Carries only three of the SDK's flags; the SDK's class can also request user data, inventory,
/// statistics and the player profile.
/// </summary>
public class GetPlayerCombinedInfoRequestParams { public bool GetUserAccountInfo, GetUserVirtualCurrency, GetTitleData; }

public class GetPlayerCombinedInfoResultPayload
{
    public UserAccountInfo AccountInfo;
    public Dictionary<string, int> UserVirtualCurrency;
    public Dictionary<string, string> TitleData;
}

public class UserAccountInfo
{
    public string PlayFabId;
    public DateTime Created;
    public UserTitleInfo TitleInfo;
    public UserFacebookInfo FacebookInfo;
}

public class UserTitleInfo { public string DisplayName; }
public class UserFacebookInfo { public string FacebookId, FullName; }

public class LoginWithCustomIDRequest
{
    public string TitleId, CustomId;
    public bool? CreateAccount;
    public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
}

public class LoginWithFacebookRequest
{
    public string TitleId, AccessToken;
    public bool? CreateAccount;
    public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
}

public class LoginResult : PlayFabResultCommon
{
    public string PlayFabId, SessionTicket;
    public bool NewlyCreated;
    public GetPlayerCombinedInfoResultPayload InfoResultPayload;
}

public class GetPlayerCombinedInfoRequest { public string PlayFabId; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
public class GetPlayerCombinedInfoResult : PlayFabResultCommon { public string PlayFabId; public GetPlayerCombinedInfoResultPayload InfoResultPayload; }

public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon { public string DisplayName; }

public class UserDataRecord { public string Value; public DateTime LastUpdated; public UserDataPermission? Permission; }
public class UpdateUserDataRequest { public Dictionary<string, string> Data; public UserDataPermission? Permission; }
public class UpdateUserDataResult : PlayFabResultCommon { }
public class GetUserDataRequest { public string PlayFabId; public List<string> Keys; }
public class GetUserDataResult : PlayFabResultCommon { public Dictionary<string, UserDataRecord> Data; }

public class StatisticUpdate { public string StatisticName; public int Value; }
public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
public class UpdatePlayerStatisticsResult : PlayFabResultCommon { }

public class GetLeaderboardRequest { public string StatisticName; public int StartPosition; public int? MaxResultsCount; }
public class GetLeaderboardResult : PlayFabResultCommon { public List<PlayerLeaderboardEntry> Leaderboard; }
public class PlayerLeaderboardEntry { public string DisplayName, PlayFabId; public int Position, StatValue; }

public class GetTitleDataRequest { }
public class GetTitleDataResult : PlayFabResultCommon { public Dictionary<string, string> Data; }

public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; public bool? GeneratePlayStreamEvent; }
/// <summary>
/// Has no Error or Logs fields; with the SDK, a script that throws still reaches the success
/// callback and reports the failure in Error.
/// </summary>
public class ExecuteCloudScriptResult : PlayFabResultCommon { public string FunctionName; public object FunctionResult; }

public class GetFriendsListRequest { public bool? IncludeFacebookFriends; }
public class GetFriendsListResult : PlayFabResultCommon { public List<FriendInfo> Friends; }
public class FriendInfo { public string FriendPlayFabId, TitleDisplayName; public UserFacebookInfo FacebookInfo; }

public class LinkFacebookAccountRequest { public string AccessToken; public bool? ForceLink; }
public class LinkFacebookAccountResult : PlayFabResultCommon { }

public class AddUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }
public class SubtractUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }
public class ModifyUserVirtualCurrencyResult : PlayFabResultCommon { public string PlayFabId, VirtualCurrency; public int Balance, BalanceChange; }
