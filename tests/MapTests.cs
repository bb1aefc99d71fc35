// The journey map, quest battles and energy jobs: entering a quest, a quest battle replayed to
// its rewards and the next quest, an energy refill bought with gems; the map's checks and the replay's rules.
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Row = System.Collections.Generic.Dictionary<string, object>;

/// <summary>
/// Drives a fresh install to the journey map and checks quest flows end to end: entering a quest,
/// winning and losing its battle, buying an energy refill with gems, the map's refusals, and the
/// replay's candy count and stack health. Each test builds a Play through ToMap, which can first
/// change server table rows. It then taps the game's handlers and runs frames until a screen state
/// holds. Each test checks both the server's Account and the game's UI. The static helpers read
/// server rows and live scene objects again on every call, so they see whichever Play is running.
/// </summary>
public class MapTests
{
    /// <summary>
    /// Quest rows are keyed by the id as a string, and a test's boot action can set fields on them
    /// before the game starts.
    /// </summary>
    static Row Quest(int id) { return Server.Tables["Quests"][id.ToString()]; }
    /// <summary>
    /// Reads the row under key "0", where tests set values such as the stack card chance or the
    /// starting gems.
    /// </summary>
    static Row Vars { get { return Server.Tables["GlobalVariables"]["0"]; } }
    static BattleUIManager BattleUI { get { return Play.Get<BattleUIManager>(); } }

    /// <summary>
    /// Runs a first start to Home and taps the path button; the optional action runs before boot,
    /// so its table changes are in place when the game starts.
    /// </summary>
    static Play ToMap(Action data = null)
    {
        Play play = new Play(data).ToHome();
        play.Tap("HomeScreenUIManager.PathButtonPressed");
        return play;
    }

    // Picks the current quest on the journey (the locator on its path) and waits for the battle screen.
    static void EnterQuest(Play play, int quest)
    {
        play.Tap("JourneyLocatorController.OnPress");
        // Waits for three things: the battle UI is ready, the battle manager holds the expected
        // quest, and the cards have stopped appearing. Later taps and grid reads then see the
        // settled battle.
        play.RunUntil(() => BattleUI.GetUIState() == BattleUIManager.BattleUIState.ReadyToBattle && Play.Get<BattleManager>().myCurrentQuest.QuestID == quest
            && !Play.Get<Battle3DUIManager>().CardsAppearing, what: "the battle screen of quest " + quest);
    }

    /// <summary>
    /// Both checks are needed, and the lost-battle test loops on this until the battle panel is
    /// gone and the journey panel is shown again.
    /// </summary>
    static bool OnTheMap() { return Play.Shown(Play.Get<PVPCreatureScreenUIManager>().journeyPanel) && !Play.Shown(BattleUI.battlePanel); }

    /// <summary>
    /// Single throws when no dot, or more than one dot, carries the quest number, which fails the
    /// test at once.
    /// </summary>
    static JourneyMapDot Dot(int quest) { return UnityEngine.Object.FindObjectsOfType<JourneyMapDot>().Single(d => d.GetQuestNumber() == quest); }

    static BattleFormationCardItem[] Cards(BattleFormationCardItem[,] grid)
    {
        // Flattens the 2D grid and drops empty cells and cards that are no longer Alive, so the
        // result counts only living cards.
        return grid.Cast<BattleFormationCardItem>().Where(c => c != null && c.myBattleState == CardBattleStateType.Alive).ToArray();
    }

    // The server's energy drops to 0 and a minute later its timed refill brings one point, on the map.
    static void EnergyRunsOutOnTheMap(Play play)
    {
        // Sets the energy on the server only; the game sees it through the refill a minute later,
        // which makes it 1.
        play.Account.QuestEnergy = 0;
        Server.Advance(TimeSpan.FromMinutes(1));
        play.RunUntil(() => Play.Game.playerStats.currentQuestEnergy == 1, what: "the timed refill");
    }

