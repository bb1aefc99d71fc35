// Stand-in for the game server's "MainRoom": one per connection; answers each LobbyRequest NetworkController sends with the LobbyMessage it reads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Velnorel.MiniJSON;
using Row = System.Collections.Generic.Dictionary<string, object>;
using static GameServer.Server;

namespace GameServer
{
    public class Room
    {
        const string Success = "ResultSuccess", Fail = "ResultFail";
        // The game's ServerErrorCode values.
        const int None = 0, NotEnoughEnergy = 1, NotEnoughCoins = 2, NotEnoughGems = 3, LockedQuest = 4, EmptyFormation = 5,
            CardPackBuyLimitReached = 6, UnableToLoadCardPack = 7, UnableToLoadCharacterCardDB = 8, UnableToLoadQuestOpponentFormation = 9, Banned = 10;
        // GameManager.energyRubyCost: gems per energy refill (a client constant).
        const int EnergyGemCost = 100;

        public Account Account { get; private set; }
        readonly Action<string, object[]> send;
        readonly Action<string> dropped;
        bool closed;
        int pvpPiece = -1;
        Account opponent;
        Battle battle;

        internal Room(Action<string, object[]> send, Action<string> dropped)
        {
            this.send = send;
            this.dropped = dropped;
        }

        // The client left (Connection.Disconnect).
        public void Leave()
        {
            closed = true;
            Rooms.Remove(this);
        }

        internal void Close() { closed = true; }

        internal void Kick(string reason)
        {
            Leave();
            dropped(reason);
        }

        internal void Send(string type, params object[] values)
        {
            if (!closed) send(type, values);
        }

        string PlayerJson { get { return Json.Serialize(Account.ToJson()); } }
        string Pieces { get { return Json.Serialize(Account.Pieces); } }

        public void Receive(string type, object[] v)
        {
            if (closed) return;
            Tick();
            Debug.Log("[GameServer] " + type);
            if (Account == null && type != "Authenticate" && type != "RequestQuestDetails")
            {
                Debug.LogWarning("[GameServer] " + type + " before Authenticate is ignored");
                return;
            }
            try { Handle(type, v, Account); }
            catch (Exception e) { Debug.LogError("[GameServer] " + type + " failed: " + e); }
        }

