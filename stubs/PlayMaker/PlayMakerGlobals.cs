// Stand-in for PlayMaker's PlayMakerGlobals: the global variables, a real store kept for the process.
using HutongGames.PlayMaker;

public class PlayMakerGlobals
{
    static PlayMakerGlobals instance;

    public static PlayMakerGlobals Instance
    {
        get { return instance ?? (instance = new PlayMakerGlobals()); }
    }

    public FsmVariables Variables { get; set; } = new FsmVariables();

    /// <summary>Empties the global store and the list of broadcast events (tests).</summary>
    public static void Reset()
    {
        instance = null;
        PlayMakerFSM.SentEvents.Clear();
    }
}
