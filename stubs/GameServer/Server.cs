// Stand-in for the game's Player.IO server (in-process, headless): its BigDB tables, accounts, clock, timed pushes and "MainRoom" joins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Velnorel.MiniJSON;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace GameServer
{
    public static class Server
    {
        // The BigDB tables of data.json: table -> key -> row. Mutable, so tests can change the data.
        public static Dictionary<string, Dictionary<string, Row>> Tables;
        public static readonly List<Account> Accounts = new List<Account>();
        // Every live room connection.
        public static readonly List<Room> Rooms = new List<Room>();
        // True: authentication and room joins fail, as with an unreachable server.
        public static bool RefuseConnections;
        // The draws (packs, rewards, ability triggers): seeded from the clock at a start, fixed by Reset (the tests') so they repeat.
        public static System.Random Random;
        // The server clock is UtcNow + ClockOffset; Advance moves it on and runs the timers.
        public static TimeSpan ClockOffset;
        public static DateTime Now { get { return DateTime.UtcNow + ClockOffset; } }
        public static readonly List<string> Feedback = new List<string>();
        public static readonly Dictionary<string, string> SavedMatches = new Dictionary<string, string>();
        // The store's receipt check can't be had: every receipt is refused but those a test's own call marks paid.
        internal static readonly HashSet<string> paidReceipts = new HashSet<string>();
        internal static readonly List<Account> FakeScores = new List<Account>();

        static readonly Dictionary<string, string> indexFields = new Dictionary<string, string> {
            { "byID", "id" }, { "byLevel", "level" }, { "byProductID", "productid" }, { "byFormation", "formationid" },
            { "byUserKey", "userKey" }, { "byToken", "token" } };
        static DateTime eventDay, eventWeek;
        static Timer timer;
        static int serial;

        static Server()
        {
            Reset();
            Random = new System.Random();
        }

        // Fresh data from data.json, no accounts, no rooms (live connections are dropped silently), real time.
        public static void Reset()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "GameServer", "data.json");
            var data = (Row)Json.Deserialize(File.ReadAllText(path));
            Tables = new Dictionary<string, Dictionary<string, Row>>();
            foreach (var table in data)
            {
                var rows = new Dictionary<string, Row>();
                if (table.Value is List<object> list)
                    for (int i = 0; i < list.Count; i++) rows[i.ToString()] = (Row)list[i];
                else
                    foreach (var row in (Row)table.Value) rows[row.Key] = (Row)row.Value;
                Tables[table.Key] = rows;
            }
            foreach (Room room in Rooms) room.Close();
            Rooms.Clear();
            Accounts.Clear();
            FakeScores.Clear();
            Feedback.Clear();
            SavedMatches.Clear();
            paidReceipts.Clear();
            RefuseConnections = false;
            Random = new System.Random(1);
            ClockOffset = TimeSpan.Zero;
            serial = 0;
            eventDay = eventWeek = default(DateTime);
        }

        // Only a test's own call marks a receipt paid: the next IAPPurchase with it is credited.
        public static void TestMarkReceiptPaid(string receipt) { paidReceipts.Add(receipt); }

        // Moves the server clock on and runs what the passed time calls for (refills, recharges, event ends).
        public static void Advance(TimeSpan time)
        {
            ClockOffset += time;
            Tick();
        }

        // Drops every live connection, as a lost network does (each client gets OnDisconnect).
        public static void DropConnections()
        {
            foreach (Room room in Rooms.ToArray()) room.Kick("Connection lost");
        }

        public static Room Join(string roomType, Action<string, object[]> send, Action<string> dropped)
        {
            if (RefuseConnections || roomType != "MainRoom") return null;
            var room = new Room(send, dropped);
            Rooms.Add(room);
            if (timer == null) timer = new Timer(_ => EngineHost.Post(Tick), null, 1000, 1000);
            return room;
        }

        internal static string NewKey(string prefix) { return prefix + (++serial); }

        public static Account FindAccount(string connect, string token)
        {
            return Accounts.FirstOrDefault(a => (a.Connect == connect && a.Token == token) || (connect == "facebook" && a.FacebookId == token));
        }

        public static Account FindAccount(string key) { return Accounts.FirstOrDefault(a => a.Key == key); }

        // Sends to every live connection logged into that account.
        internal static void Push(Account account, string type, params object[] values)
        {
            foreach (Room room in Rooms.Where(r => r.Account == account).ToArray()) room.Send(type, values);
        }

        // Once a second (and before each request): energy refills, creature recharges, the end of an event day/week.
        public static void Tick()
        {
            DateTime now = Now;
            DateTime day = now.AddHours(Var("eventTimeZoneOffset", -7)).Date;
            DateTime week = day.AddDays(-(int)day.DayOfWeek);
            if (eventDay == default(DateTime)) { eventDay = day; eventWeek = week; }
            if (day != eventDay) { CloseEvent(1); eventDay = day; }
            if (week != eventWeek) { CloseEvent(2); eventWeek = week; }
            foreach (Account account in Accounts) account.Recharge(now);
        }

        // Ends the daily (1) or weekly (2) event: ranks, rewards by tier, a result shown at next login, scores reset.
        static void CloseEvent(int type)
        {
            List<Account> ranked = Ranking(type == 1);
            List<Row> rewards = Range("EventRewards", "byID", null);
            for (int r = 0; r < ranked.Count; r++)
            {
                Account a = ranked[r];
                int index = TierReward(rewards, type, r, ranked.Count);
                if (index < 0 || FakeScores.Contains(a)) continue;
                Row reward = rewards[index];
                if (ReadInt(reward, "tickettype") >= 0) a.Tickets[ReadInt(reward, "tickettype")] += ReadInt(reward, "ticketvalue");
                a.Coins += ReadInt(reward, "candyvalue");
                a.Gems += ReadInt(reward, "fishheadvalue");
                a.EventResults.Add(new Row { { "date", Date(Now) }, { "rank", r + 1 }, { "score", a.Score(type == 1) }, { "reward", index } });
            }
            foreach (Account a in Accounts.Concat(FakeScores))
                if (type == 1) a.DailyScore = 0; else a.WeeklyScore = 0;
        }

        // Mirrors GameManager.PlayerRankResult + GetTierNumber/GetEventReward: the index of the first reward of the
        // type whose percent band holds the percentile of the player ranked r (0-based; rank 1 counts as 100), or -1.
        static int TierReward(List<Row> rewards, int type, int r, int count)
        {
            float percent = r == 0 ? 100 : (count - (r + 1)) / (float)count * 100f;
            return rewards.FindIndex(w => ReadInt(w, "eventtype") == type && percent >= 100 - ReadInt(w, "percent"));
        }

        // The "total" row of an event's ranks: the player count, and per tier number the score, rank and name of its lowest-ranked player.
        static Row RankTotals(bool daily, List<Account> ranked)
        {
            List<Row> rewards = Range("EventRewards", "byID", null);
            int tiers = rewards.Select(w => ReadInt(w, "tier")).DefaultIfEmpty(0).Max() + 1;
            var scores = new object[tiers];
            var ranks = new object[tiers];
            var users = new object[tiers];
            for (int t = 0; t < tiers; t++) { scores[t] = ranks[t] = 0; users[t] = ""; }
            for (int r = 0; r < ranked.Count; r++)
            {
                int index = TierReward(rewards, daily ? 1 : 2, r, ranked.Count);
                if (index < 0) continue;
                int tier = ReadInt(rewards[index], "tier");
                scores[tier] = ranked[r].Score(daily);
                ranks[tier] = r + 1;
                users[tier] = ranked[r].Name;
            }
            return new Row { { "total", ranked.Count }, { "lowestScoresPerTier", scores.ToList() }, { "lowestRanksPerTier", ranks.ToList() }, { "lowestUserPerTier", users.ToList() } };
        }

        internal static List<Account> Ranking(bool daily)
        {
            return Accounts.Concat(FakeScores).Where(a => a.Score(daily) > 0).OrderByDescending(a => a.Score(daily)).ToList();
        }

        // ---- BigDB ----

        public static bool HasTable(string table)
        {
            return Tables.ContainsKey(table) || table == "PlayerObjects" || table == "PlayerCreaturePieces"
                || table == "DailyEventRanks" || table == "WeeklyEventRanks";
        }

        // The object stored under that key, or null.
        public static Row Load(string table, string key)
        {
            if (table == "GlobalVariables" && key == "EventScores")
            {
                // Ranks are computed live, so the last sort is the start of the current sorting interval.
                long interval = TimeSpan.FromMinutes(Math.Max(1, Var("eventScoreSortingInterval", 30))).Ticks;
                return new Row { { "lastsort", Date(new DateTime(Now.Ticks / interval * interval)) } };
            }
            if (table == "DailyEventRanks" || table == "WeeklyEventRanks")
            {
                List<Account> ranked = Ranking(table == "DailyEventRanks");
                if (key == "total") return RankTotals(table == "DailyEventRanks", ranked);
                int rank = ranked.FindIndex(a => a.Key == key);
                return rank < 0 ? null : new Row { { "rank", rank + 1 } };
            }
            Dictionary<string, Row> rows;
            Row row;
            return Tables.TryGetValue(table, out rows) && rows.TryGetValue(key, out row) ? row : null;
        }

        // The rows of an index (byID, byLevel, ...) in ascending order, those equal to path[0] when given; null for an unknown table or index.
        public static List<Row> Range(string table, string index, object[] path)
        {
            string field;
            if (!indexFields.TryGetValue(index, out field) || !HasTable(table)) return null;
            IEnumerable<Row> rows;
            if (table == "PlayerObjects")
                rows = Accounts.Select(a => new Row { { "token", a.Token }, { "key", a.Key }, { "username", a.Name } })
                    .Concat(Accounts.Where(a => a.FacebookId != null).Select(a => new Row { { "token", a.FacebookId }, { "key", a.Key }, { "username", a.Name } }));
            else if (table == "PlayerCreaturePieces")
                rows = Accounts.SelectMany(a => a.Pieces.Select(p => new Row { { "userKey", a.Key }, { "pieceID", p } }));
            else
                rows = Tables.TryGetValue(table, out var t) ? t.Values : Enumerable.Empty<Row>();
            rows = rows.Where(r => r.ContainsKey(field));
            if (path != null && path.Length > 0) rows = rows.Where(r => Convert.ToString(r[field], CultureInfo.InvariantCulture) == Convert.ToString(path[0], CultureInfo.InvariantCulture));
            return rows.OrderBy(r => r[field], Comparer<object>.Create(CompareValues)).ThenBy(r => ReadInt(r, "id")).ToList();
        }

        static int CompareValues(object a, object b)
        {
            if (a is string || b is string) return string.CompareOrdinal(Convert.ToString(a), Convert.ToString(b));
            return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
        }

        // ---- data helpers ----

        internal static Row Vars { get { return Load("GlobalVariables", "0"); } }
        internal static int Var(string name, int fallback = 0) { return ReadInt(Vars, name, fallback); }
        internal static List<Row> Rows(string table) { return Range(table, "byID", null); }
        internal static Row Find(string table, int id) { return Rows(table).FirstOrDefault(r => ReadInt(r, "id") == id); }

        internal static int ReadInt(Row row, string field, int fallback = 0)
        {
            object v;
            return row != null && row.TryGetValue(field, out v) && v != null ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : fallback;
        }

        internal static double ReadDouble(Row row, string field)
        {
            return Convert.ToDouble(row[field], CultureInfo.InvariantCulture);
        }

        internal static string ReadString(Row row, string field)
        {
            object v;
            return row != null && row.TryGetValue(field, out v) && v != null ? v.ToString() : "";
        }

        internal static List<int> Ints(Row row, string field)
        {
            object v;
            return row != null && row.TryGetValue(field, out v) && v is List<object> list ? list.Select(x => Convert.ToInt32(x)).ToList() : new List<int>();
        }

        internal static string Date(DateTime d) { return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture); }
    }
}
