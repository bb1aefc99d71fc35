// Stand-in for the AppLovin SDK: a rewarded ad (a blank one) loads when asked and, when shown, is watched to its end and its reward approved; its events reach the listener GameObject's onAppLovinEventReceived(string) in a later frame.
using System.Reflection;
using UnityEngine;

public static class AppLovin
{
    static string listenerName;
    static bool rewardedReady;
    static bool testNoAd;

    static AppLovin()
    {
        EngineHost.Resetting += () => { listenerName = null; rewardedReady = testNoAd = false; };
    }

    // Only a test's own call leaves the ad network without an ad: the next load answers LOADREWARDEDFAILED.
    public static void TestNoAdNextLoad() { testNoAd = true; }

    public static void InitializeSdk() { Debug.Log("AppLovin.InitializeSdk"); rewardedReady = false; }
    public static void SetRewardedVideoUsername(string username) { Debug.Log("AppLovin.SetRewardedVideoUsername " + username); }
    public static void SetUnityAdListener(string gameObjectToNotify) { Debug.Log("AppLovin.SetUnityAdListener " + gameObjectToNotify); listenerName = gameObjectToNotify; }
    public static bool IsIncentInterstitialReady() { return rewardedReady; }

    public static void LoadRewardedInterstitial()
    {
        Debug.Log("AppLovin.LoadRewardedInterstitial");
        bool loaded = !testNoAd;
        testNoAd = false;
        EngineHost.Post(() =>
        {
            rewardedReady = loaded;
            Send(loaded ? "LOADEDREWARDED" : "LOADREWARDEDFAILED");
        });
    }

    public static void ShowRewardedInterstitial()
    {
        Debug.Log("AppLovin.ShowRewardedInterstitial" + (rewardedReady ? "" : ": no ad ready"));
        if (!rewardedReady) return;
        rewardedReady = false;
        EngineHost.Post(() => Send("REWARDAPPROVEDINFO"));
    }

    // As the native side's UnitySendMessage: every script on the listener object with that method receives the event.
    static void Send(string ev)
    {
        Debug.Log("AppLovin event " + ev);
        GameObject listener = listenerName == null ? null : GameObject.Find(listenerName);
        if (listener == null) { Debug.LogWarning("AppLovin: no listener object named " + listenerName); return; }
        foreach (MonoBehaviour script in listener.GetComponents<MonoBehaviour>())
        {
            MethodInfo m = script.GetType().GetMethod("onAppLovinEventReceived", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            if (m != null) m.Invoke(script, new object[] { ev });
        }
    }
}
