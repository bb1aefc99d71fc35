// Stand-in for the game server's player account (in memory): decks, currencies, energy, progress, and the player object sent to the client.
using System;
using System.Collections.Generic;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace GameServer
{
    // One deck entry; Id -1 is a removed card (sent as {} so the other deck indices keep their place).
    public class DeckCard
    {
        public int Id = -1, Evolution = 1, Level = 1, AttackBonus, DefenseBonus, Durability = 1, Quantity = 1;
        public DateTime? Sleep;
    }

    public class Account
    {
        public string Key, Connect, Token, FacebookId, Name, CustomerServiceId;
        public bool Banned, UseFBProfileImage;
        public int Faction = -1, LeaderCardId = -1, Quest, AreaKills, QuestEnergy, PvpEnergy, Coins, Gems, Level = 1, Xp;
        public int DailyRewardCount, DailyRewardInSet, AdViews, DailyScore, WeeklyScore, LifetimeSpend, Purchases;
        public DateTime Started, LastLogin, DailyRewardOpened, AdDay, QuestRefillFrom, PvpRefillFrom;
        public int[] Tickets = { 2, 0, 0 };
        public int[] Lessons = new int[5];
        public List<int> PacksOpened = new List<int>(), Pieces = new List<int>();
        public List<DeckCard> Characters = new List<DeckCard>(), Creatures = new List<DeckCard>(), Stacks = new List<DeckCard>();
        // formationCards as the client sent them: 15 entries, row-major, row 0 in front.
        public List<Row> Formation = new List<Row>();
        // Slots of the current quest's opponent formation already beaten (kept until the quest is won).
        public List<int> QuestKilled = new List<int>();
        internal readonly List<Row> EventResults = new List<Row>();
        internal readonly List<object[]> StolenKeys = new List<object[]>();

        public Account(string connect, string token)
        {
            Connect = connect;
            Token = token;
            Key = Server.NewKey("player");
            CustomerServiceId = "CS-" + Key.Substring(6);
            Name = "Player " + Key.Substring(6);
            Clear();
        }

        // A blank account (no faction, no cards); Setup gives it a faction and its starting decks.
        public void Clear()
        {
            Faction = LeaderCardId = -1;
            Quest = AreaKills = Xp = DailyRewardCount = DailyRewardInSet = AdViews = DailyScore = WeeklyScore = 0;
            Level = 1;
            Coins = Server.Var("startingCoins");
            Gems = Server.Var("startingGems");
            QuestEnergy = MaxQuestEnergy;
            PvpEnergy = Server.Var("maxPVPEnergy");
            Started = LastLogin = QuestRefillFrom = PvpRefillFrom = Server.Now;
            // A new account's first daily reward is due on its next day.
            DailyRewardOpened = Server.Now.AddHours(Server.Var("dailyRewardTimeZoneOffset", -7));
            AdDay = default(DateTime);
            Tickets = new[] { 2, 0, 0 };
            Lessons = new int[5];
            PacksOpened.Clear(); Pieces.Clear(); Characters.Clear(); Creatures.Clear(); Stacks.Clear(); QuestKilled.Clear();
            Formation = Enumerable.Range(0, Slots).Select(i => new Row()).ToList();
        }

        // The faction's two starting leader cards, twice each, in the front row; its first stack card behind them.
        public void Setup(int faction, int leaderCardId, string name)
        {
            Faction = faction < 0 || faction > 2 ? 0 : faction;
            List<int> leaders = Server.Ints(Server.Load("StartingLeaderCards", Faction.ToString()), "cards");
            LeaderCardId = Server.Find("Cards", leaderCardId) != null ? leaderCardId : leaders[0];
            if (!string.IsNullOrEmpty(name)) Name = name;
            foreach (int id in leaders.Concat(leaders)) Characters.Add(new DeckCard { Id = id });
            Stacks.Add(new DeckCard { Id = Server.ReadInt(Server.Rows("StackCards")[0], "id"), Quantity = 10 });
            for (int i = 0; i < Characters.Count && i < Server.Var("formationColumns", 5); i++)
                Formation[i] = new Row { { "index", i }, { "cardtype", 0 } };
            Formation[Server.Var("formationColumns", 5) + Server.Var("formationCenterColumn", 2)] = new Row { { "index", 0 }, { "cardtype", 2 }, { "quantity", 10 } };
        }

        internal static int Slots { get { return Server.Var("formationRows", 3) * Server.Var("formationColumns", 5); } }
        // Mirrors GameManager.GetMaxEnergy(level, 0).
        public int MaxQuestEnergy { get { return Server.ReadInt(Server.Range("PlayerLevelStats", "byLevel", new object[] { Level }).FirstOrDefault(), "baseenergy"); } }
        public int Score(bool daily) { return daily ? DailyScore : WeeklyScore; }

        public List<DeckCard> Deck(int cardType)
        {
            return cardType == 0 ? Characters : cardType == 1 ? Creatures : cardType == 2 ? Stacks : null;
        }

        public int SlotType(int slot) { return Formation[slot].ContainsKey("cardtype") ? Server.ReadInt(Formation[slot], "cardtype") : -1; }
        public int SlotIndex(int slot) { return Formation[slot].ContainsKey("index") ? Server.ReadInt(Formation[slot], "index") : Server.ReadInt(Formation[slot], "id"); }
        public bool HasFormation { get { return Enumerable.Range(0, Formation.Count).Any(i => SlotCard(i) != null); } }

        // The deck card a formation slot holds, or null.
        public DeckCard SlotCard(int slot) { return Card(Deck(SlotType(slot)), SlotIndex(slot)); }

        // The card at that index of the deck, or null (none there, or removed).
        public static DeckCard Card(List<DeckCard> deck, int index)
        {
            return deck != null && index >= 0 && index < deck.Count && deck[index].Id >= 0 ? deck[index] : null;
        }

        // Empties the formation slots that refer to that deck entry.
        public void ClearSlots(int cardType, int index)
        {
            for (int i = 0; i < Formation.Count; i++)
                if (SlotType(i) == cardType && SlotIndex(i) == index) Formation[i] = new Row();
        }

        // Levels up while the XP reaches the level's xptonextlevel (up to the last level); a level up refills quest energy.
        public void GainXp(int xp)
        {
            Xp += xp;
            List<Row> levels = Server.Range("PlayerLevelStats", "byLevel", null);
            while (Level < levels.Count && Xp >= Server.ReadInt(levels[Level - 1], "xptonextlevel"))
            {
                Xp -= Server.ReadInt(levels[Level - 1], "xptonextlevel");
                Level++;
                QuestEnergy = Math.Max(QuestEnergy, MaxQuestEnergy);
            }
        }

        public void SpendQuestEnergy(int amount)
        {
            if (QuestEnergy >= MaxQuestEnergy) QuestRefillFrom = Server.Now;
            QuestEnergy = Math.Max(0, QuestEnergy - amount);
        }

        public void SpendPvpEnergy(int amount)
        {
            if (PvpEnergy >= Server.Var("maxPVPEnergy")) PvpRefillFrom = Server.Now;
            PvpEnergy = Math.Max(0, PvpEnergy - amount);
        }

        // Timed refills: a point of energy per questEnergyMinutesToRefill / pvpEnergyMinutesToRefill, a sleeping
        // creature wakes after deckCost * creatureDurabilityMinutesToRefill (as DeckBuilderUIManager.CreatureWake counts).
        internal void Recharge(DateTime now)
        {
            if (Refill(ref QuestEnergy, MaxQuestEnergy, ref QuestRefillFrom, Server.ReadDouble(Server.Vars, "questEnergyMinutesToRefill"), now))
                Server.Push(this, "TimedEnergyRefill", "ResultSuccess", true, (float)QuestEnergy);
            if (Refill(ref PvpEnergy, Server.Var("maxPVPEnergy"), ref PvpRefillFrom, Server.ReadDouble(Server.Vars, "pvpEnergyMinutesToRefill"), now))
                Server.Push(this, "TimedEnergyRefill", "ResultSuccess", false, (float)PvpEnergy);
            for (int i = 0; i < Creatures.Count; i++)
            {
                DeckCard c = Creatures[i];
                if (c.Sleep != null && now >= c.Sleep.Value.AddMinutes(SleepMinutes(c)))
                {
                    c.Sleep = null;
                    c.Durability = c.Level;
                    Server.Push(this, "TimedCreatureRecharge", i);
                }
            }
        }

        static bool Refill(ref int energy, int max, ref DateTime from, double minutes, DateTime now)
        {
            if (energy >= max || minutes <= 0) { from = now; return false; }
            int points = (int)((now - from).TotalMinutes / minutes);
            if (points <= 0) return false;
            energy = Math.Min(max, energy + points);
            from = from.AddMinutes(points * minutes);
            return true;
        }

        internal double SleepMinutes(DeckCard creature)
        {
            return Server.ReadInt(Server.Find("MetaCreatures", creature.Id), "deckcost") * Server.ReadDouble(Server.Vars, "creatureDurabilityMinutesToRefill");
        }

        // A creature whose pieces are all held is completed: one of each piece is used up and the creature
        // joins the deck (or, already owned, gains a level up to 5). Returns the completed creature ids.
        public List<int> CompleteCreatures()
        {
            var done = new List<int>();
            foreach (Row creature in Server.Rows("MetaCreatures"))
            {
                List<int> pieces = ((List<object>)creature["CreaturePieces"]).Select(p => Server.ReadInt((Row)p, "id")).ToList();
                if (pieces.Count == 0 || !pieces.All(Pieces.Contains)) continue;
                foreach (int p in pieces) Pieces.Remove(p);
                int id = Server.ReadInt(creature, "id");
                DeckCard owned = Creatures.FirstOrDefault(c => c.Id == id);
                if (owned == null) Creatures.Add(owned = new DeckCard { Id = id, Level = 0 });
                owned.Level = Math.Min(5, owned.Level + 1);
                owned.Durability = owned.Level;
                owned.Sleep = null;
                done.Add(id);
            }
            return done;
        }

        // The player object of NetworkController.HandlePlayerObject.
        public Row ToJson()
        {
            return new Row {
                { "username", Name }, { "leaderCardID", LeaderCardId }, { "currentQuest", Quest }, { "currentAreaCardsKilled", AreaKills },
                { "questEnergy", QuestEnergy }, { "PVPEnergy", PvpEnergy }, { "coins", Coins }, { "gems", Gems }, { "level", Level }, { "XP", Xp },
                { "useFBProfileImage", UseFBProfileImage }, { "tutorialComplete", true }, { "lastLogin", Server.Date(LastLogin) },
                { "lifetimeSpend", LifetimeSpend }, { "lifetimePurchaseNumber", Purchases }, { "dateStarted", Server.Date(Started) },
                { "dailyRewardCount", DailyRewardCount }, { "dailyRewardCountInSet", DailyRewardInSet }, { "dailyRewardLastOpened", Server.Date(DailyRewardOpened) },
                { "customerServiceID", CustomerServiceId }, { "dailyEventScore", DailyScore }, { "weeklyEventScore", WeeklyScore }, { "adViewsToday", AdViews },
                { "achievementRewards", Lessons }, { "tickets", Tickets }, { "cardPacksOpened", PacksOpened },
                { "characterDeck", Characters.Select(c => c.Id < 0 ? new Row() : new Row { { "id", c.Id }, { "evolution", c.Evolution }, { "level", c.Level }, { "attackBonus", c.AttackBonus }, { "defenseBonus", c.DefenseBonus } }).ToList() },
                { "creatureDeck", Creatures.Select(CreatureJson).ToList() },
                { "stackDeck", Stacks.Select(c => c.Id < 0 ? new Row() : new Row { { "id", c.Id }, { "quantity", c.Quantity } }).ToList() },
                { "formationCards", Formation }, { "pvpCreatureSlots", new List<object>() } };
        }

        static Row CreatureJson(DeckCard c)
        {
            if (c.Id < 0) return new Row();
            var row = new Row { { "id", c.Id }, { "durability", c.Durability }, { "level", c.Level } };
            if (c.Sleep != null) row["sleep"] = Server.Date(c.Sleep.Value);
            return row;
        }

        // The opponent object of NetworkController.HandlePVPOpponent, with the 15-slot formation.
        public Row OpponentJson()
        {
            var formation = new List<object>();
            for (int i = 0; i < Formation.Count; i++)
            {
                DeckCard c = SlotCard(i);
                int type = SlotType(i);
                if (c == null || (type == 1 && c.Durability <= 0)) formation.Add(new Row());
                else if (type == 0) formation.Add(new Row { { "cardtype", 0 }, { "id", c.Id }, { "evolution", c.Evolution }, { "level", c.Level } });
                else if (type == 1) formation.Add(new Row { { "cardtype", 1 }, { "id", c.Id }, { "level", c.Level }, { "durability", c.Durability } });
                else formation.Add(new Row { { "cardtype", 2 }, { "id", c.Id }, { "quantity", StackQuantity(i) } });
            }
            return new Row { { "key", Key }, { "username", Name }, { "level", Level }, { "XP", Xp }, { "leaderCardID", LeaderCardId }, { "score", DailyScore }, { "formation", formation } };
        }

        public int StackQuantity(int slot)
        {
            DeckCard c = SlotCard(slot);
            return c == null ? 0 : Math.Min(c.Quantity, Formation[slot].ContainsKey("quantity") ? Server.ReadInt(Formation[slot], "quantity") : c.Quantity);
        }
    }
}
