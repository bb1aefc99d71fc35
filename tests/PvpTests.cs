// The PvP jobs: creature-key duels, a creature completed and unlocked, stolen keys, event battles and ranks.
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Xunit;
using Row = System.Collections.Generic.Dictionary<string, object>;

/// <summary>
/// Checks the PvP flows on a fresh server holding the player and three test accounts: key duels, a
/// creature completed from its keys, keys stolen by other accounts, and event ranks. Each test
/// boots to Home with WithOpponents and changes server account fields directly. It then drives the
/// game with Play's taps and frame loops and compares the screens with the server's accounts.
/// Player is the first server account and Opponents are the rest, which holds because WithOpponents
/// waits for exactly four accounts.
/// </summary>
public class PvpTests
{
    static Account Player { get { return Server.Accounts[0]; } }
    static IEnumerable<Account> Opponents { get { return Server.Accounts.Skip(1); } }

    // The server's account holds these keys and the game downloads them, as at login.
    static void GiveKeys(Play play, params int[] pieces)
    {
        // The pieces are added on the server and the game is asked to download them. The wait
        // compares counts, so a key held twice counts twice.
        Player.Pieces.AddRange(pieces);
        Play.Get<NetworkController>().GetPlayersCreaturePieces();
        play.RunUntil(() => Play.Game.playerStats.creaturePieces.Count == Player.Pieces.Count, what: "the keys");
    }

    static string KeyCount(int slot) { return Play.Get<PVPCreatureScreenUIManager>().currentCreatureKeysGroup.myKeys[slot].keyCountText.text; }

