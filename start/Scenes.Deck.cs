// The deck builder and guided deck builder screens: the scene data their code looks into.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void WireDeck()
    {
        var deckBuilder = Find<DeckBuilderUIManager>();
        var guided = Find<GuidedDeckBuilderUIManager>();
        int creatures = Data("MetaCreatures").Count();
        deckBuilder.deckCardLayoutGroup = Child<GridLayoutGroup>(deckBuilder, "deckCardLayoutGroup").gameObject;
        deckBuilder.cardDetailCreatureInfoBox = Child<Image>(deckBuilder, "cardDetailCreatureInfoBox").gameObject;
        // Creature art offsets, indexed by creature card id.
        deckBuilder.creatureCardFromCenterOffset = new float[creatures];
        // The "fishheads won" layers, one per guide lesson.
        deckBuilder.fishHeadWonLayer = Enumerable.Range(0, 5).Select(i => Hidden(deckBuilder, "fishHeadWonLayer" + i)).ToList();
        // The guide's lessons open inside the deck builder's screen, so leaving that screen hides them too.
        deckBuilder.deckBuilderPanel = Hidden(deckBuilder, "deckBuilderPanel");
        guided.deckBuilderPanel = Hidden(deckBuilder.deckBuilderPanel.transform, "guidedDeckBuilderPanel");
        guided.deckCardLayoutGroup = Child<GridLayoutGroup>(guided, "deckCardLayoutGroup").gameObject;
        guided.cardDetailCreatureInfoBox = Child<Image>(guided, "cardDetailCreatureInfoBox").gameObject;
        guided.creatureCardFromCenterOffset = new float[creatures];
        var item = deckBuilder.deckCardItemPrefab.GetComponent<DeckBuilderDeckCardItem>();
        item.myCreatureInfoBox = Child<Image>(item, "myCreatureInfoBox").gameObject;
        item.myWakeningBar = Hidden(item, "myWakeningBar");
        // A slot's button draws with the slot's card image.
        var slot = deckBuilder.formationSlotItemPrefab.GetComponent<DeckBuilderFormationSlotItem>();
        slot.myCardImage = slot.gameObject.AddComponent<Image>();
        slot.myCardButton = slot.gameObject.AddComponent<Button>();
        slot.myCardButton.targetGraphic = slot.myCardImage;
    }
}
