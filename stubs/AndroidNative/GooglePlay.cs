// Stand-in for Stan's Android Native Google Play services: connect signs in, as a phone with a Google account does when the player agrees; achievements kept and logged.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Only two result codes exist here, with the Android ConnectionResult values for success and
/// cancel, so no other sign-in failure can be reported.
/// </summary>
public enum GP_ConnectionResultCode { SUCCESS = 0, CANCELED = 13 }

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code;
    public GooglePlayConnectionResult(GP_ConnectionResultCode code) { this.code = code; }
    public bool IsSuccess { get { return code == GP_ConnectionResultCode.SUCCESS; } }
    public bool IsCanceled { get { return code == GP_ConnectionResultCode.CANCELED; } }
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
    GPConnectionState current;
    static bool testDecline;

    static GooglePlayConnection() { EngineHost.Resetting += () => testDecline = false; }

    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;
    public static GPConnectionState state { get { return HasInstance ? instance.current : default(GPConnectionState); } }
    public bool isInitialized { get { return current == GPConnectionState.STATE_CONNECTED; } }

    // Only a test's own call declines: the next connect() answers cancelled, as a player who says no.
    public static void TestDeclineNextSignIn() { testDecline = true; }

    public void connect()
    {
        Debug.Log("GooglePlayConnection.connect");
        if (current == GPConnectionState.STATE_CONNECTED || current == GPConnectionState.STATE_CONNECTING) return;
        current = GPConnectionState.STATE_CONNECTING;
        bool success = !testDecline;
        testDecline = false;
        EngineHost.Post(() =>
        {
            current = success ? GPConnectionState.STATE_CONNECTED : GPConnectionState.STATE_DISCONNECTED;
            var result = new GooglePlayConnectionResult(success ? GP_ConnectionResultCode.SUCCESS : GP_ConnectionResultCode.CANCELED);
            Debug.Log("GooglePlayConnection result: " + result.code);
            if (ActionConnectionResultReceived == null) return;
            // A listener destroyed with an earlier install (EngineHost.Reset) no longer hears it.
            foreach (Action<GooglePlayConnectionResult> listener in ActionConnectionResultReceived.GetInvocationList())
                if (!(listener.Target is Object) || (Object)listener.Target != null) listener(result);
        });
    }

    internal void SignOut() { current = GPConnectionState.STATE_DISCONNECTED; }
}

public class GooglePlusAPI : SA_Singleton<GooglePlusAPI>
{
    public void ClearDefaultAccount()
    {
        Debug.Log("GooglePlusAPI.ClearDefaultAccount");
        if (GooglePlayConnection.HasInstance) GooglePlayConnection.instance.SignOut();
    }
}

public class GPAchievement
{
    public int currentSteps { get; internal set; }
    public int totalSteps { get; private set; }
    /// <summary>
    /// Every achievement has a total of one step, so unlocking sets currentSteps to 1; on the real
    /// games service an incremental achievement takes its total from its setup there.
    /// </summary>
    public GPAchievement() { totalSteps = 1; }
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
    readonly Dictionary<string, GPAchievement> achievements = new Dictionary<string, GPAchievement>();

    public GPAchievement GetAchievement(string achievementId)
    {
        GPAchievement a;
        if (!achievements.TryGetValue(achievementId, out a)) achievements[achievementId] = a = new GPAchievement();
        return a;
    }

    static bool SignedIn { get { return GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED; } }

    // Without a sign-in the games service ignores the change.
    public void UnlockAchievementById(string achievementId)
    {
        Debug.Log("GooglePlayManager.UnlockAchievementById " + achievementId + (SignedIn ? "" : ": not signed in"));
        if (SignedIn) GetAchievement(achievementId).currentSteps = GetAchievement(achievementId).totalSteps;
    }

    public void ResetAllAchievements()
    {
        Debug.Log("GooglePlayManager.ResetAllAchievements" + (SignedIn ? "" : ": not signed in"));
        if (SignedIn) foreach (GPAchievement a in achievements.Values) a.currentSteps = 0;
    }

    public void ShowAchievementsUI() { Debug.Log("GooglePlayManager.ShowAchievementsUI"); }
}
