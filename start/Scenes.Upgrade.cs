// Card detail, enhance, evolve, sell and the collections: the scene data their code looks into.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void WireUpgrade()
    {
        // The card detail panel pages through its cards, enhance levels and evolve partners with snapping
        // scroll views, each holding the grid the code fills.
        var upgrade = Find<FullScreenUpgradeableUIManager>();
        upgrade.evolveOptionPrefab = CardImagePrefab("EvolveOption", typeof(EvolveCardSlotItem));
        upgrade.resultsPanel = Hidden(upgrade, "resultsPanel");
        Transform panel = upgrade.resultsPanel.transform;
        upgrade.horizontalScrollRect = SnapView(panel, "horizontalScrollRect", out upgrade.enhanceOptionGridPanel);
        upgrade.evolveHorizontalScrollRect = SnapView(panel, "evolveHorizontalScrollRect", out upgrade.evolveOptionGridPanel);
        upgrade.cardListScrollRect = SnapView(panel, "cardListScrollRect", out upgrade.upgradeCardListScrollView);
        // The results screen is the one the older evolve screen shows too.
        var results = Find<UpgradeResultsScreenUIManager>();
        results.resultsPanel = Hidden(results, "resultsPanel");
        Find<EvolveScreenUIManager>().resultsPanel = results.resultsPanel;
        var sell = Find<SellScreenUIManager>();
        sell.sellEnhancedConfirmScreen = Hidden(sell, "sellEnhancedConfirmScreen");
        var tabs = Find<CollectionTabsController>();
        tabs.collectionTabsLayer = Hidden(tabs, "collectionTabsLayer");

        // The collection: a page per family of familyOrder (Muerto cards on the Urban page, Roadies on the
        // Aristocrats page), and beside them a description tab per family with its count.
        var collections = Find<CollectionsScreenUIManager>();
        collections.collectionsPanel = Hidden(collections, "collectionsPanel");
        collections.familyOrder = new List<FamilyType> { FamilyType.Widower, FamilyType.Urban, FamilyType.Zodiaxe, FamilyType.Aristocrats,
            FamilyType.Plaguemen, FamilyType.Madhouse, FamilyType.Uncannies, FamilyType.Burnies, FamilyType.Tics, FamilyType.Reeps };
        collections.collectionsScrollRect = SnapView(collections.collectionsPanel.transform, "collectionsScrollRect", out collections.collectionsLayoutGroup, typeof(ScrollRectSnapToTargetJust));
        // The pages lie side by side, each as wide as the view.
        collections.collectionsScrollRect.content.sizeDelta = new Vector2(100f * collections.familyOrder.Count, 100f);
        collections.collectionsScrollRectSnap = collections.collectionsScrollRect.GetComponent<ScrollRectSnapToTargetJust>();
        GameObject infoTabs;
        collections.descriptionsScrollRect = SnapView(collections.collectionsPanel.transform, "descriptionsScrollRect", out infoTabs, typeof(ScrollRectSnapToTargetJust));
        collections.descriptionScrollRectSnap = collections.descriptionsScrollRect.GetComponent<ScrollRectSnapToTargetJust>();
        infoTabs.AddComponent<GridLayoutGroup>();
        collections.descriptionsScrollRect.content.sizeDelta = collections.collectionsScrollRect.content.sizeDelta;
        foreach (FamilyType family in collections.familyOrder)
        {
            var tab = Child<CollectionFamilyInfoTab>(infoTabs.transform, family + "Tab");
            tab.familyType = family;
            tab.cardCountText = Child<Text>(tab, "cardCountText");
        }
    }

    // A scroll view that snaps to its items, and its content.
    static ScrollRect SnapView(Component owner, string name, out GameObject content, Type snap = null)
    {
        var view = Child<ScrollRect>(owner, name);
        view.content = Child<RectTransform>(view, name + "Content");
        view.gameObject.AddComponent(snap ?? typeof(ScrollRectSnapToTarget));
        content = view.content.gameObject;
        return view;
    }
}
