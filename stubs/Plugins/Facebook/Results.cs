// Stand-in for the Facebook SDK's result types (Facebook.Unity: IResult, ILoginResult, IGraphResult,
// AccessToken, InitDelegate) beside the SDK pieces that the game keeps in src/Facebook/Unity, and the
// one result that the signed-out stand-in answers with: cancelled, or an error.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
    }

    public class AccessToken
    {
        /// <summary>The signed-in user's token: none, as nobody signs in here.</summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    internal class FacebookResult : ILoginResult, IGraphResult, IAppRequestResult, IAppLinkResult
    {
        public FacebookResult(bool cancelled, string error)
        {
            Cancelled = cancelled;
            Error = error;
            var dict = new Dictionary<string, object>();
            if (cancelled)
                dict["cancelled"] = true;
            if (error != null)
                dict["error"] = error;
            ResultDictionary = dict;
            RawResult = Facebook.MiniJSON.Json.Serialize(dict);
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
        public AccessToken AccessToken { get { return null; } }
        public IList<object> ResultList { get { return new List<object>(); } }
        public string RequestID { get { return null; } }
        public IEnumerable<string> To { get { return new string[0]; } }
        public string Url { get { return null; } }
        public string TargetUrl { get { return null; } }
        public string Ref { get { return null; } }
        public IDictionary<string, object> Extras { get { return new Dictionary<string, object>(); } }
    }
}
