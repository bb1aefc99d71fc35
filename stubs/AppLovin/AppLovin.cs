// Stand-in for the AppLovin SDK: no ad is ready; its events reach the listener GameObject's onAppLovinEventReceived(string) in a later frame.
using System.Reflection;
using UnityEngine;

public static class AppLovin
{
    static string listenerName;
    static bool rewardedReady;
    static bool testReward;

    static AppLovin()
    {
        EngineHost.Resetting += () => { listenerName = null; rewardedReady = testReward = false; };
    }

    // Only a test's own call makes an ad available: the next load answers LOADEDREWARDED and showing it REWARDAPPROVEDINFO.
    public static void TestApproveReward() { testReward = true; }

    public static void InitializeSdk() { Debug.Log("AppLovin.InitializeSdk"); rewardedReady = false; }
    public static void SetRewardedVideoUsername(string username) { Debug.Log("AppLovin.SetRewardedVideoUsername " + username); }
    public static void SetUnityAdListener(string gameObjectToNotify) { Debug.Log("AppLovin.SetUnityAdListener " + gameObjectToNotify); listenerName = gameObjectToNotify; }
    public static bool IsIncentInterstitialReady() { return rewardedReady; }

    public static void LoadRewardedInterstitial()
    {
        Debug.Log("AppLovin.LoadRewardedInterstitial");
        bool loaded = testReward;
        testReward = false;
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
