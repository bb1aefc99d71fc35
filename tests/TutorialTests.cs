// The tutorial in scene 2: its C# steps tapped in the order of the checkpoints SaveTutorialProgress records,
// as the absent PlayMaker graphs would call them; a checkpoint resumed after a restart; the rules the steps rest on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    static TutorialManager Tutorial { get { return Play.Get<TutorialManager>(); } }
    static CutsceneManager Cutscenes { get { return Play.Get<CutsceneManager>(); } }

    static readonly string[] CheckpointKeys = { "tutorialProgress", "tutorialLevel", "tutorialXP", "tutorialEnergy", "tutorialCoins",
        "tutorialLeaderCardID", "tutorialCurrentQuest", "tutorialSecondFaction" };

    // The faction choice (on a restart with a checkpoint the game goes to the tutorial by itself), then the tutorial
    // scene set up and started from the beginning or the saved checkpoint.
    static Play ToTutorial(Play play, bool firstRun = true)
    {
        if (firstRun)
        {
            play.ToFactionSelection();
            play.Tap("FactionSelectionScreenUIManager.FactionButtonPressed 1");
        }
        play.RunUntil(() => Application.loadedLevel == (int)GameScenes.Tutorial && Tutorial != null, what: "the tutorial scene");
        play.Tap("TutorialManager.SetupPlayerStatsForTutorial");
        play.Tap("TutorialManager.LoadTutorialProgress");
        return play;
    }

    static void Taps(Play play, params string[] taps)
    {
        foreach (string tap in taps) play.Tap(tap);
    }

    static int Sent(string fsmEvent) { return PlayMakerFSM.SentEvents.Count(e => e == fsmEvent); }

    // A dialogue line read to its end (a tap while its text plays only finishes the text), then the tap on.
    static void Dialogue(Play play)
    {
        play.Run(1.1f);
        play.Tap("CutsceneManager.CutsceneBlockerPressed");
    }

    // One round of a scripted battle, replayed to its pause; the last one ends the quest's battle.
    static void Round(Play play, string tap)
    {
        int pauses = Sent("PauseTutorialBattle");
        play.Tap(tap);
        play.RunUntil(() => Sent("PauseTutorialBattle") > pauses, what: "the round replayed");
    }

    // A quest's battle, round after round until every area card is killed, and the fake "area complete".
    static void Quest(Play play, int quest, int rounds)
    {
        Taps(play, "TutorialManager.SetupTutorialBattle " + quest);
        Round(play, "TutorialManager.StartTutorialBattle " + quest);
        for (int i = 1; i < rounds; i++)
        {
            play.Tap("TutorialManager.CheckTutorialBattleOver");
            Assert.Equal("ContinueTutorialBattle", PlayMakerFSM.SentEvents.Last());
            Round(play, "BattleUIManager.PauseBattle false");
        }
        play.Tap("TutorialManager.CheckTutorialBattleOver");
        Assert.Equal("EndTutorialBattle", PlayMakerFSM.SentEvents.Last());
        Taps(play, "TutorialManager.DisplayFakeAreaCompleteWindow", "TutorialManager.HideFakeAreaCompleteWindow");
    }


    [Fact]
    public void TheTutorialRunsFromTheFactionChoiceThroughItsCheckpointsToHomeWithANewAccount()
    {
        using (var play = ToTutorial(new Play()))
        {
            // The leader chosen with the faction waits in deck slot 3 for the shop; until then the player leads with card 29.
            int leader = Play.Game.currentCharacterDeck[3].cardID;
            Assert.Contains(leader, new[] { Play.Game.leaderCardIDs[1, 0], Play.Game.leaderCardIDs[1, 1] });
            Assert.Equal("TutorialStartFromBeginning", PlayMakerFSM.SentEvents.Last());
            // 0: the intro, the name, the card received.
            Taps(play, "TutorialManager.SetHUDImage", "CutsceneManager.PlayCutscene FTUE_Introduction");
            for (int i = 0; i < 5; i++) Dialogue(play);
            Assert.True(Play.Shown(Play.Get<EnterNameUIManager>().enterNamePanel));
            Taps(play, "EnterNameUIManager.PopulateFieldWithGeneratedName", "EnterNameUIManager.ConfirmButtonSelected");
            string name = Play.Game.playerStats.playerName;
            Assert.Contains(" ", name);
            Dialogue(play);
            Assert.True(Play.Shown(Cutscenes.characterLeadercardReceivedPanel));
            Assert.Equal(Play.Game.masterCharacterDeckByCardID[29].cardName, Cutscenes.characterLeadercardNameText.text);
            Dialogue(play);
            Assert.Equal("IntroCutsceneCompleted", PlayMakerFSM.SentEvents.Last());
            Taps(play, "CutsceneManager.ShowCutsceneUI false", "TutorialManager.ShowWhiteFlashBackground");
            play.Run(3.2f);
            Assert.False(Play.Shown(Tutorial.fullScreenWhiteBG.gameObject));
            // 0-3: the first quests, the first card into the formation.
            Quest(play, 0, 2);
            play.Tap("TutorialManager.SaveTutorialProgress 1");
            Quest(play, 1, 1);
            play.Tap("TutorialManager.SaveTutorialProgress 2");
            Quest(play, 2, 2);
            Taps(play, "TutorialManager.TutorialAddCardToFormation", "TutorialManager.SaveTutorialProgress 3");
            // 3: the enhance lesson halfway through quest 3, then the level-up.
            Taps(play, "TutorialManager.SetupTutorialBattle 3");
            Round(play, "TutorialManager.StartTutorialBattle 3");
            Taps(play, "TutorialManager.TutorialOpenEnhanceScreen", "TutorialManager.TutorialForceMaxLevelEnhance", "TutorialManager.MaxLevelFlink",
                "TutorialManager.DeductCoinsFromEnhance", "TutorialManager.TutorialEnhanceButtonClicked");
            play.Run(3);
            Taps(play, "TutorialManager.CloseEnhanceResultScreen");
            Assert.Equal(30, Play.Game.currentCharacterDeck[0].level);
            Assert.Equal((5000 - Play.Game.ComputeEnhanceCost(1, 30)).ToString(), Tutorial.softCurrencyText.text);
            Round(play, "BattleUIManager.PauseBattle false");
            Taps(play, "TutorialManager.CheckTutorialBattleOver", "TutorialManager.DisplayFakeAreaCompleteWindow", "TutorialManager.HideFakeAreaCompleteWindow",
                "TutorialManager.TutorialPlayerLevelUp", "TutorialManager.TutorialAddCardToFormation2", "TutorialManager.SaveTutorialProgress 4");
            Assert.Equal(2, Play.Game.playerStats.currentLevel);
            // 4: the shop: the candy pack refused, the gold pack draws the chosen leader.
            Taps(play, "TutorialManager.GoToMapViewFromBattle", "TutorialManager.TutorialShopButtonClicked", "TutorialManager.TutorialDisplayShopScreen",
                "TutorialManager.GivePlayerFreeFish", "ShopCardItemEntry[1].OnClick");
            Assert.Equal("DisplayPuppetBlocker", PlayMakerFSM.SentEvents.Last());
            Assert.Equal(29, Play.Game.playerStats.leaderCardID);
            Taps(play, "ShopCardItemEntry[0].OnClick", "TutorialManager.DeductFishFromIrene", "TutorialManager.TutorialShopBackButtonPressed",
                "TutorialManager.TutorialAddCardToFormation3");
            Assert.Equal(leader, Play.Game.playerStats.leaderCardID);
            // 4-5: quest 4 stopped by the keymaker.
            Taps(play, "TutorialManager.SetupTutorialBattle 4");
            Round(play, "TutorialManager.StartTutorialBattle 4");
            Taps(play, "TutorialManager.ShowEndBattleEvent", "TutorialManager.FadeInKeymaker", "TutorialManager.SaveTutorialProgress 5");
            // 5: the fake PvP battle, won with its fixed score, and the creature unlocked.
            Taps(play, "TutorialManager.GoToMapViewFromBattle", "TutorialManager.InitFakePVPBattle");
            play.Run(0.5f);
            play.Tap("TutorialManager.ZoomIntoPVPComplete");
            play.RunUntil(() => Sent("TutorialBattleOver") > 0, what: "the fake PvP battle");
            Assert.Equal("428", Play.Get<BattleUIManager>().pointsTotal.text);
            Taps(play, "TutorialManager.EndFakePVPBattle", "TutorialManager.DisplayCreatureUnlockScreen", "TutorialManager.CloseCreatureUnlockScreen",
                "TutorialManager.SaveTutorialProgress 6");
            // 6: the collections and the second faction.
            Taps(play, "TutorialManager.DisplayCollectionsScreen", "TutorialManager.CollectionMiserySelected", "TutorialManager.CollectionDisplayNewCard1",
                "TutorialManager.LoadRealCollectionsScreen", "TutorialManager.FinishCollectionsTutorial", "TutorialManager.SaveTutorialProgress 7");
            Assert.Equal(Play.Game.currentCharacterDeck[4].cardName, Tutorial.collectionCardNameText.text);
            // 7: the fake deck builder.
            Taps(play, "TutorialManager.DisplayDeckBuilderScreen", "TutorialManager.LoadFakeDeckBuilderScreen", "TutorialManager.SetDeckBuilderTutorialMode",
                "TutorialManager.DeckBuilderSelectFirstCardStep true", "TutorialManager.DeckBuilderPlaceFirstCardStep true", "TutorialManager.ShowShortRangeCards",
                "TutorialManager.DeckBuilderSelectSecondCardStep true", "TutorialManager.DeckBuilderPlaceSecondCardStep true",
                "TutorialManager.AddCardToFormation4", "TutorialManager.DeckBuilderHideGuideVisuals", "TutorialManager.SaveTutorialProgress 8");
            Assert.Equal(8, PlayerPrefs.GetInt("tutorialProgress"));
            Assert.Equal(name, PlayerPrefs.GetString("tutorialPlayerName"));
            Assert.Equal(leader, PlayerPrefs.GetInt("tutorialLeaderCardID"));
            Assert.Equal((int)FactionType.Misery, PlayerPrefs.GetInt("tutorialSecondFaction"));
            // 8: the profile, and the account.
            Taps(play, "CustomizeProfileScreenUIManager.TutorialShowCustomizeProfileScreen", "CustomizeProfileScreenUIManager.TutorialEnterButtonPressed");
            play.RunUntil(Play.AtHome, what: "Home");
            Assert.Equal(name, play.Account.Name);
            Assert.Equal((int)FactionType.Misery, play.Account.Faction);
            Assert.Equal(name, Play.Get<HomeScreenUIManager>().playerNameText.text);
            // The enhance lesson (checkpoint 3) comes before the second faction's cards fill deck slots 4-6 (checkpoint 6):
            // the upgrade screen's own guard logs each empty slot when it opens and when it shows the result, and nothing else is an error.
            Assert.Equal(new[] { 4, 5, 6, 4, 5, 6 }.Select(i => "A null card has been found at Character Deck Index " + i + ". Skipping..."),
                play.Errors.Select(e => e.Split('\n')[0]));
        }
    }

    [Fact]
    public void ACheckpointIsResumedAfterARestartWithTheProgressItSaved()
    {
        var saved = new Dictionary<string, int>();
        string name;
        using (var play = ToTutorial(new Play()))
        {
            Taps(play, "TutorialManager.SetHUDImage", "EnterNameUIManager.PopulateFieldWithGeneratedName", "EnterNameUIManager.ConfirmButtonSelected",
                "TutorialManager.DeductCoinsFromEnhance", "TutorialManager.SaveTutorialProgress 4");
            name = Play.Game.playerStats.playerName;
            foreach (string key in CheckpointKeys) saved[key] = PlayerPrefs.GetInt(key);
        }
        // A restart keeps the PlayerPrefs: the game goes back to the tutorial scene, which resumes at the shop.
        using (var play = ToTutorial(new Play(() =>
        {
            foreach (var key in saved) PlayerPrefs.SetInt(key.Key, key.Value);
            PlayerPrefs.SetString("tutorialPlayerName", name);
        }), firstRun: false))
        {
            Assert.Contains("TutorialStartShop", PlayMakerFSM.SentEvents);
            Assert.DoesNotContain("TutorialStartFromBeginning", PlayMakerFSM.SentEvents);
            Assert.Equal(name, Play.Game.playerStats.playerName);
            Assert.Equal((5000 - Play.Game.ComputeEnhanceCost(1, 30)).ToString(), Tutorial.softCurrencyText.text);
            // The formation entries the checkpoints before the shop added: deck slot 0 in slot 3, deck slot 1 in slot 1.
            Assert.Equal(new[] { 0, 1 }, new[] { Play.Game.playerFormationCards[3].cardIndex, Play.Game.playerFormationCards[1].cardIndex });
            Assert.Equal(CardType.Character, Play.Game.playerFormationCards[1].cardType);
            // A checkpoint the tutorial does not have starts it again.
            PlayerPrefs.SetInt("tutorialProgress", 9);
            play.Tap("TutorialManager.LoadTutorialProgress");
            Assert.Equal("TutorialStartFromBeginning", PlayMakerFSM.SentEvents.Last());
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheEnteredNameMustHaveFourToTwentyCharacters()
    {
        using (var play = ToTutorial(new Play()))
        {
            var enterName = Play.Get<EnterNameUIManager>();
            var message = Play.Message;
            play.Tap("CutsceneManager.ShowEnterNameUI true");
            foreach (string refused in new[] { "Abc", new string('x', 21) })
            {
                enterName.nameInputField.text = refused;
                play.Tap("EnterNameUIManager.ConfirmButtonSelected");
                Assert.True(Play.Shown(message.messagePanel));
                Assert.Equal(Play.Term("mNameChars"), message.messageText.text);
                Assert.True(Play.Shown(enterName.enterNamePanel));
                Assert.DoesNotContain("NameEntered", PlayMakerFSM.SentEvents);
            }
            foreach (string taken in new[] { "Abcd", new string('x', 20) })
            {
                play.Tap("CutsceneManager.ShowEnterNameUI true");
                enterName.nameInputField.text = taken;
                play.Tap("EnterNameUIManager.ConfirmButtonSelected");
                Assert.Equal(taken, Play.Game.playerStats.playerName);
                Assert.False(Play.Shown(enterName.enterNamePanel));
                Assert.Equal("NameEntered", PlayMakerFSM.SentEvents.Last());
            }
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheTutorialsCardsKeepTheirLevels()
    {
        using (var play = ToTutorial(new Play()))
        {
            // The quest's formation has its card 4 at level 2, where the master card is level 1.
            play.Tap("TutorialManager.SetupTutorialBattle 2");
            Assert.Equal(2, Play.Game.opponentFormation[new GridPosition(0, 1)].level);
            // Level 30 from the enhance lesson goes to the deck's card, not the master card every later copy is made from.
            play.Tap("TutorialManager.MaxLevelFlink");
            Assert.Equal(30, Play.Game.currentCharacterDeck[0].level);
            Assert.Equal(1, Play.Game.masterCharacterDeckByCardID[Play.Game.currentCharacterDeck[0].cardID].level);
            Assert.Empty(play.Errors);
        }
    }
}
