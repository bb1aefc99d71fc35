// Home, the HUD, settings, profile, help, audio and language, tapped from Home.
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

/// <summary>
/// Each test starts from new Play().ToHome() inside a using block, so its Play is disposed when the
/// block ends. Most tests end by asserting that play.Errors is empty, so any error logged during
/// the run fails the test.
/// </summary>
public class HomeTests
{
    /// <summary>
    /// Both properties call Play.Get on every access and keep no reference of their own between
    /// uses.
    /// </summary>
    static HomeScreenUIManager Home { get { return Play.Get<HomeScreenUIManager>(); } }
    static HUDUIManager Hud { get { return Play.Get<HUDUIManager>(); } }

    [Fact]
    public void EachHomeButtonOpensItsScreenAndItsBackButtonReturnsHomeWithTheHud()
    {
        using (var play = new Play().ToHome())
        {
            // The HUD texts are compared with the server account's values turned to strings, so
            // the HUD must show exactly what the server holds after login.
            Assert.Equal(play.Account.Coins.ToString(), Hud.coinsText.text);
            Assert.Equal(play.Account.Gems.ToString(), Hud.gemText.text);
            Assert.Equal(play.Account.QuestEnergy.ToString(), Hud.questEnergyText.text);
            Assert.Equal(play.Account.Level.ToString(), Hud.playerLevelText.text);
            // PvP energy is checked by counting enabled bar images, not by reading a text: an
            // account with 7 energy must show exactly 7 enabled bars.
            Assert.Equal(play.Account.PvpEnergy, Hud.pvpBars.Count(bar => bar.enabled));
            // The card-pack notification shows the total of all ticket counts, e.g. tickets {2, 0,
            // 1} show "3".
            Assert.Equal(play.Account.Tickets.Sum().ToString(), Home.cardPackTicketNotificationText.text);
            // Each pair is the handler that leaves Home and the handler that returns. Card packs
            // and both HUD buy buttons reach the same store screen, so they share its back
            // handler.
            var screens = new[]
            {
                ("HomeScreenUIManager.PathButtonPressed", "MapUIManager.BackButtonPressed"),
                ("HomeScreenUIManager.RankingButtonPressed", "EventScreenUIManager.EventScreenBackButtonPressed"),
                ("HomeScreenUIManager.CollectionButtonPressed", "CollectionsScreenUIManager.CollectionsScreenBackButtonPressed"),
                ("HomeScreenUIManager.CardPacksButtonPressed", "StoreScreenUIManager.StoreScreenBackButtonPressed"),
                ("HomeScreenUIManager.DeckBuilderButtonPressed", "DeckBuilderUIManager.DeckBuilderBackButtonPressed"),
                ("HUDUIManager.BuyGemsButtonTapped", "StoreScreenUIManager.StoreScreenBackButtonPressed"),
                ("HUDUIManager.BuyCoinsButtonTapped", "StoreScreenUIManager.StoreScreenBackButtonPressed"),
            };
            foreach (var (open, back) in screens)
            {
                play.Tap(open);
                // Two seconds of play let the opened screen take over before Home is checked as
                // hidden.
                play.Run(2);
                // The opening handler's name is the failure message, so a failing pair names its
                // button.
                Assert.False(Play.Shown(Home.homePanel), open);
                play.Tap(back);
                // This waits up to 5 seconds for Home, then fails with the given text.
                play.RunUntil(Play.AtHome, 5, "Home after " + back);
                // Returning must restore both the HUD panel and the avatar panel, not only Home
                // itself.
                Assert.True(Play.Shown(Hud.hudPanel) && Play.Shown(Hud.hudPlayerAvatarPanel), back);
            }
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ThePvpBarsShowTheWholeEnergyWithAlternatingMiddleSprites()
    {
        using (var play = new Play().ToHome())
        {
            // 4.9 energy draws 4 bars, so a partial bar is not shown. From bar 0 the sprites are
            // the right end, then the yellow and orange middles alternating, then the left end on
            // the last enabled bar.
            Play.Game.playerStats.currentPvPEnergy = 4.9f;
            Hud.RefreshPVPEnergy();
            Assert.Equal(4, Hud.pvpBars.Count(bar => bar.enabled));
            Assert.Equal(new[] { Hud.pvpRightBarSprite, Hud.pvpMidYellowBarSprite, Hud.pvpMidOrangeBarSprite, Hud.pvpLeftYellowBarSprite },
                Hud.pvpBars.Take(4).Select(bar => bar.sprite));
            // A single bar uses its own single-bar sprite rather than the right-end one.
            Play.Game.playerStats.currentPvPEnergy = 1;
            Hud.RefreshPVPEnergy();
            Assert.Equal(Hud.pvpRightSingleBarSprite, Hud.pvpBars[0].sprite);
            Assert.Equal(1, Hud.pvpBars.Count(bar => bar.enabled));
            // At zero energy no bar stays enabled.
            Play.Game.playerStats.currentPvPEnergy = 0;
            Hud.RefreshPVPEnergy();
            Assert.DoesNotContain(Hud.pvpBars, bar => bar.enabled);
        }
    }

    [Fact]
    public void TheBackKeyClosesOnePanelAtATimeThenAsksToQuitWhereNoStaysAndYesQuits()
    {
        using (var play = new Play().ToHome())
        {
            var quit = Play.Get<QuitConfirmScreenUIManager>();
            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            play.Tap("HomeScreenUIManager.CreditsButtonPressed");
            // Escape closes only the topmost panel. Credits, opened over settings, closes first
            // and settings stays open.
            play.Tap("key Escape");
            Assert.False(Play.Shown(Home.creditsPanel));
            Assert.True(Play.Shown(Home.settingsPanel));
            play.Tap("key Escape");
            Assert.False(Play.Shown(Home.settingsPanel));
            Assert.False(Play.Shown(quit.quitConfirmPanel));
            // With no panel left open, Escape shows the quit confirmation instead of closing
            // anything.
            play.Tap("key Escape");
            Assert.True(Play.Shown(quit.quitConfirmPanel));
            play.Tap("QuitConfirmScreenUIManager.QuitNoButtonPressed");
            Assert.False(Play.Shown(quit.quitConfirmPanel));
            // Answering No leaves the game running.
            Assert.False(EngineHost.QuitRequested);
            // Quitting with PvP energy to refill schedules its notification first.
            Play.Game.playerStats.currentPvPEnergy = 7;
            play.Tap("key Escape");
            play.Tap("QuitConfirmScreenUIManager.QuitYesButtonPressed");
            Assert.True(EngineHost.QuitRequested);
            // Single requires exactly one scheduled notification, the PvP refill one.
            var scheduled = AndroidNotificationManager.instance.scheduled.Single();
            Assert.Equal(Play.Term("mPushPVPEnergyRefilled"), scheduled.message);
            // The expected delay is three refill periods in seconds plus 60. With a 10-minute
            // refill period that is 3*10*60+60 = 1860 s.
            Assert.Equal(3 * Play.Game.pvpEnergyMinutesToRefill * 60 + 60, scheduled.seconds);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheRateAppPromptShowsOnceFromTheFourthLoginAndItsYesOpensTheStorePage()
    {
        using (var play = new Play().ToHome())
        {
            // After ToHome and one relogin the prompt is still hidden. The second relogin brings
            // LoginCount to 4 and shows it.
            play.Relogin().Run(1);
            Assert.False(Play.Shown(Home.rateMyAppPanel));
            play.Relogin().Run(1);
            Assert.Equal(4, PlayerPrefs.GetInt("LoginCount"));
            Assert.True(Play.Shown(Home.rateMyAppPanel));
            // The prompt replaces Home and the HUD rather than showing over them.
            Assert.False(Play.Shown(Home.homePanel) || Play.Shown(Hud.hudPanel));
            play.Tap("HomeScreenUIManager.RateMyAppYesPressed");
            // Only the store-page prefix is checked, not the app's full address.
            Assert.Contains(play.Log, l => l.StartsWith("Application.OpenURL: https://play.google.com/store/apps/"));
            // Yes returns to Home with the HUD.
            Assert.True(Play.AtHome() && Play.Shown(Hud.hudPanel));
            // Once the prompt has been answered, the next login does not show it again.
            play.Relogin().Run(1);
            Assert.False(Play.Shown(Home.rateMyAppPanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheProfileCyclesTheOwnedCardsSavesTheAvatarOnBackAndANameOfFourToTwentyLetters()
    {
        using (var play = new Play().ToHome())
        {
            var profile = Play.Get<CustomizeProfileScreenUIManager>();
            int leader = play.Account.LeaderCardId;
            play.Tap("HUDUIManager.PlayerProfilePressed");
            Assert.True(Play.Shown(profile.customizeProfilePanel));
            Assert.Same(Play.Game.cardSprites[leader], Hud.playerAvatarImage.sprite);
            // One Next per owned card wraps back to the leader. With 5 owned cards, 5 presses
            // return to the starting sprite, which proves the cycle covers exactly the owned deck.
            int owned = Play.Game.currentCharacterDeck.Length;
            for (int i = 0; i < owned; i++) play.Tap("CustomizeProfileScreenUIManager.NextButtonPressed");
            Assert.Same(Play.Game.cardSprites[leader], profile.playerProfileImage.sprite);
            // One Prev from the leader moves to another owned card. The HUD avatar follows at
            // once, before Back is pressed.
            play.Tap("CustomizeProfileScreenUIManager.PrevButtonPressed");
            Sprite chosen = profile.playerProfileImage.sprite;
            Assert.NotSame(Play.Game.cardSprites[leader], chosen);
            Assert.Same(chosen, Hud.playerAvatarImage.sprite);

            string name = play.Account.Name;
            // "Abc" has 3 characters and the joined string has 21, so both fall just outside the
            // 4-20 range.
            foreach (string refused in new[] { "Abc", "A name of twenty-one" + "!" })
            {
                // Each name is typed into the field first, then the edit-end handler gets the same
                // text, as when a player finishes typing.
                play.Tap("UnityEngine.UI.InputField.set_text \"" + refused + "\"");
                play.Tap("CustomizeProfileScreenUIManager.PlayerNameEditEnd \"" + refused + "\"");
                Assert.Equal("Your name can only have a length of 4-20 characters", Play.Message.messageText.text);
            }
            play.Run(1);
            // After the refusals the account's name on the server is unchanged.
            Assert.Equal(name, play.Account.Name);
            play.Tap("UnityEngine.UI.InputField.set_text \"Moth King\"");
            play.Tap("CustomizeProfileScreenUIManager.PlayerNameEditEnd \"Moth King\"");
            // The valid name and the chosen avatar are only checked after Back, where both must
            // reach the server account and the GameManager.
            play.Tap("CustomizeProfileScreenUIManager.BackButtonPressed");
            play.Run(1);
            Assert.False(Play.Shown(profile.customizeProfilePanel));
            Assert.Equal("Moth King", play.Account.Name);
            Assert.Equal("Moth King", Home.playerNameText.text);
            // The account's new leader card is the one whose sprite was chosen, and playerStats
            // holds the same ID.
            Assert.Same(chosen, Play.Game.cardSprites[play.Account.LeaderCardId]);
            Assert.Equal(play.Account.LeaderCardId, Play.Game.playerStats.leaderCardID);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void FeedbackIsSentWithAnEmailHoldingAnAtAndAnsweredAsSent()
    {
        using (var play = new Play().ToHome())
        {
            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            play.Tap("HomeScreenUIManager.FeedbackButtonPressed");
            // Neither address contains an '@', so both are refused with a message and the feedback
            // panel stays open.
            foreach (string email in new[] { "EMAIL", "someone.example.org" })
            {
                play.Tap("UnityEngine.UI.InputField.set_text " + email);
                play.Tap("HomeScreenUIManager.SendFeedbackButtonPressed");
                Assert.Equal("Please enter a valid email address", Play.Message.messageText.text);
                Assert.True(Play.Shown(Home.feedbackPanel));
            }
            play.Tap("UnityEngine.UI.InputField.set_text someone@example.org");
            // InputField[1] is the second field, the message. The unindexed field holds the email.
            play.Tap("UnityEngine.UI.InputField[1].set_text \"The map is lovely\"");
            play.Tap("HomeScreenUIManager.SendFeedbackButtonPressed");
            // The answer comes from the server, so this waits up to 5 seconds for the thank-you
            // text.
            play.RunUntil(() => Play.Message.messageText.text == "Feedback sent, thank you!", 5, "the answer");
            // The server stores one entry in the form "email: message".
            Assert.Equal(new[] { "someone@example.org: The map is lovely" }, Server.Feedback);
            // A successful send closes both the feedback panel and the settings under it.
            Assert.False(Play.Shown(Home.feedbackPanel) || Play.Shown(Home.settingsPanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AChosenLanguageIsReadByTheTextsThatFollowAndALanguageTheTermsLackIsIgnored()
    {
        using (var play = new Play().ToHome())
        {
            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            play.Tap("HomeScreenUIManager.LanguagesButtonPressed");
            Assert.True(Play.Shown(Home.languagesPanel));
            play.Tap("HomeScreenUIManager.SetLanguage French");
            // Klingon is tapped after French; the assertions below show that French stays current.
            play.Tap("HomeScreenUIManager.SetLanguage Klingon");
            play.Tap("HomeScreenUIManager.LanguagesBackButtonPressed");
            Assert.False(Play.Shown(Home.languagesPanel));
            Assert.Equal("French", I2.Loc.LocalizationManager.CurrentLanguage);
            // Texts opened after the switch read French terms: the EveryPlay option and the FAQ.
            play.Tap("HomeScreenUIManager.ShowEveryPlayPanel");
            Assert.Equal("Enregistrer les duels : oui", Home.everyPlayRecordOptionButtonText.text);
            // The toggle flips "oui" to "non" and stores 0 under useEveryPlay.
            play.Tap("HomeScreenUIManager.EveryPlayRecordDuelSettingButtonPressed");
            Assert.Equal("Enregistrer les duels : non", Home.everyPlayRecordOptionButtonText.text);
            Assert.Equal(0, PlayerPrefs.GetInt("useEveryPlay"));
            play.Tap("HomeScreenUIManager.HelpFAQButtonPressed");
            Assert.StartsWith("Gagnez des quêtes", Play.Get<HelpFAQUIManager>().faqText.text);
            // The next login sends the language's code.
            play.Relogin().Run(1);
            // In the log, the line after the authentication request holds the language code sent,
            // "fr".
            Assert.Equal("fr", play.Log[play.Log.LastIndexOf("Request authentication: deviceID") + 1]);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheMusicSwitchMutesOnlyTheMusicFromTheFirstTapAndTheChoiceIsKeptForTheNextStart()
    {
        using (var play = new Play().ToHome())
        {
            AudioMixer mixer = Play.Get<AudioManager>().audioMixer;
            float volume;
            play.Tap("HomeScreenUIManager.ToggleMusicButtonPressed");
            // The first tap sets masterMusicVolume to -80 while masterVolume is not at -80, so
            // only music is muted.
            Assert.True(mixer.GetFloat("masterMusicVolume", out volume) && volume == -80f);
            Assert.False(mixer.GetFloat("masterVolume", out volume) && volume == -80f);
            Assert.Equal(0, PlayerPrefs.GetInt("music"));
            // A second tap restores 0 and stores 1 under music.
            play.Tap("HomeScreenUIManager.ToggleMusicButtonPressed");
            Assert.True(mixer.GetFloat("masterMusicVolume", out volume) && volume == 0f);
            Assert.Equal(1, PlayerPrefs.GetInt("music"));
        }
        // This Play stores music 0 before starting. The mute is therefore already applied at
        // faction selection, before any Home, and AudioManager's own toggle turns it back on.
        using (var play = new Play(() => PlayerPrefs.SetInt("music", 0)).ToFactionSelection())
        {
            float volume;
            Assert.True(Play.Get<AudioManager>().audioMixer.GetFloat("masterMusicVolume", out volume) && volume == -80f);
            play.Tap("AudioManager.ToggleMusic");
            Assert.Equal(1, PlayerPrefs.GetInt("music"));
        }
    }

    [Fact]
    public void HomeButtonsPlayTheirClickSoundAndEachScreenItsMusic()
    {
        using (var play = new Play().ToHome())
        {
            // Invoking the Button's onClick, rather than tapping the handler by name, runs the
            // listeners wired to the button. These play the click sound at volume 1 and open
            // settings.
            Home.settingsButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Contains("AudioSource sfxSource: play once menuButtonPressed at volume 1", play.Log);
            Assert.True(Play.Shown(Home.settingsPanel));
            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            play.Tap("HomeScreenUIManager.CardPacksButtonPressed");
            play.Tap("StoreScreenUIManager.StoreScreenBackButtonPressed");
            // Coming back from the store must leave the main snapshot, with a 1.3 s transition, as
            // the last mixer snapshot logged.
            Assert.Equal("AudioMixerSnapshot audioSnapshotMain: transition over 1.3 s", play.Log.Last(l => l.StartsWith("AudioMixerSnapshot")));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void HelpShowsAMarkerPerItemWithItsTermTheFaqAndTheFirstRunBubbleAndTriggers()
    {
        using (var play = new Play().ToHome())
        {
            var help = Play.Get<HelpBoxUIManager>();
            var bubble = Play.Get<SpeechBubbleManager>();
            // The first Home: the help bubble and both onboarding triggers.
            Assert.True(Play.Shown(bubble.speechBubblePanel));
            // The first Home shows the help bubble with the mHaveQuestionsHelpButton term.
            Assert.Equal(Play.Term("mHaveQuestionsHelpButton"), bubble.bubbleText.text);
            Assert.True(Play.Shown(Home.journeyTriggerOneNotification) && Play.Shown(Home.deckbuilderTriggerTwoNotification));
            Assert.True(Play.Get<PVPCreatureScreenUIManager>().doStarFirstStepTriggerOne);

            // Help hides the bubble and opens the help box along with Home's help options.
            play.Tap("HomeScreenUIManager.HelpButtonPressed");
            Assert.False(Play.Shown(bubble.speechBubblePanel));
            Assert.True(Play.Shown(help.helpBoxPanel) && Play.Shown(Home.helpOptionsPanel));
            // One HelpBoxItem marker exists per configured item.
            Assert.Equal(Home.helpBoxItems.Length, UnityEngine.Object.FindObjectsOfType<HelpBoxItem>().Length);
            play.Tap("HelpBoxItem[1].HelpBoxButtonPressed");
            Assert.True(Play.Shown(help.helpBoxTextPanel));
            Assert.Equal(Play.Term(Home.helpBoxItems[1].helpBoxTextKey), help.helpBoxText.text);
            // This guards that the key was resolved to a term and not shown as the raw key.
            Assert.NotEqual(Home.helpBoxItems[1].helpBoxTextKey, help.helpBoxText.text);
            // Escape closes both help panels and removes every marker.
            play.Tap("key Escape");
            Assert.False(Play.Shown(help.helpBoxPanel) || Play.Shown(help.helpBoxTextPanel));
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<HelpBoxItem>());

            play.Tap("HomeScreenUIManager.HelpFAQButtonPressed");
            // The FAQ opened from Home reads the mFAQHome term.
            Assert.Equal(Play.Term("mFAQHome"), Play.Get<HelpFAQUIManager>().faqText.text);
            play.Tap("HelpFAQUIManager.HelpFAQBackButtonPressed");
            Assert.False(Play.Shown(Play.Get<HelpFAQUIManager>().helpFAQPanel));

            // Another screen's help boxes, and no second help bubble on the next Home.
            play.Tap("HelpBoxUIManager.StoreScreenHelpBoxButtonPressed");
            // The store help screen has a single marker, so it is tapped without an index and
            // shows the mTipBuyCards tip.
            play.Tap("HelpBoxItem.HelpBoxButtonPressed");
            Assert.Equal(Play.Term("mTipBuyCards"), help.helpBoxText.text);
            play.Tap("HelpBoxUIManager.HelpBoxScreenBackButtonPressed");
            play.Tap("HomeScreenUIManager.CollectionButtonPressed");
            play.Tap("CollectionsScreenUIManager.CollectionsScreenBackButtonPressed");
            // After a round trip through the collection back to Home, the help bubble does not
            // appear a second time.
            play.RunUntil(Play.AtHome, 5, "Home");
            Assert.False(Play.Shown(bubble.speechBubblePanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void EachDebugButtonShowsItsServerResult()
    {
        using (var play = new Play().ToHome())
        {
            // The account is kept so that the values checked after the debug taps come from the
            // server.
            Account account = play.Account;
            play.Tap("HomeScreenUIManager.SettingsButtonPressed");
            play.Tap("HomeScreenUIManager.DebugButtonPressed");
            Assert.True(Play.Shown(Home.debugPanel));
            int coins = account.Coins, gems = account.Gems;
            play.Tap("HomeScreenUIManager.DebugGive50KCoinsButtonPressed");
            play.Tap("HomeScreenUIManager.DebugGive20GemsButtonPressed");
            play.Tap("HomeScreenUIManager.DebugRefillEnergyButtonPressed");
            play.Tap("HomeScreenUIManager.DebugGiveAllCardsButtonPressed");
            play.Tap("HomeScreenUIManager.DebugGive5CreatureKeys");
            play.Tap("HomeScreenUIManager.DebugCreateFakeScores");
            play.Tap("HomeScreenUIManager.DebugCreateTestAccounts");
            // One second lets every server answer arrive before the HUD is checked.
            play.Run(1);
            Assert.Equal((coins + 50000).ToString(), Hud.coinsText.text);
            Assert.Equal((gems + 100).ToString(), Hud.gemText.text);
            Assert.Equal(account.MaxQuestEnergy.ToString(), Hud.questEnergyText.text);
            // After "give all cards", the deck holds every row of the server's Cards table.
            Assert.Equal(Server.Tables["Cards"].Count, Play.Game.currentCharacterDeck.Length);
            Assert.Equal(5, Play.Game.playerStats.creaturePieces.Count);
            Assert.Contains("fake scores added", play.Log);
            // The test accounts bring the server to 4 accounts, the player's included.
            Assert.Equal(4, Server.Accounts.Count);
            Assert.False(Play.Shown(Home.debugPanel));
            // Reset returns to faction selection, with the account's faction set to -1 and
            // settings closed.
            play.Tap("HomeScreenUIManager.DebugResetAccount");
            play.RunUntil(() => Play.Shown(Play.Get<FactionSelectionScreenUIManager>().factionSelectionPanel), 5, "the faction selection");
            Assert.Equal(-1, account.Faction);
            Assert.False(Play.Shown(Home.settingsPanel));
            Assert.Empty(play.Errors);
        }
    }
}
