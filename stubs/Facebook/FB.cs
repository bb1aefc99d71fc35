// Stand-in for the Facebook SDK 7 (Facebook.Unity): initialises; a login succeeds as a user made from the device's id; Graph calls but the user's own node answer errors, shares are dismissed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IShareResult : IResult { string PostId { get; } }
    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IShareResult, IGraphResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public string PostId { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; private set; }
        internal AccessToken(string userId) { UserId = userId; }
    }

    public static class FB
    {
        const string NotLoggedIn = "not logged in";
        static bool testCancel;

        // What the game logged through LogAppEvent and LogPurchase (tests read it).
        public static readonly List<(string name, float? value, Dictionary<string, object> parameters)> AppEvents =
            new List<(string, float?, Dictionary<string, object>)>();

        static FB()
        {
            EngineHost.Resetting += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; testCancel = false; AppEvents.Clear(); };
        }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        // Only a test's own call cancels: the next LogInWith*Permissions answers cancelled, as a user who says no.
        public static void TestCancelNextLogIn() { testCancel = true; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Debug.Log("FB.Init");
            EngineHost.Post(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        /// <summary>
        /// Only writes to the Unity log, and nothing goes into AppEvents; the SDK's ActivateApp
        /// logs an app activation event.
        /// </summary>
        public static void ActivateApp() { Debug.Log("FB.ActivateApp"); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Debug.Log("FB.LogInWithReadPermissions " + string.Join(",", permissions ?? new string[0]));
            // No login dialog appears and the permissions are ignored: unless a test cancelled,
            // the login succeeds as a user whose id is "fb-" plus the device identifier, where the
            // SDK signs in the person's own Facebook account.
            string userId = testCancel ? null : "fb-" + SystemInfo.deviceUniqueIdentifier;
            testCancel = false;
            EngineHost.Post(() =>
            {
                var result = new Result();
                if (userId != null)
                {
                    AccessToken.CurrentAccessToken = new AccessToken(userId);
                    result.RawResult = "{\"user_id\":\"" + userId + "\"}";
                }
                else
                {
                    result.Cancelled = true;
                    result.RawResult = "{\"cancelled\":true}";
                }
                Debug.Log("FB login " + (userId != null ? "succeeded as " + userId : "cancelled"));
                if (callback != null) callback(result);
            });
        }

        // No Graph service here: a logged-in user's own node answers with the id the stand-in knows, all else an error.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Debug.Log("FB.API " + method + " " + query);
            // The method and formData are ignored and the query string is dropped, so fields asked
            // for are not returned; the SDK sends the request to the Graph API.
            string node = query.Split('?')[0].Trim('/');
            var result = new Result();
            if (!IsLoggedIn) result.Error = NotLoggedIn;
            else if (node == "me") result.RawResult = "{\"id\":\"" + AccessToken.CurrentAccessToken.UserId + "\"}";
            else result.Error = "no Graph data for " + node;
            Answer(callback, result);
        }

        // No share dialog on a headless host: not logged in is an error, otherwise the dialog is dismissed.
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("FB.ShareLink " + contentURL + " \"" + contentTitle + "\"");
            Answer(callback, IsLoggedIn ? new Result { Cancelled = true } : new Result { Error = NotLoggedIn });
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB.LogAppEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : ""));
            AppEvents.Add((logEvent, valueToSum, parameters));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB.LogPurchase " + logPurchase + " " + currency);
            var p = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>());
            p["currency"] = currency;
            AppEvents.Add(("fb_mobile_purchase", logPurchase, p));
        }

        static void Answer<T>(FacebookDelegate<T> callback, Result result) where T : IResult
        {
            if (result.Error != null) Debug.Log("FB answer: " + result.Error);
            if (callback != null) EngineHost.Post(() => callback((T)(IResult)result));
        }
    }
}
