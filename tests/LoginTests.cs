// The start, the first run, login and the connection's life: boot, the faction and
// leader choice, a login without the tutorial, a returning player's reconnect, and what the game shows when
// the server says no.
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests that start from boot. Some pass Play an action that changes server data before the game
/// starts, then watch login succeed or fail.
/// </summary>
public class LoginTests
{
    [Fact]
    public void BootConnectsChecksTheVersionDownloadsTheDataAndOffersTheFactions()
    {
        using (var play = new Play().ToFactionSelection())
        {
            // Boot logs the version check and all 12 datasets downloaded.
            Assert.Contains("Game Version Verified", play.Log);
            Assert.Contains("Dataset 12/12 downloaded", play.Log);
            // The first dimension of leaderCardIDs has one row per faction.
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
            // Cast flattens the 2-D array row by row. With two leaders per faction,
            // Skip(2).Take(2) is faction 1's row.
            Assert.Contains(account.LeaderCardId, Play.Game.leaderCardIDs.Cast<int>().Skip(2).Take(2));
            Assert.Equal(account.Name, Play.Get<HomeScreenUIManager>().playerNameText.text);
            Assert.Equal(account.Coins.ToString(), Play.Get<HUDUIManager>().coinsText.text);
            Assert.Equal(account.Gems.ToString(), Play.Get<HUDUIManager>().gemText.text);
            Assert.Equal(account.QuestEnergy.ToString(), Play.Get<HUDUIManager>().questEnergyText.text);
        }
    }

