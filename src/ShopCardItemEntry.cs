using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card pack in the store. The store fills its texts and image and hands it the pack; a tap
/// buys the pack with a ticket or its price, and in the tutorial hands the choice to the tutorial.
/// </summary>
public class ShopCardItemEntry : MonoBehaviour
{
    public Text nameText;
    public Text descText;
    public Text priceText;
    public Image entryImage;
    public string imageName;

    private CardPack cardPack;
    private bool isTicketUsed;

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

    public void SetCardPack(CardPack pack, bool _isTicketUsed)
    {
        cardPack = pack;
        isTicketUsed = _isTicketUsed;
        imageName = pack.thumbnailImageLoc;
    }

    /// <summary>
    /// UI BUTTON. A ticket pays for the pack, so only a priced purchase checks the currency; the
    /// popup is given the amount still missing. The server takes the ticket or the price.
    /// </summary>
    public void OnClick()
    {
        if (SingletonPersistent<GameManager>.Instance.IsTutorialScene)
        {
            Singleton<TutorialManager>.Instance.ProcessFakeCardPackPurchase(cardPack, this);
            return;
        }

        if (!isTicketUsed)
        {
            Player playerStats = SingletonPersistent<GameManager>.Instance.playerStats;
            int available = cardPack.currency == InGameCurrency.Soft ? playerStats.currentCoins : playerStats.currentGems;
            if (available < cardPack.cost)
            {
                Singleton<NotEnoughCurrencyPopupManager>.Instance.ShowNotEnoughCurrencyPopup(true, cardPack.cost - available, cardPack.currency, transform);
                return;
            }
        }

        Singleton<CardPackOpeningManager>.Instance.lastCardPackOpened = cardPack;
        SingletonPersistent<GameManager>.Instance.RequestOpenCardPack(cardPack.id);
    }
}
