// Stand-in for the Amplitude SDK: each call is logged and each event kept in Events (tests read it); nothing is sent.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one lazily made instance and a shared event list, both emptied when EngineHost signals a
/// reset; init, setUserId and the session calls here only write to the Unity log, whereas the
/// Amplitude SDK uses them to set up its client and sessions.
/// </summary>
public class Amplitude
{
    static Amplitude instance;

    static Amplitude()
    {
        EngineHost.Resetting += () => { instance = null; Events.Clear(); };
    }

    public static Amplitude Instance { get { return instance ?? (instance = new Amplitude()); } }

    // Every event and revenue logged by the game, with its properties.
    public static readonly List<(string name, IDictionary<string, object> properties)> Events =
        new List<(string, IDictionary<string, object>)>();

    public bool logging { get; set; }

    public void init(string apiKey) { Debug.Log("Amplitude.init " + apiKey); }
    public void setUserId(string userId) { Debug.Log("Amplitude.setUserId " + userId); }
    public void startSession() { Debug.Log("Amplitude.startSession"); }
    public void endSession() { Debug.Log("Amplitude.endSession"); }

    public void logEvent(string evt, IDictionary<string, object> properties)
    {
        Debug.Log("Amplitude.logEvent " + evt + " " + Describe(properties));
        Events.Add((evt, properties));
    }

    public void logRevenue(string productId, int quantity, double price)
    {
        var properties = new Dictionary<string, object> { { "productId", productId }, { "quantity", quantity }, { "price", price } };
        Debug.Log("Amplitude.logRevenue " + Describe(properties));
        Events.Add(("revenue", properties));
    }

    static string Describe(IDictionary<string, object> d)
    {
        var parts = new List<string>();
        if (d != null) foreach (var kv in d) parts.Add(kv.Key + "=" + kv.Value);
        return "{" + string.Join(", ", parts) + "}";
    }
}
