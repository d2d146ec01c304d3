// Stand-in for the PlayFab client SDK: an in-memory game server with accounts by Facebook token, profiles,
// user data, statistics and leaderboards. Callbacks are called at once.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public class PlayFabError
    {
        public string ErrorMessage;
        public string GenerateErrorReport() { return ErrorMessage; }
        public override string ToString() { return ErrorMessage; }
    }

    public static class PlayFabClientAPI
    {
        class Account
        {
            public string id, name, avatar;
            public Dictionary<string, string> data = new Dictionary<string, string>();
            public Dictionary<string, int> stats = new Dictionary<string, int>();
            public PlayerProfileModel Profile() { return new PlayerProfileModel { PlayerId = id, DisplayName = name, AvatarUrl = avatar }; }
        }

        static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(); // by Facebook token
        static Account current;

        internal static void Reset()
        {
            accounts.Clear();
            current = null;
        }

        public static bool IsClientLoggedIn() { return current != null; }

        static void Call<R>(Action<R> ok, Action<PlayFabError> err, Func<R> run)
        {
            if (current == null)
                err?.Invoke(new PlayFabError { ErrorMessage = "Must be logged in to call this method" });
            else
            {
                R result = run();
                ok?.Invoke(result);
            }
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> ok, Action<PlayFabError> err, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Account account;
            bool created = !accounts.TryGetValue(request.AccessToken, out account);
            if (created && !request.CreateAccount)
            {
                err?.Invoke(new PlayFabError { ErrorMessage = "User not found" });
                return;
            }
            if (created)
                accounts[request.AccessToken] = account = new Account { id = (accounts.Count + 1).ToString("X16") };
            current = account;
            ok?.Invoke(new LoginResult { PlayFabId = account.id, NewlyCreated = created });
        }

        public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> ok, Action<PlayFabError> err, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            // With no account for that id, First throws an InvalidOperationException out of this
            // call, where PlayFab answers through the error callback.
            Call(ok, err, () => new GetPlayerProfileResult { PlayerProfile = accounts.Values.First(a => a.id == request.PlayFabId).Profile() });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> ok, Action<PlayFabError> err, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            // Any name is stored, even null or empty, whereas PlayFab requires 3 to 25 characters
            // and reports other names through the error callback.
            Call(ok, err, () => new UpdateUserTitleDisplayNameResult { DisplayName = current.name = request.DisplayName });
        }

        public static void UpdateAvatarUrl(UpdateAvatarUrlRequest request, Action<EmptyResponse> ok, Action<PlayFabError> err, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(ok, err, () => { current.avatar = request.ImageUrl; return new EmptyResponse(); });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> ok, Action<PlayFabError> err, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(ok, err, () =>
            {
                foreach (var pair in request.Data)
                    current.data[pair.Key] = pair.Value;
                return new UpdateUserDataResult();
            });
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> ok, Action<PlayFabError> err, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(ok, err, () => new GetUserDataResult
            {
                Data = current.data.Where(p => request.Keys == null || request.Keys.Contains(p.Key))
                    .ToDictionary(p => p.Key, p => new UserDataRecord { Value = p.Value })
            });
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> ok, Action<PlayFabError> err, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(ok, err, () =>
            {
                foreach (StatisticUpdate s in request.Statistics)
                    current.stats[s.StatisticName] = s.Value;
                return new UpdatePlayerStatisticsResult();
            });
        }

        // The board holds the players with a value of the statistic, highest first; the result is up to
        // MaxResultsCount entries around the player (none while the player has no value).
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> ok, Action<PlayFabError> err, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call(ok, err, () =>
            {
                string stat = request.StatisticName;
                List<Account> board = accounts.Values.Where(a => a.stats.ContainsKey(stat)).OrderByDescending(a => a.stats[stat]).ToList();
                int me = board.IndexOf(current), max = request.MaxResultsCount;
                // Each entry's profile carries name and avatar whatever ProfileConstraints asks,
                // while PlayFab fills only the profile fields the constraints request.
                var result = new GetLeaderboardAroundPlayerResult { Leaderboard = new List<PlayerLeaderboardEntry>() };
                if (me >= 0)
                    for (int k = Math.Max(0, Math.Min(me - max / 2, board.Count - max)); k < board.Count && result.Leaderboard.Count < max; k++)
                        result.Leaderboard.Add(new PlayerLeaderboardEntry { Position = k, StatValue = board[k].stats[stat], Profile = board[k].Profile() });
                return result;
            });
        }
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithFacebookRequest { public string AccessToken; public bool CreateAccount; }
    public class LoginResult { public string PlayFabId; public bool NewlyCreated; }
    public class GetPlayerProfileRequest { public string PlayFabId; }
    public class GetPlayerProfileResult { public PlayerProfileModel PlayerProfile; }
    public class PlayerProfileModel { public string PlayerId, DisplayName, AvatarUrl; }
    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }
    public class UpdateAvatarUrlRequest { public string ImageUrl; }
    public class EmptyResponse { }
    public enum UserDataPermission { Public }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public UserDataPermission Permission; }
    public class UpdateUserDataResult { }
    public class GetUserDataRequest { public List<string> Keys; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UserDataRecord { public string Value; }
    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }
    public class PlayerProfileViewConstraints { public bool ShowAvatarUrl, ShowDisplayName; }
    public class GetLeaderboardAroundPlayerRequest { public int MaxResultsCount; public PlayerProfileViewConstraints ProfileConstraints; public string StatisticName; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class PlayerLeaderboardEntry { public int Position, StatValue; public PlayerProfileModel Profile; }
}
