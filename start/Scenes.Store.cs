// The start's scene data for the store, the pack opening and the daily reward.
using UnityEngine;

public static partial class Scenes
{
    static partial void WireStore()
    {
        // The store's featured-pack slot is never filled by the code: it stays hidden, so the live
        // pack entries are the ones the store lists.
        var store = Find<StoreScreenUIManager>();
        store.cardShopFeatureItem = Child<ShopCardItemEntry>(store, "cardShopFeatureItem");
        store.cardShopFeatureItem.gameObject.SetActive(false);
        // The store's bottom tabs (candy, cards, fishheads, help) show with it.
        store.storeOptionsPanel = Hidden(store, "storeOptionsPanel");
        Child<StoreSubScreen>(store.storeOptionsPanel.transform, "StoreSubScreen");
        // The opening plays the "Open" animation of the pack model of the pack's ticket tier (bronze
        // and no ticket: the first).
        Find<CardPackOpeningManager>().cardPackOpeningPrefabs = new[]
        {
            Prefab("CardPackOpening", typeof(Animator)).transform,
            Prefab("SilverCardPackOpening", typeof(Animator)).transform,
            Prefab("GoldCardPackOpening", typeof(Animator)).transform,
        };
    }
}
