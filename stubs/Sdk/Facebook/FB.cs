// Stand-in for the Facebook SDK for Unity (Facebook.Unity): no Facebook here. Init answers at once and leaves the SDK
// uninitialized, so callers that check FB.IsInitialized send nothing; a Graph call answers with an error.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    internal class GraphResult : IGraphResult
    {
        public string Error { get { return "Facebook is not available"; } }
        public IDictionary<string, object> ResultDictionary { get { return new Dictionary<string, object>(); } }
        public string RawResult { get { return string.Empty; } }
    }

    public static class FB
    {
        public static bool IsInitialized { get { return false; } }

        /// <summary>
        /// onHideUnity is never called, unlike in the real SDK.
        /// </summary>
        public static void Init(string appId, string clientToken, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests,
            string authResponse, string javascriptSDKLocale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete)
        {
            if (onInitComplete != null)
                onInitComplete();
        }

        /// <summary>
        /// These three calls do nothing here, where the real SDK sends them to Facebook as app
        /// events.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
        {
        }

        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, Dictionary<string, string> formData)
        {
            if (callback != null)
                callback(new GraphResult());
        }
    }
}