        void Handle(string type, object[] v, Account a)
        {
            switch (type)
            {
                case "Authenticate": Authenticate(v); break;
                case "ChangePlayerName":
                    string name = ((string)v[0]).Trim();
                    if (name.Length == 0 || name.Length > Var("nameMaxLength", 20)) Send("ChangePlayerNameResult", Fail, None);
                    else { a.Name = name; Send("ChangePlayerNameResult", Success, name); }
                    break;
                case "SetPlayerFaction":
                    int faction = (int)v[0];
                    if (faction < 0 || faction > 2) { Send("PlayerFactionResult", Fail, None); break; }
                    if (a.Faction < 0) a.Setup(faction, -1, null); else a.Faction = faction;
                    Send("PlayerFactionResult", Success, PlayerJson);
                    break;
                case "FindPVPOpponents":
                    pvpPiece = (int)v[0];
                    var found = Accounts.Where(o => o != a && !o.Banned && o.HasFormation && (pvpPiece < 0 || o.Pieces.Contains(pvpPiece)));
                    Send("FindPVPOpponentsResult", Success, Json.Serialize(found.Take(10).Select(o => o.OpponentJson()).ToList()));
                    break;
                case "RequestPVPDetails":
                    Account other = FindAccount((string)v[0]);
                    if (other == null || other == a) Send("PVPDetailsResult", Fail, "Opponent not found");
                    else if (a.PvpEnergy < PvpCost(pvpPiece < 0 ? 2 : 1)) Send("PVPDetailsResult", Fail, "NECost");
                    else { opponent = other; Send("PVPDetailsResult", Success, Json.Serialize(other.OpponentJson())); }
                    break;
                case "RequestQuestDetails": QuestDetails((int)v[0], a); break;
                case "StartBattle": StartBattle((int)v[0], (int)v[1], a); break;
                case "ContinueBattle":
                    if (battle == null || battle.Type != 0 || a.QuestEnergy < ReadInt(Find("Quests", battle.Quest), "energy")) Send("ContinueBattleResult", Fail);
                    else QuestRound(a);
                    break;
                case "UpdateFormation":
                    var cards = (Json.Deserialize((string)v[0]) as Row)?["formationCards"] as List<object>;
                    if (cards == null || cards.Count != Account.Slots) { Send("UpdateFormationResult", Fail, "A formation has " + Account.Slots + " slots"); break; }
                    a.Formation = cards.Select(c => (Row)c).ToList();
                    Send("UpdateFormationResult", Success);
                    break;
                case "PurchaseEnergy":
                    if (a.Gems < EnergyGemCost) { Send("PurchaseEnergyResult", Fail, NotEnoughGems); break; }
                    a.Gems -= EnergyGemCost;
                    if ((bool)v[0]) a.QuestEnergy = Math.Max(a.QuestEnergy, a.MaxQuestEnergy);
                    if ((bool)v[1]) a.PvpEnergy = Math.Max(a.PvpEnergy, Var("maxPVPEnergy"));
                    Send("PurchaseEnergyResult", Success, PlayerJson);
                    break;
                case "IAPPurchase":
                    Row product = Server.Range("StoreProducts", "byProductID", new[] { v[0] }).FirstOrDefault();
                    if (product == null || !paidReceipts.Remove((string)v[1])) { Send("IAPPurchaseResult", Fail); break; }
                    if (ReadInt(product, "type") == 0) a.Coins += ReadInt(product, "value"); else a.Gems += ReadInt(product, "value");
                    a.Purchases++;
                    a.LifetimeSpend += (int)Math.Round(ReadDouble(product, "dollars") * 100);
                    Send("IAPPurchaseResult", Success, PlayerJson, (string)v[0]);
                    break;
                case "EnhanceCard": Enhance((int)v[0], (int)v[1], (int)v[2], a); break;
                case "EvolveCard": Evolve((int)v[0], (int)v[1], a); break;
                case "OpenCardPack":
                    object opened = OpenPack((int)v[0], true, a);
                    if (opened is int) Send("OpenCardPackResult", Fail, (int)opened);
                    else Send("OpenCardPackResult", Success, Json.Serialize(opened), PlayerJson);
                    break;
                case "SellCards": Sell((string)v[0], a); break;
                case "Feedback":
                    Feedback.Add((string)v[0] + ": " + (string)v[1]);
                    Send("FeedbackResult");
                    break;
                case "ChangeLeaderCardID":
                    a.UseFBProfileImage = (bool)v[1];
                    if (!a.Characters.Any(c => c.Id == (int)v[0])) { Send("ChangeLeaderCardIDResult", Fail); break; }
                    a.LeaderCardId = (int)v[0];
                    Send("ChangeLeaderCardIDResult", Success);
                    break;
                case "OpenDailyReward": DailyReward(a); break;
                case "WakeCreature":
                    DeckCard creature = a.Creatures.FirstOrDefault(c => c.Id == (int)v[0] && c.Sleep != null);
                    if (creature == null) { Send("WakeCreatureResult", Fail, None); break; }
                    // Mirrors DeckBuilderUIManager.CreatureWake: minutes left (whole minutes slept taken off) * creatureWakeCostPerMinute.
                    int cost = Math.Max(0, (int)a.SleepMinutes(creature) - (int)(Now - creature.Sleep.Value).TotalMinutes) * Var("creatureWakeCostPerMinute", 2);
                    if (a.Gems < cost) { Send("WakeCreatureResult", Fail, NotEnoughGems); break; }
                    a.Gems -= cost;
                    creature.Sleep = null;
                    creature.Durability = creature.Level;
                    Send("WakeCreatureResult", Success, creature.Id, PlayerJson);
                    break;
                case "AdViewReward":
                    DateTime day = Now.AddHours(Var("dailyRewardTimeZoneOffset", -7)).Date;
                    if (a.AdDay != day) { a.AdDay = day; a.AdViews = 0; }
                    if (a.AdViews >= Var("adViewDailyLimit", 20)) { Send("AdViewRewardResult", Fail, None); break; }
                    a.AdViews++;
                    a.Gems++;
                    Send("AdViewRewardResult", Success, PlayerJson);
                    break;
                case "AchievementGet":
                    int lesson = (int)v[0];
                    List<int> lessonGems = Ints(Vars, "lessonRewardGems");
                    if (lesson < 0 || lesson >= a.Lessons.Length || a.Lessons[lesson] != 0) { Send("AchievementGetResult", Fail); break; }
                    a.Lessons[lesson] = 1;
                    int gems = lesson < lessonGems.Count ? lessonGems[lesson] : 0;
                    a.Gems += gems;
                    Send("AchievementGetResult", Success, PlayerJson, lesson, 0, gems);
                    break;
                case "ConnectFacebookAccount":
                    string fb = (string)v[0];
                    Account owner = Accounts.FirstOrDefault(o => o.FacebookId == fb || (o.Connect == "facebook" && o.Token == fb));
                    if (string.IsNullOrEmpty(fb) || (owner != null && owner != a)) Send("ConnectFacebookAccountResult", Fail, "That Facebook account belongs to another player");
                    else { a.FacebookId = fb; Send("ConnectFacebookAccountResult", Success); }
                    break;
                case "DebugGiveAllCards":
                    a.Characters = Rows("Cards").Select(r => new DeckCard { Id = ReadInt(r, "id") }).ToList();
                    a.Creatures = Rows("MetaCreatures").Select(r => new DeckCard { Id = ReadInt(r, "id") }).ToList();
                    a.Stacks = Rows("StackCards").Select(r => new DeckCard { Id = ReadInt(r, "id"), Quantity = 10 }).ToList();
                    a.Formation = Enumerable.Range(0, Account.Slots).Select(i => new Row()).ToList();
                    Row decks = a.ToJson();
                    Send("DebugGiveAllCardsResult", Success, Json.Serialize(new Row { { "characterDeck", decks["characterDeck"] }, { "creatureDeck", decks["creatureDeck"] }, { "stackDeck", decks["stackDeck"] } }));
                    break;
                case "DebugRefillEnergy":
                    a.QuestEnergy = Math.Max(a.QuestEnergy, a.MaxQuestEnergy);
                    a.PvpEnergy = Math.Max(a.PvpEnergy, Var("maxPVPEnergy"));
                    Send("DebugRefillEnergyResult", Success, a.QuestEnergy);
                    break;
                case "DebugGive50KCoins": a.Coins += 50000; Send("DebugGive50KCoinsResult", Success, a.Coins); break;
                case "DebugGive100Gems": a.Gems += 100; Send("DebugGive100GemsResult", Success, a.Gems); break;
                case "DebugResetAccount":
                    a.Clear();
                    battle = null;
                    Send("DebugResetAccountResult", Success, PlayerJson);
                    break;
                case "DebugCreateTestAccounts":
                    // Three players with their faction's starting formation, each holding every creature piece but one.
                    List<Row> creatures = Rows("MetaCreatures");
                    for (int n = 0; n < 3; n++)
                    {
                        var t = new Account("debug", NewKey("test"));
                        t.Setup(n, -1, "Tester " + (Accounts.Count + 1));
                        foreach (Row c in creatures) t.Pieces.AddRange(PieceIds(c).Where((p, k) => k != n));
                        t.DailyScore = t.WeeklyScore = Server.Random.Next(100, 1000);
                        Accounts.Add(t);
                    }
                    Send("DebugCreateTestAccountsResult", Success);
                    break;
                case "DebugGive5CreatureKeys":
                    List<int> all = Rows("MetaCreatures").SelectMany(PieceIds).ToList();
                    for (int k = 0; k < 5; k++) a.Pieces.Add(all[Server.Random.Next(all.Count)]);
                    Send("DebugGive5CreatureKeysResult", Success, Pieces);
                    CompleteCreatures();
                    break;
                case "DebugCreateFakeScores":
                    for (int k = v.Length > 0 ? (int)v[0] : 0; k > 0; k--)
                        FakeScores.Add(new Account("fake", NewKey("fake")) { Name = "Fake " + FakeScores.Count, DailyScore = Server.Random.Next(1, 1000), WeeklyScore = Server.Random.Next(1, 5000) });
                    Send("DebugCreateFakeScoresResult", Success);
                    break;
                case "DebugReplaySavedMatch":
                    // The client sends no match id and reads no reply: the last saved match's steps.
                    if (SavedMatches.Count == 0) Send("DebugReplaySavedMatchResult", Fail, "No saved match");
                    else Send("DebugReplaySavedMatchResult", Success, SavedMatches.Keys.Last(), SavedMatches.Values.Last());
                    break;
                default: Debug.LogWarning("[GameServer] unknown request " + type); break;
            }
        }

