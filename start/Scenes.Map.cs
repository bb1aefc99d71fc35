// The journey map, quest battle and energy refill screens: what their code looks into.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void WireMap()
    {
        // The journey: a page per creature in the snapping scroll view, a dot per quest of that creature and one
        // more at the end, a path (slider) between each two dots; the locator marks the player's place on the current path.
        var creatures = Find<PVPCreatureScreenUIManager>();
        creatures.journeyPanel = Hidden(creatures, "journeyPanel");
        GameObject locator = Prefab("JourneyLocator", typeof(JourneyLocatorController));
        locator.GetComponent<JourneyLocatorController>().guideArrowPanel = Hidden(locator.transform, "guideArrowPanel");
        creatures.creaturesMapSnap = Child<ScrollRectSnap>(creatures.journeyPanel.transform, "creaturesMapSnap", typeof(ScrollRect));
        var pages = creatures.creaturesMapSnap.GetComponent<ScrollRect>().content = (RectTransform)Child<Transform>(creatures.creaturesMapSnap, "content");
        var quests = Data("Quests").ToList();
        creatures.creatureMaps = new List<JourneyCreatureMap>();
        foreach (JsonElement creature in Data("MetaCreatures"))
        {
            var page = Child<JourneyCreatureMap>(pages, "JourneyCreatureMap" + Int(creature, "id"));
            page.journeyLocatorPrefab = locator;
            int dots = quests.Count(q => Int(q, "creature") == Int(creature, "id")) + 1;
            page.mapDots = Enumerable.Range(0, dots).Select(i => Child<JourneyMapDot>(page, "MapDot" + i)).ToList();
            page.connectingPaths = Enumerable.Range(1, dots - 1).Select(i => (RectTransform)Child<Slider>(page, "Path" + i).transform).ToList();
            creatures.creatureMaps.Add(page);
        }
        var battleUI = Find<BattleUIManager>();
        battleUI.battleBackButton = Child<Button>(battleUI, "battleBackButton").gameObject;
        battleUI.battleResultQuestAreaClear = Hidden(battleUI, "battleResultQuestAreaClear");
        var battle3D = Find<Battle3DUIManager>();
        battle3D.playerFormationGridObject = Child<GridLayoutGroup>(battle3D, "PlayerFormationGrid").transform;
        battle3D.opponentFormationGridObject = Child<GridLayoutGroup>(battle3D, "OpponentFormationGrid").transform;
        GameObject slot = battle3D.battleFormationCardSlotItemPrefab;
        if (slot.GetComponent<Image>() == null) slot.AddComponent<Image>();
        // The pooled battle effects are prefabs; the ability text shows its percentage on a text mesh.
        var effects = Find<EffectManager>();
        GameObject text = Prefab("AbilityEffectText", typeof(AbilityEffectText));
        effects.abilityEffectText = text.GetComponent<AbilityEffectText>();
        effects.abilityEffectText.texts = new[] { Child<TextMesh>(text.transform, "Text") };
        effects.stackingCardEffect = Prefab("StackingCardEffect", typeof(StackingCardEffect)).GetComponent<StackingCardEffect>();
        var levelUp = Find<LevelUpUIManager>();
        levelUp.levelUpLayer = Hidden(levelUp, "levelUpLayer");
        // A reward cloud colour per reward kind (candy 0-2, fishheads 3-5, tickets 6-8, souls 9).
        Find<UIManager>().questRewardDropCloudColors = Enumerable.Repeat(Color.white, 10).ToArray();
    }
}
