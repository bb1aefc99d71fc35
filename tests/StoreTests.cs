// The store, card packs, pack opening and the daily reward: packs bought with candy or a
// ticket and revealed card by card, bundles through billing, and the day's reward taken once.
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Row = System.Collections.Generic.Dictionary<string, object>;

public class StoreTests
{
    static StoreScreenUIManager Store { get { return Play.Get<StoreScreenUIManager>(); } }

    /// <summary>
    /// These are the name texts of the scene's ShopCardItemEntry objects, as an array the tests
    /// compare in order with the expected listing.
    /// </summary>
    static string[] Listed() { return UnityEngine.Object.FindObjectsOfType<ShopCardItemEntry>().Select(e => e.nameText.text).ToArray(); }

    // The names of the cards the account got after its first 'before' ones.
    static string[] Gained(Play play, int before)
    {
        // Each character id added after the first 'before' is mapped through the master deck to
        // its card name. A test can then compare these names, in order, with the ones Reveal saw.
        return play.Account.Characters.Skip(before).Select(c => Play.Game.masterCharacterDeckByCardID[c.Id].cardName).ToArray();
    }

    // Each card of the pack being opened in turn, with the results screen's next button: the names shown.
    static string[] Reveal(Play play, int cards)
    {
        // For each card, Reveal waits for the results panel, records the shown name and taps
        // LoadPreviousWindow to move on. After the last card the panel must be hidden, so a pack
        // holding more cards than asked fails here.
        var results = Play.Get<UpgradeResultsScreenUIManager>();
        var shown = new List<string>();
        for (int i = 0; i < cards; i++)
        {
            play.RunUntil(() => Play.Shown(results.resultsPanel), what: "a card revealed");
            shown.Add(results.resultCardName.text);
            play.Tap("UpgradeResultsScreenUIManager.LoadPreviousWindow");
        }
        Assert.False(Play.Shown(results.resultsPanel));
        return shown.ToArray();
    }

    // A copy of the data's first card pack with the values given (before the boot).
    static void AddPack(params object[] values)
    {
        // The new row copies every column of row 0, and then the values, taken as name/value
        // pairs, override or add columns. It is stored under the next key, the table's count as
        // text. With rows "0" to "2", the new pack becomes "3".
        var pack = new Row(Server.Tables["CardPacks"]["0"]);
        for (int i = 0; i < values.Length; i += 2) pack[(string)values[i]] = values[i + 1];
        Server.Tables["CardPacks"][Server.Tables["CardPacks"].Count.ToString()] = pack;
    }