        void Authenticate(object[] v)
        {
            string connect = (string)v[0], token = (string)v[1];
            Account a = FindAccount(connect, token);
            if (a != null && a.Banned) { Send("LoginFailure", Fail, Banned, a.CustomerServiceId); return; }
            // New, or blank after DebugResetAccount: the chosen faction, its leader card and the starting decks.
            bool created = a == null || a.Faction < 0;
            if (a == null) Accounts.Add(a = new Account(connect, token));
            if (created) a.Setup((int)v[10], (int)v[11], (string)v[2]);
            Account = a;
            a.LastLogin = Now;
            if (created) Send("CreateAccountSuccess", PlayerJson, a.Key);
            else if (a.EventResults.Count == 0) Send("LoginSuccess", PlayerJson, Pieces, "", "", a.Key);
            else
            {
                Send("LoginSuccess", PlayerJson, Pieces, "", "", a.Key, Json.Serialize(a.EventResults));
                a.EventResults.Clear();
            }
            foreach (object[] key in a.StolenKeys) Send("KeyStolen", key);
            a.StolenKeys.Clear();
        }

        static void StealKey(Account victim, int piece, Account thief)
        {
            if (!victim.Pieces.Remove(piece)) return;
            object[] key = { piece, thief.Name, thief.Key };
            List<Room> online = Rooms.Where(r => r.Account == victim).ToList();
            if (online.Count == 0) victim.StolenKeys.Add(key);
            foreach (Room room in online) room.Send("KeyStolen", key);
        }

