// Card detail, enhance and evolve, sell, and the collections: the coins and cards on the
// server's account, the screens that show them, and the refusals.
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a new Play, brings it to Home and disposes it at the end of its using block. It
/// drives the screens by tapping handlers named as "Type.Method", optionally followed by an
/// argument. It checks the results against GameManager's own computations and against play.Account,
/// the server's copy of the player.
/// </summary>
public class UpgradeTests
{
    /// <summary>
    /// These properties call Play.Get on every access rather than caching a manager, so they always
    /// return whatever manager Play.Get finds at that moment.
    /// </summary>
    static FullScreenUpgradeableUIManager Detail { get { return Play.Get<FullScreenUpgradeableUIManager>(); } }
    static UpgradeResultsScreenUIManager Results { get { return Play.Get<UpgradeResultsScreenUIManager>(); } }

    // From Home: the deck builder, then a card's full-screen detail.
    static Card OpenDetail(Play play)
    {
        // OpenCard expects the deck builder to be loading. Tapping this button is what gets it
        // there from Home.
        play.Tap("HomeScreenUIManager.DeckBuilderButtonPressed");
        return OpenCard(play, c => c.cardType == CardType.Character);
    }

    // A card of the deck builder's list, and its full-screen detail: the card shown.
    static Card OpenCard(Play play, Func<Card, bool> which)
    {
        // The predicate is tried against each DeckBuilderDeckCardItem's myCard, and "OnClick" is
        // invoked on the entry it matches.
        play.DeckBuilderLoaded().TapEntry<DeckBuilderDeckCardItem>(i => which(i.myCard), "OnClick");
        play.Tap("DeckBuilderUIManager.ShowCardFullScreenPanel");
        // Play is advanced by 0.2 before the assertion so the full-screen panel has time to
        // appear.
        play.Run(0.2f);
        Assert.True(Play.Shown(Detail.resultsPanel));
        // Page 0 is taken to be the tapped card, and callers use it as the card under test.
        return Page(0);
    }

    // The card of the detail's n-th page.
    static Card Page(int n) { return Detail.upgradeCardListScrollView.GetComponentsInChildren<UpgradeCardListItem>()[n].card; }

    /// <summary>
    /// The view is moved through its ScrollRectSnapToTarget, not set directly. The short run
    /// afterwards lets the screen react to the new index before anything is read. Index is
    /// zero-based, so in the enhance grid index i is the option for level i + 2.
    /// </summary>
    static void Snap(UnityEngine.UI.ScrollRect view, int index, Play play)
    {
        view.GetComponent<ScrollRectSnapToTarget>().JumpToIndex(index);
        play.Run(0.1f);
    }

