// Stand-in for Unibill: the inventory comes from Resources/unibillInventory.json; a purchase is never paid (only a test's own call may make one succeed).
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using Unibill;

/// <summary>
/// Unibill also has SUCCESS_WITH_ERRORS, which this stub lacks.
/// </summary>
public enum UnibillState { SUCCESS, CRITICAL_ERROR }

public class PurchasableItem
{
    public string Id { get; internal set; }
    public string LocalId { get; internal set; }
    public string name { get; internal set; }
    public decimal priceInLocalCurrency { get; internal set; }
    public string isoCurrencySymbol { get; internal set; }
}

// A product added at run time beside the inventory file's (the game adds none).
public class ProductDefinition { }

public static class Unibiller
{
    static readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();
    static bool ready;
    static string testReceipt;

    public static event Action<UnibillState> onBillerReady;
    public static event Action<bool> onTransactionsRestored;
    public static event Action<PurchaseFailedEvent> onPurchaseFailed;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    public static event Action<PurchasableItem> onPurchaseDeferred;

    public static PurchasableItem[] AllPurchasableItems { get; private set; } = new PurchasableItem[0];

    // A fresh install: no inventory, purchases or listeners.
    static Unibiller()
    {
        EngineHost.Resetting += () =>
        {
            AllPurchasableItems = new PurchasableItem[0];
            purchaseCounts.Clear();
            ready = false;
            testReceipt = null;
            onBillerReady = null; onTransactionsRestored = null; onPurchaseFailed = null; onPurchaseCompleteEvent = null; onPurchaseDeferred = null;
        };
    }

    // Only a test's own call makes a purchase succeed: the next initiatePurchase is paid with this receipt.
    public static void TestSucceedNextPurchase(string receipt) { testReceipt = receipt; }

    // The inventory file: a JSON array of {"id", "name", "price", "currency"}; the id is both Id and LocalId.
    public static void Initialise(List<ProductDefinition> runtimeProducts)
    {
        // runtimeProducts is ignored, so only the file's products are listed, unlike Unibill,
        // which adds them to the inventory.
        var items = new List<PurchasableItem>();
        var inventory = Resources.Load("unibillInventory.json") as TextAsset;
        if (inventory != null)
        {
            foreach (JsonElement e in JsonDocument.Parse(inventory.text).RootElement.EnumerateArray())
            {
                string id = e.GetProperty("id").GetString();
                items.Add(new PurchasableItem { Id = id, LocalId = id, name = e.GetProperty("name").GetString(),
                    priceInLocalCurrency = e.GetProperty("price").GetDecimal(), isoCurrencySymbol = e.GetProperty("currency").GetString() });
            }
        }
        AllPurchasableItems = items.ToArray();
        UnibillState state = items.Count > 0 ? UnibillState.SUCCESS : UnibillState.CRITICAL_ERROR;
        Debug.Log("Unibiller.Initialise: " + items.Count + " products");
        EngineHost.Post(() =>
        {
            ready = state != UnibillState.CRITICAL_ERROR;
            if (onBillerReady != null) onBillerReady(state);
        });
    }

    public static int GetPurchaseCount(PurchasableItem item)
    {
        int n;
        return purchaseCounts.TryGetValue(item.Id, out n) ? n : 0;
    }

    /// <summary>
    /// developerPayload is ignored, whereas Unibill passes it to the store with the purchase.
    /// </summary>
    public static void initiatePurchase(PurchasableItem purchasable, string developerPayload = "")
    {
        Debug.Log("Unibiller.initiatePurchase " + purchasable.Id);
        string receipt = ready ? testReceipt : null;
        testReceipt = null;
        EngineHost.Post(() =>
        {
            if (receipt != null)
            {
                purchaseCounts[purchasable.Id] = GetPurchaseCount(purchasable) + 1;
                Debug.Log("Unibill purchase paid: " + purchasable.Id);
                if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent(purchasable, receipt));
                return;
            }
            var reason = ready ? PurchaseFailureReason.PaymentDeclined : PurchaseFailureReason.BillerNotReady;
            Debug.Log("Unibill purchase not paid: " + purchasable.Id + " " + reason);
            if (onPurchaseFailed != null) onPurchaseFailed(new PurchaseFailedEvent(purchasable, reason));
        });
    }
}

namespace Unibill
{
    public enum PurchaseFailureReason { BillerNotReady, PaymentDeclined, UserCancelled }

    public class PurchaseEvent
    {
        public PurchasableItem PurchasedItem { get; private set; }
        public string Receipt { get; private set; }
        public PurchaseEvent(PurchasableItem item, string receipt) { PurchasedItem = item; Receipt = receipt; }
    }

    public class PurchaseFailedEvent
    {
        public PurchasableItem PurchasedItem { get; private set; }
        public PurchaseFailureReason Reason { get; private set; }
        public PurchaseFailedEvent(PurchasableItem item, PurchaseFailureReason reason) { PurchasedItem = item; Reason = reason; }
    }
}