        void CompleteCreatures()
        {
            foreach (int id in Account.CompleteCreatures()) Push(Account, "CreatureCompletedResult", id, PlayerJson, Pieces);
        }

        static int PvpCost(int battleType) { return battleType == 1 ? Var("pvpBattleEnergyCost", 3) : Var("pvpEventBattleEnergyCost", 2); }
        static IEnumerable<int> PieceIds(Row creature) { return ((List<object>)creature["CreaturePieces"]).Select(p => ReadInt((Row)p, "id")); }

        // Mirrors GameManager.ComputeEnhanceCost: 75, 150, 225, 350, 700, 1400 per level below 10, 20, ... 60.
        static int EnhanceCost(int from, int to)
        {
            int[] price = { 75, 150, 225, 350, 700, 1400 };
            int total = 0;
            for (int i = Math.Max(0, from); i < to && i < 60; i++) total += price[i / 10];
            return total;
        }

        void QuestDetails(int quest, Account a)
        {
            List<Row> slots = Server.Range("MetaPVE", "byFormation", new object[] { quest });
            if (a != null && quest > a.Quest) { Send("QuestDetailsResult", Fail, LockedQuest); return; }
            if (Find("Quests", quest) == null || slots.Count != Account.Slots) { Send("QuestDetailsResult", Fail, UnableToLoadQuestOpponentFormation); return; }
            List<int> beaten = a != null && quest == a.Quest ? a.QuestKilled : new List<int>();
            var formation = slots.Select((r, i) => beaten.Contains(i) ? new Row { { "cardtype", -1 } }
                : new Row { { "id", ReadInt(r, "cardid") }, { "cardtype", ReadInt(r, "cardtype") }, { "level", ReadInt(r, "cardlevel", 1) }, { "quantity", ReadInt(r, "cardquantity", 1) } });
            Send("QuestDetailsResult", Success, Json.Serialize(formation.ToList()), quest);
        }

