// Stand-in for the Everyplay SDK: recording is kept as state and logged (nothing is captured); metadata is kept; the UIs are logged.
using System.Collections.Generic;
using UnityEngine;

public static class Everyplay
{
    static bool recording;

    // The metadata set on the last recording (tests read it).
    public static readonly Dictionary<string, object> Metadata = new Dictionary<string, object>();

    static Everyplay()
    {
        EngineHost.Resetting += () => { recording = false; Metadata.Clear(); };
    }

    public static bool IsRecordingSupported() { return true; }
    public static bool IsRecording() { return recording; }

    public static void SetDisableSingleCoreDevices(bool state) { Debug.Log("Everyplay.SetDisableSingleCoreDevices " + state); }
    public static void SetLowMemoryDevice(bool state) { Debug.Log("Everyplay.SetLowMemoryDevice " + state); }
    public static void StartRecording() { Debug.Log("Everyplay.StartRecording"); recording = true; Metadata.Clear(); }
    public static void StopRecording() { Debug.Log("Everyplay.StopRecording"); recording = false; }
    public static void ShowSharingModal() { Debug.Log("Everyplay.ShowSharingModal"); }
    public static void Show() { Debug.Log("Everyplay.Show"); }

    public static void SetMetadata(Dictionary<string, object> values)
    {
        foreach (var kv in values) Metadata[kv.Key] = kv.Value;
        Debug.Log("Everyplay.SetMetadata " + string.Join(", ", values));
    }
}