    [Fact]
    public void APackBoughtWithCandyIsRevealedCardByCardIntoTheDeckThenTheStoreShowsAgain()
    {
        using (var play = new Play().ToHome())
        {
            play.Tap("HomeScreenUIManager.CardPacksButtonPressed");
            Assert.True(Play.Shown(Store.cardPanel));
            Assert.Equal(new[] { "Candy Pack", "Fishhead Pack", "Bronze Ticket Pack" }, Listed());
            int coins = play.Account.Coins, before = play.Account.Characters.Count;
            // The first entry, the Candy Pack, reveals three cards that match, in order, the three
            // the account gained, and it costs 300 coins.
            play.Tap("ShopCardItemEntry[0].OnClick");
            Assert.Equal(Gained(play, before), Reveal(play, 3));
            Assert.Equal(coins - 300, play.Account.Coins);
            // The client's character deck then lists exactly the account's characters in the same
            // order, and the card page returns with the HUD showing the new balance.
            Assert.Equal(play.Account.Characters.Select(c => c.Id), Play.Game.currentCharacterDeck.Select(c => c.cardID));
            Assert.True(Play.Shown(Store.cardPanel));
            Assert.Equal(play.Account.Coins.ToString(), Play.Get<HUDUIManager>().coinsText.text);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ATicketPaysForItsPackAndThePackLeavesTheStoreWithTheLastTicket()
    {
        using (var play = new Play().ToHome())
        {
            play.Tap("HomeScreenUIManager.CardPacksButtonPressed");
            // The third entry is the Bronze Ticket Pack, priced at one ticket.
            Assert.Equal("1", UnityEngine.Object.FindObjectsOfType<ShopCardItemEntry>()[2].priceText.text);
            int coins = play.Account.Coins, gems = play.Account.Gems;
            // Each buy takes one ticket from the first slot, 2 to 1 and then 1 to 0, and leaves
            // coins and gems unchanged. With none left, the pack drops off the listing.
            play.Tap("ShopCardItemEntry[2].OnClick");
            Reveal(play, 2);
            Assert.Equal(new[] { 1, 0, 0 }, play.Account.Tickets);
            Assert.Equal(new[] { coins, gems }, new[] { play.Account.Coins, play.Account.Gems });
            play.Tap("ShopCardItemEntry[2].OnClick");
            Reveal(play, 2);
            Assert.Equal(new[] { 0, 0, 0 }, play.Account.Tickets);
            Assert.Equal(new[] { "Candy Pack", "Fishhead Pack" }, Listed());
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void ABundleGoesToBillingWhichAnswersUnpaidAndNothingIsCredited()
    {
        using (var play = new Play().ToHome())
        {
            // The HUD's buy-coins button opens the candy panel, whose single bundle goes to
            // billing. With no successful purchase set up, billing answers with IAP error 2, and
            // the coins and purchase count stay as they were.
            play.Tap("HUDUIManager.BuyCoinsButtonTapped");
            Assert.True(Play.Shown(Store.candyPanel));
            Assert.Equal(new[] { "Bag of Candy" }, UnityEngine.Object.FindObjectsOfType<ShopItemEntry>().Select(e => e.nameText.text));
            int coins = play.Account.Coins;
            play.Tap("ShopItemEntry[0].OnClick");
            play.RunUntil(() => play.Log.Contains("Purchase failed: candy_1000"), what: "billing's answer");
            Assert.Equal(Play.Term("mPurchaseFailed IAP error 2"), Play.Message.messageText.text);
            Assert.Equal(coins, play.Account.Coins);
            Assert.Equal(0, play.Account.Purchases);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AReceiptNobodyPaidIsRefusedByTheServerAndCreditsNothing()
    {
        using (var play = new Play().ToHome())
        {
            int gems = play.Account.Gems;
            // A tap reaches what a button can: one public instance method with at most one argument.
            Assert.StartsWith("tap: a button calls one method", play.Tap("GameManager.RequestIAPPurchase fishheads_100 forged"));
            Assert.StartsWith("tap: GooglePlayConnection has no public instance method", play.Tap("GooglePlayConnection.TestDeclineNextSignIn"));
            // Called directly, the request carries a receipt the server has not marked paid.
            // Validation fails, and no gems or purchase are credited.
            Play.Game.RequestIAPPurchase("fishheads_100", "forged");
            play.RunUntil(() => play.Log.Contains("IAP purchase failed, receipt not validated"), what: "the server's answer");
            Assert.Equal(gems, play.Account.Gems);
            Assert.Equal(0, play.Account.Purchases);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheDailyRewardIsTakenOnceADay()
    {
        using (var play = new Play().ToHome())
        {
            // Moving the last opened date back a day makes the reward due at the relogin.
            play.Account.DailyRewardOpened = play.Account.DailyRewardOpened.AddDays(-1);
            play.Relogin();
            var daily = Play.Get<DailyRewardUIManager>();
            play.RunUntil(() => Play.Shown(daily.rewardPanel), what: "the daily reward");
            // This reads the HeaderText of a day's entry under the reward layout group: index 0 is
            // today and index 1 is tomorrow.
            Func<int, string> header = day => daily.rewardLayoutGroup.transform.GetChild(day).Find("HeaderText").GetComponent<Text>().text;
            Assert.Equal("1 Candy Pack!", daily.rewardText.text);
            Assert.Equal("Today", header(0));
            int before = play.Account.Characters.Count;
            // Taking today's reward opens one Candy Pack of three cards. The panel then returns
            // with tomorrow's reward of two packs, and the next tap goes Home.
            play.Tap("DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
            Assert.Equal(Gained(play, before), Reveal(play, 3));
            Assert.True(Play.Shown(daily.rewardPanel));
            Assert.Equal("2 Candy Packs!", daily.rewardText.text);
            Assert.Equal("Tomorrow", header(1));
            play.Tap("DailyRewardUIManager.DailyRewardScreenNextButtonPressed");
            Assert.True(Play.AtHome());
            // A relogin on the same day shows no reward panel, and the count of rewards taken
            // stays at 1.
            play.Relogin();
            play.Run(1);
            Assert.False(Play.Shown(Play.Get<DailyRewardUIManager>().rewardPanel));
            Assert.Equal(1, play.Account.DailyRewardCount);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheCardPageListsTheServersPacksByPriorityWithoutDisabledExpiredOrUnticketedOnes()
    {
        using (var play = new Play(() =>
        {
            // These packs are added before the boot. The New Pack's priority of -1 lists it ahead
            // of the data's packs, while the expired pack and both disabled packs are left out.
            AddPack("id", 3L, "name", "New Pack", "priority", -1L);
            AddPack("id", 4L, "name", "Old Pack", "enddate", "2001-01-01T00:00:00");
            AddPack("id", 5L, "name", "Hidden Pack", "isenabled", 0L);
            AddPack("id", 6L, "name", "Gold Ticket Pack", "isenabled", 0L, "ticket", 2L);
        }).ToHome())
        {
            play.Tap("HomeScreenUIManager.CardPacksButtonPressed");
            Assert.Equal(new[] { "New Pack", "Candy Pack", "Fishhead Pack", "Bronze Ticket Pack" }, Listed());
            // The sub-screen's fishhead button switches from the card page to the fishhead panel,
            // which lists a single bundle.
            play.Tap("StoreSubScreen.FishHeadButtonPressed");
            Assert.True(Play.Shown(Store.fishheadPanel));
            Assert.False(Play.Shown(Store.cardPanel));
            Assert.Equal(new[] { "Bucket of Fishheads" }, UnityEngine.Object.FindObjectsOfType<ShopItemEntry>().Select(e => e.nameText.text));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TooLittleCurrencyOffersTheSmallestBundleThatCoversItOrElseTheLargest()
    {
        using (var play = new Play(() =>
        {
            // Both costs are raised before the boot, so each tap opens the not-enough-currency
            // popup instead of buying. The popup's amount and price follow the pack tapped: candy
            // for the first, fishheads for the second.
            Server.Tables["CardPacks"]["0"]["cost"] = 1500L;
            Server.Tables["CardPacks"]["1"]["cost"] = 250L;
        }).ToHome())
        {
            var popup = Play.Get<NotEnoughCurrencyPopupManager>();
            play.Tap("HomeScreenUIManager.CardPacksButtonPressed");
            play.Tap("ShopCardItemEntry[0].OnClick");
            Assert.True(Play.Shown(popup.notEnoughCurrencyPopupPanel));
            Assert.Equal(new[] { "1000", "$0.99" }, new[] { popup.amountOfCurrencyText.text, popup.priceForItemText.text });
            play.Tap("ShopCardItemEntry[1].OnClick");
            Assert.Equal(new[] { "100", "$1.99" }, new[] { popup.amountOfCurrencyText.text, popup.priceForItemText.text });
            // After 3.1 seconds the popup has closed by itself, and no pack opening reached the
            // server.
            play.Run(3.1f);
            Assert.False(Play.Shown(popup.notEnoughCurrencyPopupPanel));
            Assert.DoesNotContain("[GameServer] OpenCardPack", play.Log);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void APaidBundleIsCreditedByTheServerTheStoreSaysSoAndTheAnalyticsGetItsRevenue()
    {
        using (var play = new Play().ToHome())
        {
            play.Tap("HUDUIManager.BuyGemsButtonTapped");
            int gems = play.Account.Gems;
            // The next billing purchase succeeds with receipt-1, and the server accepts that
            // receipt as paid, so the purchase is validated on both sides.
            Unibiller.TestSucceedNextPurchase("receipt-1");
            Server.TestMarkReceiptPaid("receipt-1");
            play.Tap("ShopItemEntry[0].OnClick");
            play.RunUntil(() => play.Log.Contains("IAP purchase success, receipt validated"), what: "the purchase");
            // The bundle credits 100 gems, and both the message and the HUD report it.
            Assert.Equal(gems + 100, play.Account.Gems);
            Assert.Equal(Play.Term("mfYouBought") + " 100 " + Play.Term("mfFishheadsEx"), Play.Message.messageText.text);
            Assert.Equal(play.Account.Gems.ToString(), Play.Get<HUDUIManager>().gemText.text);
            // The revenue event's productId names the product bought, and its price must equal
            // that product's priceUSD as a double. Facebook's purchase event carries the same
            // product id, and DeltaDNA's transaction records a lifetime count of 1 and the
            // account's lifetime spend.
            var revenue = Amplitude.Events.Single(e => e.name == "revenue").properties;
            StoreProduct product = IAPManager.Instance.storeProducts.Single(p => p.productID == (string)revenue["productId"]);
            Assert.Equal((double)product.priceUSD, revenue["price"]);
            Assert.Contains(Facebook.Unity.FB.AppEvents, e => e.name == "fb_mobile_purchase" && (string)e.parameters["productID"] == product.productID);
            var transaction = DeltaDNA.DDNA.Events.Last(e => e.name == "transaction").parameters;
            Assert.Equal(1, transaction["lifetimePurchaseNumber"]);
            Assert.Equal(play.Account.LifetimeSpend, transaction["lifetimeSpendValue"]);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void APackPastItsBuyLimitIsRefusedWithItsMessage()
    {
        // Pack row 1 gets a buy limit of 1. The first buy opens its three cards, and the second is
        // refused with the mNotPurchCardPack message, leaving the gems at 50.
        using (var play = new Play(() => Server.Tables["CardPacks"]["1"]["buylimit"] = 1L).ToHome())
        {
            play.Tap("HomeScreenUIManager.CardPacksButtonPressed");
            play.Tap("ShopCardItemEntry[1].OnClick");
            Reveal(play, 3);
            play.Tap("ShopCardItemEntry[1].OnClick");
            play.RunUntil(() => Play.Shown(Play.Message.messagePanel), what: "the refusal");
            Assert.Equal(Play.Term("mNotPurchCardPack"), Play.Message.messageText.text);
            Assert.Equal(50, play.Account.Gems);
            // Even 25 seconds after the refusal, no loading panel may be left up.
            play.Run(25);
            Assert.False(Play.Shown(Play.Get<LoadingScreenUIManager>().loadingPanel));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AFourOrFiveStarCardFromAStorePackIsRecordedAndCanBeShared()
    {
        using (var play = new Play(() =>
        {
            // Only weight5 is 1, and weight1 to weight4 are 0, so the first pack's draws are
            // five-star.
            foreach (int rarity in Enumerable.Range(1, 5)) Server.Tables["CardPacks"]["0"]["weight" + rarity] = rarity == 5 ? 1L : 0L;
        }).ToHome())
        {
            play.Tap("HomeScreenUIManager.CardPacksButtonPressed");
            play.Tap("ShopCardItemEntry[0].OnClick");
            // The high-rarity draw starts a recording, and the results panel offers its share
            // button. 3.1 seconds later the recording has stopped, with the 5-star event in its
            // metadata.
            play.RunUntil(() => Everyplay.IsRecording(), what: "the recording");
            var results = Play.Get<UpgradeResultsScreenUIManager>();
            play.RunUntil(() => Play.Shown(results.resultsPanel), what: "the first card");
            Assert.True(results.everyPlayShareCardOpenedButton.gameObject.activeSelf);
            play.Run(3.1f);
            Assert.False(Everyplay.IsRecording());
            Assert.Equal("5-star Card!!!", Everyplay.Metadata["event"]);
            Assert.Empty(play.Errors);
        }
    }
}
