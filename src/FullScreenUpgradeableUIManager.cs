/*
 * Shows a full-screen card view where the player swipes through a list of cards and, in
 * deck-builder mode, can enhance the shown card to a higher level for coins or evolve it by
 * combining it with another copy from the current deck. InitWithCardList calls InitWithCard to lay
 * out the screen for the view mode, and DisplayCardInfo rebuilds the enhance level slots and
 * evolve choices for the current card. PopulateCardScrollView then lays out one item per card.
 * Three snapper components report index changes to CardListDidScroll, OnScrollHorizontal and
 * OnScrollHorizontalEvolve, which switch the card, set levelEnhancingTo or set indexEvolvingWith.
 * The button handlers send requests through GameManager, and the matching ResultReceived callbacks
 * apply the outcome and call Hide, which tears the whole view down.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FullScreenUpgradeableUIManager : Singleton<FullScreenUpgradeableUIManager>
{
    public GameObject resultsPanel;
    public Transform notEnoughCurrencyAnchor;

    [Header("Card Info")]
    public Text resultCardName;
    public Text resultTotalLevel;
    public Text resultTotalAttack;
    public Text resultTotalDefense;
    public EvolutionDotManager evolutionDotManager;
    public RectTransform paginationDotParent;
    public GameObject paginationLineBorders;
    public Sprite cardTopNormalSprite;
    public Sprite cardTopHUDSprite;

    [Header("Scrolling Controls")]
    public GameObject upgradeAllowedMarker;
    public GameObject upgradeCardListScrollView;
    public GameObject topInfoObjects;
    public GameObject bottomEnhanceObjects;
    public GameObject bottomEvolveObjects;
    public RectTransform horizontalScrollRectTransform;
    public RectTransform slowScrollObjects;
    public RectTransform verticalScrollerRectTransform;
    public RectTransform horizontalScrollSnapper;
    public PaginationDotView paginationDotView;

    [Header("Enhancing Options")]
    public GameObject enhanceOptionPrefab;
    public GameObject enhanceOptionGridPanel;
    public UpgradeCardListItem cardListItemPrefab;
    public ScrollRect horizontalScrollRect;
    public ScrollRect cardListScrollRect;
    public ScrollRect verticalScrollRect;
    public Material preCenterMaterial, centerMaterial, postCenterMaterial;

    public Text enhanceConfirmButtonText;
    public Image enhanceCandyPreCenter;
    public Image enhanceCandyPostCenter;
    public Text enhanceResultAttackText;
    public Text enhanceResultDefenseText;

    [Header("Evolve Options")]
    public GameObject evolveOptionPrefab;
    public GameObject evolveOptionGridPanel;
    /// <summary>
    /// Vertical padding for the pagination dots; outside deck-builder mode InitWithCard uses its
    /// negative as the card list's bottom offset.
    /// </summary>
    public float paginationDotVertPadding = 15f;
    public ScrollRect evolveHorizontalScrollRect;
    private ScrollRectSnapToTarget horizontalSnapperEvolve;
    public Text evolveResultAttackText;
    public Text evolveResultDefenseText;

    public GameObject confirmEvolvePanel;
    public GameObject evolveButton;

    [Header("Bottom Tab")]
    public GameObject bottomUpgradeTab;

    public Image enhanceTabImage;
    public Text enhanceTabText;
    public Sprite enhanceOffSprite;
    public Sprite enhanceOnSprite;

    public Image evolveTabImage;
    public Text evolveTabText;
    public Sprite evolveOffSprite;
    public Sprite evolveOnSprite;

    [Header("Extra")]
    public Button enhanceButton;
    private StoreProduct itemToPurchase;

    public GameObject maxLevelPanel;
    public Text maxLevelText;

    public GameObject fbShareButton;

    private FullScreenViewMode myViewMode;
    private FullScreenUpgradeType myUpgradeMode;

    private Card currentCard;
    /// <summary>
    /// Written by EnhanceButtonPressed and read back in EnhanceResultReceived, so it must not
    /// change while an enhance request is pending.
    /// </summary>
    private int cardLevelsToIncrease;

    /// <summary>
    /// Target level picked on the enhance scroller; the stat preview and EnhanceButtonPressed both
    /// read it.
    /// </summary>
    private int levelEnhancingTo;
    /// <summary>
    /// Index into evolveObjectItems of the chosen evolve partner.
    /// </summary>
    private int indexEvolvingWith;

    private Vector3 initialVerticalScrollLocation;
    private Vector3 initialSlowScrollLocation;
    /// <summary>
    /// Bottom offset of the card list scroll view in deck-builder mode.
    /// </summary>
    public float scrollViewEnhanceAnchorMin = 72.5f;

    private EnhanceOptionSlotItem highlightedEnhanceSlot;
    
    /// <summary>
    /// enhanceObjects and enhanceObjectItems are filled together, so index i in each refers to the
    /// same level slot; the two evolve lists follow the same pairing.
    /// </summary>
    private List<GameObject> enhanceObjects;
    private List<EnhanceOptionSlotItem> enhanceObjectItems;
    private List<Card> cardList;
    private List<UpgradeCardListItem> scrollViewCardItems;
    private List<GameObject> evolveObjects;
    private List<EvolveCardSlotItem> evolveObjectItems;
    private List<Card> cardsForEvolving;

    /// <summary>
    /// Inclusive range of levels that get an enhance slot: one above the card's level up to the
    /// rarity's max level.
    /// </summary>
    private int maxLevelToEnhance;
    private int minLevelToEnhance;

    private Vector2 initialResultImageSize;

    private bool horizontalScrollIsMoving;

    private ScrollRectSnapToTarget horizontalSnapper;
    private ScrollRectSnap verticalSnapper;
    private ScrollRectSnapToTarget cardListSnapper;

    /// <summary>
    /// Creates the slot lists and wires the snapper callbacks, so Start has to run before any Init
    /// call touches these lists or snappers.
    /// </summary>
    void Start()
    {
        enhanceObjects = new List<GameObject>();
        enhanceObjectItems = new List<EnhanceOptionSlotItem>();
        evolveObjects = new List<GameObject>();
        evolveObjectItems = new List<EvolveCardSlotItem>();
        highlightedEnhanceSlot = null;
        initialVerticalScrollLocation = verticalScrollerRectTransform.position;

        horizontalSnapper = horizontalScrollRect.GetComponent<ScrollRectSnapToTarget>();
        verticalSnapper = verticalScrollRect.GetComponent<ScrollRectSnap>();

        // The evolve snapper is looked up and wired only inside this check, together with the
        // enhance snapper.
        if (horizontalSnapper != null) {
            horizontalSnapper.onIndexChange = OnScrollHorizontal;

            horizontalSnapperEvolve = evolveHorizontalScrollRect.GetComponent<ScrollRectSnapToTarget>();
            horizontalSnapperEvolve.onIndexChange = OnScrollHorizontalEvolve;
        }

        resultCardName.color = SingletonPersistent<GameManager>.Instance.confirmButtonTextColor;
        resultTotalLevel.color = SingletonPersistent<GameManager>.Instance.confirmButtonTextColor;
        resultTotalAttack.color = SingletonPersistent<GameManager>.Instance.confirmButtonTextColor;
        resultTotalDefense.color = SingletonPersistent<GameManager>.Instance.confirmButtonTextColor;
        enhanceConfirmButtonText.color = SingletonPersistent<GameManager>.Instance.confirmButtonTextColor;
    }

    /// <summary>
    /// InitWithCard runs before cardList is assigned, so anything it triggers still sees the
    /// previous list, or null on the first call.
    /// </summary>
    public void InitWithCardList(Card cardToShow, FullScreenViewMode viewMode, List<Card> cList) {
        InitWithCard(cardToShow, viewMode);
        cardList = cList;

        // The dot count matches the card count, and PopulateCardScrollView then marks the current
        // card's dot.
        paginationDotView.InitWithDotCount(cardList.Count);
        PopulateCardScrollView();

        // Collections mode puts the dots at y = -6 without border lines, and deck-builder mode
        // puts them at y = 154 with the lines; other modes leave the position as it was.
        if (viewMode == FullScreenViewMode.Collections) {
            paginationDotParent.anchoredPosition = new Vector2(paginationDotParent.anchoredPosition.x, -6f);
            paginationLineBorders.SetActive(false);
        }
        else if (viewMode == FullScreenViewMode.DeckBuilder) {
            paginationDotParent.anchoredPosition = new Vector2(paginationDotParent.anchoredPosition.x, 154f);
            paginationLineBorders.SetActive(true);
        }
    }

    /// <summary>
    /// Stores the mode and card, sets the layout for the mode, fills the right panel through
    /// DisplayCardInfo and, in deck-builder mode, opens the enhance tab.
    /// </summary>
    public void InitWithCard(Card cardToShow, FullScreenViewMode viewMode) {
        resultsPanel.SetActive(true);

        myViewMode = viewMode;
        currentCard = cardToShow;

        Singleton<HUDUIManager>.Instance.ShowHUD(true);
        Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(false);
        verticalScrollRect.enabled = false;

        // Vector2 is a struct, so these are copies; they are edited in the branches below and
        // written back after the if/else.
        Vector2 paginationDotParentAnchoredPosition = paginationDotView.GetComponent<RectTransform>().anchoredPosition;
        Vector2 upgradeCardListScrollViewOffsetMin = upgradeCardListScrollView.GetComponent<RectTransform>().offsetMin;

        if (myViewMode == FullScreenViewMode.DeckBuilder)
        {
            myUpgradeMode = FullScreenUpgradeType.None;

            bottomUpgradeTab.SetActive(true);
            upgradeAllowedMarker.SetActive(true);
            verticalScrollRect.enabled = true;

            topInfoObjects.SetActive(false);
            bottomEnhanceObjects.SetActive(true);
            // Normalized position 0 scrolls the vertical view to its bottom, where the upgrade
            // controls sit.
            verticalScrollRect.verticalNormalizedPosition = 0;
            upgradeCardListScrollViewOffsetMin.y = scrollViewEnhanceAnchorMin;

            paginationDotParentAnchoredPosition.y = 0f;

            InitializeEvolveOptions(cardToShow);
            fbShareButton.SetActive(false);
        }
        else
        {
            // The HUD shown above is hidden again for every mode except deck builder.
            Singleton<HUDUIManager>.Instance.ShowHUD(false);
            upgradeAllowedMarker.SetActive(false);
            topInfoObjects.SetActive(true);
            bottomUpgradeTab.SetActive(false);
            bottomEnhanceObjects.SetActive(false);
            bottomEvolveObjects.SetActive(false);
            upgradeCardListScrollViewOffsetMin.y = -paginationDotVertPadding;
            paginationDotParentAnchoredPosition.y = 0f;

            // The share button is turned on only in this branch and only when the social login
            // check passes; the deck-builder branch turns it off.
            if (SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn()) {
                fbShareButton.SetActive(true);
            }
        }

        paginationDotView.GetComponent<RectTransform>().anchoredPosition = paginationDotParentAnchoredPosition;
        upgradeCardListScrollView.GetComponent<RectTransform>().offsetMin = upgradeCardListScrollViewOffsetMin;

        DisplayCardInfo(currentCard);

        // The enhance scroller first allows indices up to the rarity's max level; SetToMaxEnhance
        // later resets this limit to the slot count.
        horizontalSnapper.maxIndexAllowed = SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(cardToShow.rarity);
        horizontalSnapperEvolve.maxIndexAllowed = evolveObjects.Count;

        // EnhanceTabPressed also starts SetToMaxEnhance, which jumps the enhance scroller to the
        // highest affordable level.
        if (myViewMode == FullScreenViewMode.DeckBuilder) {
            EnhanceTabPressed();
        }
    }

    /// <summary>
    /// Appends one evolve slot per candidate card, so ClearEvolveObjects must run first or old
    /// slots stay in the lists.
    /// </summary>
    private void PopulateEvolveChoices(Card[] cards) {
        // Instantiate the objects for combines
        for (int i = 0; i < cards.Length; i++)
        {
            GameObject obj = Instantiate(evolveOptionPrefab);
            obj.transform.SetParent(evolveOptionGridPanel.transform, false);

            Image cardImage = obj.transform.Find("CardImage").GetComponent<Image>();
            // The slot sprite is looked up by cardID in GameManager's sprite table.
            cardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[cards[i].cardID];

            evolveObjects.Add(obj);

            EvolveCardSlotItem combineItem = obj.GetComponent<EvolveCardSlotItem>();
            combineItem.ChangeCard(cards[i]);
            evolveObjectItems.Add(combineItem);
        }

        // Startup the first one
        OnScrollHorizontalEvolve(0);

        horizontalSnapperEvolve.maxIndexAllowed = evolveObjects.Count;
        horizontalSnapperEvolve.JumpToIndex(0);

        // With a single candidate there is nothing to swipe to, so the scroll rect is disabled.
        if (evolveObjects.Count <= 1) {
            evolveHorizontalScrollRect.enabled = false;
        } else {
            evolveHorizontalScrollRect.enabled = true;
        }
    }

    /// <summary>
    /// Caps the enhance scroller at the slot before the first one whose cost exceeds the player's
    /// coins. For example, costs 100, 250, 600 and 300 coins stop at i = 2, so the cap is 1. If the
    /// first slot is already unaffordable, or there are no slots, the cap is 0.
    /// </summary>
    public void SetMaxEnhanceIndex() {
        // Set the Max Index
        int maxIndex = Mathf.Max(0, enhanceObjectItems.Count - 1);
        for (int i = 0; i < enhanceObjectItems.Count; i++) {
            if (enhanceObjectItems[i].myCost > SingletonPersistent<GameManager>.Instance.playerStats.currentCoins) {
                maxIndex = Mathf.Max(0, i - 1);
                break;
            }
        }
        horizontalSnapper.maxIndexAllowed = maxIndex;
    }

    /// <summary>
    /// The reference check skips the rebuild when the snapper settles on the card that is already
    /// shown.
    /// </summary>
    public void CardListDidScroll(int targetIndex) {
        if (cardList[targetIndex] != currentCard) {
            // Resets the enhance snapper before DisplayCardInfo rebuilds the level slots for the
            // new card.
            horizontalSnapper.Clear();

            currentCard = cardList[targetIndex];

            paginationDotView.UpdateWithSelectedIndex(targetIndex);

            DisplayCardInfo(currentCard);
        }
    }

    #region Populating & Resetting The Lateral Scroll View

    /// <summary>
    /// Sizes the content to one viewport width per card, places each card item side by side and
    /// scrolls to the current card.
    /// </summary>
    private void PopulateCardScrollView() {
        scrollViewCardItems = new List<UpgradeCardListItem>();

        if (cardListSnapper == null) {
            cardListSnapper = cardListScrollRect.GetComponent<ScrollRectSnapToTarget>();
            cardListSnapper.onIndexChange = CardListDidScroll;
        }

        // Snapping is turned off when there is only one card.
        cardListSnapper.enabled = cardList.Count > 1;

        float itemWidth = cardListScrollRect.GetComponent<RectTransform>().rect.width;
        var sizeDelta = upgradeCardListScrollView.GetComponent<RectTransform>().sizeDelta;
        sizeDelta.x = cardList.Count * itemWidth;

        // IndexOf returns -1 if currentCard is not in the list.
        var selectedIndex = cardList.IndexOf(currentCard);

        paginationDotView.UpdateWithSelectedIndex(selectedIndex);

        Vector3 newPosition = upgradeCardListScrollView.GetComponent<RectTransform>().position;
        newPosition.x = sizeDelta.x / 2f;
        upgradeCardListScrollView.GetComponent<RectTransform>().position = newPosition;

        upgradeCardListScrollView.GetComponent<RectTransform>().sizeDelta = sizeDelta;

        float paginationDotVerticalMargin;
        if (myViewMode == FullScreenViewMode.DeckBuilder) {
            paginationDotVerticalMargin = paginationDotView.GetComponent<RectTransform>().anchoredPosition.y + paginationDotVertPadding;
        }
        else {
            paginationDotVerticalMargin = paginationDotVertPadding;
        }

        for (int i = 0; i < cardList.Count; i++)
        {
            Card c = cardList[i];
            UpgradeCardListItem item = GameObject.Instantiate(cardListItemPrefab);
            item.transform.SetParent(upgradeCardListScrollView.transform);
            item.transform.localScale = new Vector3(1, 1, 1);

            item.card = c;

            // Centers each item in its slot. With 3 cards and a 400-unit width, the content is
            // 1200 wide and items land at x = -400, 0 and 400.
            Vector3 pos = new Vector3(sizeDelta.x * ((float)i / cardList.Count) - (sizeDelta.x / 2f) + itemWidth / 2f, 0f, 0f);
            item.GetComponent<RectTransform>().localPosition = pos;

            // The top inset is 0; the bottom inset is 35 in Collections mode and 105 otherwise,
            // which leaves room for the HUD-style card top.
            item.GetComponent<RectTransform>().offsetMax = new Vector2(item.GetComponent<RectTransform>().offsetMax.x, 0f);
            if (myViewMode == FullScreenViewMode.Collections)
            {
                item.GetComponent<RectTransform>().offsetMin = new Vector2(item.GetComponent<RectTransform>().offsetMin.x, 35f);
                item.cardTopImage.sprite = cardTopNormalSprite;
            }
            else {
                item.GetComponent<RectTransform>().offsetMin = new Vector2(item.GetComponent<RectTransform>().offsetMin.x, 105f);
                item.cardTopImage.sprite = cardTopHUDSprite;
            }

            item.LoadImage();

            scrollViewCardItems.Add(item);
            item.AdjustImageViewForAnchor();
        }

        // Scroll to the currently selected card
        if (cardList.Count > 1) {
            // The width cancels out, so this is selectedIndex / (count - 1). For example, card 2
            // of 3 gives 1, the right end.
            cardListScrollRect.horizontalNormalizedPosition = selectedIndex * sizeDelta.x / ((cardList.Count - 1) * sizeDelta.x);
        }
        else {
            cardListScrollRect.horizontalNormalizedPosition = 0;
        }
    }

    /// <summary>
    /// cardList holds the same list object that was passed to InitWithCardList, so Clear also
    /// empties it for the caller.
    /// </summary>
    private void TeardownCardScrollView()
    {
        foreach(var cardItem in scrollViewCardItems) {
            Destroy(cardItem.gameObject);
        }

        currentCard = null;
        cardList.Clear();
        scrollViewCardItems.Clear();
    }

    #endregion

    #region For Displaying Enhance and Evolving (Combine)

    /// <summary>
    /// Fills the level, attack and defense texts, each computed from the card's level plus its
    /// bonus, then rebuilds both slot sets from scratch.
    /// </summary>
    private void DisplayCardInfo(Card cardToShow) {
        // Build out the 'Right Panel' of the card.
        resultTotalLevel.text = I2.Loc.ScriptLocalization.Get("mLevel") + " " + cardToShow.level;
        resultTotalAttack.text = (SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(cardToShow) + cardToShow.attackBonus).ToString();
        resultTotalDefense.text = (SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(cardToShow) + cardToShow.defenseBonus).ToString();

        horizontalScrollRect.horizontalNormalizedPosition = 0;
        
        // Clearing must come before the Initialize calls because they append to the slot lists.
        ClearEnhanceObjects();
        ClearEvolveObjects();
        InitializeEnhanceOptions(cardToShow.level);
        InitializeEvolveOptions(cardToShow);

        resultCardName.text = cardToShow.cardName;
    }
        
    #endregion

    #region Window Controls

    /// <summary>
    /// Resets the scroll positions, destroys the card items and all slots, hides the panel and HUD,
    /// then hands control back to the screen that opened this one.
    /// </summary>
    public void Hide() {
        cardListScrollRect.horizontalNormalizedPosition = 0f;
        horizontalScrollRect.horizontalNormalizedPosition = 0f;
        verticalScrollRect.verticalNormalizedPosition = 1f;

        cardListSnapper.Clear();
        TeardownCardScrollView();

        resultsPanel.SetActive(false);
        Singleton<HUDUIManager>.Instance.ShowHUD(false);
        paginationDotView.Reset();

        ClearEnhanceObjects();
        ClearEvolveObjects();

        LoadPreviousWindow();
    }

    /// <summary>
    /// Collections mode does nothing here; deck-builder mode reopens the deck builder's card detail
    /// panel.
    /// </summary>
    public void LoadPreviousWindow() {
        if (myViewMode == FullScreenViewMode.Collections) {
            
        } else if (myViewMode == FullScreenViewMode.DeckBuilder) {
            resultsPanel.SetActive(false);
            Singleton<DeckBuilderUIManager>.Instance.ShowCardDetailPanel(true);
        }
    }
        
    #endregion

    #region Enhance Behavior

    /// <summary>
    /// Clamps the index to the slots that exist. With no slots the clamp yields -1, so the target
    /// level is not changed and the preview keeps the previous value.
    /// </summary>
    public void OnScrollHorizontal(int targetIndex) {
        if (targetIndex < 0) {
            targetIndex = 0;
        } else if (targetIndex >= enhanceObjects.Count) {
            targetIndex = enhanceObjects.Count - 1;
        }

        if (targetIndex != -1) {
            levelEnhancingTo = enhanceObjectItems[targetIndex].myLevel;
        }

        UpdateEnhanceATKDEFValues();

        for (int i = 0; i < enhanceObjects.Count; i++) {
            EnhanceOptionSlotItem eoi = enhanceObjects[i].GetComponent<EnhanceOptionSlotItem>();
            if (eoi == null) {
                Debug.LogWarning("Enhance Option Slot Item missing from this EnhanceObject");
                continue;
            }

            // Set materials
            if (i < targetIndex) {
                eoi.coinImage.material = preCenterMaterial;
                eoi.costText.color = preCenterMaterial.color;
                eoi.levelText.color = preCenterMaterial.color;
            } else if (i > targetIndex) {
                eoi.coinImage.material = postCenterMaterial;
                eoi.costText.color = postCenterMaterial.color;
                eoi.levelText.color = postCenterMaterial.color;
            } else {
                eoi.coinImage.material = centerMaterial;
                eoi.costText.color = centerMaterial.color;
                eoi.levelText.color = centerMaterial.color;
            }
        }
    }

    /// <summary>
    /// Previews attack and defense at levelEnhancingTo, adding the card's flat bonuses on top of
    /// the level-based values.
    /// </summary>
    private void UpdateEnhanceATKDEFValues() {
        float attackFloat = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(currentCard.attack, currentCard.attackMax, levelEnhancingTo, currentCard.rarity);
        float defenseFloat = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(currentCard.defense, currentCard.defenseMax, levelEnhancingTo, currentCard.rarity);

        attackFloat += currentCard.attackBonus;
        defenseFloat += currentCard.defenseBonus;

        enhanceResultAttackText.text = attackFloat.ToString();
        enhanceResultDefenseText.text = defenseFloat.ToString();
    }

    /// <summary>
    /// Each card's level stat plus its bonus is scaled by the evolution multiplier and rounded on
    /// its own; the two results are summed and added to card A's base stat. For example, with a
    /// multiplier of 0.1, A at 120 + 5 and B at 80 + 0 give 12 + 8 = 20, because Math.Round rounds
    /// 12.5 to the even 12, and a base attack of 50 makes 70.
    /// </summary>
    private void UpdateEvolveATKDEFValues() {
        Card cardA = currentCard;
        Card cardB = evolveObjectItems[indexEvolvingWith].myCard;

        float evolutionMultiplier = SingletonPersistent<GameManager>.Instance.evolutionStatMultiplier;

        float attackA = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(cardA.attack, cardA.attackMax, cardA.level, cardA.rarity);
        float attackB = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(cardB.attack, cardB.attackMax, cardB.level, cardB.rarity);
        float defenseA = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(cardA.defense, cardA.defenseMax, cardA.level, cardA.rarity);
        float defenseB = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(cardB.defense, cardB.defenseMax, cardB.level, cardB.rarity);

        float atk2 = (int)System.Math.Round((attackA + cardA.attackBonus) * evolutionMultiplier) + (int)System.Math.Round((attackB + cardB.attackBonus) * evolutionMultiplier);
        float def2 = (int)System.Math.Round((defenseA + cardA.defenseBonus) * evolutionMultiplier) + (int)System.Math.Round((defenseB + cardB.defenseBonus) * evolutionMultiplier);

        float atk = atk2 + cardA.attack;
        float def = def2 + cardA.defense;

        evolveResultAttackText.text = atk.ToString();
        evolveResultDefenseText.text = def.ToString();
    }

    /// <summary>
    /// Clamps the index like OnScrollHorizontal, marks only the chosen candidate as selected and
    /// refreshes the evolve preview.
    /// </summary>
    public void OnScrollHorizontalEvolve(int targetIndex) {
        if (targetIndex < 0) {
            targetIndex = 0;
        } else if (targetIndex >= evolveObjects.Count) {
            targetIndex = evolveObjects.Count - 1;
        }

        // With no candidates the player is told they cannot evolve, and the view is sent back to
        // the enhance tab.
        if (evolveObjectItems.Count == 0) {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mCannotEvolveSingle");
            Debug.Log("Cannot evolve this card, no available cards to evolve with");
            EnhanceTabPressed();
            return;
        } else {
            Debug.Log("EVOLUTION: Card at Index " + targetIndex);
        }

        for (int i = 0; i < evolveObjectItems.Count; i++) {
            if (targetIndex == i) {
                evolveObjectItems[i].SetSelected(true);
            } else {
                evolveObjectItems[i].SetSelected(false);
            }
        }

        indexEvolvingWith = targetIndex;
        UpdateEvolveATKDEFValues();
    }

    /// <summary>
    /// Returns targetIndex / n²; for example, n = 4 and index 2 give 0.125.
    /// </summary>
    private float GetScrollPositioningOffset(int objectsCount, int targetIndex) {
        return ((1f / objectsCount) / objectsCount) * targetIndex;
    }

    /// <summary>
    /// Stops any scroll momentum and snaps to index / n plus that offset, clamped to 0..1; for n =
    /// 4 and index 2 that is 0.5 + 0.125 = 0.625.
    /// </summary>
    private void StopHorizontalScroll(int objectsCount, int targetIndex) {
        horizontalScrollRect.velocity = Vector2.zero;
        horizontalScrollRect.horizontalNormalizedPosition = Mathf.Clamp01((float)targetIndex / objectsCount + GetScrollPositioningOffset(objectsCount, targetIndex));
        horizontalScrollIsMoving = false;
    }

    /// <summary>
    /// Builds one slot per level from currLevel + 1 to the rarity maximum. Each slot's cost is
    /// computed from the card's current level to that slot's level, so a level-3 card with max
    /// level 5 gets slots for levels 4 and 5.
    /// </summary>
    public void InitializeEnhanceOptions(int currLevel) {
        int animateIndexLocation = currentCard.level;

        maxLevelPanel.SetActive(false);
        enhanceButton.gameObject.SetActive(true);

        maxLevelToEnhance = SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(currentCard.rarity);

        minLevelToEnhance = currLevel + 1;

        // Loop for enhance objects
        for (int i = minLevelToEnhance; i <= maxLevelToEnhance; i++) {
            // Load the prefab
            var obj = GameObject.Instantiate(enhanceOptionPrefab);
            var eoItem = obj.GetComponent<EnhanceOptionSlotItem>();
            obj.transform.SetParent(enhanceOptionGridPanel.transform, false);

            enhanceObjects.Add(obj);
            enhanceObjectItems.Add(eoItem);

            eoItem.SetTextValues(i, SingletonPersistent<GameManager>.Instance.ComputeEnhanceCost(animateIndexLocation, i));
        }

        // At max level the loop creates no slots, so the max-level panel replaces the enhance
        // button and the preview shows the max-level stats.
        if (animateIndexLocation == maxLevelToEnhance) {
            maxLevelText.text = animateIndexLocation.ToString();
            maxLevelPanel.SetActive(true);
            enhanceButton.gameObject.SetActive(false);

            levelEnhancingTo = SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(currentCard.rarity);
            UpdateEnhanceATKDEFValues();
        } else {
            // This branch reads slot 0, so it relies on the card being below its max level and the
            // loop having made at least one slot.
            levelEnhancingTo = enhanceObjectItems[0].myLevel;
            StartCoroutine(SetToMaxEnhance());
        }
    }
    
    /// <summary>
    /// After a 0.05-second wait, jumps the enhance scroller to the highest slot the player can
    /// afford, based on current coins.
    /// </summary>
    IEnumerator SetToMaxEnhance() {
        yield return new WaitForSeconds(0.05f);

        // Starts at -1 and rises by one per affordable slot, so it ends on the last affordable
        // index. For example, costs 100, 250, 600 with 300 coins stop at 1. It stays -1 when the
        // first slot is too costly.
        int highestAffordableIndex = -1;
        bool cannotAffordMax = false;
        for (int i = 0; i < enhanceObjectItems.Count; i++) {
            if (enhanceObjectItems[i].myCost > SingletonPersistent<GameManager>.Instance.playerStats.currentCoins) {
                // max'd out
                horizontalSnapper.maxIndexAllowed = enhanceObjects.Count;
                horizontalSnapper.JumpToIndex(highestAffordableIndex);
                cannotAffordMax = true;
                break;
            } else {
                highestAffordableIndex++;
            }
        }

        // All Max enhanceable indices
        if (!cannotAffordMax && enhanceObjectItems.Count > 1) {
            horizontalSnapper.maxIndexAllowed = enhanceObjects.Count;
            horizontalSnapper.JumpToIndex(enhanceObjects.Count - 1);
        }
    }

    #endregion

    #region Evolving Behavior

    /// <summary>
    /// Collects evolve partners from the current deck: non-null cards below the max evolution, with
    /// the same cardType and cardID, in a different deck slot. The deckIndex check keeps the card
    /// from pairing with itself.
    /// </summary>
    private void InitializeEvolveOptions(Card cardToShow) {
        ClearEvolveObjects();
        
        List<Card> cardsOnDeck = new List<Card>();

        for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length; i++) {
            Card c = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i];
            if (c == null) {
                Debug.LogError("A null card has been found at Character Deck Index " + i + ". Skipping...");
                continue;
            }

            // Skip if max card evolution has been reached.
            if (c.evolution >= SingletonPersistent<GameManager>.Instance.maxCardEvolution) {
                continue;
            }

            if (c.cardType == cardToShow.cardType && c.cardID == cardToShow.cardID && c.deckIndex != cardToShow.deckIndex) {
                cardsOnDeck.Add(c);
            }
        }

        // With no partners the evolve button is hidden and the preview texts are blanked, since
        // PopulateEvolveChoices, which would fill them, does not run.
        if (cardsOnDeck.Count > 0) {
            PopulateEvolveChoices(cardsOnDeck.ToArray());
            evolveButton.SetActive(true);
        } else {
            evolveButton.SetActive(false);

            evolveResultAttackText.text = string.Empty;
            evolveResultDefenseText.text = string.Empty;
        }
    }
    
    #endregion

    #region Clear Objects (For Resetting the UI)

    /// <summary>
    /// Destroy is deferred to the end of the frame, but the lists are cleared right away so the
    /// next Initialize call starts from an empty state.
    /// </summary>
    private void ClearEnhanceObjects() {
        for (int i = 0; i < enhanceObjects.Count; i++) {
            Destroy(enhanceObjects[i]);
        }

        for (int i = 0; i < enhanceObjectItems.Count; i++) {
            Destroy(enhanceObjectItems[i]);
        }

        enhanceObjects.Clear();
        enhanceObjectItems.Clear();
    }

    private void ClearEvolveObjects() {
        for (int i = 0; i < evolveObjects.Count; i++) {
            Destroy(evolveObjects[i]);
        }

        for (int i = 0; i < evolveObjectItems.Count; i++) {
            Destroy(evolveObjectItems[i]);
        }

        evolveObjects.Clear();
        evolveObjectItems.Clear();
    }

    #endregion

    #region Enhance and Evolve Button Behavior

    /// <summary>
    /// Uses the gap between the chosen level and the current level; a gap of zero or less does
    /// nothing.
    /// </summary>
    public void EnhanceButtonPressed() {
        Debug.Log(currentCard.level + " to " + levelEnhancingTo);
        cardLevelsToIncrease = levelEnhancingTo - currentCard.level;

        if (cardLevelsToIncrease > 0) {
            if (SingletonPersistent<GameManager>.Instance.UserAuthenticated) {
                // The cost covers the whole jump from the current level to the target, the same
                // way each slot's cost was computed.
                int enhanceCost = SingletonPersistent<GameManager>.Instance.ComputeEnhanceCost(currentCard.level, levelEnhancingTo);

                if (enhanceCost > SingletonPersistent<GameManager>.Instance.playerStats.currentCoins)
                {
                    // Passes the coin shortfall to the popup; for example, a cost of 600 with 450
                    // coins shows 150.
                    int shardShortage = enhanceCost - SingletonPersistent<GameManager>.Instance.playerStats.currentCoins;
                    Singleton<NotEnoughCurrencyPopupManager>.Instance.ShowNotEnoughCurrencyPopup(true, shardShortage, InGameCurrency.Soft, notEnoughCurrencyAnchor);
                }
                else {
                    // The cost is handed to the results screen before the request goes out; the
                    // outcome arrives later through EnhanceResultReceived.
                    Singleton<UpgradeResultsScreenUIManager>.Instance.totalCardEnhanceCost = enhanceCost;
                    Singleton<LoadingScreenUIManager>.Instance.Loading(true);

                    SingletonPersistent<GameManager>.Instance.RequestCardEnhance(currentCard, currentCard.level + cardLevelsToIncrease);
                }
            }
            else {
                Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotLoginEnhance");
                Debug.LogWarning("Cannot enhance, not logged in");
            }
        }
    }

    /// <summary>
    /// Looks up the partner in the deck by the chosen slot's deckIndex and asks GameManager to
    /// combine it with the current card; the outcome arrives through EvolveResultReceived.
    /// </summary>
    public void EvolveButtonPressed() {
        int passivePartnerIndex = evolveObjectItems[indexEvolvingWith].myCard.deckIndex; // this is where the passive card is at in the deck
        Card combineProductTarget = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[passivePartnerIndex];

        Debug.Log("EVOLVING Index + " + currentCard.cardID + " and " + combineProductTarget.cardID + 
                  " located at Deck ID " + currentCard.deckIndex + "," + combineProductTarget.deckIndex);

        // The results screen is given both cards before the login check, so this also runs when
        // the request is not sent.
        Singleton<UpgradeResultsScreenUIManager>.Instance.AssignCardsForEvolve(currentCard, combineProductTarget);

        if (SingletonPersistent<GameManager>.Instance.UserAuthenticated) {
            Singleton<LoadingScreenUIManager>.Instance.Loading(true);

            SingletonPersistent<GameManager>.Instance.RequestCardEvolve(currentCard, combineProductTarget);
        }
        else {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotLoginEvolve");
            Debug.LogWarning("Cannot evolve, not logged in");
        }
    }

    /// <summary>
    /// Starts a purchase for itemToPurchase, or logs an error if none is set.
    /// </summary>
    public void PurchaseCandyButtonPressed() {
        if (itemToPurchase != null) {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mProcessTransaction");
            SingletonPersistent<IAPManager>.Instance.InitiaitePurchase(itemToPurchase.productID, itemToPurchase.currencyType, itemToPurchase.amount);
        } else {
            Debug.LogError("ERROR at Enhance Screen. Item to Purchase is null.");
        }
    }

    /// <summary>
    /// Called when the synced message has returned from the server.
    /// </summary>
    public void EnhanceResultReceived(bool success)
    {
        // The loading screen is closed in both the success and failure branches.
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        if (success)
        {
            SingletonPersistent<AudioManager>.Instance.cardEnhanced.Play();
            // The old stats are read before the level is raised, so the results screen can compare
            // before and after.
            int oldAttack = SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(currentCard);
            int oldDefense = SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(currentCard);


            // Applies the increase locally using the same cardLevelsToIncrease that was sent with
            // the request.
            currentCard.level += cardLevelsToIncrease;
            Singleton<HUDUIManager>.Instance.RefreshHUD(false);

            // The old level is recovered by subtracting the increase from the new level.
            Singleton<UpgradeResultsScreenUIManager>.Instance.PassOldValues(currentCard.level - cardLevelsToIncrease, oldAttack, oldDefense, currentCard.attackBonus, currentCard.defenseBonus);
            Singleton<UpgradeResultsScreenUIManager>.Instance.ShowResultsScreen(true, currentCard, ResultScreenViewMode.DeckBuilder);

            Hide();
        }
        else {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mServerErrorEnhance");
            Debug.LogWarning("Could not enhance card, check with server");
        }
    }

    /// <summary>
    /// Unlike the enhance handler, this does not change currentCard locally before passing it to
    /// the results screen.
    /// </summary>
    public void EvolveResultReceived(bool success) {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);

        if (success) {
            SingletonPersistent<AudioManager>.Instance.cardCombined.Play();
            
            Singleton<HUDUIManager>.Instance.RefreshHUD(false);

            // show the results screen
            Singleton<UpgradeResultsScreenUIManager>.Instance.ShowResultsScreen(true, currentCard, ResultScreenViewMode.Evolve);

            Hide();
        }
        else {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mServerErrorEnhance");
            Debug.LogWarning("Could not enhance card, check with server");
        }
    }

    public void ShowConfirmEvolveWindow(bool show) {
        confirmEvolvePanel.SetActive(show);
    }

    /// <summary>
    /// Sends the evolve request first, then closes the confirm panel.
    /// </summary>
    public void ConfirmEvolveYesPressed() {
        EvolveButtonPressed();

        ShowConfirmEvolveWindow(false);
    }

    public void ConfirmEvolveNoPressed() {
        ShowConfirmEvolveWindow(false);
    }

    #endregion

    #region Tab Behavior

    public void BackButtonPressed() {
        Hide();
    }

    /// <summary>
    /// Switches the tab visuals and panels to enhance and hides the cards' evolution notes. On the
    /// first InitWithCardList call this runs before PopulateCardScrollView has created
    /// scrollViewCardItems, hence the null check.
    /// </summary>
    public void EnhanceTabPressed() {
        enhanceTabImage.sprite = enhanceOnSprite;
        evolveTabImage.sprite = evolveOffSprite;
        enhanceTabText.color = Singleton<UIManager>.Instance.categoryButtonOnStateColor;
        evolveTabText.color = Singleton<UIManager>.Instance.categoryButtonOffStateColor;

        myUpgradeMode = FullScreenUpgradeType.Enhance;
        bottomEnhanceObjects.SetActive(true);
        bottomEvolveObjects.SetActive(false);

        if (scrollViewCardItems != null) {
            foreach(var cardItem in scrollViewCardItems) {
                cardItem.ShowEvolutionNoteBox(false);
            }
        }

        // Each switch to this tab jumps the enhance scroller back to the highest affordable level.
        StartCoroutine(SetToMaxEnhance());
    }

    /// <summary>
    /// Stays on the current tab if evolve is already open, the card is at max evolution or no
    /// partner cards exist; otherwise it switches the visuals and panels and shows the evolution
    /// notes.
    /// </summary>
    public void EvolveTabPressed() {
        if (myUpgradeMode == FullScreenUpgradeType.Evolve) {
            return;
        }

        if (currentCard.evolution >= SingletonPersistent<GameManager>.Instance.maxCardEvolution) {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mCombineAlreadyMaxed");
            return;
        }

        if (evolveObjects.Count <= 0) {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mCannotEvolveSingle");
            return;
        }

        evolveTabImage.sprite = evolveOnSprite;
        enhanceTabImage.sprite = enhanceOffSprite;
        evolveTabText.color = Singleton<UIManager>.Instance.categoryButtonOnStateColor;
        enhanceTabText.color = Singleton<UIManager>.Instance.categoryButtonOffStateColor;

        myUpgradeMode = FullScreenUpgradeType.Evolve;
        bottomEnhanceObjects.SetActive(false);
        bottomEvolveObjects.SetActive(true);

        foreach(var cardItem in scrollViewCardItems) {
            cardItem.ShowEvolutionNoteBox(true);
        }
    }
        
    #endregion

    /// <summary>
    /// Performs the same teardown as Hide, but leaves the HUD alone and does not reopen the
    /// previous window.
    /// </summary>
    public void TutorialHideWindow() {
        cardListScrollRect.horizontalNormalizedPosition = 0f;
        horizontalScrollRect.horizontalNormalizedPosition = 0f;
        verticalScrollRect.verticalNormalizedPosition = 1f;

        cardListSnapper.Clear();
        TeardownCardScrollView();

        resultsPanel.SetActive(false);
        paginationDotView.Reset();

        ClearEnhanceObjects();
        ClearEvolveObjects();
    }

    /// <summary>
    /// Moves the enhance scroller to location, 0 by default, and disables dragging while freeze is
    /// true.
    /// </summary>
    public void FreezeUpgradeScrollAt(bool freeze, float location = 0) {
        horizontalScrollRect.horizontalNormalizedPosition = location;
        horizontalScrollRect.enabled = !freeze;
    }

    /// <summary>
    /// Shares the card currently shown; InitWithCard enables the share button only outside
    /// deck-builder mode, when the social login check passes.
    /// </summary>
    public void FacebookShareButtonPressed() {
        SingletonPersistent<SocialManager>.Instance.ShareCard(currentCard);
    }
}
