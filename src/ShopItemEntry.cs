using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One candy or fishhead bundle in the store; a tap starts its in-app purchase.
/// </summary>
public class ShopItemEntry : MonoBehaviour
{
    public StoreProduct product;

    public Text nameText;
    public Text descText;
    public Text priceText;
    public Image entryImage;
    public string imageName;

    public Text GetNameText()
    {
        return nameText;
    }

    public Text GetDescText()
    {
        return descText;
    }

    public Text GetPriceText()
    {
        return priceText;
    }

    public string GetImageName()
    {
        return imageName;
    }

    public Image GetEntryImage()
    {
        return entryImage;
    }

    /// <summary>
    /// UI BUTTON
    /// </summary>
    public void OnClick()
    {
        Singleton<StoreScreenUIManager>.Instance.ProcessPurchase(product);
    }
}
