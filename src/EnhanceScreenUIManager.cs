/*
 * Runs the card enhance flow: a scrollable list of deck cards, a panel for choosing how many
 * levels to add, and hand-off to the shared results screen. ShowMainEnhanceScreen fills or clears
 * the list. Picking an enhanceable card stores it, hides the list and opens the level panel, where
 * plus, minus and max adjust cardLevelsToIncrease and totalCardEnhanceCost against the player's
 * coins and the rarity's max level. Confirming sends a request to GameManager, and
 * EnhanceResultReceived applies the new level and shows the results. Losing connection closes
 * every enhance panel and returns to the map and home screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class EnhanceScreenUIManager : Singleton<EnhanceScreenUIManager> {

    public GameObject enhanceItemPrefab;
    public GameObject deckCardLayoutGroup;

    public GameObject enhanceCardsPanel;
    public GameObject setEnhanceLevelPanel;
    public GameObject enhanceGridPanel;

    public GameObject statSortDropdown;
    public Text statSortDropdownText;

    public GameObject sortOrderDropdown;
    public Text sortOrderDropdownText;

    public GameObject cardEntryPrefab;

    #region MainEnhanceStuff

    [Header("Main Enhance")]
    public GameObject mainEnhanceBackButton;

    #endregion

    #region SetEnhanceLevelStuff

    [Header("Enhance Level Panel")]
    public Image enhancingCardImage;
    public Button maxLevelButton, plusLevelButton, minusLevelButton;
    public Text cardLevelText, enhanceButtonTextWithCost;
    public GameObject confirmEnhanceButton, enhanceLevelBackButton;
    #endregion

    /// <summary>
    /// Kept in step: index i in both lists refers to the same spawned slot, and ClearDeck empties
    /// both together.
    /// </summary>
    List<GameObject> deckCardObjects;
    List<EnhanceCardSlotItem> deckCardItems;
    Card cardToEnhance;
    int cardCurrentLevel = 1;
    /// <summary>
    /// Levels to add on top of cardToEnhance.level. Zero makes the confirm button do nothing; it is
    /// set when the card is at max level or the next level is unaffordable.
    /// </summary>
    int cardLevelsToIncrease = 1;
    /// <summary>
    /// Coin cost shown on the confirm button. ResetEnhanceLevelData resets it to -1;
    /// ShowSetEnhanceLevelScreen, plus and minus recompute it.
    /// </summary>
    int totalCardEnhanceCost = -1;
    /// <summary>
    /// Grid position captured after the list is filled. ClearDeck moves the grid back here before
    /// the next fill.
    /// </summary>
    Vector3 gridStartLoc;

    Dictionary<UIElements, GameObject> uiElements;

    void Awake() {
        deckCardObjects = new List<GameObject>();
        deckCardItems = new List<EnhanceCardSlotItem>();

        // Maps element ids to buttons for ShowUIElement and GetUIElement; both throw for ids not
        // added here. The button fields must be assigned before Awake runs, since .gameObject is
        // read from them.
        uiElements = new Dictionary<UIElements, GameObject>();
        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_EnhanceButton, confirmEnhanceButton);
        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_MaxButton, maxLevelButton.gameObject);
        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_MinusButton, minusLevelButton.gameObject);
        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_PlusButton, plusLevelButton.gameObject);
        uiElements.Add(UIElements.EnhanceScreen_SetEnhance_BackButton, enhanceLevelBackButton);
        uiElements.Add(UIElements.EnhanceScreen_BackButton, mainEnhanceBackButton);
    }

    /// <summary>
    /// Subscribed only while enabled, so a disabled manager ignores connection changes.
    /// </summary>
    private void OnEnable() {
        GameManager.onIsConnected += ConnectionStatusChanged;
    }


    private void OnDisable() {
        GameManager.onIsConnected -= ConnectionStatusChanged;
    }

    private void ConnectionStatusChanged(bool isConnected) {
        if (!isConnected) {
            // Hides the list and destroys its slots whether or not it is showing, then closes the
            // level panel and results screen only if they are open.
            ShowMainEnhanceScreen(false);
            if (setEnhanceLevelPanel.activeSelf) {
                ShowSetEnhanceLevelScreen(false);
            }
            if (UpgradeResultsScreenUIManager.Instance.resultsPanel.activeInHierarchy) {
                UpgradeResultsScreenUIManager.Instance.ShowResultsScreen(false, null, ResultScreenViewMode.Enhance);
            }
            MapManager.Instance.ShowMap(true);
            HomeScreenUIManager.Instance.ShowHomeScreen(true);
            HUDUIManager.Instance.ShowHUD(true);
        }
    }

    public void OnScroll() {
        foreach (EnhanceCardSlotItem card in deckCardItems) {
            card.CheckOutOfBounds();
        }
    }


    public void ShowMainEnhanceScreen(bool show) {
        enhanceCardsPanel.SetActive(show);
        enhanceGridPanel.SetActive(show);



        if (show) {
            HUDUIManager.Instance.ShowPlayerAvatarHUD(false);
            // The loading overlay stays on until PopulateDeck finishes, one frame or more later.
            LoadingScreenUIManager.Instance.Loading(true);
            StartCoroutine(PopulateDeck(GameManager.Instance.currentCharacterDeck));
        } else {
            ClearDeck();
        }
    }

    public void SetEnhanceNotEnoughCoins() {
        // Zero blocks SetEnhanceLevelEnhanceButtonPressed and makes the minus button return early.
        cardLevelsToIncrease = 0;
        MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNotEnoughCoinsEnhance");
        Debug.LogWarning("You don't have enough coins to enhance this card!");
    }

    public void ShowSetEnhanceLevelScreen(bool show) {
        setEnhanceLevelPanel.SetActive(show);

        if (show) {
            // Sprite is loaded from Resources by the card's file name and released with
            // UnloadAsset when the panel is hidden.
            enhancingCardImage.sprite = Resources.Load<Sprite>("CardImages/" + cardToEnhance.fileName + "_512");
            if (cardToEnhance.level < GameManager.Instance.GetCardMaxLevel(cardToEnhance.rarity)) {
                // Cost of raising exactly one level, from level to level + 1, capped at the
                // rarity's max.
                totalCardEnhanceCost = GameManager.Instance.ComputeEnhanceCost(cardToEnhance.level, Mathf.Min(cardToEnhance.level + 1, GameManager.Instance.GetCardMaxLevel(cardToEnhance.rarity)));
                if (GameManager.Instance.playerStats.currentCoins >= totalCardEnhanceCost) {
                    cardLevelsToIncrease = 1; // if cannot increase level, this set to 0, so confirm button can be disbale
                } else {
                    SetEnhanceNotEnoughCoins();
                }
            } else {
                cardLevelsToIncrease = 0;
                totalCardEnhanceCost = 0;
                Debug.LogError("Card is already max level. You're not supposed to be here.");
            }

            UpdateTextFields();
        } else {
            Resources.UnloadAsset(enhancingCardImage.sprite);
        }
    }

    public void EnhanceCardEntrySelected(Card myCard) {
        // Ignored unless the card list is active. Order matters: the card is stored before
        // ResetEnhanceLevelData, whose text update reads it, and the level panel then replaces the
        // -1 cost with a computed one.
        if (enhanceCardsPanel.activeInHierarchy) {
            cardToEnhance = myCard;
            cardCurrentLevel = cardToEnhance.level;
            ResetEnhanceLevelData();
            ShowMainEnhanceScreen(false);
            ShowSetEnhanceLevelScreen(true);
        }
    }

    public void EnhanceScreenBackButtonPressed() {
        // Steps back one screen, checking the list first, then the level panel, then the results
        // screen; from the list it returns home.
        if (enhanceCardsPanel.activeInHierarchy) {
            ShowMainEnhanceScreen(false);

            HomeScreenUIManager.Instance.ShowHomeScreen(true);
        } else if (setEnhanceLevelPanel.activeInHierarchy) {
            ShowSetEnhanceLevelScreen(false);

            ShowMainEnhanceScreen(true);
        } else if (UpgradeResultsScreenUIManager.Instance.resultsPanel.activeInHierarchy) {
            UpgradeResultsScreenUIManager.Instance.ShowResultsScreen(false, null, ResultScreenViewMode.Enhance);

            ShowMainEnhanceScreen(true);
        }
    }

    public void EnhanceScreenMenuButtonPressed() {
    }

    public void ResetEnhanceLevelData() {
        cardLevelsToIncrease = 1;
        totalCardEnhanceCost = -1;
        UpdateTextFields();
    }

    public void EnhanceResultReceived(bool success) {
        LoadingScreenUIManager.Instance.Loading(false);
        if (success) {
                // Old stats include bonuses and are read before the level is raised, so the
                // results screen gets both before and after values.
                int cardOldAttack = GameManager.Instance.GetCardAttackByLevel(cardToEnhance) + cardToEnhance.attackBonus;
                int cardOldDefense = GameManager.Instance.GetCardDefenseByLevel(cardToEnhance) + cardToEnhance.defenseBonus;
                cardToEnhance.level += cardLevelsToIncrease;
                HUDUIManager.Instance.RefreshHUD(false);
                ShowSetEnhanceLevelScreen(false);

                // Old level is recovered by subtraction; e.g. a level 3 card raised by 2 becomes
                // level 5 and passes 3.
                UpgradeResultsScreenUIManager.Instance.PassOldValues(cardToEnhance.level - cardLevelsToIncrease, cardOldAttack, cardOldDefense, cardToEnhance.attackBonus, cardToEnhance.defenseBonus);
                UpgradeResultsScreenUIManager.Instance.ShowResultsScreen(true, cardToEnhance, ResultScreenViewMode.Enhance);



        } else {
            // On failure the card level and the selection are left as they were.
            MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mServerErrorEnhance");
            Debug.LogWarning("Could not enhance card, check with server");
        }
    }

    public void SetEnhanceLevelEnhanceButtonPressed() {
        if (cardLevelsToIncrease > 0) {
            if (GameManager.Instance.UserAuthenticated) {
                // Sends the target level, not the increment. The local level changes only when
                // EnhanceResultReceived reports success.
                GameManager.Instance.RequestCardEnhance(cardToEnhance, cardToEnhance.level + cardLevelsToIncrease);
                LoadingScreenUIManager.Instance.Loading(true);
            } else {
                MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNotLoginEnhance");
                Debug.LogWarning("Cannot enhance, not logged in");
            }
        }
    }

    public void SetEnhanceMaxButtonPressed() {
        // Presses plus repeatedly. It returns as soon as the next level's cumulative cost exceeds
        // the coins, and stops at the latest when the next level would pass the max. E.g. level 3,
        // max 5, enough coins: the count goes from 1 to 2, then 3 + 2 + 1 = 6 exceeds 5 and the
        // loop ends.
        while (GameManager.Instance.ComputeEnhanceCost(cardToEnhance.level, cardLevelsToIncrease) < GameManager.Instance.playerStats.currentCoins && (cardToEnhance.level + cardLevelsToIncrease + 1) <= GameManager.Instance.GetCardMaxLevel(cardToEnhance.rarity)) {
            int tempTotalEnhanceCost = GameManager.Instance.ComputeEnhanceCost(cardToEnhance.level, Mathf.Min(cardToEnhance.level + cardLevelsToIncrease + 1, GameManager.Instance.GetCardMaxLevel(cardToEnhance.rarity)));
            if (GameManager.Instance.playerStats.currentCoins < tempTotalEnhanceCost) // while acting like the next iteration and sees that there are not enough coins, break before the level increases
            {
                return;
            }
            SetEnhancePlusButtonPressed();
            UpdateTextFields();
        }
    }

    public void SetEnhancePlusButtonPressed() {
        // Cost is cumulative from the current level to one level past the selection; e.g. level 3
        // with 1 selected prices 3 to 5. If unaffordable, neither the count nor the shown cost
        // changes.
        int tempTotalEnhanceCost = GameManager.Instance.ComputeEnhanceCost(cardToEnhance.level, Mathf.Min(cardToEnhance.level + cardLevelsToIncrease + 1, GameManager.Instance.GetCardMaxLevel(cardToEnhance.rarity)));
        if (GameManager.Instance.playerStats.currentCoins < tempTotalEnhanceCost) {
            return;
        }
        totalCardEnhanceCost = tempTotalEnhanceCost;
        // The coin test repeats the one above. The max-level test stops the count at the cap,
        // while the cost above is still updated.
        if (GameManager.Instance.playerStats.currentCoins >= totalCardEnhanceCost && (cardToEnhance.level + cardLevelsToIncrease + 1) <= GameManager.Instance.GetCardMaxLevel(cardToEnhance.rarity))
        {
            cardLevelsToIncrease++;
            UpdateTextFields();
        }
    }

    public void SetEnhanceMinusButtonPressed() {
        // Zero marks a blocked selection, which minus leaves alone; otherwise the count never
        // drops below 1.
        if (cardLevelsToIncrease == 0) {
            return;
        }
        cardLevelsToIncrease = Mathf.Max(1, cardLevelsToIncrease - 1);

        CalculateEnhanceCost();
        UpdateTextFields();
    }

    public void CalculateEnhanceCost() {
        // The second argument is the target level; e.g. level 4 with 2 selected prices 4 to 6.
        totalCardEnhanceCost = GameManager.Instance.ComputeEnhanceCost(cardToEnhance.level, cardLevelsToIncrease + cardToEnhance.level);
    }

    public void UpdateTextFields() {
        enhanceButtonTextWithCost.text = string.Empty + totalCardEnhanceCost;
        // E.g. level 3 with 2 selected and max 10 shows the localized label, a line break and
        // 5/10.
        cardLevelText.text = I2.Loc.ScriptLocalization.Get("mLevel") + "\n" + (cardToEnhance.level + cardLevelsToIncrease) + "/" + GameManager.Instance.GetCardMaxLevel(cardToEnhance.rarity);
    }

    IEnumerator PopulateDeck(Card[] cards) {
        // Waits one frame before spawning slots.
        yield return null;
        for (int i = 0; i < cards.Length; i++) {
            // Empty deck entries and cards of type None get no slot.
            if (cards[i] == null || cards[i].cardType == CardType.None) {
                continue;
            }

            GameObject newCardObject = Instantiate(enhanceItemPrefab);
            newCardObject.transform.SetParent(deckCardLayoutGroup.transform, false);

            Image cardImage = newCardObject.transform.Find("CardImage").GetComponent<Image>();

            if (cards[i].cardType == CardType.Creature) {
                // Creature slots use the second sprite column and are sized by footprint; e.g. 2
                // by 1 gives 140 by 93.
                cardImage.sprite = GameManager.Instance.creatureSprites[cards[i].cardID, 1];
                cardImage.rectTransform.sizeDelta = new Vector2(cards[i].creatureWidth * 70, cards[i].creatureHeight * 93);
            } else if (cards[i].cardType == CardType.StackCard) {
                cardImage.sprite = GameManager.Instance.stackCardSprites[cards[i].cardID];
            } else {
                cardImage.sprite = GameManager.Instance.cardSprites[cards[i].cardID];
            }

            EnhanceCardSlotItem newCardObjectDeckCard = newCardObject.GetComponent<EnhanceCardSlotItem>();
            newCardObjectDeckCard.AssignCard(cards[i]);

            // Max-level cards stay in the list but are greyed out and cannot be selected.
            if (cards[i].level >= GameManager.Instance.GetCardMaxLevel(cards[i].rarity)) {
                newCardObjectDeckCard.canEnhance = false;
                cardImage.color = new Color(0.5f, 0.5f, 0.5f);
            } else {
                newCardObjectDeckCard.canEnhance = true;
            }

            deckCardObjects.Add(newCardObject);
            deckCardItems.Add(newCardObjectDeckCard);
        }
        // Recorded after filling so ClearDeck can move the grid back here.
        gridStartLoc = deckCardLayoutGroup.GetComponent<RectTransform>().position;
        LoadingScreenUIManager.Instance.Loading(false);
    }

    void ClearDeck() {
        for (int i = 0; i < deckCardObjects.Count; i++) {
            Destroy(deckCardObjects[i]);
        }
        deckCardObjects.Clear();
        deckCardItems.Clear();
        deckCardLayoutGroup.transform.position = gridStartLoc;
    }

    public void EnhanceResultsOKButtonPressed() {
        // Reopening the list repopulates it, so a card that is now at max level shows greyed out.
        UpgradeResultsScreenUIManager.Instance.ShowResultsScreen(false, null, ResultScreenViewMode.Enhance);
        ShowMainEnhanceScreen(true);
    }

    public void ShowUIElement(bool show, UIElements uiElement) {
        uiElements[uiElement].SetActive(show);
    }

    public GameObject GetUIElement(UIElements uiElement) {
        // Returns the stored object itself, since a GameObject's gameObject is itself.
        return uiElements[uiElement].gameObject;
    }
}
