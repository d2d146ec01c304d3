// Stand-in for the Facebook SDK: the user the player signs in (FB.SignIn, stand-in only), the Graph API's
// "me" query and the purchase events logged.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public enum HttpMethod { GET }

    public delegate void FacebookDelegate<T>(T result);

    public interface IGraphResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
    }

    public static class FB
    {
        class GraphResult : IGraphResult
        {
            public string Error { get; set; }
            public IDictionary<string, object> ResultDictionary { get; set; }
        }

        static string user;
        static readonly List<(float price, string currency, Dictionary<string, object> parameters)> purchases =
            new List<(float, string, Dictionary<string, object>)>();

        public static IReadOnlyList<(float price, string currency, Dictionary<string, object> parameters)> Purchases { get { return purchases; } }
        /// <summary>
        /// Here the SDK counts as initialized only once a user is signed in, whereas in the
        /// Facebook SDK IsInitialized turns true after FB.Init, logged in or not.
        /// </summary>
        public static bool IsInitialized { get { return user != null; } }
        public static bool IsLoggedIn { get { return user != null; } }

        public static void SignIn(string name)
        {
            user = name;
            AccessToken.CurrentAccessToken = new AccessToken { TokenString = "fb-" + name };
        }

        internal static void Reset()
        {
            user = null;
            AccessToken.CurrentAccessToken = null;
            purchases.Clear();
        }

        // Answers "me?fields=..." with the signed-in user's name and picture, as asked.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            string[] fields = query.Substring(query.IndexOf('=') + 1).Split(',');
            var result = new Dictionary<string, object>();
            if (fields.Contains("name"))
                result["name"] = user;
            if (fields.Contains("picture"))
                result["picture"] = new Dictionary<string, object> { { "data", new Dictionary<string, object> {
                    { "url", "file://" + UnityEngine.Application.persistentDataPath + "/" + user + ".png" } } } };
            callback(new GraphResult { ResultDictionary = result });
        }

        public static void LogPurchase(float price, string currency, Dictionary<string, object> parameters)
        {
            purchases.Add((price, currency, parameters));
        }
    }
}