    [Fact]
    public void AFactionButtonWithoutTheTutorialLogsStraightInWithOneOfItsLeaders()
    {
        const int faction = 2;
        using (var play = new Play().ToFactionSelection())
        {
            // As a scene's SceneLoader may set it for the GameManager it creates.
            Play.Game.loadTutorial = false;
            play.Tap("FactionSelectionScreenUIManager.FactionButtonPressed " + faction);
            // A first login that no tutorial counted asks for a rating at once (LoginCount seeded at 3).
            var home = Play.Get<HomeScreenUIManager>();
            play.RunUntil(() => Play.Shown(home.rateMyAppPanel), what: "the rate-app prompt");
            play.Tap("HomeScreenUIManager.RateMyAppNoPressed");
            play.RunUntil(Play.AtHome, what: "Home");
            Assert.Equal((int)GameScenes.Main, Application.loadedLevel);
            Assert.Equal(faction, play.Account.Faction);
            // The server's StartingLeaderCards row arrives as objects. Once converted to ints, it
            // must match that faction's two leaderCardIDs in order.
            var leaders = ((List<object>)Server.Load("StartingLeaderCards", faction.ToString())["cards"]).Select(Convert.ToInt32).ToList();
            Assert.Equal(leaders, new[] { Play.Game.leaderCardIDs[faction, 0], Play.Game.leaderCardIDs[faction, 1] });
            Assert.Contains(play.Account.LeaderCardId, leaders);
            Assert.Equal(play.Account.LeaderCardId, Play.Game.playerStats.leaderCardID);
            Assert.Equal(play.Account.Name, Play.Get<HomeScreenUIManager>().playerNameText.text);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AReturningPlayerWhoseConnectionDropsReconnectsDownloadsAgainAndLogsInWithTheSavedToken()
    {
        using (var play = new Play().ToHome())
        {
            string key = play.Account.Key;
            // A relogin drops the lobby connection, then reconnects and downloads the data a
            // second time. It logs in with the token stored in PlayerPrefs, keeping the single
            // account and its key.
            play.Relogin();
            play.RunUntil(Play.AtHome, what: "Home");
            Assert.Contains("Disconnected from lobby: Disconnected", play.Log);
            Assert.Equal(2, play.Count("Dataset 12/12 downloaded"));
            Assert.Equal(key, Server.Accounts.Single().Key);
            Assert.Equal(PlayerPrefs.GetString("token"), play.Account.Token);
            Assert.Equal(key, Play.Game.playerStats.playerDBKey);
            Assert.Equal(play.Account.Name, Play.Get<HomeScreenUIManager>().playerNameText.text);
            // A relogin shows no daily reward panel.
            Assert.False(Play.Shown(Play.Get<DailyRewardUIManager>().rewardPanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AtLoginTheEventResultsArePagedThroughToHome()
    {
        using (var play = new Play().ToHome())
        {
            // A week passes: the server closes the daily and the weekly event, and LoginSuccess carries both results.
            play.Account.DailyScore = 40;
            play.Account.WeeklyScore = 90;
            Server.Advance(TimeSpan.FromDays(7));
            play.Relogin();
            var results = Play.Get<EventResultsScreenUIManager>();
            play.RunUntil(() => Play.Shown(results.eventResultsPanel), what: "the event results");
            // The results come one page at a time, daily then weekly, each showing its score. The
            // last Next goes to Home and clears currentEventResults.
            Assert.Equal("Daily", results.eventTypeText.text);
            Assert.Equal("40", results.rewardItem.pointsTillNextTierText.text);
            play.Tap("EventResultsScreenUIManager.NextButtonPressed");
            Assert.Equal("Weekly", results.eventTypeText.text);
            Assert.Equal("90", results.rewardItem.pointsTillNextTierText.text);
            play.Tap("EventResultsScreenUIManager.NextButtonPressed");
            play.RunUntil(Play.AtHome, what: "Home");
            Assert.False(Play.Shown(results.eventResultsPanel));
            Assert.Null(Play.Game.currentEventResults);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AServerWithoutThisVersionShowsTheIncorrectVersionMessageAndGoesNoFurther()
    {
        // The server's client version list is replaced, so this build's version is not in it.
        using (var play = new Play(() => Server.Tables["GlobalVariables"]["versions"]["client"] = new List<object> { "0.9.0android" }))
        {
            play.Run(40);
            Assert.True(Play.Shown(Play.Message.messagePanel));
            Assert.Equal(Play.Term("mIncorrectVersion"), Play.Message.messageText.text);
            // A failed version check downloads no dataset and offers no faction.
            Assert.DoesNotContain(play.Log, l => l.StartsWith("Dataset"));
            Assert.False(Play.Shown(Play.Get<FactionSelectionScreenUIManager>().factionSelectionPanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ABannedAccountIsToldToWriteToCustomerServiceAndTheGameStopsReconnecting()
    {
        using (var play = new Play().ToHome())
        {
            // Banning and dropping the connection makes the reconnect fail with Banned.
            play.Account.Banned = true;
            Server.DropConnections();
            play.RunUntil(() => play.Log.Contains("LobbyMessage.LoginFailure: Banned"), what: "the login refused");
            Server.DropConnections();
            // After the second drop the game does not try again. Only two connection starts are
            // logged in 40 seconds, no room exists, and the message shows the customer service ID.
            play.Run(40);
            Assert.True(Play.Shown(Play.Message.messagePanel));
            Assert.Equal("Cannot connect, please email customer service with this ID: " + play.Account.CustomerServiceId, Play.Message.messageText.text);
            Assert.Equal(2, play.Count("Starting network connection"));
            Assert.Empty(Server.Rooms);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AServerThatCannotBeReachedShowsTheCannotConnectMessageWithItsCode()
    {
        using (var play = new Play(() => Server.RefuseConnections = true))
        {
            // NetworkController waits 30 s for a connection, then tells why it has none.
            play.Run(29);
            Assert.False(Play.Shown(Play.Message.messagePanel));
            // Within 2 more seconds the message shows the cannot-connect term with code 0.
            play.RunUntil(() => Play.Shown(Play.Message.messagePanel), 2, "the cannot-connect message");
            Assert.Equal(Play.Term("mCannotConnect") + " Code: 0", Play.Message.messageText.text);
            Assert.Empty(play.Errors);
        }
    }
}