        void StartBattle(int type, int quest, Account a)
        {
            if (!a.HasFormation) { Send("StartBattleResult", Fail, EmptyFormation); return; }
            if (type == 0)
            {
                Row q = Find("Quests", quest);
                if (q == null || quest > a.Quest) { Send("StartBattleResult", Fail, LockedQuest); return; }
                if (a.QuestEnergy < ReadInt(q, "energy")) { Send("StartBattleResult", Fail, NotEnoughEnergy); return; }
                battle = new Battle(0, quest, Battle.FromAccount(a), Battle.FromQuest(quest, quest == a.Quest ? a.QuestKilled : new List<int>()));
                QuestRound(a);
                return;
            }
            if (opponent == null) { Send("StartBattleResult", Fail, None); return; }
            if (a.PvpEnergy < PvpCost(type)) { Send("StartBattleResult", Fail, NotEnoughEnergy); return; }
            a.SpendPvpEnergy(PvpCost(type));
            Account other = opponent;
            opponent = null;
            battle = new Battle(type, 0, Battle.FromAccount(a), Battle.FromAccount(other));
            while (!battle.Over && battle.Round < 50) battle.PlayRound();
            if (!battle.Over) battle.Winner = 1;
            bool won = battle.Winner == 0;
            int[] points = type == 2 ? EventPoints(won) : null;
            if (points != null) { a.DailyScore += points.Sum(); a.WeeklyScore += points.Sum(); }
            if (won && type == 1 && pvpPiece >= 0)
            {
                a.Pieces.Add(pvpPiece);
                StealKey(other, pvpPiece, a);
            }
            List<Row> steps = EndBattle(a);
            string match = NewKey("match");
            SavedMatches[match] = Json.Serialize(steps);
            var values = new List<object> { Success, Json.Serialize(steps), PlayerJson, "", false };
            if (points != null) values.AddRange(points.Cast<object>());
            Send("BattleResult", values.ToArray());
            Send("PVPMatchSaveResult", match);
            if (won && type == 1) CompleteCreatures();
        }

