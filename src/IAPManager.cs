/*
 * Wraps Unibill purchasing. Start subscribes handlers to the biller's events and initialises it.
 * InitiaitePurchase then finds an item by its local ID and asks Unibill to buy it. A completed
 * purchase is passed with its receipt to GameManager. Deferred, restored, cancelled or failed
 * outcomes only log and show a localized message panel.
 */
using UnityEngine;
using Unibill;

public class IAPManager : SingletonPersistent<IAPManager> {

    public PurchasableItem[] iapItems;
    public StoreProduct[] storeProducts;

    int quantity;
    
    InGameCurrency currentCurrency;
    
    public void InitiaitePurchase(string productId, InGameCurrency currency, int value)
    {
        // Searches iapItems, which Start overwrites with Unibiller.AllPurchasableItems; before
        // that, only the serialized values are searched.
        PurchasableItem item = GetIAPItemById(productId);
        if (item != null)
        {
            currentCurrency = currency;
            quantity = value;
            Unibiller.initiatePurchase(item,string.Empty);
        }
        else
        {
            Debug.LogError("ERROR. IAP Item not found "+productId);
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "IAP Error 01", true);
        }
    }


    public PurchasableItem GetIAPItemById(string productId)
    {
        // Exact string match on LocalId; the first match is returned, or null when nothing matches
        // or the array is empty.
        foreach(PurchasableItem item in iapItems)
        {
            if (item.LocalId == productId)
            {
                return item;
            }
        }
        return null;
    }

    // Use this for initialization
    void Start () {
	    // Without the inventory resource the object is disabled and no Unibill events are
	    // subscribed.
	    if (Resources.Load("unibillInventory.json") == null)
        {
			Debug.LogError("You must define your purchasable inventory within the inventory editor!");
            gameObject.SetActive(false);
		} 
        else 
        {
			Unibiller.onBillerReady += onBillerReady;
			Unibiller.onTransactionsRestored += onTransactionsRestored;
			Unibiller.onPurchaseFailed += onFailed;
			Unibiller.onPurchaseCompleteEvent += onPurchased;
			Unibiller.onPurchaseDeferred += onDeferred;
			Unibiller.Initialise(null);
            iapItems = Unibiller.AllPurchasableItems;
		}
	}

	private void onBillerReady(UnibillState state) {
		Debug.Log("onBillerReady:" + state);

	}

	private void onTransactionsRestored (bool success) {
		Debug.Log("Transactions restored.");
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mTransactionsRestored", true);
	}

	private void onPurchased (PurchaseEvent e) {
        Debug.Log("Purchase OK: " + e.PurchasedItem.Id );
		Debug.Log(string.Format("{0} has now been purchased {1} times.", e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));
        // Nothing is granted here; only the item Id and receipt are passed on.
        SingletonPersistent<GameManager>.Instance.RequestIAPPurchase(e.PurchasedItem.Id, e.Receipt);
	}

	private void onDeferred (PurchasableItem item) {
		Debug.Log("Purchase deferred blud: " + item.Id);
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mPurchaseDeferred", true);
	}

	private void onFailed (PurchaseFailedEvent e) {
		Debug.Log("Purchase failed: " + e.PurchasedItem.Id);
		Debug.Log(e.Reason);
        // Only a user cancellation gets its own message; every other reason shares the generic
        // failure panel.
        if (e.Reason == PurchaseFailureReason.UserCancelled)
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mPurchaseCancelled", true);
        }
        else
        {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mPurchaseFailed IAP error 2", true);
        }
	}

    

}
