// The tests' player: a fresh install and a fresh server, the start's scenes run on the stand-ins
// with a fixed time step, and the taps a user makes (the start's own Taps).
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable
{
    public const float Step = 0.05f;

    /// <summary>Every exception and error the game logged.</summary>
    public readonly List<string> Errors = new List<string>();
    public readonly List<string> Log = new List<string>();

    public Play(Action beforeBoot = null)
    {
        EngineHost.Reset();
        Server.Reset();
        EngineHost.Logged += Record;
        Scenes.Register();
        if (beforeBoot != null) beforeBoot();
        EngineHost.Boot();
    }

    void Record(string condition, string stackTrace, LogType type)
    {
        Log.Add(condition);
        if (type == LogType.Exception || type == LogType.Error) Errors.Add(condition + "\n" + stackTrace);
    }

    public void Dispose() { EngineHost.Logged -= Record; }

    public void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += Step) EngineHost.RunFrame(Step);
    }

    /// <summary>Runs frames until the condition holds; fails the test after the time given.</summary>
    public void RunUntil(Func<bool> condition, float seconds = 120, string what = null)
    {
        for (float t = 0; t < seconds; t += Step)
        {
            if (condition()) return;
            EngineHost.RunFrame(Step);
        }
        Assert.True(condition(), "timed out waiting for " + (what ?? "the game") + (Errors.Count > 0 ? "; first error: " + Errors[0] : ""));
    }

    /// <summary>Presses what a scene's button calls, as the start does, and runs that frame.</summary>
    public string Tap(string line)
    {
        string said = Taps.Run(line);
        EngineHost.RunFrame(Step);
        return said;
    }

    public static T Get<T>() where T : Component { return UnityEngine.Object.FindObjectOfType<T>(); }

    public static GameManager Game { get { return Get<GameManager>(); } }

    public static bool Shown(GameObject panel) { return panel != null && panel.activeInHierarchy; }

    public static MessageScreenUIManager Message { get { return Get<MessageScreenUIManager>(); } }

    /// <summary>The message on screen, or null.</summary>
    public static string ShownMessage { get { return Shown(Message.messagePanel) ? Message.messageText.text : null; } }

    public static string Term(string key) { return I2.Loc.ScriptLocalization.Get(key); }

    /// <summary>How many log lines read exactly so.</summary>
    public int Count(string line) { return Log.Count(l => l == line); }

    /// <summary>Taps a method of the first live T that matches, as a user taps that entry of a list.</summary>
    public void TapEntry<T>(Func<T, bool> which, string method) where T : Component
    {
        int index = Array.FindIndex(UnityEngine.Object.FindObjectsOfType<T>(), which.Invoke);
        Assert.True(index >= 0, "no such " + typeof(T).Name);
        Tap(typeof(T).Name + "[" + index + "]." + method);
    }

    /// <summary>The account the game is logged into, on the server's side.</summary>
    public Account Account { get { return Server.Accounts.Single(); } }

    /// <summary>Boots a fresh install to the faction selection.</summary>
    public Play ToFactionSelection()
    {
        RunUntil(() => Get<FactionSelectionScreenUIManager>() != null && Shown(Get<FactionSelectionScreenUIManager>().factionSelectionPanel), what: "the faction selection");
        return this;
    }

    /// <summary>A first run: a faction, then the tutorial left as a guest, to Home with a new account.</summary>
    public Play ToHome(int faction = 1)
    {
        ToFactionSelection();
        Tap("FactionSelectionScreenUIManager.FactionButtonPressed " + faction);
        RunUntil(() => Application.loadedLevel == (int)GameScenes.Tutorial && Get<CutsceneManager>() != null, what: "the tutorial scene");
        Tap("CutsceneManager.ConnectAsGuest");
        RunUntil(AtHome, what: "Home");
        Run(Step); // the Main scene's Start methods
        return this;
    }

    /// <summary>From Home, the deck builder with its lists filled.</summary>
    public Play ToDeckBuilder()
    {
        RunUntil(AtHome, what: "Home");
        Tap("HomeScreenUIManager.DeckBuilderButtonPressed");
        return DeckBuilderLoaded();
    }

    /// <summary>Runs until the deck builder's lists are filled and its loading screen gone.</summary>
    public Play DeckBuilderLoaded()
    {
        RunUntil(() => Get<DeckBuilderUIManager>().deckCards.Count > 0 && !Shown(Get<LoadingScreenUIManager>().loadingPanel), what: "the deck builder");
        return this;
    }

    /// <summary>The connection drops (as a lost network drops it) and the game logs in again, as at a later start.</summary>
    public Play Relogin()
    {
        int logins = Count("HandleLobbyMessage: LoginSuccess");
        Tap("NetworkController.LobbyDisconnect");
        RunUntil(() => Count("HandleLobbyMessage: LoginSuccess") > logins, what: "the login again");
        return this;
    }

    /// <summary>From Home, the debug button's three test accounts as opponents, each left with its front card only.</summary>
    public Play WithOpponents()
    {
        Tap("HomeScreenUIManager.DebugCreateTestAccounts");
        RunUntil(() => Server.Accounts.Count == 4, what: "the test accounts");
        foreach (Account opponent in Server.Accounts.Skip(1))
            opponent.Formation = opponent.Formation.Select((slot, i) => i == 0 ? slot : new Dictionary<string, object>()).ToList();
        return this;
    }

    /// <summary>From Home, the journey's rescue screen listing the opponents that hold the key chosen.</summary>
    public void ToKeyDuel()
    {
        Tap("HomeScreenUIManager.PathButtonPressed");
        Tap("PVPCreatureScreenUIManager.RescueButtonPressed");
        RunUntil(() => Get<PVPPlayerEntryItem>() != null, what: "the opponents holding the key");
    }

    /// <summary>The duel an opponent's entry starts, played to its result: a win.</summary>
    public void WinDuel(string entryTap = "PVPPlayerEntryItem.OnPlayerCreatureBattleClicked")
    {
        Tap(entryTap);
        var battle = Get<BattleUIManager>();
        RunUntil(() => Shown(battle.PVPWinPanel) || Shown(battle.PVPLosePanel), 300, "the duel's result");
        Assert.True(Shown(battle.PVPWinPanel));
    }

    public static bool AtHome()
    {
        return Application.loadedLevel == (int)GameScenes.Main && Get<HomeScreenUIManager>() != null && Shown(Get<HomeScreenUIManager>().homePanel)
            && Game != null && Game.UserAuthenticated;
    }
}
