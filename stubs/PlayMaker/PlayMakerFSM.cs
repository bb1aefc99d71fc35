// Stand-in for PlayMaker's PlayMakerFSM: the FSM graphs are scene data and absent, so events are logged and recorded.
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    /// <summary>Every event broadcast since the install (EngineHost.Reset), in order (tests read it).</summary>
    public static readonly List<string> SentEvents = new List<string>();

    static PlayMakerFSM() { EngineHost.Resetting += SentEvents.Clear; }

    public static void BroadcastEvent(string fsmEventName)
    {
        SentEvents.Add(fsmEventName);
        Debug.Log("PlayMaker event: " + fsmEventName);
    }
}
