// Stands in for the Facebook SDK for Unity (Facebook.Unity): init, login, logout, Graph API calls.
// A login signs in a local account: id and name from the environment variables FB_USER_ID and FB_USER_NAME,
// else an id of this install (its data folder). The session is kept in a file of the data folder, so a second start is
// still logged in, as on a phone. Graph answers come from what a run gave FacebookStandIn (friends) and from
// what the game posted. Callbacks come at a later frame, as the SDK's do.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using StandIns;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    // What a run or a test sets and reads back: the friends the logged-in account has, the photos the game posted.
    public static class FacebookStandIn
    {
        public const string UserIdVariable = "FB_USER_ID";
        public const string UserNameVariable = "FB_USER_NAME";

        // Ids answered by GET /me/friends (empty unless a run adds some).
        public static readonly List<string> FriendIds = new List<string>();
        // Forms posted to me/photos.
        public static readonly List<WWWForm> PostedPhotos = new List<WWWForm>();
    }

    public static class FB
    {
        const string SessionFile = "facebook_session.txt";

        // Tokens this stand-in handed out, with the account each belongs to (what Facebook's server knows).
        static readonly Dictionary<string, (string id, string name)> issuedTokens = new Dictionary<string, (string, string)>();

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            AccessToken.CurrentAccessToken = null;
            string[] session = LocalFiles.Read(SessionFile)?.Split('\n');
            if (session != null && session.Length >= 3)
                SignIn(session[0], session[1], session[2]);
            Debug.Log("FB.Init" + (IsLoggedIn ? ": session of " + AccessToken.CurrentAccessToken.UserId : ""));
            if (onInitComplete != null) Later.Run(() => onInitComplete());
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            string id = Environment.GetEnvironmentVariable(FacebookStandIn.UserIdVariable);
            if (string.IsNullOrEmpty(id))
                id = "10" + InstallIds.Digits("facebook user", 13);
            string name = Environment.GetEnvironmentVariable(FacebookStandIn.UserNameVariable);
            if (string.IsNullOrEmpty(name))
                name = "Player " + id.Substring(Math.Max(0, id.Length - 4));
            string token = "local-" + InstallIds.Hex("facebook token " + id + " " + issuedTokens.Count, 32);
            SignIn(id, name, token);
            LocalFiles.Write(SessionFile, id + "\n" + name + "\n" + token);
            Debug.Log("FB login: " + id + " (" + name + ") with " + string.Join(",", permissions ?? Enumerable.Empty<string>()));

            var answer = new Dictionary<string, object>
            {
                { "user_id", id },
                { "access_token", token },
                { "granted_permissions", string.Join(",", permissions ?? Enumerable.Empty<string>()) },
            };
            if (callback != null) Later.Run(() => callback(new Result(null, answer)));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            LocalFiles.Delete(SessionFile);
            Debug.Log("FB logout");
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            API(query, method, callback, (WWWForm)null);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            Result result = Answer(query, method, formData);
            Debug.Log("FB.API " + method + " " + query + ": " + (result.Error ?? "ok"));
            if (callback != null) Later.Run(() => callback(result));
        }

        static Result Answer(string query, HttpMethod method, WWWForm formData)
        {
            if (!IsLoggedIn)
                return new Result("An active access token must be used to query information about the current user.", null);
            string path = query.Split('?')[0].Trim('/');
            if (method == HttpMethod.GET && path == "me/friends")
            {
                var friends = FacebookStandIn.FriendIds
                    .Select(id => (object)new Dictionary<string, object> { { "id", id } })
                    .ToList();
                return new Result(null, new Dictionary<string, object>
                {
                    { "data", friends },
                    { "summary", new Dictionary<string, object> { { "total_count", (long)friends.Count } } },
                });
            }
            if (method == HttpMethod.POST && path == "me/photos")
            {
                FacebookStandIn.PostedPhotos.Add(formData);
                string photoId = (FacebookStandIn.PostedPhotos.Count + 1000000L).ToString();
                return new Result(null, new Dictionary<string, object>
                {
                    { "id", photoId },
                    { "post_id", AccessToken.CurrentAccessToken.UserId + "_" + photoId },
                });
            }
            return new Result("Unsupported request: " + method + " " + query, null);
        }

        internal static void Restart() => AccessToken.CurrentAccessToken = null;

        static void SignIn(string id, string name, string token)
        {
            issuedTokens[token] = (id, name);
            AccessToken.CurrentAccessToken = new AccessToken(token, id);
        }

        // The account a token was handed out for (what a sign-in service learns by asking Facebook), or false.
        internal static bool TryGetAccount(string token, out string id, out string name)
        {
            id = name = null;
            if (token == null || !issuedTokens.TryGetValue(token, out var account)) return false;
            (id, name) = account;
            return true;
        }

        sealed class Result : ILoginResult, IGraphResult
        {
            public string Error { get; }
            public IDictionary<string, object> ResultDictionary { get; }

            public Result(string error, IDictionary<string, object> dictionary)
            {
                Error = error;
                ResultDictionary = dictionary;
            }
        }
    }

    public static class Utilities
    {
        public static string ToJson(Dictionary<string, object> dictionary) => Json.Serialize(dictionary);
    }
}
