// The start (issue 8) and the first run and login jobs (J1, J2, J3): boot, faction choice, account, Home.
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootConnectsChecksTheVersionDownloadsTheDataAndOffersTheFactions()
    {
        using (var play = new Play().ToFactionSelection())
        {
            Assert.Contains("Game Version Verified", play.Log);
            Assert.Contains("Dataset 12/12 downloaded", play.Log);
            Assert.Equal(3, Play.Game.leaderCardIDs.GetLength(0));
            Assert.False(Play.Shown(Play.Get<SplashScreenUIManager>().splashScreenPanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AFirstRunCreatesTheAccountOfTheChosenFactionAndShowsItOnHome()
    {
        using (var play = new Play().ToHome(faction: 1))
        {
            Account account = play.Account;
            Assert.Equal((int)FactionType.Mayhem, account.Faction);
            Assert.Contains(account.LeaderCardId, Play.Game.leaderCardIDs.Cast<int>().Skip(2).Take(2));
            Assert.Equal(account.Name, Play.Get<HomeScreenUIManager>().playerNameText.text);
            Assert.Equal(account.Coins.ToString(), Play.Get<HUDUIManager>().coinsText.text);
            Assert.Equal(account.Gems.ToString(), Play.Get<HUDUIManager>().gemText.text);
            Assert.Equal(account.QuestEnergy.ToString(), Play.Get<HUDUIManager>().questEnergyText.text);
        }
    }

    [Fact]
    public void AMisspeltTapIsAnsweredAndTheGameGoesOn()
    {
        using (var play = new Play().ToFactionSelection())
        {
            Assert.StartsWith("tap: no component type", play.Tap("FactionSelectionScreenUIManagr.FactionButtonPressed 1"));
            Assert.StartsWith("tap: FactionSelectionScreenUIManager has no public method", play.Tap("FactionSelectionScreenUIManager.FactionButtonPresed 1"));
            play.Tap("FactionSelectionScreenUIManager.FactionButtonPressed 0");
            play.RunUntil(() => Application.loadedLevel == (int)GameScenes.Tutorial, what: "the tutorial scene");
        }
    }
}
