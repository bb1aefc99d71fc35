// Stand-in for Stan's Android Native analytics, local notifications and cloud messaging: calls logged and kept; the device's push registration succeeds.
using System.Collections.Generic;
using UnityEngine;

public class AndroidGoogleAnalytics : SA_Singleton<AndroidGoogleAnalytics>
{
    // Every event sent by the game (tests read it).
    public readonly List<(string category, string action, string label, long? value)> sentEvents = new List<(string, string, string, long?)>();

    public void StartTracking() { Debug.Log("AndroidGoogleAnalytics.StartTracking"); }
    public void EnableAdvertisingIdCollection(bool mode) { Debug.Log("AndroidGoogleAnalytics.EnableAdvertisingIdCollection " + mode); }
    public void SendEvent(string category, string action, string label) { Send(category, action, label, null); }
    public void SendEvent(string category, string action, string label, long value) { Send(category, action, label, value); }

    void Send(string category, string action, string label, long? value)
    {
        Debug.Log("AndroidGoogleAnalytics.SendEvent " + category + " " + action + " " + label + (value.HasValue ? " " + value.Value : ""));
        sentEvents.Add((category, action, label, value));
    }
}

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
    int lastId;

    // The local notifications scheduled and not cancelled (tests read them).
    public readonly List<(int id, string title, string message, int seconds)> scheduled = new List<(int, string, string, int)>();

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        Debug.Log("AndroidNotificationManager.ScheduleLocalNotification \"" + title + "\" \"" + message + "\" in " + seconds + " s");
        scheduled.Add((++lastId, title, message, seconds));
        return lastId;
    }

    public void CancelAllLocalNotifications()
    {
        Debug.Log("AndroidNotificationManager.CancelAllLocalNotifications (" + scheduled.Count + ")");
        scheduled.Clear();
    }
}

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
    public string registrationId { get; private set; }

    public void InitPushNotifications() { Debug.Log("GoogleCloudMessageService.InitPushNotifications"); }

    // The device registers itself; the id answers in a later frame through the "registration received" listeners.
    public void RgisterDevice()
    {
        Debug.Log("GoogleCloudMessageService.RgisterDevice");
        EngineHost.Post(() =>
        {
            registrationId = "gcm-" + SystemInfo.deviceUniqueIdentifier;
            Debug.Log("GoogleCloudMessageService registered: " + registrationId);
            dispatchEvent("cloud_message_service_registration_recived");
        });
    }
}