    [Fact]
    public void ThePathShowsTheJourneyAtTheCurrentQuestAndPickingItOpensItsBattle()
    {
        using (Play play = ToMap())
        {
            var journey = Play.Get<PVPCreatureScreenUIManager>();
            Assert.True(Play.Shown(journey.journeyPanel));
            Assert.Equal(0, journey.selectedCreatureId);
            // The current quest's dot is fully opaque, while the dot of quest 2, not yet reached,
            // is drawn translucent.
            Assert.Equal(1f, Dot(0).myDotImage.color.a);
            Assert.True(Dot(2).myDotImage.color.a < 1f);
            EnterQuest(play, 0);
            Assert.True(Play.Shown(BattleUI.battlePanel) && !Play.Shown(journey.journeyPanel));
            var battle = Play.Get<BattleManager>();
            // The expected opponent cards are the MetaPVE slots of formation 0 with a card type of
            // 0 or more; both sides are sorted, so grid order does not matter.
            int[] questCards = Server.Tables["MetaPVE"].Values.Where(s => (long)s["formationid"] == 0 && (long)s["cardtype"] >= 0).Select(s => (int)(long)s["cardid"]).ToArray();
            Assert.Equal(questCards.OrderBy(id => id), Cards(battle.opponentBattleGrid).Select(c => c.myCard.cardID).OrderBy(id => id));
            // The player's grid holds one living card for each nonempty formation slot on the
            // server's account.
            Assert.Equal(play.Account.Formation.Count(slot => slot.Count > 0), Cards(battle.playerBattleGrid).Length);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AWonQuestBattleShowsItsRewardsAndLevelUpAndUnlocksTheNextQuest()
    {
        // A chance of 100 makes each kill drop the quest's stack card, so the soul count below is
        // exact.
        using (Play play = ToMap(() => Vars["questRewardStackCardChance"] = 100L))
        {
            Account account = play.Account;
            // The account starts one point below level 0's xptonextlevel, so any XP from the win
            // reaches level 2.
            account.Xp = Convert.ToInt32(Server.Tables["PlayerLevelStats"]["0"]["xptonextlevel"]) - 1;
            int stackCard = Convert.ToInt32(Quest(0)["stackcard"]), souls = account.Stacks.Where(s => s.Id == stackCard).Sum(s => s.Quantity);
            int brass = account.Tickets[0];
            EnterQuest(play, 0);
            play.Tap("BattleUIManager.ConfirmPressed");
            var rewards = Play.Get<RewardScreenUIManager>();
            var levelUp = Play.Get<LevelUpUIManager>();
            bool rewardShown = false, levelUpShown = false;
            // The loop ends only when the server has moved the account to quest 1 and the next
            // battle screen is ready.
            Func<bool> nextQuestReady = () => account.Quest == 1 && BattleUI.GetUIState() == BattleUIManager.BattleUIState.ReadyToBattle;
            Func<bool> roundEnd = () =>
            {
                // The rewards panel can close again before a stopping state comes, so it is
                // latched on every poll rather than checked afterwards.
                rewardShown |= Play.Shown(rewards.rewardsPanel);
                return Play.Shown(levelUp.levelUpLayer) || BattleUI.GetUIState() == BattleUIManager.BattleUIState.BattlePaused || nextQuestReady();
            };
            // Each pass runs to the next stop: a level up layer is dismissed, a paused battle is
            // resumed with Confirm, and a ready next quest ends the loop.
            while (!nextQuestReady())
            {
                play.RunUntil(roundEnd, 200, "the round's end");
                if (Play.Shown(levelUp.levelUpLayer))
                {
                    levelUpShown = true;
                    Assert.Equal("2", levelUp.levelText.text);
                    play.Tap("LevelUpUIManager.ContinueButtonClicked");
                }
                else if (BattleUI.GetUIState() == BattleUIManager.BattleUIState.BattlePaused) play.Tap("BattleUIManager.ConfirmPressed");
            }
            // Each of the quest's three cards killed gave its soul card; the win gave a brass ticket.
            Assert.True(rewardShown && levelUpShown);
            Assert.Equal(souls + 3, account.Stacks.Where(s => s.Id == stackCard).Sum(s => s.Quantity));
            Assert.Equal(brass + 1, account.Tickets[0]);
            Assert.Equal(1, Play.Get<BattleManager>().myCurrentQuest.QuestID);
            Assert.Equal(1, Play.Game.playerStats.currentQuest);
            play.Run(10);
            play.Tap("BattleUIManager.BattleBackButtonPressed");
            Assert.True(OnTheMap());
            var hud = Play.Get<HUDUIManager>();
            // After the rewards, the HUD must match the server's coins and energy and show level
            // 2.
            Assert.Equal(account.Coins.ToString(), hud.coinsText.text);
            Assert.Equal(account.QuestEnergy.ToString(), hud.questEnergyText.text);
            Assert.Equal("2", hud.playerLevelText.text);
            // The dot of quest 1 is now fully opaque, the same as the current quest's dot before
            // the battle.
            Assert.Equal(1f, Dot(1).myDotImage.color.a);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ShortEnergyOpensTheRefillWhichGemsBuyAndTheQuestOpensAgain()
    {
        // With quest 0 costing 15, the single point of energy from the refill is too little.
        using (Play play = ToMap(() => Quest(0)["energy"] = 15L))
        {
            EnergyRunsOutOnTheMap(play);
            play.Tap("JourneyLocatorController.OnPress");
            var refill = Play.Get<EnergyRefillUIManager>();
            Assert.True(Play.Shown(refill.energyRefillPanel));
            play.Run(1);
            Assert.Equal("13", refill.timeCounterMinutesText.text);
            // Buying spends every starting gem and fills energy to the account's maximum, and the
            // HUD must show both values.
            play.Tap("EnergyRefillUIManager.SpendRubiesButtonPressed");
            play.RunUntil(() => !Play.Shown(refill.energyRefillPanel), what: "the purchase");
            Assert.True(OnTheMap());
            Assert.Equal(0, play.Account.Gems);
            Assert.Equal(play.Account.MaxQuestEnergy, play.Account.QuestEnergy);
            Assert.Equal("0", Play.Get<HUDUIManager>().gemText.text);
            Assert.Equal(play.Account.QuestEnergy.ToString(), Play.Get<HUDUIManager>().questEnergyText.text);
            EnterQuest(play, 0);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ALockedQuestAnEmptyFormationAndTooFewGemsAreRefusedWithTheirMessages()
    {
        // Fifty gems are too few for the refill, and a cost of 15 keeps the quest out of reach
        // once energy is 1.
        using (Play play = ToMap(() => { Quest(0)["energy"] = 15L; Vars["startingGems"] = 50L; }))
        {
            var message = Play.Message;
            // Quest 2 lies beyond the current quest 0, so its dot only shows the unavailable
            // message.
            play.TapEntry<JourneyMapDot>(d => d.GetQuestNumber() == 2, "MapDotPressed");
            Assert.Equal("This quest is not available yet.", message.messageText.text);
            PlayerFormationCard[] formation = Play.Game.playerFormationCards;
            // A formation of empty slots is saved so the locator refuses the quest. The original
            // is then put back so the energy check can be reached.
            Play.Game.SavePlayerFormation(formation.Select(c => new PlayerFormationCard { cardType = CardType.None }).ToArray());
            play.Tap("JourneyLocatorController.OnPress");
            Assert.Equal("Your formation is not ready. Set it up in the deck builder.", message.messageText.text);
            Play.Game.SavePlayerFormation(formation);
            EnergyRunsOutOnTheMap(play);
            play.Tap("JourneyLocatorController.OnPress");
            play.Tap("EnergyRefillUIManager.SpendRubiesButtonPressed");
            var popup = Play.Get<NotEnoughCurrencyPopupManager>();
            Assert.True(Play.Shown(popup.notEnoughCurrencyPopupPanel));
            // The gems are untouched, and no quest details were ever requested from the server
            // during the refusals.
            Assert.Equal(50, play.Account.Gems);
            Assert.DoesNotContain("[GameServer] RequestQuestDetails", play.Log);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ALostQuestBattleReturnsToTheMapWithTheQuestStillToBeat()
    {
        // Before boot, every slot of quest formation 0 gets the same card, type and level, and the
        // test expects the player to lose to it.
        Action strongQuest = () =>
        {
            foreach (Row slot in Server.Tables["MetaPVE"].Values.Where(s => (long)s["formationid"] == 0))
            {
                slot["cardtype"] = 1L;
                slot["cardid"] = 2L;
                slot["cardlevel"] = 5L;
            }
        };
        using (Play play = ToMap(strongQuest))
        {
            EnterQuest(play, 0);
            play.Tap("BattleUIManager.ConfirmPressed");
            // Resumes each paused round until the map is back; a loss ends on the map instead of
            // on a next quest.
            while (!OnTheMap())
            {
                play.RunUntil(() => OnTheMap() || BattleUI.GetUIState() == BattleUIManager.BattleUIState.BattlePaused, 200, "the round's end");
                if (!OnTheMap()) play.Tap("BattleUIManager.ConfirmPressed");
            }
            // Neither the server nor the game moved past quest 0.
            Assert.Equal(0, play.Account.Quest);
            Assert.Equal(0, Play.Game.playerStats.currentQuest);
            Assert.Empty(play.Errors);
        }
    }

    // The replay at the start's 60 frames a second: a kill's candy counts up on the HUD to the total the
    // server gave; a hit that leaves a stack at a whole number of cards shows that number.
    [Fact]
    public void TheReplayCountsKillCandyUpAtSixtyFramesAndShowsAStacksCardsByItsHealth()
    {
        using (Play play = ToMap())
        {
            EnterQuest(play, 0);
            // Takes the first living stack card in the opponent grid; First throws if quest 0 has
            // none.
            var stack = Cards(Play.Get<BattleManager>().opponentBattleGrid).First(c => c.myCard.cardType == CardType.StackCard);
            int per = Play.Game.stackCardHealthPerCard, cards = stack.CurrentStackCardQuantity;
            // Leaves exactly per*(cards-1) health; for example, with 10 health per card, 3 cards
            // and 30 health, 10 damage leaves 20 and shows 2 cards.
            stack.ReceiveDamage(stack.CurrentHealth - per * (cards - 1));
            Assert.Equal(cards - 1, stack.CurrentStackCardQuantity);
            stack.ReceiveDamage(stack.CurrentHealth);
            Assert.Equal(0, stack.CurrentStackCardQuantity);
            // Keeps the candy text from before the replay so the count up can be seen to change
            // it.
            string candy = Play.Get<HUDUIManager>().coinsText.text;
            play.Tap("BattleUIManager.ConfirmPressed");
            Func<bool> counted = () => BattleUI.GetUIState() == BattleUIManager.BattleUIState.BattlePaused
                && Play.Get<HUDUIManager>().coinsText.text == Play.Game.playerStats.currentCoins.ToString();
            // Steps in sixtieths of a second instead of Play.Step, for up to 120 simulated
            // seconds. It stops once the battle pauses with the HUD's coins equal to the game's
            // total.
            for (float t = 0; t < 120 && !counted(); t += 1 / 60f) EngineHost.RunFrame(1 / 60f);
            Assert.NotEqual(candy, Play.Get<HUDUIManager>().coinsText.text);
            Assert.True(counted());
            Assert.Empty(play.Errors);
        }
    }
}
