// Deck building, creature wake, the guided deck builder and its rewards: the formation edited
// and saved, the rules that refuse a card, a sleeping creature woken, a lesson finished with its reward.
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests that drive the game through the Play harness, as a player would, and check both the UI and
/// the server's Account. Taps name a live object's method as a string, for example
/// "DeckBuilderUIManager.RemoveCardYesButtonPressed". RunUntil advances frames until a condition
/// holds, so asserts on server results come only after it returns. Any change made to play.Account
/// or Server.Tables before a Relogin is what the game then reads at login, so each such setup
/// precedes its Relogin. The Deck and Guide properties and the small tap helpers are shared by
/// every test, and each test ends by asserting that play.Errors is empty.
/// </summary>
public class DeckTests
{
    /// <summary>
    /// Evaluated on every read rather than stored, so each use calls Play.Get again and never holds
    /// an instance from before a Relogin.
    /// </summary>
    static DeckBuilderUIManager Deck { get { return Play.Get<DeckBuilderUIManager>(); } }
    static GuidedDeckBuilderUIManager Guide { get { return Play.Get<GuidedDeckBuilderUIManager>(); } }

    // Taps a method of the live deck list entry holding the first card that matches.
    static void TapCard(Play play, Func<Card, bool> which, string method = "OnClick")
    {
        // The predicate receives each entry's card, and only the first entry that matches is
        // tapped. To pick one copy among several, the callers add IsPlaceable to the test.
        play.TapEntry<DeckBuilderDeckCardItem>(item => which(item.myCard), method);
    }

    /// <summary>
    /// The slot is addressed by its index among live DeckBuilderFormationSlotItem objects. The
    /// guided tests pass 15 plus the slot, and the asserts that follow read the lesson's slot, so
    /// 22 reaches Guide.formationSlots[7].
    /// </summary>
    static void TapSlot(Play play, int slot, string method = "OnClick") { play.Tap("DeckBuilderFormationSlotItem[" + slot + "]." + method); }

    /// <summary>
    /// The card shown in the real deck builder's slot, not the account's copy; Account.SlotCard
    /// gives the server side.
    /// </summary>
    static Card Slot(int slot) { return Deck.formationSlots[slot].myDeckCard; }

    /// <summary>
    /// Durability 0 with Sleep at the server's current time makes the creature start sleeping now.
    /// Its wake cost and the 30-minute recharge in these tests are counted from this moment.
    /// </summary>
    static DeckCard Asleep(int id, int level) { return new DeckCard { Id = id, Level = level, Durability = 0, Sleep = Server.Now }; }

    // A level 2 creature put to sleep now, at the next login the deck builder's creature tab: its list entry.
    static DeckBuilderDeckCardItem SleepingCreature(Play play)
    {
        // Added on the server side, so it is only visible to the game after the Relogin on the
        // next line.
        play.Account.Creatures.Add(Asleep(0, 2));
        play.Relogin().ToDeckBuilder();
        play.Tap("DeckBuilderUIManager.CreaturesTabPressed");
        // Single throws unless exactly one creature entry is listed, so the account must hold no
        // other creature.
        return Deck.deckCards.Single(d => d.myCard.cardType == CardType.Creature);
    }