        // One quest round: every kill costs the quest's energy and gives as much XP, candy (energy * a multiplier
        // between questRewardCoinsMultiplierMin and Max), and by chance a stack card and a creature piece.
        // A won quest moves the account on to the next quest with a bronze ticket.
        void QuestRound(Account a)
        {
            Row quest = Find("Quests", battle.Quest);
            int energy = ReadInt(quest, "energy"), perCreature = Var("piecesPerCreature", 5);
            bool pieces = false;
            battle.Steps.Clear();
            battle.OnPlayerKill = victim =>
            {
                a.SpendQuestEnergy(energy);
                a.GainXp(energy);
                int coins = energy * Server.Random.Next(Var("questRewardCoinsMultiplierMin"), Var("questRewardCoinsMultiplierMax") + 1);
                a.Coins += coins;
                battle.Reward(true, 5, coins, -1);
                if (battle.Quest == a.Quest) { a.AreaKills++; a.QuestKilled.Add(victim.Origin); }
                if (Server.Random.Next(100) < Var("questRewardStackCardChance"))
                {
                    int stack = ReadInt(quest, "stackcard");
                    DeckCard owned = a.Stacks.FirstOrDefault(c => c.Id == stack);
                    if (owned == null) a.Stacks.Add(new DeckCard { Id = stack });
                    else owned.Quantity = Math.Min(owned.Quantity + 1, Var("stackCardMaxQuantity", 30));
                    battle.Reward(false, 1, 1, stack);
                }
                if (Server.Random.Next(100) < Var("questRewardCreaturePieceChance"))
                {
                    int piece = ReadInt(quest, "creature") * perCreature + Server.Random.Next(perCreature);
                    a.Pieces.Add(piece);
                    pieces = true;
                    battle.Reward(false, 4, 1, piece);
                }
            };
            battle.PlayRound();
            List<Row> steps;
            if (!battle.Over)
            {
                steps = battle.Steps;
                steps.Add(Battle.Step(0, Battle.EndRound));
            }
            else
            {
                if (battle.Winner == 0 && battle.Quest == a.Quest)
                {
                    if (a.Quest + 1 < Rows("Quests").Count)
                    {
                        a.Quest++;
                        a.Tickets[0]++;
                        battle.Steps.Add(Battle.Step(0, Battle.RewardStep, rewardType: 9, amount: 1, rewardId: 0));
                    }
                    a.AreaKills = 0;
                    a.QuestKilled.Clear();
                }
                steps = EndBattle(a);
            }
            Send("BattleResult", Success, Json.Serialize(steps), PlayerJson, "", pieces);
            if (pieces) CompleteCreatures();
        }

        // Closes the battle with its EndBattle step; each creature that fought loses a durability point, and at 0 it
        // sleeps and leaves the formation.
        List<Row> EndBattle(Account a)
        {
            List<Row> steps = battle.Steps;
            steps.Add(Battle.Step(battle.Winner, Battle.EndBattle));
            foreach (Unit u in battle.Grid[0].Concat(battle.Dead).Where(u => u != null && u.Side == 0 && u.CardType == 1))
            {
                DeckCard c = a.SlotType(u.Origin) == 1 ? a.SlotCard(u.Origin) : null;
                if (c == null || --c.Durability > 0) continue;
                c.Durability = 0;
                c.Sleep = Now;
                a.ClearSlots(1, a.SlotIndex(u.Origin));
            }
            battle = null;
            return steps;
        }

        // BattleResult[5..12]: points for the opponent cards killed by rarity 1-5, stack cards lost, creatures killed,
        // and (on a win) the player's surviving cards, each as BattleManager.GetCardScore counts them.
        int[] EventPoints(bool won)
        {
            var points = new int[8];
            foreach (Unit u in battle.Dead.Concat(battle.Living(1)).Where(u => u.Side == 1))
            {
                if (u.CardType == 2) points[5] += Var("basePointsPerStackCard", 10) * (u.Quantity - StackLeft(u));
                else if (!u.Alive) points[u.CardType == 0 ? u.Rarity - 1 : 6] += Score(u);
            }
            if (won) points[7] = battle.Living(0).Sum(u => Score(u));
            return points;
        }

        static int StackLeft(Unit u)
        {
            int perCard = Var("stackCardHealthPerCard", 10);
            return u.Alive ? (u.Health + perCard - 1) / perCard : 0;
        }

        static int Score(Unit u)
        {
            if (u.CardType == 0) return Ints(Vars, "basePointsPerRarity")[u.Rarity - 1];
            if (u.CardType == 2) return Var("basePointsPerStackCard", 10) * StackLeft(u);
            return (int)(u.DeckCost * 40 * (1 + 0.1f * (u.Level - 1)));
        }