    [Fact]
    public void AnEnhanceTakesItsCoinsRaisesTheLevelAndShowsTheNewStats()
    {
        using (var play = new Play().ToHome())
        {
            GameManager gm = Play.Game;
            // These marker colours are set before the detail opens. The later colour checks can
            // then only pass if the option texts took their colours from these two materials.
            Detail.centerMaterial.color = Color.red;
            Detail.postCenterMaterial.color = Color.gray;
            Card card = OpenDetail(play);
            // The coins are captured before any request, so the charge and the refusal are both
            // measured from this value.
            int coins = play.Account.Coins, max = gm.GetCardMaxLevel(card.rarity);
            var options = Detail.enhanceOptionGridPanel.GetComponentsInChildren<EnhanceOptionSlotItem>();
            // Enumerable.Range(2, max - 1) runs from 2 to max inclusive. For example, max 10 gives
            // nine options, for levels 2 through 10.
            Assert.Equal(Enumerable.Range(2, max - 1), options.Select(o => o.myLevel));
            // Every cost is computed from level 1, the card's starting level, so each option shows
            // the full price of going from 1 to its level.
            Assert.All(options, o => Assert.Equal(gm.ComputeEnhanceCost(1, o.myLevel).ToString(), o.costText.text));
            // The scroller stops at the highest level the coins pay for; that option is drawn in the centre colour.
            int level = options.Last(o => o.myCost <= coins).myLevel;
            // Text values are compared with the game's own computation: the level's stat from
            // attack, attackMax and rarity, plus the flat attackBonus.
            Func<int, string> attack = l => (gm.ComputeStatByLevel(card.attack, card.attackMax, l, card.rarity) + card.attackBonus).ToString();
            Assert.Equal(attack(level), Detail.enhanceResultAttackText.text);
            // options[level - 2] is the centred option for that level, and options[level - 1] is
            // the one after it. Reading the option after it means the coins must stop short of
            // max, as the next step also requires.
            Assert.Equal(Color.red, options[level - 2].costText.color);
            Assert.Equal(Color.gray, options[level - 1].costText.color);

            // Too few coins for the last level: the popup offers candy and nothing is sent.
            Snap(Detail.horizontalScrollRect, options.Length - 1, play);
            // The scroller now sits on the top level, which the coins cannot pay for.
            play.Tap("FullScreenUpgradeableUIManager.EnhanceButtonPressed");
            Assert.True(Play.Shown(Play.Get<NotEnoughCurrencyPopupManager>().notEnoughCurrencyPopupPanel));
            // The run gives any request a chance to go out before the coins are checked unchanged.
            play.Run(1);
            Assert.Equal(coins, play.Account.Coins);

            // Index level - 2 brings the scroller back to the highest affordable option.
            Snap(Detail.horizontalScrollRect, level - 2, play);
            play.Tap("FullScreenUpgradeableUIManager.EnhanceButtonPressed");
            play.RunUntil(() => Play.Shown(Results.resultsPanel), what: "the results");
            // The charge is the cost from level 1 to the chosen level. The new level must appear
            // both on the server's account and in the local deck, at the same deckIndex.
            Assert.Equal(coins - gm.ComputeEnhanceCost(1, level), play.Account.Coins);
            Assert.Equal(level, play.Account.Characters[card.deckIndex].Level);
            Assert.Equal(level, gm.currentCharacterDeck[card.deckIndex].level);
            Assert.Equal(play.Account.Coins.ToString(), Play.Get<HUDUIManager>().coinsText.text);
            // The results screen is given time to fill in its texts before they are read.
            play.Run(5);
            Assert.Equal("Level " + level, Results.resultTotalLevel.text);
            Assert.Equal(attack(level), Results.resultTotalAttack.text);
            // The gain is counted from level 1. For example, level 4 shows "+3".
            Assert.Equal("+" + (level - 1), Results.resultLevelGain.text);
            Assert.False(Play.Shown(Detail.resultsPanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void EvolvingTwoCopiesLeavesOneCardAtTheNextEvolutionWithTheBonusShown()
    {
        using (var play = new Play().ToHome())
        {
            Card first = OpenDetail(play);
            // Paging to the other copy, then evolving it with the first.
            Snap(Detail.cardListScrollRect, 1, play);
            Card kept = Page(1);
            // The white dot at position 1 marks the page that was snapped to.
            Assert.Equal(Color.white, Detail.paginationDotView.displayRect.GetChild(1).GetComponent<UnityEngine.UI.Image>().color);
            // The expected card is computed by the game itself, with the kept copy first and the
            // consumed copy second, before any request is sent.
            Card expected = Play.Game.ProcessEvolution(kept, first);
            play.Tap("FullScreenUpgradeableUIManager.EvolveTabPressed");
            Assert.True(Play.Shown(Detail.bottomEvolveObjects));
            Assert.Equal((Play.Game.GetCardAttackByLevel(expected) + expected.attackBonus).ToString(), Detail.evolveResultAttackText.text);
            // The trailing "true" is passed as the handler's argument.
            play.Tap("FullScreenUpgradeableUIManager.ShowConfirmEvolveWindow true");
            play.Tap("FullScreenUpgradeableUIManager.ConfirmEvolveYesPressed");
            play.RunUntil(() => Play.Shown(Results.resultsPanel), what: "the results");

            // After evolving, only one entry on the server carries this cardID.
            DeckCard[] copies = play.Account.Characters.Where(c => c.Id == first.cardID).ToArray();
            Assert.Single(copies);
            // The survivor is at evolution 2, its level goes back to 1, and its bonuses match the
            // computed evolution.
            Assert.Equal(new[] { 2, 1, expected.attackBonus, expected.defenseBonus }, new[] { copies[0].Evolution, copies[0].Level, copies[0].AttackBonus, copies[0].DefenseBonus });
            // The surviving copy keeps the deck slot of the card that was paged to, so the first
            // card is the one consumed.
            Assert.Equal(kept.deckIndex, play.Account.Characters.IndexOf(copies[0]));
            Assert.Equal("+" + expected.attackBonus, Results.resultAttackGain.text);
            Assert.Equal((Play.Game.GetCardAttackByLevel(expected) + expected.attackBonus).ToString(), Results.resultTotalAttack.text);

            // Back in the deck builder, the card left without a copy cannot evolve.
            play.Tap("UpgradeResultsScreenUIManager.LoadPreviousWindow");
            // With a single copy left, reopening the detail of this cardID leads to the refusal
            // below.
            OpenCard(play, c => c.cardType == CardType.Character && c.cardID == first.cardID);
            play.Tap("FullScreenUpgradeableUIManager.EvolveTabPressed");
            Assert.Equal("You need a second copy of this card to evolve it.", Play.ShownMessage);
            Assert.False(Play.Shown(Detail.bottomEvolveObjects));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ACardAtTheHighestEvolutionIsNotEvolved()
    {
        // The delegate edits the server's GlobalVariables table before the session starts. A
        // maximum evolution of 1 means every starting card is already at the top.
        using (var play = new Play(() => Server.Tables["GlobalVariables"]["0"]["maxCardEvolution"] = 1).ToHome())
        {
            OpenDetail(play);
            play.Tap("FullScreenUpgradeableUIManager.EvolveTabPressed");
            Assert.Equal("This card has already reached its highest evolution.", Play.ShownMessage);
            Assert.False(Play.Shown(Detail.bottomEvolveObjects));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheOlderEnhanceAndEvolveScreensSendTheSameRequestsAndShowTheirResults()
    {
        using (var play = new Play().ToHome())
        {
            var enhance = Play.Get<EnhanceScreenUIManager>();
            play.Tap("EnhanceScreenUIManager.ShowMainEnhanceScreen true");
            play.Run(0.2f);
            // The card in deck slot 0 is chosen.
            play.TapEntry<EnhanceCardSlotItem>(i => i.myCard.deckIndex == 0, "SelectCardForEnhancing");
            // One plus press is expected to move the target to level 3, as the cost and level
            // checks below show.
            play.Tap("EnhanceScreenUIManager.SetEnhancePlusButtonPressed");
            play.Tap("EnhanceScreenUIManager.SetEnhanceLevelEnhanceButtonPressed");
            play.Run(5);
            // The check assumes the account starts with 1000 coins.
            Assert.Equal(1000 - Play.Game.ComputeEnhanceCost(1, 3), play.Account.Coins);
            Assert.Equal(3, play.Account.Characters[0].Level);
            Assert.Equal("Level 3", Results.resultTotalLevel.text);
            play.Tap("EnhanceScreenUIManager.EnhanceResultsOKButtonPressed");

            play.Tap("EvolveScreenUIManager.ShowMainEvolveScreen true");
            play.Run(0.2f);
            // second is the last deck card sharing first's cardID. It is a different card only
            // when a second copy exists.
            Card first = Play.Game.currentCharacterDeck[0], second = Play.Game.currentCharacterDeck.Last(c => c.cardID == first.cardID);
            play.TapEntry<EvolveCardSlotItem>(i => i.myCard == first, "SelectCardForEvolving");
            // Play is advanced between the two selections so the screen can move on from the first
            // choice.
            play.Run(0.2f);
            play.TapEntry<EvolveCardSlotItem>(i => i.myCard == second, "SelectCardForEvolving");
            play.Tap("EvolveScreenUIManager.EvolveButtonPressed");
            play.RunUntil(() => Play.Shown(Results.resultsPanel), what: "the evolve result");
            // Here the expected card is computed after the evolve request.
            Card expected = Play.Game.ProcessEvolution(first, second);
            // Slot 0 on the server is the first card's slot, and it holds the evolved result.
            Assert.Equal(new[] { 2, expected.attackBonus }, new[] { play.Account.Characters[0].Evolution, play.Account.Characters[0].AttackBonus });
            Assert.Equal(first.cardName, Results.resultCardName.text);
            Assert.Equal((Play.Game.GetCardAttackByLevel(expected) + expected.attackBonus).ToString(), Results.resultTotalAttack.text);
            // The back button closes the results and returns to choosing the first card.
            play.Tap("EvolveScreenUIManager.EvolveCardsBackButtonPressed");
            Assert.False(Play.Shown(Results.resultsPanel));
            Assert.True(Play.Shown(Play.Get<EvolveScreenUIManager>().evolveSelectFirstCardPanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheOlderEnhanceScreenSendsNothingWithoutTheCoins()
    {
        using (var play = new Play().ToHome())
        {
            // The server's coins are set to 0, and the relogin makes the client load that account
            // again before the screens are opened.
            play.Account.Coins = 0;
            play.Relogin().RunUntil(Play.AtHome, what: "Home");
            play.Tap("EnhanceScreenUIManager.ShowMainEnhanceScreen true");
            play.Run(0.2f);
            play.TapEntry<EnhanceCardSlotItem>(i => i.myCard.deckIndex == 0, "SelectCardForEnhancing");
            // The message shown must equal the text Play.Term returns for that key.
            Assert.Equal(Play.Term("mNotEnoughCoinsEnhance"), Play.ShownMessage);
            // Minus after the refusal keeps the enhance button off: no request is sent.
            play.Tap("EnhanceScreenUIManager.SetEnhanceMinusButtonPressed");
            play.Tap("EnhanceScreenUIManager.SetEnhanceLevelEnhanceButtonPressed");
            play.Run(5);
            // The level stays at 1 and no failure text was counted, which shows nothing reached
            // the server.
            Assert.Equal(1, play.Account.Characters[0].Level);
            Assert.Equal(0, play.Count("Could not enhance card, check with server"));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void SellingTwoCardsAddsTheirPriceAndTakesThemOffTheListTheDecksAndTheCount()
    {
        using (var play = new Play().ToHome())
        {
            var sell = Play.Get<SellScreenUIManager>();
            play.Tap("HomeScreenUIManager.CollectionButtonPressed");
            play.Tap("CollectionTabsController.SellTapped");
            play.Run(0.2f);
            Card[] deck = Play.Game.currentCharacterDeck;
            // There is one sell entry per deck card, matched by deckIndex. FindObjectsOfType gives
            // no fixed order, so the indices are sorted before comparing.
            Assert.Equal(deck.Select(c => c.deckIndex), UnityEngine.Object.FindObjectsOfType<SellCardEntryItem>().Select(i => i.myCard.deckIndex).OrderBy(i => i));
            Assert.All(UnityEngine.Object.FindObjectsOfType<SellCardEntryItem>(), i =>
                Assert.Equal(new[] { "1", Play.Game.ComputeSellPrice(i.myCard).ToString() }, new[] { i.myLevelText.text, i.myActiveValueText.text }));
            // Both slots 0 and 1 are ticked, and the shown total must equal their two sell prices
            // added together.
            play.TapEntry<SellCardEntryItem>(i => i.myCard.deckIndex == 0, "CheckboxPressed");
            play.TapEntry<SellCardEntryItem>(i => i.myCard.deckIndex == 1, "CheckboxPressed");
            int price = Play.Game.ComputeSellPrice(deck[0]) + Play.Game.ComputeSellPrice(deck[1]), coins = play.Account.Coins;
            Assert.Equal(price.ToString(), sell.sellButtonTotalPriceText.text);
            play.Account.Characters[2].Level = 5;   // the server's copy, loaded with the sale's reply
            play.Tap("SellScreenUIManager.SellCardsSellButtonPressed");
            // The wait ends when the sale's success line appears in the log. The short run after
            // it lets the screen refresh.
            play.RunUntil(() => play.Log.Contains("SellCardResult resultSuccess"), what: "the sale");
            play.Run(0.2f);

            Assert.Equal(coins + price, play.Account.Coins);
            // Sold slots are not removed. On the server they get Id -1, and locally they become
            // CardType.None, so later slots keep their indices.
            Assert.Equal(new[] { -1, -1 }, play.Account.Characters.Take(2).Select(c => c.Id));
            Assert.Equal(new[] { CardType.None, CardType.None }, Play.Game.currentCharacterDeck.Take(2).Select(c => c.cardType));
            // The player's formation no longer refers to character slot 0 or 1.
            Assert.DoesNotContain(Play.Game.playerFormationCards, f => f.cardType == CardType.Character && f.cardIndex < 2);
            // Only entries 2 and 3 remain, and the total is reset to 0.
            Assert.Equal(new[] { 2, 3 }, UnityEngine.Object.FindObjectsOfType<SellCardEntryItem>().Select(i => i.myCard.deckIndex).OrderBy(i => i));
            Assert.Equal("0", sell.sellButtonTotalPriceText.text);

            // The collection still holds one copy of each; back on the sell tab, a card above level 1 asks first.
            play.Tap("CollectionTabsController.CollectionTapped");
            play.Run(0.2f);
            Assert.Equal("2 out of 98 cards collected", Play.Get<CollectionsScreenUIManager>().unlockCardCountLabel.text);
            play.Tap("CollectionTabsController.SellTapped");
            play.Run(0.2f);
            // Slot 2 was raised to level 5 on the server before the sale. After reloading, ticking
            // it brings up the confirmation that a plain level-1 card skipped.
            Assert.False(Play.Shown(sell.sellEnhancedConfirmScreen));
            play.TapEntry<SellCardEntryItem>(i => i.myCard.deckIndex == 2, "CheckboxPressed");
            Assert.True(Play.Shown(sell.sellEnhancedConfirmScreen));
            play.Tap("SellScreenUIManager.AddCardToSellDeclined");
            Assert.False(Play.Shown(sell.sellEnhancedConfirmScreen));
            // Declining leaves the card out of the selection, so the total stays 0.
            Assert.Equal("0", sell.sellButtonTotalPriceText.text);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheCollectionShowsTheOwnedCardsOnTheirFamilyPagesAndOpensTheirDetail()
    {
        using (var play = new Play().ToHome())
        {
            var collections = Play.Get<CollectionsScreenUIManager>();
            play.Tap("HomeScreenUIManager.CollectionButtonPressed");
            play.Run(0.2f);
            Assert.True(Play.Shown(collections.collectionsPanel));
            Assert.Equal("2 out of " + Play.Game.masterCharacterDeck.Length + " cards collected", collections.unlockCardCountLabel.text);
            // There is one pagination dot for each family in familyOrder.
            Assert.Equal(collections.familyOrder.Count, collections.paginatedDotView.displayRect.childCount);
            // Every master card has a tile on some page; the owned ones (a Roadie among them, on the Aristocrats page) are unlocked.
            var tiles = UnityEngine.Object.FindObjectsOfType<CollectionCardSlotItem>();
            Assert.Equal(Play.Game.masterCharacterDeck.Length, tiles.Length);
            // The unlocked tiles' IDs must equal the distinct cardIDs in the deck, so duplicate
            // copies unlock a single tile.
            Assert.Equal(Play.Game.currentCharacterDeck.Select(c => c.cardID).Distinct().OrderBy(i => i), tiles.Where(t => t.cardUnlocked).Select(t => t.myCard.cardID).OrderBy(i => i));
            var aristocrats = collections.descriptionsScrollRect.content.GetComponentsInChildren<CollectionFamilyInfoTab>().Single(t => t.familyType == FamilyType.Aristocrats);
            // The Aristocrats tab counts the Aristocrats and Roadies master cards together.
            int family = Play.Game.masterCharacterDeck.Count(c => c.family == FamilyType.Aristocrats || c.family == FamilyType.Roadies);
            Assert.Equal("1 of " + family + " collected", aristocrats.cardCountText.text);
            // Paging moves the dots and the family descriptions along.
            collections.collectionsScrollRectSnap.JumpToIndex(3);
            play.Run(0.1f);
            Assert.Equal(Color.white, collections.paginatedDotView.displayRect.GetChild(3).GetComponent<UnityEngine.UI.Image>().color);
            // The description scroller's index follows the card pages, ending at page 3.
            Assert.Equal(3, collections.descriptionScrollRectSnap.Index);

            // Any unlocked tile opens the full-screen detail.
            play.TapEntry<CollectionCardSlotItem>(t => t.cardUnlocked, "CardClicked");
            Assert.True(Play.Shown(Detail.resultsPanel));
            Assert.True(Play.Shown(Detail.topInfoObjects));
            // Opened from the collection, the detail shows the card's info but not the upgrade
            // tab.
            Assert.False(Play.Shown(Detail.bottomUpgradeTab));
            // The detail lists two entries for the tapped card.
            Assert.Equal(2, Detail.upgradeCardListScrollView.transform.childCount);
            // Going back returns to the collection, not to the deck builder.
            play.Tap("FullScreenUpgradeableUIManager.BackButtonPressed");
            Assert.False(Play.Shown(Detail.resultsPanel));
            Assert.True(Play.Shown(collections.collectionsPanel));
            // The collection's own back button leads Home.
            play.Tap("CollectionsScreenUIManager.CollectionsScreenBackButtonPressed");
            play.RunUntil(Play.AtHome, what: "Home");
            Assert.Empty(play.Errors);
        }
    }
}