    [Fact]
    public void AFormationEditedAndSavedOnTheServerIsFoundAgainAtTheNextLogin()
    {
        using (var play = new Play().ToHome().ToDeckBuilder())
        {
            Account account = play.Account;
            // Each of the 15 slots agrees with the account, and an empty slot counts as -1 on both
            // sides: null in the account, CardType.None in the UI.
            for (int i = 0; i < 15; i++)
                Assert.Equal(account.SlotCard(i) == null ? -1 : account.SlotCard(i).Id, Slot(i).cardType == CardType.None ? -1 : Slot(i).cardID);
            // The deck list has one entry for each character plus one for each soul stack.
            Assert.Equal(account.Characters.Count + account.Stacks.Count, Deck.deckCards.Count);
            int first = Slot(0).cardID, second = Slot(1).cardID;
            TapSlot(play, 0);
            // Tapping a filled slot opens its detail panel. Answering No to the removal must leave
            // the card where it was.
            Assert.True(Play.Shown(Deck.cardDetailPanel));
            play.Tap("DeckBuilderUIManager.RemoveCardNoButtonPressed");
            Assert.Equal(first, Slot(0).cardID);
            TapSlot(play, 0);
            play.Tap("DeckBuilderUIManager.RemoveCardYesButtonPressed");
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");
            Assert.Equal(CardType.None, Slot(0).cardType);
            // The removed card replaces the one beside it, which is then free for an empty slot.
            TapCard(play, c => c.cardID == first && Deck.deckCards.Single(d => d.myCard == c).IsPlaceable);
            TapSlot(play, 1);
            Assert.Equal(first, Slot(1).cardID);
            // The second card is freed by the previous placement, so it is picked again by being
            // placeable.
            TapCard(play, c => c.cardID == second && Deck.deckCards.Single(d => d.myCard == c).IsPlaceable);
            TapSlot(play, 5);
            Assert.Equal(second, Slot(5).cardID);
            // One soul less in the stack behind the centre.
            TapSlot(play, 7);
            play.Tap("DeckBuilderUIManager.StackCardMinusButtonPressed");
            // One minus tap reads 9, so this formation started with 10 souls in slot 7.
            Assert.Equal("9", Deck.cardDetailStackCardQuantity.text);
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");
            play.Tap("DeckBuilderUIManager.DeckBuilderBackButtonPressed");
            Assert.True(Play.Shown(Deck.deckSavePanel));
            play.Tap("DeckBuilderUIManager.DeckSaveYesButtonPressed");
            // The save is only known to have reached the server when this result line appears in
            // the log, so the account is not read before it.
            play.RunUntil(() => play.Log.Contains("UpdateFormationResult resultSuccess"), what: "the formation saved");
            play.RunUntil(Play.AtHome, what: "Home");
            Assert.False(Play.Shown(Deck.deckBuilderPanel));
            // The server's formation now matches the edits: slot 0 empty, the two cards moved and
            // one soul fewer.
            Assert.Null(account.SlotCard(0));
            Assert.Equal(first, account.SlotCard(1).Id);
            Assert.Equal(second, account.SlotCard(5).Id);
            Assert.Equal(9, account.StackQuantity(7));

            // A new login rebuilds the deck builder from the server, proving the save lasts beyond
            // the session.
            play.Relogin().ToDeckBuilder();
            Assert.Equal(CardType.None, Slot(0).cardType);
            Assert.Equal(first, Slot(1).cardID);
            Assert.Equal(second, Slot(5).cardID);
            Assert.Equal(9, Deck.formationSlots[7].CurrentStackCardQuantity);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheDeckBuilderRefusesWhatItsRulesForbidWithTheirMessage()
    {
        using (var play = new Play().ToHome())
        {
            // Two souls more than the formation holds; a sleeping creature and two awake ones, one two slots wide.
            play.Account.Stacks[0].Quantity = 12;
            play.Account.Creatures.Add(Asleep(0, 1));
            play.Account.Creatures.Add(new DeckCard { Id = 1 });
            play.Account.Creatures.Add(new DeckCard { Id = 2 });
            // Creature 1 is made two slots wide in the meta table before the relogin, so the game
            // reads that width. The value is set as a long.
            Server.Tables["MetaCreatures"]["1"]["creaturewidth"] = 2L;
            play.Relogin().ToDeckBuilder();
            Assert.Equal("11", Deck.currentFormationDeckCost.text);
            Assert.Equal("20", Deck.maxFormationDeckCost.text);

            TapCard(play, c => c.cardType == CardType.Character);
            TapSlot(play, 5);
            Assert.Equal("This card cannot be placed.", Play.ShownMessage);
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");

            // The formation's souls up to all twelve; then none is left to place elsewhere.
            play.Tap("DeckBuilderUIManager.StacksTabPressed");
            // The stacks tab lists soul stack entries and nothing else.
            Assert.Equal(new[] { CardType.StackCard }, UnityEngine.Object.FindObjectsOfType<DeckBuilderDeckCardItem>().Select(i => i.myCard.cardType));
            TapSlot(play, 7);
            for (int i = 0; i < 3; i++) play.Tap("DeckBuilderUIManager.StackCardPlusButtonPressed");
            // Three plus taps bring slot 7 to all twelve souls, leaving none for another slot.
            Assert.Equal(12, Deck.formationSlots[7].CurrentStackCardQuantity);
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");
            TapCard(play, c => c.cardType == CardType.StackCard);
            TapSlot(play, 13);
            Assert.Equal("You have no soul cards left to place.", Play.ShownMessage);
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");
            TapSlot(play, 7);
            play.Tap("DeckBuilderUIManager.StackCardMinusButtonPressed");
            play.Tap("DeckBuilderUIManager.StackCardMinusButtonPressed");
            // Two minus taps leave 10 in slot 7, the count asserted again when a later plus is
            // refused.
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");

            play.Tap("DeckBuilderUIManager.CreaturesTabPressed");
            TapCard(play, c => c.cardID == 0);
            TapSlot(play, 10);
            // The sleeping creature, with durability 0, is refused with the recharge message.
            Assert.Equal("This creature has no durability left. Wait for it to recharge.", Play.ShownMessage);
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");
            TapCard(play, c => c.cardID == 2);
            TapSlot(play, 10);
            // Creature 2 is one slot wide and fits slot 10.
            Assert.Equal(2, Slot(10).cardID);
            TapCard(play, c => c.cardID == 1);
            TapSlot(play, 10);
            // The two-wide creature cannot replace the one-wide creature already in slot 10.
            Assert.Equal("The creature sizes do not match.", Play.ShownMessage);
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");

            play.Tap("DeckBuilderUIManager.StacksTabPressed");
            TapCard(play, c => c.cardType == CardType.StackCard);
            TapSlot(play, 10);
            // A soul card is refused on a creature's slot and on another soul slot, each with its
            // own message.
            Assert.Equal("Remove the creature first.", Play.ShownMessage);
            TapSlot(play, 7);
            Assert.Equal("A soul card cannot be replaced.", Play.ShownMessage);
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");

            // 16 of 20: the wide creature fits (and covers the slot beside it); then the cap is reached.
            play.Tap("DeckBuilderUIManager.CreaturesTabPressed");
            TapCard(play, c => c.cardID == 1);
            TapSlot(play, 11);
            Assert.Equal(1, Slot(11).cardID);
            // The wide creature at slot 11 also fills slot 12, which shows a CreaturePart rather
            // than a card.
            Assert.Equal(CardType.CreaturePart, Slot(12).cardType);
            Assert.Equal("20", Deck.currentFormationDeckCost.text);
            play.Tap("DeckBuilderUIManager.StacksTabPressed");
            TapCard(play, c => c.cardType == CardType.StackCard);
            TapSlot(play, 13);
            // With the cost now at 20 of 20, a new soul slot and one more soul in slot 7 are both
            // refused.
            Assert.Equal("This card would pass your deck capacity.", Play.ShownMessage);
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");
            TapSlot(play, 7);
            play.Tap("DeckBuilderUIManager.StackCardPlusButtonPressed");
            Assert.Equal("Adding another soul card would pass your deck capacity.", Play.ShownMessage);
            // The refused plus tap leaves the count unchanged at 10.
            Assert.Equal(10, Deck.formationSlots[7].CurrentStackCardQuantity);
            play.Tap("DeckBuilderUIManager.CardDetailBackButtonPressed");

            // Sorting rebuilds the lists in the order asked for; an unknown order changes nothing.
            play.Tap("DeckBuilderUIManager.SortDeckBy DeckCost");
            // The sort rebuilds the list, so the test waits until entries exist again before
            // reading their order.
            play.RunUntil(() => Deck.deckCards.Count > 0, what: "the sorted deck");
            int[] costs = Deck.deckCards.Where(d => d.myCard.cardType == CardType.Character).Select(d => d.myCard.deckCost).ToArray();
            // Character entries must come out by deck cost, highest first.
            Assert.Equal(costs.OrderByDescending(c => c), costs);
            play.Tap("DeckBuilderUIManager.SortDeckBy Colour");
            // An unknown sort id only logs a warning and leaves the character order as it was.
            Assert.Contains("Warning! The sorting id Colour was not found!", play.Log);
            Assert.Equal(costs, Deck.deckCards.Where(d => d.myCard.cardType == CardType.Character).Select(d => d.myCard.deckCost));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ASleepingCreatureWokenWithGemsIsReadyAgain()
    {
        using (var play = new Play().ToHome())
        {
            DeckBuilderDeckCardItem item = SleepingCreature(play);
            // The sleeping creature's entry shows its wake bar with the gem price.
            Assert.True(item.myWakeningBar.activeSelf);
            // Deck cost 3 x 10 minutes asleep, 2 gems a minute.
            Assert.Equal("60", item.myCreatureWakeCostText.text);
            TapCard(play, c => c.cardType == CardType.Creature, "CreatureWakeButtonPressed");
            // Wake asks the server, which clears Sleep, so the test waits for the server rather
            // than the UI.
            play.RunUntil(() => play.Account.Creatures[0].Sleep == null, what: "the creature woken");
            // After paying 60 gems, 40 are left from this account's 100.
            Assert.Equal(40, play.Account.Gems);
            play.RunUntil(() => item.myCard.creatureDurability == 2, what: "the woken creature shown");
            // The entry hides its wake bar a little after the durability update, so a tenth of a
            // second runs before the check.
            play.Run(0.1f);
            Assert.False(item.myWakeningBar.activeSelf);
            // The game's own gem count follows the server's.
            Assert.Equal(40, Play.Game.playerStats.currentGems);
            TapCard(play, c => c.cardType == CardType.Creature);
            TapSlot(play, 10);
            // Once awake, the creature is placeable again in slot 10.
            Assert.Equal(0, Slot(10).cardID);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TooFewGemsOfferTheGemsNeededAndTheServersRechargeWakesTheCreature()
    {
        using (var play = new Play().ToHome())
        {
            // 20 gems is fewer than the 60 the wake costs.
            play.Account.Gems = 20;
            DeckBuilderDeckCardItem item = SleepingCreature(play);
            TapCard(play, c => c.cardType == CardType.Creature, "CreatureWakeButtonPressed");
            var popup = Play.Get<NotEnoughCurrencyPopupManager>();
            Assert.True(Play.Shown(popup.notEnoughCurrencyPopupPanel));
            // The popup offers the gem pack to buy and its price instead of waking the creature.
            Assert.Equal("100", popup.amountOfCurrencyText.text);
            Assert.Equal("$1.99", popup.priceForItemText.text);
            play.Run(1);
            // A second of frames sends no wake request to the server, and the creature stays
            // asleep.
            Assert.DoesNotContain("[GameServer] WakeCreature", play.Log);
            Assert.NotNull(play.Account.Creatures[0].Sleep);

            // Deck cost 3 x 10 minutes later the server wakes it and tells the game.
            Server.Advance(TimeSpan.FromMinutes(30));
            // The game learns of the recharge from the server without any tap.
            play.RunUntil(() => item.myCard.creatureDurability == 2, what: "the recharge");
            Assert.Equal("Your creature is recharged!", Play.ShownMessage);
            play.Run(0.1f);
            Assert.False(item.myWakeningBar.activeSelf);
            // A recharge costs nothing: the 20 gems are left untouched.
            Assert.Equal(20, play.Account.Gems);
            Assert.Empty(play.Errors);
        }
    }

    /// <summary>
    /// Which of the four tip buttons can be tapped, in order.
    /// </summary>
    static bool[] Tips { get { return new[] { Deck.tipButton1Button, Deck.tipButton2Button, Deck.tipButton3Button, Deck.tipButton4Button }.Select(b => b.enabled).ToArray(); } }

    /// <summary>
    /// Which tips show the won sprite, compared by reference with the deck builder's achieved
    /// sprite.
    /// </summary>
    static bool[] TipsWon { get { return new[] { Deck.tipButton1Image, Deck.tipButton2Image, Deck.tipButton3Image, Deck.tipButton4Image }.Select(i => i.sprite == Deck.tipButtonAchieved).ToArray(); } }

    [Fact]
    public void ALessonFinishedClaimsItsRewardAndShowsItWon()
    {
        using (var play = new Play().ToHome().ToDeckBuilder())
        {
            // The rewards list: the first tip is the current one, the others locked.
            play.Tap("DeckBuilderUIManager.ToggleGuidePanel");
            Assert.True(Play.Shown(Deck.guidePanel));
            Assert.Equal(new[] { true, false, false, false }, Tips);
            // The marker for the current tip sits under the first tip button.
            Assert.Equal("tipButton1Button", Deck.currentKilleTipSignal.transform.parent.name);

            play.Tap("DeckBuilderUIManager.LoadGuidedDeckBuilder 0");
            // The lesson's scene is ready once all 15 of its slots exist.
            play.RunUntil(() => Guide.formationSlots.Count == 15, what: "the lesson");
            Assert.True(Play.Shown(Guide.deckBuilderPanel));
            // Opening the lesson sends its first state machine event.
            Assert.Contains("DeckBuilderBeginGuide1", PlayMakerFSM.SentEvents);
            // Lesson 0 has its own fixed deck of eight cards, in this order, and an empty
            // formation.
            Assert.Equal(new[] { 0, 42, 29, 97, 38, 96, 11, 62 }, Guide.deckCards.Select(d => d.myCard.cardID));
            Assert.All(Guide.formationSlots, s => Assert.Equal(CardType.None, s.myDeckCard.cardType));
            // The lesson's steps, as its state machine runs them: the first card's details, then placing it.
            play.Tap("GuidedDeckBuilderUIManager.SkipToCardDetail");
            Assert.True(Play.Shown(Guide.cardDetailPanel));
            play.Tap("GuidedDeckBuilderUIManager.EnableFormationPlacement");
            // Guide slot 7 is tapped through the helper's offset of 15.
            TapSlot(play, 15 + 7, "OnGuidedDeckBuilderClicked");
            Assert.Equal(0, Guide.formationSlots[7].myDeckCard.cardID);
            Assert.Contains("FormationCardSelected", PlayMakerFSM.SentEvents);
            // A sort rebuilds the lesson's deck in its order, the placed card still spent.
            play.Tap("GuidedDeckBuilderUIManager.SortDeckBy DeckCost");
            // The same eight cards remain after the sort, now by deck cost, highest first.
            Assert.Equal(new[] { 0, 11, 29, 38, 42, 62, 96, 97 }, Guide.deckCards.Select(d => d.myCard.cardID).OrderBy(id => id));
            Assert.Equal(Guide.deckCards.Select(d => d.myCard.deckCost).OrderByDescending(cost => cost), Guide.deckCards.Select(d => d.myCard.deckCost));
            // The placed card stays spent after the rebuild.
            Assert.False(Guide.deckCards.Single(d => d.myCard.cardID == 0).IsPlaceable);

            int gems = play.Account.Gems;
            play.Tap("GuidedDeckBuilderUIManager.FinishedGuide");
            // The reward is shown once the first won layer is active, and only then are the
            // account and stats read.
            play.RunUntil(() => Deck.fishHeadWonLayer[0].activeSelf, what: "the reward shown");
            Assert.False(Play.Shown(Guide.deckBuilderPanel));
            // The server marks the first of five lessons as claimed and adds 10 gems, and the
            // game's count follows.
            Assert.Equal(new[] { 1, 0, 0, 0, 0 }, play.Account.Lessons);
            Assert.Equal(gems + 10, play.Account.Gems);
            Assert.Equal(gems + 10, Play.Game.playerStats.currentGems);
            Assert.True(Play.Shown(Deck.guidePanel));
            // The second tip becomes current and the first shows as won.
            Assert.Equal(new[] { false, true, false, false }, Tips);
            Assert.Equal(new[] { true, false, false, false }, TipsWon);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AClaimedLessonDoesNotClaimAgainAndLeavingTheGuideKeepsTheRealFormation()
    {
        using (var play = new Play().ToHome())
        {
            // Three lessons claimed before: the fourth tip is the current one.
            play.Account.Lessons = new[] { 1, 1, 1, 0, 0 };
            play.Relogin().ToDeckBuilder();
            play.Tap("DeckBuilderUIManager.ToggleGuidePanel");
            // With the first three claimed, only the fourth tip can be tapped, and the first three
            // show as won.
            Assert.Equal(new[] { false, false, false, true }, Tips);
            Assert.Equal(new[] { true, true, true, false }, TipsWon);

            play.Tap("DeckBuilderUIManager.LoadGuidedDeckBuilder 3");
            play.RunUntil(() => Guide.formationSlots.Count == 15, what: "the lesson");
            // Lesson 3 lists one card of each level from 1 to 5.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Guide.deckCards.Select(d => d.myCard.level));
            play.Tap("GuidedDeckBuilderUIManager.ShowCreatureByLevel 3");
            // Filtering by level 3 hides every entry of another level.
            Assert.Equal(new[] { 3 }, Guide.deckCards.Where(d => d.gameObject.activeSelf).Select(d => d.myCard.level));
            play.Tap("GuidedDeckBuilderUIManager.FinishedGuide");
            play.RunUntil(() => Deck.fishHeadWonLayer[3].activeSelf, what: "the reward shown");
            // All four claimed: every tip opens its lesson again, and none claims a second time.
            Assert.Equal(new[] { true, true, true, true }, Tips);
            // All tips are open now, so lesson 0 can be run again to check that it pays nothing
            // the second time.
            int gems = play.Account.Gems;
            play.Tap("DeckBuilderUIManager.LoadGuidedDeckBuilder 0");
            play.RunUntil(() => Guide.formationSlots.Count == 15, what: "the lesson again");
            play.Tap("GuidedDeckBuilderUIManager.FinishedGuide");
            play.Run(1);
            // Only one achievement request reaches the server, the one for lesson 3; the repeat
            // sends none, shows no message and adds no gems.
            Assert.Equal(1, play.Count("[GameServer] AchievementGet"));
            Assert.Null(Play.ShownMessage);
            Assert.Equal(gems, play.Account.Gems);

            // A lesson's cards placed, then left by its back button with "save": the real formation stays.
            var saved = play.Account.Formation.Select(r => string.Join(",", r.OrderBy(kv => kv.Key))).ToList();
            play.Tap("DeckBuilderUIManager.LoadGuidedDeckBuilder 2");
            play.RunUntil(() => Guide.formationSlots.Count == 15, what: "the souls lesson");
            // The souls lesson gives each of its four soul entries 20 to place.
            Assert.Equal(new[] { 20, 20, 20, 20 }, Guide.deckCards.Select(d => d.CurrentStackCardQuantity));
            play.Tap("GuidedDeckBuilderUIManager.SkipToCardDetail");
            play.Tap("GuidedDeckBuilderUIManager.SoulCardPlusButtonPressed");
            TapSlot(play, 15 + 2, "OnGuidedDeckBuilderClicked");
            play.Tap("GuidedDeckBuilderUIManager.DeckBuilderBackButtonPressed");
            Assert.True(Play.Shown(Guide.deckSavePanel));
            // Saving from a lesson returns Home without writing the lesson's formation to the
            // server.
            play.Tap("GuidedDeckBuilderUIManager.DeckSaveYesButtonPressed");
            play.RunUntil(Play.AtHome, what: "Home");
            play.Run(1);
            Assert.False(Play.Shown(Guide.deckBuilderPanel));
            Assert.Equal(saved, play.Account.Formation.Select(r => string.Join(",", r.OrderBy(kv => kv.Key))));
            // The game's own formation still starts with the real character card.
            Assert.Equal(CardType.Character, Play.Game.playerFormationCards[0].cardType);
            // The next visit is the deck builder itself, the lesson's lists gone.
            play.Tap("HomeScreenUIManager.DeckBuilderButtonPressed");
            Assert.True(Play.Shown(Deck.deckBuilderPanel));
            Assert.False(Play.Shown(Guide.deckBuilderPanel));
            // The next visit opens the real deck builder, and the lesson's lists have been
            // emptied.
            Assert.Empty(Guide.deckCards);
            Assert.Empty(Guide.formationSlots);
            // A lesson left unchanged goes straight Home, and is closed too.
            play.Tap("DeckBuilderUIManager.ToggleGuidePanel");
            play.Tap("DeckBuilderUIManager.LoadGuidedDeckBuilder 0");
            play.RunUntil(() => Guide.formationSlots.Count == 15, what: "the lesson");
            // Leaving an unchanged lesson goes straight Home with no save panel, and it is closed
            // just the same.
            play.Tap("GuidedDeckBuilderUIManager.DeckBuilderBackButtonPressed");
            play.RunUntil(Play.AtHome, what: "Home");
            play.Tap("HomeScreenUIManager.DeckBuilderButtonPressed");
            Assert.False(Play.Shown(Guide.deckBuilderPanel));
            Assert.Empty(Guide.deckCards);
            Assert.Empty(play.Errors);
        }
    }
}
