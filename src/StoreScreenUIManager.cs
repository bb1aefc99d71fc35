/*
 * Builds, fills and tears down the store screen's candy, card-pack and fishhead tabs.
 * ShowShopPanel and ShowCardPanel first destroy the entries spawned last time, then set the panels
 * and tab visuals, then create one prefab entry per product or pack, placed in a grid or a
 * featured group. Each spawned entry is tracked in a list so that ClearShops can remove it on the
 * next call. ProcessPurchase shows a processing message and stores the price, which
 * ShowPurchaseSuccess reports to analytics and then resets. The back button, Escape in the main
 * gameplay scene and a lost connection all leave through StoreScreenBackButtonPressed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Linq;
using System;

public class StoreScreenUIManager : Singleton<StoreScreenUIManager>
{
    [Header("Panels")]
    public GameObject candyPanel;
    public GameObject cardPanel;
    public GameObject fishheadPanel;
    public GameObject storeOptionsPanel;

    [Header("Candy Shop")]
    public Text candyButtonText;
    public GridLayoutGroup candyLayoutGroup;
    public GameObject candyShopItemPrefab;
    public GameObject candyFeatureItemPrefab;
    public GameObject candyFeatureGroup;
    StoreProduct candyFeatureItem;

    [Header("Card Shop")]
    public Text cardButtonText;
    public GameObject cardShopDescription;
    public GridLayoutGroup cardsLayoutGroup;
    public GameObject cardsShopItemPrefab;
    public GameObject cardFeatureItemPrefab;
    public GameObject cardFeatureGroup;
    public ShopCardItemEntry cardShopFeatureItem;
    /// <summary>
    /// Card entries spawned by the last PopulateCardShop. It is null until the card tab has been
    /// filled once, which ClearShops checks for.
    /// </summary>
    List<GameObject> cardsShopItemsList;
    CardPack cardFeatureItem;

    [Header("FishHead Shop")]
    public Text fishheadButtonText;
    public GridLayoutGroup fishheadLayoutGroup;
    public GameObject fishheadShopItemPrefab;
    public GameObject fishheadFeatureItemPrefab;
    public GameObject fishheadFeatureGroup;
    StoreProduct fishheadFeatureItem;

    [Header("Others")]
    public ScrollRect candyScrollRect;
    public ScrollRect cardScrollRect;
    public ScrollRect fishheadScrollRect;
    /// <summary>
    /// Candy or fishhead entries spawned by the last PopulateSoftHardShop. ClearShops destroys them
    /// before any tab is rebuilt.
    /// </summary>
    List<GameObject> shopItemsList;

    [Header("Bottom Buttons")]
    public Image candyButtonImage;
    public Sprite candyButtonOn;
    public Sprite candyButtonOff;
    public Image cardButtonImage;
    public Sprite cardButtonOn;
    public Sprite cardButtonOff;
    public Image fishheadButtonImage;
    public Sprite fishheadButtonOn;
    public Sprite fishheadButtonOff;

    [Header("Help Boxes")]
    public HelpBoxItemComponents[] helpBoxItems;

    public Color textGrey;
    public Color textGreen;

    /// <summary>
    /// Price of the purchase in progress. ProcessPurchase sets it, and ShowPurchaseSuccess reads it
    /// for analytics and then sets it back to 0.
    /// </summary>
    public float tempPriceUSD;

    private PurchasableItem tempPurchasableItem;

    private void Awake()
    {
        // Inspector values for both text colors are replaced here. Grey becomes opaque (0.6, 0.6,
        // 0.6), and green is copied from UIManager, so that singleton must already exist when
        // Awake runs.
        textGrey.r = 0.6f;
        textGrey.g = 0.6f;
        textGrey.b = 0.6f;
        textGrey.a = 1f;

        textGreen = Singleton<UIManager>.Instance.categoryButtonOnStateColor;
    }

    private void LateUpdate()
    {
        // Escape only acts in the main gameplay scene and only while the store options panel is
        // open. It sends its own analytics event and then the back-button path sends another, so
        // one Escape press logs two events.
        if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene &&
          Input.GetKeyDown(KeyCode.Escape))
        {
            if (IsStoreActive())
            {
                SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_shop_android_phys_back");
                StoreScreenBackButtonPressed();
            }
        }
    }

    void OnEnable()
    {
        // This is paired with the unsubscribe in OnDisable, so only an enabled manager reacts to
        // connection changes.
        GameManager.onIsConnected += ConnectionStatusChanged;
    }

    void OnDisable()
    {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

    void ConnectionStatusChanged(bool isConnected)
    {
        // Losing the connection while the store is open closes the store. Regaining it does
        // nothing.
        if (!isConnected &&
            storeOptionsPanel.activeSelf)
        {
            StoreScreenBackButtonPressed();
        }
    }

    public bool IsStoreActive()
    {
        return storeOptionsPanel.activeSelf;
    }

    public void ShowShopPanel(bool show, InGameCurrency _currencyType)
    {
        // While the battle UI is in any state other than Hidden, the call returns before anything
        // is cleared or toggled.
        if (Singleton<BattleUIManager>.Instance.GetUIState() != BattleUIManager.BattleUIState.Hidden)
        {
            return;
        }

        // Old entries are destroyed first, so switching between tabs never stacks entries from the
        // previous tab.
        ClearShops();

        storeOptionsPanel.SetActive(show);

        // A currency other than Soft or Hard matches neither case, which leaves the candy and
        // fishhead panels and their buttons as they were.
        switch (_currencyType)
        {
            case InGameCurrency.Soft:
                candyPanel.SetActive(show);
                fishheadPanel.SetActive(false);
                candyButtonText.color = textGreen;
                fishheadButtonText.color = textGrey;
                candyButtonImage.sprite = candyButtonOn;
                fishheadButtonImage.sprite = fishheadButtonOff;

                break;
            case InGameCurrency.Hard:
                fishheadPanel.SetActive(show);
                candyPanel.SetActive(false);
                fishheadButtonText.color = textGreen;
                candyButtonText.color = textGrey;
                fishheadButtonImage.sprite = fishheadButtonOn;
                candyButtonImage.sprite = candyButtonOff;

                break;
        }

        // The card tab is always turned off here, whichever currency is shown.
        cardPanel.SetActive(false);
        cardButtonText.color = textGrey;
        cardButtonImage.sprite = cardButtonOff;

        // When show is false, both currency tabs are hidden and greyed again, whatever currency
        // was passed.
        if (show)
        {
            PopulateSoftHardShop(SingletonPersistent<IAPManager>.Instance.storeProducts, _currencyType);
        }
        else
        {
            candyPanel.SetActive(false);
            fishheadPanel.SetActive(false);
            candyButtonText.color = textGrey;
            fishheadButtonText.color = textGrey;
            candyButtonImage.sprite = candyButtonOff;
            fishheadButtonImage.sprite = fishheadButtonOff;
        }
    }

    public void ShowCardPanel(bool show, CardPack[] cardPacksToShow)
    {
        // This is the same battle-UI guard as in ShowShopPanel.
        if (Singleton<BattleUIManager>.Instance.GetUIState() != BattleUIManager.BattleUIState.Hidden)
        {
            return;
        }

        ClearShops();

        // With show false, only the card panel and options panel are hidden. The button colors,
        // sprites and the other two panels are left unchanged.
        cardPanel.SetActive(show);
        storeOptionsPanel.SetActive(show);
        if (show)
        {
            PopulateCardShop(cardPacksToShow);         

            cardButtonText.color = textGreen;
            cardButtonImage.sprite = cardButtonOn;
            candyButtonImage.sprite = candyButtonOff;
            fishheadButtonImage.sprite = fishheadButtonOff;

            candyPanel.SetActive(false);
            fishheadPanel.SetActive(false);
            candyButtonText.color = textGrey;
            fishheadButtonText.color = textGrey;
        }
    }

    /// <summary>
    /// Packs are sorted by ascending priority; OrderBy is stable, so packs with equal priority keep
    /// their input order. A disabled pack with no ticket is skipped. A disabled ticket pack is
    /// shown only while the player holds at least one ticket of its type. Any pack whose endDate is
    /// past is skipped unless it is a tutorial pack. For example, a disabled pack with 2 matching
    /// tickets held is shown, flagged as ticket-used, with price "1".
    /// </summary>
    void PopulateCardShop(CardPack[] cardShopItems)
    {
        cardsShopItemsList = new List<GameObject>();

        // This is local wall-clock time; each pack's endDate is compared against it by raw tick
        // count.
        long currentDateInTicks = DateTime.Now.Ticks;
        var cardPackIterator = cardShopItems;

        var sortedCardPackIterator = new CardPack[cardPackIterator.Length];
        sortedCardPackIterator = cardPackIterator.OrderBy(x => x.priority).ToArray();

        for (int i = 0; i < sortedCardPackIterator.Length; i++)
        {
            if (!sortedCardPackIterator[i].isEnabled &&
                sortedCardPackIterator[i].ticket == TicketType.None)
            {
                continue;
            }
            else if (!sortedCardPackIterator[i].isEnabled &&
                     sortedCardPackIterator[i].ticket != TicketType.None)
            {
                // currentTickets is indexed by the ticket enum's integer value, so it needs a slot
                // for every ticket type a pack uses.
                int _currentTickets = SingletonPersistent<GameManager>.Instance.playerStats.currentTickets[(int)sortedCardPackIterator[i].ticket];

                // only show ticket panel if the corresponding ticket is greater than zero
                if (_currentTickets <= 0)
                    continue;
            }

            if (sortedCardPackIterator[i].endDate.Ticks < currentDateInTicks &&
                !sortedCardPackIterator[i].isTutorialPack)
            {
                continue;
            }

            GameObject itemToInstantiate;

            // Featured packs go into the feature group and hide the shop description. Nothing in
            // this class turns the description back on.
            if (sortedCardPackIterator[i].isFeatured)
            {
                itemToInstantiate = Instantiate(cardFeatureItemPrefab);
                itemToInstantiate.transform.SetParent(cardFeatureGroup.transform, false);
                cardShopDescription.SetActive(false);
            }
            else
            {
                itemToInstantiate = Instantiate(cardsShopItemPrefab);
                itemToInstantiate.transform.SetParent(cardsLayoutGroup.transform, false);
            }

            bool isTicketUsed = false;

            // if card pack being instantiated is (will be) a ticket, check if the player has ticket pack
            if (sortedCardPackIterator[i].ticket != TicketType.None &&
                SingletonPersistent<GameManager>.Instance.playerStats.currentTickets[(int)sortedCardPackIterator[i].ticket] > 0)
            {
                isTicketUsed = true;
            }

            var nameText = itemToInstantiate.GetComponent<ShopCardItemEntry>().GetNameText();
            nameText.text = sortedCardPackIterator[i].name;

            var descText = itemToInstantiate.GetComponent<ShopCardItemEntry>().GetDescText();
            descText.text = sortedCardPackIterator[i].description;

            var priceText = itemToInstantiate.GetComponent<ShopCardItemEntry>().GetPriceText();
            priceText.text = sortedCardPackIterator[i].cost.ToString();

            var imageName = itemToInstantiate.GetComponent<ShopCardItemEntry>().GetImageName();
            imageName = sortedCardPackIterator[i].thumbnailImageLoc;

            var entryImage = itemToInstantiate.GetComponent<ShopCardItemEntry>().GetEntryImage();
            // The sprite is loaded from a Resources path "Store/" plus the pack's
            // thumbnailImageLoc. If no such sprite exists, Resources.Load returns null and the
            // image gets no sprite.
            entryImage.sprite = Resources.Load<Sprite>("Store/" + imageName);

            // if loc key for description is not empty, replace with the loc equivalent
            if (sortedCardPackIterator[i].descriptionKey != string.Empty &&
                sortedCardPackIterator[i].descriptionKey != null)
            {
                descText.text = ScriptLocalization.Get(sortedCardPackIterator[i].descriptionKey);
            }

            // if loc key for name is not empty, replace with the loc equivalent
            if (sortedCardPackIterator[i].nameKey != string.Empty &&
                sortedCardPackIterator[i].nameKey != null)
            {
                nameText.text = ScriptLocalization.Get(sortedCardPackIterator[i].nameKey);
            }

            // if ticket was used, set the price to 1
            if (isTicketUsed)
                priceText.text = "1";

            itemToInstantiate.GetComponent<ShopCardItemEntry>().SetCardPack(sortedCardPackIterator[i], isTicketUsed);
            // Only packs that pass the filters are tracked. Skipped packs create no object.
            cardsShopItemsList.Add(itemToInstantiate);
        }

        // This scrolls the card list back to its leftmost position after each rebuild.
        cardScrollRect.horizontalNormalizedPosition = 0;
    }

    /// <summary>
    /// Disabled products are dropped, and the rest are split by currency. Only the list for the
    /// requested currency is used, sorted by ascending amount: amounts 500, 100 and 1200 appear as
    /// 100, 500, 1200. Featured products go into the feature group but keep that order among
    /// themselves.
    /// </summary>
    void PopulateSoftHardShop(StoreProduct[] allSoftHardShopItems, InGameCurrency _currency)
    {        
        shopItemsList = new List<GameObject>();

        var listSoftShopItems = new List<StoreProduct>();
        var listHardShopItems = new List<StoreProduct>();

        for (int i = 0; i < allSoftHardShopItems.Length; i++)
        {
            if (!allSoftHardShopItems[i].isEnabled)
                continue;

            switch (allSoftHardShopItems[i].currencyType)
            {
                case InGameCurrency.Soft:
                    listSoftShopItems.Add(allSoftHardShopItems[i]);
                    break;
                case InGameCurrency.Hard:
                    listHardShopItems.Add(allSoftHardShopItems[i]);
                    break;
            }
        }

        var sortedShopItems = new List<StoreProduct>();

        switch (_currency)
        {
            case InGameCurrency.Soft:
                sortedShopItems = listSoftShopItems.OrderBy(x => x.amount).ToList();
                break;

            case InGameCurrency.Hard:
                sortedShopItems = listHardShopItems.OrderBy(x => x.amount).ToList();
                break;
        }

        // An empty list is only logged. No entries are spawned, and the scroll position is still
        // reset below.
        if (sortedShopItems.Count <= 0)
            Debug.LogError("Sorted List is empty");

        for (int i = 0; i < sortedShopItems.Count; i++)
        {
            GameObject itemToInstantiate;

            // Any currency other than Soft takes the fishhead prefabs and groups.
            if (_currency == InGameCurrency.Soft)
            {
                if (!sortedShopItems[i].isFeature)
                {
                    itemToInstantiate = Instantiate(candyShopItemPrefab);
                    itemToInstantiate.transform.SetParent(candyLayoutGroup.transform, false);
                }
                else
                {
                    itemToInstantiate = Instantiate(candyFeatureItemPrefab);
                    itemToInstantiate.transform.SetParent(candyFeatureGroup.transform, false);
                }
            }
            else
            {
                if (!sortedShopItems[i].isFeature)
                {
                    itemToInstantiate = Instantiate(fishheadShopItemPrefab);
                    itemToInstantiate.transform.SetParent(fishheadLayoutGroup.transform, false);
                }
                else
                {
                    itemToInstantiate = Instantiate(fishheadFeatureItemPrefab);
                    itemToInstantiate.transform.SetParent(fishheadFeatureGroup.transform, false);
                }
            }

            var shopItem = itemToInstantiate.GetComponent<ShopItemEntry>();
            // Each entry keeps its own StoreProduct, which a purchase needs later.
            shopItem.product = sortedShopItems[i];

            Text nameText = itemToInstantiate.GetComponent<ShopItemEntry>().GetNameText();
            nameText.text = sortedShopItems[i].displayName;

            Text descText = itemToInstantiate.GetComponent<ShopItemEntry>().GetDescText();
            // The description shows the currency amount, and the price shows priceUSD through
            // float.ToString with no currency symbol.
            descText.text = sortedShopItems[i].amount.ToString();

            Text priceText = itemToInstantiate.GetComponent<ShopItemEntry>().GetPriceText();
            priceText.text = sortedShopItems[i].priceUSD.ToString();

            var imageName = itemToInstantiate.GetComponent<ShopItemEntry>().GetImageName();
            imageName = sortedShopItems[i].imageName;

            var entryImage = itemToInstantiate.GetComponent<ShopItemEntry>().GetEntryImage();
            entryImage.sprite = Resources.Load<Sprite>("Store/" + imageName);

            shopItemsList.Add(itemToInstantiate);
        }

        // Any currency other than Soft resets the fishhead scroll.
        if (_currency == InGameCurrency.Soft)
        {
            candyScrollRect.horizontalNormalizedPosition = 0;
        }
        else
        {
            fishheadScrollRect.horizontalNormalizedPosition = 0;
        }
    }

    void ClearShops()
    {
        // Destroy removes the objects at the end of the frame, not at once. The lists are emptied
        // now, so each entry is destroyed only once.
        if (shopItemsList != null &&
            shopItemsList.Count > 0)
        {
            foreach (var item in shopItemsList)
            {
                Destroy(item);
            }

            shopItemsList.Clear();
        }

        if (cardsShopItemsList != null &&
           cardsShopItemsList.Count > 0)
        {
            foreach (var item in cardsShopItemsList)
            {
                Destroy(item);
            }

            cardsShopItemsList.Clear();
        }
    }

    // in-app purchases and store
    // when store_product item is pressed, bring up blocker prompt until IAP callback is executed.
    // when IAP callback is executed, process item based from currency bundle amount
    public void ProcessPurchase(StoreProduct product)
    {
        // The price is stored before the purchase starts because ShowPurchaseSuccess only receives
        // the currency and amount.
        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mProcessTransaction");

        tempPriceUSD = product.priceUSD;

        SingletonPersistent<IAPManager>.Instance.InitiaitePurchase(product.productID, product.currencyType, product.amount);       
    }

    public void ShowPurchaseSuccess(InGameCurrency currency, int value)
    {
        // The message reads as the localized "mfYouBought" text, then the amount, then the candies
        // or fishheads text. Any other currency shows no message but is still sent to analytics.
        if (currency == InGameCurrency.Soft)
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(
                true,
                I2.Loc.ScriptLocalization.Get("mfYouBought") + " " + value + " " + I2.Loc.ScriptLocalization.Get("mfCandiesEx"));
        else if (currency == InGameCurrency.Hard)
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(
                true,
                I2.Loc.ScriptLocalization.Get("mfYouBought") + " " + value + " " + I2.Loc.ScriptLocalization.Get("mfFishheadsEx"));

        // send event to analytics
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("in_app_purchase", "From Store", currency.ToString(), value.ToString(), tempPriceUSD.ToString());
        // This is reset so a later success with no ProcessPurchase before it reports a price of 0.
        tempPriceUSD = 0;

        Singleton<HUDUIManager>.Instance.RefreshHUD();
    }

    #region button events
    /// <summary>
    /// All three tab labels are greyed and every spawned entry is destroyed before UIManager
    /// switches to the Home state.
    /// </summary>
    public void StoreScreenBackButtonPressed()
    {
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_shop_screen");

        candyButtonText.color = textGrey;
        cardButtonText.color = textGrey;
        fishheadButtonText.color = textGrey;

        ClearShops();

        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
    }
    #endregion
}