        void Enhance(int index, int cardType, int finalLevel, Account a)
        {
            DeckCard c = cardType == 0 ? Account.Card(a.Characters, index) : null;
            if (c == null) { Send("EnhanceCardResult", Fail, "Only character cards in the deck can be enhanced"); return; }
            int rarity = ReadInt(Find("Cards", c.Id), "rarity");
            // GameManager.GetCardMaxLevel: rarity * 10 + 10.
            int level = Math.Min(finalLevel, rarity * 10 + 10), cost = EnhanceCost(c.Level, level);
            if (level <= c.Level) Send("EnhanceCardResult", Fail, "The card is already at that level");
            else if (a.Coins < cost) Send("EnhanceCardResult", Fail, "Not enough coins");
            else
            {
                a.Coins -= cost;
                c.Level = level;
                Send("EnhanceCardResult", Success, PlayerJson);
            }
        }

        // Mirrors GameManager.ProcessEvolution: card 1 is kept at evolution max(e1, e2) + 1 and level 1, its bonuses
        // the rounded evolutionStatMultiplier share of each parent's level stat plus bonus; card 2 is used up.
        void Evolve(int index1, int index2, Account a)
        {
            DeckCard c1 = Account.Card(a.Characters, index1), c2 = Account.Card(a.Characters, index2);
            if (c1 == null || c2 == null || c1 == c2 || c1.Id != c2.Id) { Send("EvolveCardResult", Fail, "Two copies of one card are needed"); return; }
            if (Math.Max(c1.Evolution, c2.Evolution) >= Var("maxCardEvolution", 4)) { Send("EvolveCardResult", Fail, "The card is at its highest evolution"); return; }
            Row m = Find("Cards", c1.Id);
            float multiplier = (float)ReadDouble(Vars, "evolutionStatMultiplier");
            Func<DeckCard, string, int, int> share = (c, stat, bonus) =>
                (int)Math.Round((Battle.Stat(ReadInt(m, stat), ReadInt(m, "max" + stat), c.Level, ReadInt(m, "rarity")) + bonus) * multiplier);
            int attack = share(c1, "attack", c1.AttackBonus) + share(c2, "attack", c2.AttackBonus);
            int defense = share(c1, "defense", c1.DefenseBonus) + share(c2, "defense", c2.DefenseBonus);
            c1.Evolution = Math.Max(c1.Evolution, c2.Evolution) + 1;
            c1.Level = 1;
            c1.AttackBonus = attack;
            c1.DefenseBonus = defense;
            c2.Id = -1;
            a.ClearSlots(0, index2);
            Send("EvolveCardResult", Success, "", "", PlayerJson);
        }

        // A pack's cards, or a ServerErrorCode. Paid: by a ticket of the pack's type when one is held, else its cost in
        // its currency; a disabled or expired pack opens only for its ticket; buylimit counts the packs opened.
        object OpenPack(int id, bool pay, Account a)
        {
            Row pack = Find("CardPacks", id);
            int ticket = ReadInt(pack, "ticket", -1), cost = ReadInt(pack, "cost");
            bool useTicket = pay && ticket >= 0 && ticket < a.Tickets.Length && a.Tickets[ticket] > 0, soft = ReadInt(pack, "currency") == 0;
            if (pack == null || (pay && !useTicket && (ReadInt(pack, "isenabled") == 0 || DateTime.Parse(Server.ReadString(pack, "enddate"), System.Globalization.CultureInfo.InvariantCulture) < Now))) return UnableToLoadCardPack;
            if (pay && ReadInt(pack, "buylimit") > 0 && a.PacksOpened.Count(p => p == id) >= ReadInt(pack, "buylimit")) return CardPackBuyLimitReached;
            if (pay && !useTicket && (soft ? a.Coins : a.Gems) < cost) return soft ? NotEnoughCoins : NotEnoughGems;
            var cards = new List<int>();
            for (int i = 0; i < ReadInt(pack, "quantity"); i++)
            {
                int card = Draw(pack);
                if (card < 0) return UnableToLoadCharacterCardDB;
                cards.Add(card);
            }
            if (useTicket) a.Tickets[ticket]--;
            else if (pay && soft) a.Coins -= cost;
            else if (pay) a.Gems -= cost;
            if (pay) a.PacksOpened.Add(id);
            foreach (int card in cards) a.Characters.Add(new DeckCard { Id = card });
            return cards;
        }

