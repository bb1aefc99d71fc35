// The service jobs: Facebook sign-in and sharing, Google Play and its achievements, rewarded
// ads, duel recording, push and local notifications, analytics and exception reports.
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Facebook.Unity;
using Xunit;
using Row = System.Collections.Generic.Dictionary<string, object>;

public class ServicesTests
{
    /// <summary>
    /// It is looked up on each use rather than kept in a field, so each test reads the manager of
    /// the game it started.
    /// </summary>
    static LoadingScreenUIManager Loading { get { return Play.Get<LoadingScreenUIManager>(); } }

    /// <summary>
    /// This is the achievement as GooglePlayManager holds it. The tests compare its currentSteps
    /// before and after the tap that should unlock it.
    /// </summary>
    static GPAchievement Achievement(string id) { return GooglePlayManager.instance.GetAchievement(id); }

    // A Facebook login asks the Graph service for the profile picture, which is not here: the game logs that error, and no other.
    static void OnlyTheProfilePictureFailed(Play play)
    {
        // Only the first line of each error is compared, so stack traces after the newline do not
        // matter. Because the expected array has one entry, a second error of any kind, or no
        // error at all, fails the check.
        Assert.Equal(new[] { "no Graph data for me/picture" }, play.Errors.Select(e => e.Split('\n')[0]));
    }

