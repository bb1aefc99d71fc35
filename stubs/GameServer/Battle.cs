// Stand-in for the game server's battle simulation: the steps BattleManager replays, from the two formations by a plain rule.
using System;
using System.Collections.Generic;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace GameServer
{
    public class Unit
    {
        public int Side, Slot, Origin, CardType, Id, Level = 1, Rarity, DeckCost, Ability = -1, Faction = -1, Family = -1, Range, Quantity;
        public int Attack, Defense, Health, MaxHealth;
        public bool Alive { get { return Health > 0; } }
    }

    // Step actions and reward types as the game's BattleAction and RewardType values.
    public class Battle
    {
        public const int Move = 1, AttackStep = 2, Kill = 3, FireAbility = 4, ReceiveAbility = 5, EndOfAbilities = 6, EndRound = 7,
            EndBattle = 8, EndOfAttacks = 9, EndOfMoves = 10, RewardStep = 12;
        static readonly string[] factions = { "Misery", "Mayhem", "Mischief" };
        static readonly string[] families = { "Widower", "Muerto", "Zodiaxe", "Roadies", "Aristocrats", "Plaguemen", "Madhouse", "Uncannies", "Burnies", "Tics", "Reeps" };

        public readonly int Type, Quest;
        public readonly Unit[][] Grid;
        public readonly List<Unit> Dead = new List<Unit>();
        public int Round, Winner = -1;
        public bool Over { get { return Winner >= 0; } }
        // Called for each opponent card the player kills; it may add Reward steps through Reward().
        public Action<Unit> OnPlayerKill;
        public readonly List<Row> Steps = new List<Row>();
        readonly List<Row> coinSteps = new List<Row>(), itemSteps = new List<Row>();
        readonly int cols = Server.Var("formationColumns", 5);

        public Battle(int type, int quest, Unit[] player, Unit[] opponent)
        {
            Type = type;
            Quest = quest;
            Grid = new[] { player, opponent };
            for (int s = 0; s < 2; s++)
                foreach (Unit u in Grid[s].Where(u => u != null)) u.Side = s;
        }

        // Units of an account's formation (a sleeping creature stays out).
        public static Unit[] FromAccount(Account a)
        {
            var units = new Unit[Account.Slots];
            for (int i = 0; i < units.Length; i++)
            {
                DeckCard c = a.SlotCard(i);
                int type = a.SlotType(i);
                if (c == null || (type == 1 && c.Durability <= 0)) continue;
                units[i] = Make(type, c.Id, c.Level, c.Evolution, type == 2 ? a.StackQuantity(i) : 1, c.AttackBonus, c.DefenseBonus, i);
            }
            return units;
        }

        // Units of a quest's 15 MetaPVE slots, less those already beaten.
        public static Unit[] FromQuest(int quest, List<int> beaten)
        {
            List<Row> slots = Server.Range("MetaPVE", "byFormation", new object[] { quest });
            var units = new Unit[Account.Slots];
            for (int i = 0; i < units.Length && i < slots.Count; i++)
            {
                int type = Server.ReadInt(slots[i], "cardtype");
                if (type >= 0 && type <= 2 && !beaten.Contains(i))
                    units[i] = Make(type, Server.ReadInt(slots[i], "cardid"), Server.ReadInt(slots[i], "cardlevel", 1), 1, Server.ReadInt(slots[i], "cardquantity", 1), 0, 0, i);
            }
            return units;
        }

        // Stats as the client shows them: GameManager.ComputeStatByLevel / ComputeCreatureStatByLevel, health as
        // Battle3DUIManager.AddNewCardToFormation (+25 per evolution; stacks stackCardHealthPerCard per card).
        static Unit Make(int type, int id, int level, int evolution, int quantity, int attackBonus, int defenseBonus, int slot)
        {
            Row m = Server.Find(type == 0 ? "Cards" : type == 1 ? "MetaCreatures" : "StackCards", id);
            var u = new Unit { CardType = type, Id = id, Level = level, Quantity = quantity, Slot = slot, Origin = slot, Rarity = Server.ReadInt(m, "rarity"),
                DeckCost = Server.ReadInt(m, "deckcost"), Ability = Server.ReadInt(m, "ability", -1), Range = Server.ReadInt(m, "range"),
                Faction = Array.IndexOf(factions, Server.ReadString(m, "faction")), Family = Array.IndexOf(families, Server.ReadString(m, "family")) };
            if (type == 0)
            {
                u.Attack = Stat(Server.ReadInt(m, "attack"), Server.ReadInt(m, "maxattack"), level, u.Rarity) + attackBonus;
                u.Defense = Stat(Server.ReadInt(m, "defense"), Server.ReadInt(m, "maxdefense"), level, u.Rarity) + defenseBonus;
                u.MaxHealth = Server.ReadInt(m, "health") + 25 * (evolution - 1);
            }
            else if (type == 1)
            {
                u.Attack = (int)Math.Round(Server.ReadInt(m, "attack") * (1 + .1 * (level - 1)));
                u.Defense = (int)Math.Round(Server.ReadInt(m, "defense") * (1 + .1 * (level - 1)));
                u.MaxHealth = Server.ReadInt(m, "health");
            }
            else
            {
                u.Attack = Server.ReadInt(m, "attack");
                u.Defense = Server.ReadInt(m, "defense");
                u.MaxHealth = Server.Var("stackCardHealthPerCard", 10) * quantity;
            }
            u.Health = u.MaxHealth;
            return u;
        }

        // Mirrors GameManager.ComputeStatByLevel (GetCardMaxLevel = rarity*10+10).
        public static int Stat(int baseStat, int maxStat, int level, int rarity)
        {
            return (int)(baseStat + ((float)maxStat - baseStat) / (rarity * 10 + 10 - 1) * (level - 1));
        }

        public void Reward(bool coins, int rewardType, int amount, int rewardId)
        {
            (coins ? coinSteps : itemSteps).Add(Step(0, RewardStep, rewardType: rewardType, amount: amount, rewardId: rewardId));
        }

        // One round: start abilities (first round), battle abilities, attacks and kills, rewards, moves forward.
        public void PlayRound()
        {
            if (Round == 0) Abilities(true);
            var abilityHits = Abilities(false);
            var hits = new List<Tuple<Unit, Unit, int>>(abilityHits);
            for (int s = 0; s < 2; s++)
                foreach (Unit u in Living(s).ToList())
                    foreach (Unit t in Targets(u))
                        hits.Add(Tuple.Create(u, t, Math.Max(1, (u.Attack - t.Defense) / 10)));
            foreach (var hit in hits)
            {
                Unit u = hit.Item1, t = hit.Item2;
                bool wasAlive = t.Alive;
                t.Health -= hit.Item3;
                Steps.Add(Step(u.Side, AttackStep, u, -hit.Item3, t));
                if (!wasAlive || t.Alive) continue;
                Steps.Add(Step(u.Side, Kill, u, 0, t));
                Dead.Add(t);
                if (u.Side == 0 && OnPlayerKill != null) OnPlayerKill(t);
            }
            Steps.AddRange(coinSteps);
            Steps.Add(Step(0, EndOfAttacks));
            Steps.AddRange(itemSteps);
            coinSteps.Clear();
            itemSteps.Clear();
            for (int s = 0; s < 2; s++)
                for (int i = 0; i < Grid[s].Length; i++)
                    if (Grid[s][i] != null && !Grid[s][i].Alive) Grid[s][i] = null;
            // Cards move forward into the empty slots ahead of them in their column.
            for (int s = 0; s < 2; s++)
                for (int i = cols; i < Grid[s].Length; i++)
                {
                    Unit u = Grid[s][i];
                    int to = i;
                    while (u != null && to >= cols && Grid[s][to - cols] == null) to -= cols;
                    if (to == i) continue;
                    Steps.Add(Step(s, Move, u, 0, null, to / cols, to % cols));
                    Grid[s][to] = u;
                    Grid[s][i] = null;
                    u.Slot = to;
                }
            Steps.Add(Step(0, EndOfMoves));
            Round++;
            if (!Living(1).Any()) Winner = 0;
            else if (!Living(0).Any()) Winner = 1;
        }

        public IEnumerable<Unit> Living(int side) { return Grid[side].Where(u => u != null && u.Alive); }

        // Short range attacks from the front row, Medium from the first two rows, Long from anywhere: the
        // front-most enemy, nearest column first. RandomOne hits one enemy at random, All hits every enemy.
        // (A simplified BattleManagerLocal.FindTargets; damage as its max(1, (attack - defense) / 10).)
        IEnumerable<Unit> Targets(Unit u)
        {
            List<Unit> enemies = Living(1 - u.Side).ToList();
            if (enemies.Count == 0 || u.Range == 4) return enemies;
            if (u.Range == 3) return new[] { enemies[Server.Random.Next(enemies.Count)] };
            if (u.Slot / cols > u.Range) return Enumerable.Empty<Unit>();
            return enemies.OrderBy(t => t.Slot / cols).ThenBy(t => Math.Abs(t.Slot % cols - u.Slot % cols)).Take(1);
        }

        // Abilities that fire now (trigger chance), as BattleManagerLocal: start buffs and hexes on the first round,
        // damage, heal and battle buffs and hexes on every round. Buffs and hexes multiply attack and defense of the
        // cards of their target faction or family; damage (attack * effect) is dealt in the attack phase.
        List<Tuple<Unit, Unit, int>> Abilities(bool start)
        {
            var damage = new List<Tuple<Unit, Unit, int>>();
            bool any = false;
            for (int s = 0; s < 2; s++)
                foreach (Unit u in Living(s).Where(x => x.Ability >= 0).ToList())
                {
                    Row ab = Server.Find("MetaAbilities", u.Ability);
                    int type = Server.ReadInt(ab, "abilitytype");
                    if (ab == null || (type == 2 || type == 5) != start || Server.Random.Next(100) >= Server.ReadInt(ab, "triggerchance")) continue;
                    any = true;
                    double effect = Server.ReadDouble(ab, "effectpercentage");
                    int faction = Server.ReadInt(ab, "targetfaction", -1), family = Server.ReadInt(ab, "targetfamily", -1);
                    IEnumerable<Unit> targets;
                    if (type == 1 || type == 3) targets = type == 1 ? Targets(u).Take(1) : Living(s).OrderBy(t => t.Health - t.MaxHealth).Take(1);
                    else targets = Living(type == 2 || type == 4 ? s : 1 - s).Where(t => t.CardType != 1 && (faction >= 0 ? t.Faction == faction : family >= 0 && t.Family == family));
                    Steps.Add(Step(s, FireAbility, u, 0, null, ability: u.Ability));
                    foreach (Unit t in targets.ToList())
                    {
                        Steps.Add(Step(s, ReceiveAbility, u, 0, t, ability: u.Ability));
                        if (type == 1) damage.Add(Tuple.Create(u, t, Math.Max(1, (int)(u.Attack * effect))));
                        else if (type == 3) t.Health = Math.Min(t.MaxHealth, t.Health + (int)Math.Round(t.MaxHealth * effect));
                        else { t.Attack = (int)Math.Round(t.Attack * effect); t.Defense = (int)Math.Round(t.Defense * effect); }
                    }
                }
            // Start abilities play when the formation settles (EndOfMoves), the others at EndOfAbilities.
            if (any) Steps.Add(Step(0, start ? EndOfMoves : EndOfAbilities));
            return damage;
        }

        public static Row Step(int player, int action, Unit actor = null, int healthChange = 0, Unit target = null, int targetRow = 0, int targetColumn = 0,
            int ability = 0, int rewardType = 0, int amount = 0, int rewardId = -1)
        {
            int cols = Server.Var("formationColumns", 5);
            if (target != null) { targetRow = target.Slot / cols; targetColumn = target.Slot % cols; }
            return new Row { { "player", player }, { "action", action }, { "row", actor == null ? 0 : actor.Slot / cols }, { "column", actor == null ? 0 : actor.Slot % cols },
                { "healthchange", healthChange }, { "targetrow", targetRow }, { "targetcolumn", targetColumn }, { "ability", ability },
                { "rewardtype", rewardType }, { "rewardamount", amount }, { "rewardid", rewardId } };
        }
    }
}
