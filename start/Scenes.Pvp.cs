// The PvP creature duel, creature unlock and event screens: the scene data their code looks into.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void WirePvp()
    {
        // The creature screen's key slots, one per piece of a creature.
        var creatures = Find<PVPCreatureScreenUIManager>();
        PVPCreatureKeysGroup keys = creatures.currentCreatureKeysGroup = Child<PVPCreatureKeysGroup>(creatures, "currentCreatureKeysGroup");
        keys.myKeys = Enumerable.Range(0, 5).Select(i => Child<PVPCreatureKey>(keys, "Key" + i)).ToArray();
        // The event battle's points panel has a line per rarity (1-5).
        var battleUI = Find<BattleUIManager>();
        battleUI.starPoints = Enumerable.Range(1, 5).Select(r => Child<Text>(battleUI, "starPoints" + r)).ToArray();
        // An event reward row picks its ticket picture by TicketType (None: the sixth).
        var events = Find<EventScreenUIManager>();
        // The leaderboard's rows sit in its panel.
        events.leaderboardPanel = Hidden(events, "leaderboardPanel");
        events.leaderboardEntryGrid = Child<Transform>(events.leaderboardPanel.transform, "leaderboardEntryGrid").gameObject;
        events.eventRewardItemPrefab.GetComponent<EventRewardListItem>().ticketSprites = Enumerable.Range(0, 6).Select(i => Blank("ticket" + i)).ToArray();
    }
}