        // Mirrors GameManager.ProcessCardPackDraw + DrawCardByRarity: cumulative weight bands give the rarity,
        // then any card of that rarity at random; -1 when none has it.
        static int Draw(Row pack)
        {
            int[] weights = Enumerable.Range(1, 5).Select(i => ReadInt(pack, "weight" + i)).ToArray();
            int roll = Server.Random.Next(0, weights.Sum()), rarity = 5;
            for (int r = 0, sum = 0; r < 4; r++)
                if (roll < (sum += weights[r])) { rarity = r + 1; break; }
            List<Row> cards = Rows("Cards").Where(c => ReadInt(c, "rarity") == rarity).ToList();
            return cards.Count == 0 ? -1 : ReadInt(cards[Server.Random.Next(cards.Count)], "id");
        }

        // Candy for each card sold, as GameManager.ComputeSellPrice prices it; sold entries become {} (a stack card
        // loses the quantity sold) and leave the formation.
        void Sell(string json, Account a)
        {
            var sold = (Json.Deserialize(json) as Row)?["sellCards"] as List<object>;
            if (sold == null) { Send("SellCardsResult", Fail, "Nothing to sell"); return; }
            int total = 0;
            foreach (Row e in sold.OfType<Row>().Where(e => e.ContainsKey("cardtype")))
            {
                int type = ReadInt(e, "cardtype"), index = ReadInt(e, "index");
                DeckCard c = Account.Card(a.Deck(type), index);
                if (c == null) continue;
                Row m = Find(type == 0 ? "Cards" : type == 1 ? "MetaCreatures" : "StackCards", c.Id);
                total += (ReadInt(m, "rarity") - 1) * 150 + ReadInt(m, "deckcost") * 15 + EnhanceCost(1, type == 2 ? 1 : c.Level) / 2;
                if (type == 2) c.Quantity = Math.Max(0, c.Quantity - ReadInt(e, "quantity", c.Quantity));
                else c.Id = -1;
                if (c.Id < 0 || c.Quantity == 0) a.ClearSlots(type, index);
            }
            a.Coins += Math.Max(0, total);
            Send("SellCardsResult", Success, PlayerJson);
        }

        // The day's reward (due as GameManager.CompleteLoginGameSetup decides), then its pack's cards.
        void DailyReward(Account a)
        {
            List<Row> rewards = Rows("DailyRewards");
            DateTime local = Now.AddHours(Var("dailyRewardTimeZoneOffset", -7));
            if (a.DailyRewardInSet >= rewards.Count || local <= a.DailyRewardOpened || local.Date == a.DailyRewardOpened.Date)
            {
                Send("OpenDailyRewardResult", Fail);
                return;
            }
            Row reward = rewards[a.DailyRewardInSet];
            int type = ReadInt(reward, "rewardtype"), id = ReadInt(reward, "rewardid"), amount = ReadInt(reward, "amount");
            a.DailyRewardCount++;
            a.DailyRewardInSet = (a.DailyRewardInSet + 1) % rewards.Count;
            a.DailyRewardOpened = local;
            var cards = new List<int>();
            if (type == 8) for (int i = 0; i < amount; i++) cards.AddRange(OpenPack(id, false, a) as List<int> ?? new List<int>());
            else if (type == 5) a.Coins += amount;
            else if (type == 6) a.Gems += amount;
            else if (type == 9 && id >= 0 && id < a.Tickets.Length) a.Tickets[id] += amount;
            Send("OpenDailyRewardResult", Success);
            if (type == 8) Send("OpenCardPackResult", Success, Json.Serialize(cards), PlayerJson);
        }
    }
}
