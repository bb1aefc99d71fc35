/*
 * Shows a popup offering a store product when the player lacks a currency. It picks the cheapest
 * enabled product of that currency whose amount covers the need, or else the largest one
 * available. It fills in the price, amount, icon and background colour, and schedules an auto-hide
 * after 3 seconds. Pressing purchase cancels the hide, shows a processing message, starts the
 * purchase through IAPManager and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class NotEnoughCurrencyPopupManager : Singleton<NotEnoughCurrencyPopupManager> {

	public GameObject notEnoughCurrencyPopupPanel;
	public Transform panelAnchor;

	public Text amountOfCurrencyText;
	public Text priceForItemText;
	public Image currencyIcon;
	public Image currencyBackground;

	private StoreProduct itemToPurchase;

	public void ShowNotEnoughCurrencyPopup(bool show, int currencyNeeded, InGameCurrency currency, Transform target = null)
	{
		notEnoughCurrencyPopupPanel.SetActive(show);
		if (show)
		{
			//Get the lowest amount of currency possible
			itemToPurchase = null;
			// Example: needing 150 with products of 100, 200 and 500 selects 200.
			float minCost = Mathf.Infinity;
			for (int i = 0; i < SingletonPersistent<IAPManager>.Instance.storeProducts.Length; i++)
			{
				StoreProduct sp = SingletonPersistent<IAPManager>.Instance.storeProducts[i];

				if (sp.currencyType == currency && sp.isEnabled && sp.amount < minCost && sp.amount >= currencyNeeded)
				{
					minCost = sp.amount;
					itemToPurchase = SingletonPersistent<IAPManager>.Instance.storeProducts[i];
				}
			}

			// When no product covers the shortfall, the largest one offers the most there is.
			if (itemToPurchase == null)
				itemToPurchase = SingletonPersistent<IAPManager>.Instance.storeProducts.Where(sp => sp.currencyType == currency && sp.isEnabled).OrderBy(sp => sp.amount).LastOrDefault();
			priceForItemText.text = "$" + itemToPurchase.priceUSD.ToString();
			amountOfCurrencyText.text = itemToPurchase.amount.ToString();
			// The currency enum value indexes UIManager's sprite and colour arrays, so these must
			// be ordered like the enum.
			currencyIcon.sprite = Singleton<UIManager>.Instance.currencySprites[(int)currency];
			currencyBackground.color = Singleton<UIManager>.Instance.currencyBackgroundColors[(int)currency];

			// Each show schedules its own hide, so repeated shows queue several hides.
			Invoke("HideAfterDelay", 3f);
			if(target != null)
			{
				panelAnchor.position = target.position;
			}
		}
	}

	private void HideAfterDelay()
	{
		// The currency arguments do not matter here, because hiding skips the branch that uses
		// them.
		ShowNotEnoughCurrencyPopup(false, 0, InGameCurrency.Hard);
	}

	public void PurchaseButtonPressed()
	{
		// Cancels every pending Invoke on this component, including the auto-hide.
		CancelInvoke();
		if(itemToPurchase != null)
		{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mProcessTransaction", true);
			SingletonPersistent<IAPManager>.Instance.InitiaitePurchase(itemToPurchase.productID, itemToPurchase.currencyType, itemToPurchase.amount);
			ShowNotEnoughCurrencyPopup(false, 0, InGameCurrency.Hard);
		}
		else
		{
			Debug.LogError("ERROR at NotEnoughCurrency. Item to Purchase is null.");
		}
	}
	
}