    [Fact]
    public void AWonCreatureDuelAddsItsKeyAndTooLittleEnergyOpensTheRefill()
    {
        using (Play play = new Play().ToHome().WithOpponents())
        {
            // Exactly one duel's cost in PvP energy, so after the first duel the next attempt must
            // open the refill.
            Player.PvpEnergy = Play.Game.pvpCreatureBattleEnergyCost;
            play.ToKeyDuel();
            var screen = Play.Get<PVPCreatureScreenUIManager>();
            Assert.Equal("Livid", screen.currentCreatureNameText.text);
            Assert.Equal(0, screen.selectedCreaturePieceId);
            Assert.Equal("0", KeyCount(0));
            // Only opponents holding the selected key are listed, and here two of the three do.
            Assert.Equal(2, screen.targetPlayersList.Count);
            // The entry's opponent key finds that account on the server, so its pieces can be
            // checked before and after the duel.
            Account opponent = Server.FindAccount(screen.targetPlayersList[0].GetComponent<PVPPlayerEntryItem>().myOpponentStats.key);
            Assert.Contains(0, opponent.Pieces);

            // Winning moves key 0 from that opponent to the player, on the server.
            play.WinDuel();
            Assert.Equal(new[] { 0 }, Player.Pieces);
            Assert.DoesNotContain(0, opponent.Pieces);
            play.Tap("BattleUIManager.ConfirmPressed");
            play.RunUntil(() => Play.Get<PVPPlayerEntryItem>() != null, what: "the creature screen");
            Assert.Equal("1", KeyCount(0));
            // After the win, the count of key 0 reads 1 and the selection moves on to key 1.
            Assert.Equal(1, screen.selectedCreaturePieceId);

            // The duel spent the last of the PvP energy: the next one opens the refill and asks nothing.
            int requests = play.Count("[GameServer] RequestPVPDetails");
            play.Tap("PVPPlayerEntryItem.OnPlayerCreatureBattleClicked");
            Assert.True(Play.Shown(Play.Get<EnergyRefillUIManager>().energyRefillPanel));
            Assert.Equal(requests, play.Count("[GameServer] RequestPVPDetails"));
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void TheLastKeyCompletesTheCreatureWhichIsUnlockedAndOpensTheDeckBuilderOnTheCreatureTab()
    {
        using (Play play = new Play().ToHome().WithOpponents())
        {
            // The player holds keys 1 to 4, with key 1 twice, so key 0 is the only one missing.
            GiveKeys(play, 1, 1, 2, 3, 4);
            play.ToKeyDuel();
            // Below unlimitedKeysAtLevel a key held maxKeyCount times cannot be picked; another can.
            var screen = Play.Get<PVPCreatureScreenUIManager>();
            // Key 1, held twice, is refused and the selection stays at 0; key 2, held once, is
            // accepted.
            play.Tap("PVPCreatureKey[1].KeyPressed");
            Assert.Equal(0, screen.selectedCreaturePieceId);
            play.Tap("PVPCreatureKey[2].KeyPressed");
            Assert.Equal(2, screen.selectedCreaturePieceId);
            play.Tap("PVPCreatureKey[0].KeyPressed");
            play.RunUntil(() => Play.Get<PVPPlayerEntryItem>() != null, what: "the opponents holding key 0");
            play.WinDuel();
            // Completing the creature used one of each key from 0 to 4, which leaves the extra key
            // 1, and gives creature 0 at level 1.
            Assert.Equal(new[] { 1 }, Player.Pieces);
            Assert.Equal(1, Player.Creatures.Single(c => c.Id == 0).Level);

            play.Tap("BattleUIManager.ConfirmPressed");
            play.RunUntil(() => Play.Shown(screen.creatureUnlockedPanel), what: "the creature unlocked panel");
            // The back button is hidden while the unlocked panel is shown.
            Assert.False(Play.Shown(screen.backButton));
            play.Tap("PVPCreatureScreenUIManager.PVPCreatureUnlockedContinueButtonPressed");
            var unlock = Play.Get<CreatureUnlockUIManager>();
            Assert.True(Play.Shown(unlock.creatureUnlockPanel));
            Assert.Equal("Livid", unlock.creatureName.text);
            Assert.Equal(new[] { 1 }, Play.Game.playerStats.creaturePieces);

            play.Tap("CreatureUnlockUIManager.DeckBuilderButtonPressed");
            play.Run(0.5f);
            var deckBuilder = Play.Get<DeckBuilderUIManager>();
            Assert.True(Play.Shown(deckBuilder.deckBuilderPanel));
            // A single column in the card grid marks the deck builder as opened on its creature
            // tab.
            Assert.Equal(1, deckBuilder.deckCardLayoutGroup.GetComponent<UnityEngine.UI.GridLayoutGroup>().constraintCount);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void KeysStolenByOtherAccountsShowOnTheJourneyBadgeAndTheCreatureScreen()
    {
        using (Play play = new Play().ToHome().WithOpponents())
        {
            // Key 0 is held twice, so two thefts leave the player with no keys.
            GiveKeys(play, 0, 0);
            Player.Formation = Player.Formation.Select(slot => new Row()).ToList();
            // Two other accounts each win a duel for the player's key 0 (held twice), from their own connection.
            foreach (Account thief in Opponents.Take(2))
            {
                // Each thief opens its own room with callbacks that ignore everything. It then
                // sends the messages a game sends: it authenticates, finds opponents for key 0,
                // requests the player's details and starts the battle.
                Room room = Server.Join("MainRoom", (type, values) => { }, reason => { });
                room.Receive("Authenticate", new object[] { thief.Connect, thief.Token, "", "", "", "", "", "", "", "", thief.Faction, thief.LeaderCardId, "", "", "" });
                room.Receive("FindPVPOpponents", new object[] { 0 });
                room.Receive("RequestPVPDetails", new object[] { Player.Key });
                room.Receive("StartBattle", new object[] { 1, 0 });
            }
            play.Run(0.5f);
            var home = Play.Get<HomeScreenUIManager>();
            Assert.True(Play.Shown(home.journeyNotification));
            // Two keys were stolen, but the badge reads 1.
            Assert.Equal("1", home.journeyNotificationText.text);
            Assert.Empty(Play.Game.playerStats.creaturePieces);

            play.ToKeyDuel();
            var screen = Play.Get<PVPCreatureScreenUIManager>();
            Assert.True(Play.Shown(screen.keyStolenBanner));
            // The stealers text begins with the second thief's name and ends with the creature's
            // name.
            Assert.StartsWith(Opponents.ElementAt(1).Name + " ", screen.keyStealersText.text);
            Assert.EndsWith(" Livid I", screen.keyStealersText.text);
            // The game's list of stealers is empty once the creature screen has shown them.
            Assert.Empty(Play.Game.keyStealers);
            Assert.Empty(play.Errors);
        }
    }

    [Fact]
    public void AnEventBattleAddsItsPointsToTheDailyAndWeeklyRanks()
    {
        using (Play play = new Play().ToHome().WithOpponents())
        {
            int n = 0;
            // The opponents score 1, 2 and 3, with the same value for daily and weekly.
            foreach (Account opponent in Opponents) opponent.DailyScore = opponent.WeeklyScore = ++n;
            play.Tap("HomeScreenUIManager.RankingButtonPressed");
            var events = Play.Get<EventScreenUIManager>();
            play.RunUntil(() => Play.Get<PVPPlayerEntryItem>() != null && !Play.Shown(Play.Get<LoadingScreenUIManager>().loadingPanel), what: "the event screen");
            // Before any event battle the player has 0 points and no tier.
            Assert.Equal("0", events.playerScoreText.text);
            Assert.Equal("No Tier", events.playerTierText.text);

            play.WinDuel("PVPPlayerEntryItem.OnPlayerEventBattleClicked");
            int points = Player.DailyScore;
            Assert.True(points > 0);
            // One event battle adds the same points to the daily and weekly scores, and the battle
            // screen shows that total.
            Assert.Equal(points, Player.WeeklyScore);
            Assert.Equal(points.ToString(), Play.Get<BattleUIManager>().pointsTotal.text);

            play.Tap("BattleUIManager.ConfirmPressed");
            // Waits until the reward panel shows and the game's daily rank reads 1.
            play.RunUntil(() => Play.Shown(events.rewardPanel) && Play.Game.playerStats.dailyEventRank == 1, what: "the ranks");
            Assert.Equal(points.ToString(), events.playerScoreText.text);
            Assert.Equal("Daily Top 10%", events.playerTierText.text);
            // The reward rows show each tier's lowest score; the player's own tier row is marked with the player's name.
            var rows = events.eventRewardInfoLayoutGroup.GetComponentsInChildren<EventRewardListItem>();
            Assert.Equal(new[] { points.ToString(), "1" }, rows.Select(r => r.pointsTillNextTierText.text));
            // The first row carries the player's name and the second carries the opponent scoring
            // 1.
            Assert.Equal(new[] { Player.Name, Opponents.First().Name }, rows.Select(r => r.nameText.text));
            Assert.True(rows[0].currentTierImage.enabled);

            play.Tap("EventScreenUIManager.WeeklyButtonPressed");
            // The event name changing to the weekly one marks the weekly data as loaded.
            play.RunUntil(() => events.eventNameText.text == "Weekly Event", what: "the weekly rank");
            Assert.Equal(points.ToString(), events.playerScoreText.text);
            Assert.Equal("Weekly Top 10%", events.playerTierText.text);
            play.Tap("EventScreenUIManager.LeaderboardButtonPressed");
            Assert.True(Play.Shown(events.leaderboardPanel));
            Assert.Empty(play.Errors);
        }
    }
}
