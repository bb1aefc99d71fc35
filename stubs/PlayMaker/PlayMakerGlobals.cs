// Stand-in for PlayMaker's PlayMakerGlobals: the global variables, a real store kept for the process.
using HutongGames.PlayMaker;

public class PlayMakerGlobals
{
    static PlayMakerGlobals instance;

    // A fresh install (EngineHost.Reset) starts with an empty store.
    static PlayMakerGlobals() { UnityEngine.EngineHost.Resetting += Reset; }

    public static PlayMakerGlobals Instance
    {
        get { return instance ?? (instance = new PlayMakerGlobals()); }
    }

    public FsmVariables Variables { get; set; } = new FsmVariables();

    static void Reset() { instance = null; }
}
