using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class LocalBattleTests
{
    readonly ITestOutputHelper output; static System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>(); static void W(string s) { lines.Add(s); }
    public LocalBattleTests(ITestOutputHelper output) { this.output = output; }
    static BattleUIManager BattleUI { get { return Play.Get<BattleUIManager>(); } }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Gen(bool server)
    {
        using (Play play = new Play().ToHome())
        {
            Play.Game.serverBattle = server;
            int mark = play.Log.Count;
            play.Tap("HomeScreenUIManager.PathButtonPressed");
            play.Tap("QuestNodeController.LoadBattleGenerator");
            var local = Play.Get<BattleManagerLocal>();
            for (int i = 0; i < 60; i++)
            {
                play.Run(1);
                W(i + " " + local.currentBattleState + " ui=" + BattleUI.GetUIState() + " pvp=" + Play.Game.playerStats.currentPvPEnergy);
            }
            foreach (var l in play.Log.Skip(mark)) if (!l.Contains("Analytics") && !l.Contains("Amplitude") && !l.Contains("DDNA") && !l.Contains("PlayerInsight") && !l.Contains("FB.") && !l.Contains("Animator") && !l.Contains("AudioSource") && !l.Contains(" vs ")) W(l.Length > 300 ? l.Substring(0, 300) : l);
            foreach (var e in play.Errors) W("ERR " + e);
            System.IO.File.WriteAllLines("/tmp/lb/gen" + server + ".txt", lines); lines.Clear();
        }
    }

    [Fact]
    public void Scratch()
    {
        using (Play play = new Play().ToHome())
        {
            Play.Game.serverBattle = false;
            int mark = play.Log.Count;
            play.Tap("HomeScreenUIManager.PathButtonPressed");
            play.Tap("JourneyLocatorController.OnPress");
            play.RunUntil(() => BattleUI.GetUIState() == BattleUIManager.BattleUIState.ReadyToBattle && !Play.Get<Battle3DUIManager>().CardsAppearing, 30, "ready");
            play.Tap("BattleUIManager.ConfirmPressed");
            var local = Play.Get<BattleManagerLocal>();
            for (int i = 0; i < 40; i++)
            {
                play.Run(1);
                W(i + " " + local.currentBattleState + " ui=" + BattleUI.GetUIState() + " kills=" + local.currentAreaCardsKilled);
                if (BattleUI.GetUIState() == BattleUIManager.BattleUIState.BattlePaused) play.Tap("BattleUIManager.ConfirmPressed");
            }
            foreach (var l in play.Log.Skip(mark)) W(l.Length > 300 ? l.Substring(0, 300) : l);
            foreach (var e in play.Errors) W("ERR " + e);
            System.IO.File.WriteAllLines("/tmp/lb/scratch.txt", lines); lines.Clear();
        }
    }
}