    [Fact]
    public void FacebookStartsAtBootAndALoginNotMadeLeavesTheFactionScreenProfileAndSettingsNotConnected()
    {
        // The game starts at faction selection, where Facebook must already be initialized. The
        // test then tries the three places a Facebook login is offered, and each login ends
        // cancelled.
        using (var play = new Play().ToFactionSelection())
        {
            Assert.True(Play.Get<SocialManager>().isFBInitialized());
            play.Tap("FactionSelectionScreenUIManager.FacebookButtonClicked");
            FB.TestCancelNextLogIn();
            play.Tap("FactionSelectionScreenUIManager.LoadGameFromFacebook");
            // Half a second lets the login's answer arrive. After it the faction panel stays up,
            // no loading panel shows, and the server holds no account.
            play.Run(0.5f);
            Assert.Contains("Login cancelled by Player", play.Log);
            Assert.False(Play.Shown(Loading.loadingPanel));
            Assert.True(Play.Shown(Play.Get<FactionSelectionScreenUIManager>().factionSelectionPanel));
            Assert.Empty(Server.Accounts);

            // From Home, the profile screen's Facebook section is the second place a login is
            // offered. Its section must still be shown after the cancelled login, with no loading
            // panel left up.
            play.ToHome();
            var profile = Play.Get<CustomizeProfileScreenUIManager>();
            play.Tap("HUDUIManager.PlayerProfilePressed");
            Assert.True(Play.Shown(profile.facebookSection));
            FB.TestCancelNextLogIn();
            play.Tap("CustomizeProfileScreenUIManager.FacebookButtonPressed");
            play.Run(0.5f);
            Assert.True(Play.Shown(profile.facebookSection));
            Assert.False(Play.Shown(Loading.loadingPanel));
            play.Tap("CustomizeProfileScreenUIManager.BackButtonPressed");

            // The settings screen is the third place.
            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            FB.TestCancelNextLogIn();
            play.Tap("HomeScreenUIManager.ConnectToFacebookButtonPressed");
            play.Run(0.5f);
            Assert.False(Play.Shown(Loading.loadingPanel));
            // After the cancel the account has no Facebook id, and the saved connection mode is
            // still deviceID. None of the three cancelled logins may log an error.
            Assert.Null(play.Account.FacebookId);
            Assert.Equal("deviceID", PlayerPrefs.GetString("connect"));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AFacebookLoginFromSettingsConnectsTheAccountWhoseWonCardCanBeSharedAndWhichAReinstallLoadsFromFacebook()
    {
        Account account;
        // The first game starts at Home on this device. There the settings button connects the
        // existing account to Facebook.
        using (var play = new Play().ToHome())
        {
            // The account is kept so the second game can put it on the server before its boot.
            account = play.Account;
            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            play.Tap("HomeScreenUIManager.ConnectToFacebookButtonPressed");
            // The test waits for the message panel, which the connection's answer opens with the
            // connected text.
            play.RunUntil(() => Play.Shown(Play.Message.messagePanel), what: "the connection's answer");
            Assert.Equal(Play.Term("mFBConnected"), Play.Message.messageText.text);
            // The Facebook id is the device's unique identifier prefixed with "fb-". PlayerPrefs
            // stores that same id under "token" and switches "connect" from deviceID to
            // "facebook".
            Assert.Equal("fb-" + SystemInfo.deviceUniqueIdentifier, account.FacebookId);
            Assert.Equal("facebook", PlayerPrefs.GetString("connect"));
            Assert.Equal(account.FacebookId, PlayerPrefs.GetString("token"));
            // The message is dismissed before the card packs page is opened.
            play.Tap("MessageScreenUIManager.MessagePanelPressed");

            play.Tap("HomeScreenUIManager.CardPacksButtonPressed");
            play.Tap("ShopCardItemEntry[0].OnClick");
            var results = Play.Get<UpgradeResultsScreenUIManager>();
            // Once the first card of the pack shows, the results screen must offer its Facebook
            // share button.
            play.RunUntil(() => Play.Shown(results.resultsPanel), what: "the first card");
            Assert.True(results.facebookShareButton.activeSelf);
            play.Tap("UpgradeResultsScreenUIManager.ShareCardWonToFacebook");
            play.Run(0.5f);
            // The share goes out through ShareLink with a text naming the card just shown, and an
            // app event named facebook_share is recorded.
            Assert.Contains(play.Log, l => l.StartsWith("FB.ShareLink ") && l.Contains("\"I just found " + results.resultCardName.text + " in "));
            Assert.Contains(FB.AppEvents, e => e.name == "facebook_share");
            OnlyTheProfilePictureFailed(play);
        }
        // A fresh install on another device: the faction screen's Facebook login finds the account and logs into it.
        using (var play = new Play(() => Server.Accounts.Add(account)).ToFactionSelection())
        {
            // This login is not cancelled. It runs until the game reports the user authenticated,
            // and one more second lets Home fill in before its name text is read.
            play.Tap("FactionSelectionScreenUIManager.LoadGameFromFacebook");
            play.RunUntil(() => Play.Game.UserAuthenticated, what: "the login");
            play.Run(1);
            // The loaded player is the stored account, matched by its key and by its name on Home.
            // The server still holds exactly one account, so the login created no second one.
            Assert.Equal(account.Key, Play.Game.playerStats.playerDBKey);
            Assert.Equal(account.Name, Play.Get<HomeScreenUIManager>().playerNameText.text);
            Assert.Single(Server.Accounts);
            OnlyTheProfilePictureFailed(play);
        }
    }

    [Fact]
    public void GooglePlayDeclinedAtLoginIsRememberedAndASignInFromSettingsUnlocksTheNinthDailyReward()
    {
        // This pads the server's DailyRewards table to nine rows, each a copy of row 0 with its
        // own long id. With seven rows, ids 7 and 8 are added; with nine or more rows, the loop
        // adds nothing.
        Action nineDays = () =>
        {
            var rewards = Server.Tables["DailyRewards"];
            for (int day = rewards.Count; day < 9; day++) rewards[day.ToString()] = new Row(rewards["0"]) { ["id"] = (long)day };
        };
        // The padding and the declined sign-in are both set before the boot, so the sign-in made
        // at login is the one declined.
        using (var play = new Play(() => { nineDays(); GooglePlayConnection.TestDeclineNextSignIn(); }).ToHome())
        {
            Assert.Contains("Failed to authenticate", play.Log);
            Assert.Contains("Connection to Google Play failed with code: CANCELED", play.Log);
            // The decline is remembered in PlayerPrefs as NoToGooglePlayLogin = 1.
            Assert.Equal(1, PlayerPrefs.GetInt("NoToGooglePlayLogin"));

            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            play.Tap("HomeScreenUIManager.GooglePlaySignInButtonPressed");
            // The settings sign-in connects despite the remembered decline. One more step lets the
            // flag be cleared back to 0.
            play.RunUntil(() => GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED, what: "the sign-in");
            play.Run(Play.Step);
            Assert.Equal(0, PlayerPrefs.GetInt("NoToGooglePlayLogin"));
            // A second tap while connected only reports that the player is already signed in.
            play.Tap("HomeScreenUIManager.GooglePlaySignInButtonPressed");
            Assert.Equal("You are already Signed In.", Play.Message.messageText.text);
            play.Tap("MessageScreenUIManager.MessagePanelPressed");

            // The ninth day's reward, at the next login.
            play.Account.DailyRewardInSet = 8;
            // Moving the last opened date back a day makes a reward due again. DailyRewardInSet 8
            // makes it the ninth day's reward, row 8 of the padded table.
            play.Account.DailyRewardOpened = play.Account.DailyRewardOpened.AddDays(-1);
            // The connect calls are counted before the relogin. The check below then proves the
            // relogin reached the reward without connecting to Google Play again.
            int connects = play.Count("GooglePlayConnection.connect");
            play.Tap("NetworkController.LobbyDisconnect");
            var daily = Play.Get<DailyRewardUIManager>();
            play.RunUntil(() => Play.Shown(daily.rewardPanel), what: "the daily reward");
            Assert.Equal(connects, play.Count("GooglePlayConnection.connect"));
            // The achievement goes from 0 to 1 steps only when the reward screen's next button is
            // tapped, not when the panel shows.
            Assert.Equal(0, Achievement("CgkI5p7uxqwTEAIQBA").currentSteps);
            play.Tap("DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
            Assert.Equal(1, Achievement("CgkI5p7uxqwTEAIQBA").currentSteps);

            // Signing out sets the remembered decline back to 1. A second sign-out only reports
            // that the player is already signed out.
            play.Tap("HomeScreenUIManager.GooglePlaySignOutButtonPressed");
            Assert.Equal("You have just Signed Out.", Play.Message.messageText.text);
            Assert.Equal(1, PlayerPrefs.GetInt("NoToGooglePlayLogin"));
            play.Tap("HomeScreenUIManager.GooglePlaySignOutButtonPressed");
            Assert.Equal("You are already Signed Out.", Play.Message.messageText.text);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheCreatureUnlockedWhileSignedInToGooglePlayUnlocksItsAchievement()
    {
        // The test starts at Home with opponents available, and Google Play is already connected
        // from the login, as the first assert checks.
        using (Play play = new Play().ToHome().WithOpponents())
        {
            Assert.Equal(GPConnectionState.STATE_CONNECTED, GooglePlayConnection.state);
            // Pieces 1 to 4 are put on the server's account and fetched until playerStats holds
            // all four. Winning the key duel after that leads to the creature unlocked panel.
            Server.Accounts[0].Pieces.AddRange(new[] { 1, 2, 3, 4 });
            Play.Get<NetworkController>().GetPlayersCreaturePieces();
            play.RunUntil(() => Play.Game.playerStats.creaturePieces.Count == 4, what: "the keys");
            play.ToKeyDuel();
            play.WinDuel();
            play.Tap("BattleUIManager.ConfirmPressed");
            var screen = Play.Get<PVPCreatureScreenUIManager>();
            play.RunUntil(() => Play.Shown(screen.creatureUnlockedPanel), what: "the creature unlocked panel");
            // The achievement is unlocked by the continue button on that panel, not by the panel
            // appearing. The other achievement checked stays at 0 steps.
            Assert.Equal(0, Achievement("CgkI5p7uxqwTEAIQAg").currentSteps);
            play.Tap("PVPCreatureScreenUIManager.PVPCreatureUnlockedContinueButtonPressed");
            Assert.True(Play.Shown(Play.Get<CreatureUnlockUIManager>().creatureUnlockPanel));
            Assert.Equal(1, Achievement("CgkI5p7uxqwTEAIQAg").currentSteps);
            Assert.Equal(0, Achievement("CgkI5p7uxqwTEAIQAQ").currentSteps);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ADuelIsRecordedWithItsMetadataAndItsResultOffersAnAdWhoseRewardAddsAFishheadUpToTheDailyLimit()
    {
        // Ads start with the Google Play sign-in at login; a day allows one rewarded ad here.
        using (Play play = new Play(() => Server.Tables["GlobalVariables"]["0"]["adViewDailyLimit"] = 1L).ToHome().WithOpponents())
        {
            // Winning the key duel leaves the recording running and the ad buttons panel shown
            // with the result.
            play.ToKeyDuel();
            play.WinDuel();
            Assert.True(Everyplay.IsRecording());
            var battle = Play.Get<BattleUIManager>();
            Assert.True(Play.Shown(battle.adButtonsPanel));
            // No ad from the network: the button to load one shows.
            AppLovin.TestNoAdNextLoad();
            // The first load finds no ad, so only the load button shows, ready for another try.
            // The second load succeeds and swaps it for the show button.
            play.Tap("BattleUIManager.AppLovinLoadRewardAdButtonPressed");
            play.Run(Play.Step);
            Assert.True(Play.Shown(battle.loadRewardAdButton.gameObject));
            Assert.False(Play.Shown(battle.showAdButton.gameObject));

            play.Tap("BattleUIManager.AppLovinLoadRewardAdButtonPressed");
            play.Run(Play.Step);
            Assert.True(Play.Shown(battle.showAdButton.gameObject));
            Assert.False(Play.Shown(battle.loadRewardAdButton.gameObject));
            // Gems are read from the server before the ad so the reward can be checked as exactly
            // one more. The message, the server's gems and playerStats.adViews all count the
            // single view.
            int gems = Server.Accounts[0].Gems;
            play.Tap("BattleUIManager.AppLovinShowRewardAdButtonPressed");
            play.RunUntil(() => Play.Shown(Play.Message.messagePanel), what: "the reward");
            Assert.Equal("Ad Reward Approved: Got 1 Fishhead!", Play.Message.messageText.text);
            Assert.Equal(gems + 1, Server.Accounts[0].Gems);
            Assert.Equal(1, Play.Game.playerStats.adViews);
            // At the limit, an ad that loads leaves the no-reward text.
            play.Tap("BattleUIManager.AppLovinLoadRewardAdButtonPressed");
            // With adViews at the limit of 1 set before the boot, a loaded ad offers no reward,
            // and the no-reward text replaces both buttons.
            play.Run(Play.Step);
            Assert.True(Play.Shown(battle.noRewardAdText.gameObject));
            Assert.False(Play.Shown(battle.showAdButton.gameObject) || Play.Shown(battle.loadRewardAdButton.gameObject));

            // A further second ends the recording. Its metadata names the "Duel for Key" event and
            // the account's name, and the share button appears.
            play.Run(1);
            Assert.False(Everyplay.IsRecording());
            Assert.Equal("Duel for Key", Everyplay.Metadata["event"]);
            Assert.Equal(Server.Accounts[0].Name, Everyplay.Metadata["user_name"]);
            Assert.True(Play.Shown(battle.everyPlayShareButton.gameObject));
            // Opening the sharing modal shows the loading panel, which is hidden again 0.6 seconds
            // later.
            play.Tap("BattleUIManager.EveryPlayShareButtonPressed");
            Assert.Contains("Everyplay.ShowSharingModal", play.Log);
            Assert.True(Play.Shown(Loading.loadingPanel));
            play.Run(0.6f);
            Assert.False(Play.Shown(Loading.loadingPanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ThePushIdReachesTheServerAndPausingSchedulesTheEnergyAndSleepingCreatureNotificationsWhichResumeCancels()
    {
        using (var play = new Play().ToHome())
        {
            // After the registration is logged, the push id must start with "gcm-" and must have
            // been registered, enabled, with PlayerIO's notifications under google-cloud-messaging
            // with that exact id.
            play.RunUntil(() => play.Log.Contains("registered push notifications"), 10, "the push registration");
            Assert.StartsWith("gcm-", Play.Game.googlePushNotifyID);
            Assert.Contains("PlayerIO.Notifications.RegisterEndpoint google-cloud-messaging " + Play.Game.googlePushNotifyID + " enabled=True", play.Log);

            // A creature put to sleep a minute ago.
            play.Account.Creatures.Add(new DeckCard { Id = 0, Durability = 0, Sleep = Server.Now.AddMinutes(-1) });
            // The relogin loads the sleeping creature, so currentCreatureDeck must hold exactly
            // that one card.
            play.Relogin().Run(Play.Step);
            Card creature = Play.Game.currentCreatureDeck.Single();
            // With energy set to 9 and the creature asleep, pausing schedules two notifications in
            // order: energy refilled first, creature recharged second.
            Play.Game.playerStats.currentPvPEnergy = 9;
            EngineHost.SendApplicationPause(true);
            var scheduled = AndroidNotificationManager.instance.scheduled;
            Assert.Equal(new[] { Play.Term("mPushPVPEnergyRefilled"), Play.Term("mPushCreatureRecharge") }, scheduled.Select(n => n.message));
            // The energy notice fires after the configured refill minutes plus one minute. With 10
            // minutes, that is 10 * 60 + 60 = 660 seconds.
            Assert.Equal(Play.Game.pvpEnergyMinutesToRefill * 60 + 60, scheduled[0].seconds);
            // The recharge delay is deck cost times the per-cost minutes, in seconds. For example,
            // cost 3 and 5 minutes give 900, so 900 or 901 passes.
            int recharge = creature.deckCost * Play.Game.creatureDurabilityMinutesToRefill * 60;
            Assert.InRange(scheduled[1].seconds, recharge, recharge + 1);
            // Resuming cancels both notifications and leaves the scheduled list empty.
            EngineHost.SendApplicationPause(false);
            Assert.Empty(scheduled);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void EachEventReachesEveryServiceWithTheAccountsProperties()
    {
        using (var play = new Play().ToHome())
        {
            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            // After settings opens, the last Amplitude event carries the account key, the start
            // date as text and a purchase count of 0. DeltaDNA gets the same name with equal
            // parameters, and the other four services get the event name.
            var amplitude = Amplitude.Events.Last().properties;
            Assert.Equal("enter_settings_screen", Amplitude.Events.Last().name);
            Assert.Equal(play.Account.Key, amplitude["accountID"]);
            Assert.Equal(Play.Game.playerStats.dateStarted.ToString(), amplitude["dateStarted"]);
            Assert.Equal(0, amplitude["lifetimePurchaseNumber"]);
            Assert.Equal("enter_settings_screen", DeltaDNA.DDNA.Events.Last().name);
            Assert.Equal(amplitude, DeltaDNA.DDNA.Events.Last().parameters);
            Assert.Equal("enter_settings_screen", AndroidGoogleAnalytics.instance.sentEvents.Last().action);
            Assert.Equal("enter_settings_screen", FB.AppEvents.Last().name);
            Assert.Contains("PlayerIO.PlayerInsight.TrackEvent enter_settings_screen 1", play.Log);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void EachExceptionLoggedIsReportedAsAnAnalyticsEventWithItsCount()
    {
        using (var play = new Play().ToHome())
        {
            // Two exceptions logged in a row are numbered by a running count in customString4:
            // "Count: 1", then "Count: 2". The second report's customString1 contains its message,
            // and its customString3 reads "Exception".
            Debug.LogException(new InvalidOperationException("first"));
            Debug.LogException(new InvalidOperationException("second"));
            var reports = Amplitude.Events.Where(e => e.name == "exception").Select(e => e.properties).ToList();
            Assert.Equal(new[] { "Count: 1", "Count: 2" }, reports.Select(r => r["customString4"]));
            Assert.Contains("second", (string)reports[1]["customString1"]);
            Assert.Equal("Exception", reports[1]["customString3"]);
            Assert.Contains(DeltaDNA.DDNA.Events, e => e.name == "exception");
        }
    }

    [Fact]
    public void AnAnalyticsServiceSwitchedOffInTheGlobalVariablesGetsNoEvents()
    {
        // With useAnalyticsAmplitude false before the boot, the new account's creation event stays
        // out of Amplitude. DeltaDNA still receives it.
        using (var play = new Play(() => Server.Tables["GlobalVariables"]["0"]["useAnalyticsAmplitude"] = false).ToHome())
        {
            Assert.DoesNotContain(Amplitude.Events, e => e.name == "new_player_account_created");
            Assert.Contains(DeltaDNA.DDNA.Events, e => e.name == "new_player_account_created");
            Assert.Empty(play.Errors);
        }
    }
}
