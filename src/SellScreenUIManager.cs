/*
 * Runs the sell screen. Showing it starts a coroutine that builds one SellCardEntryItem per card
 * in the current deck. Tiles report checkbox toggles through AddCardToSell and RemoveCardToSell,
 * which keep two parallel selection lists (card data and tile objects) and a running price. The
 * sell button sends the selected cards to GameManager and raises the loading screen;
 * SellResultReceived lowers it, hides sold character tiles and resets the selection. Hiding the
 * screen destroys the tiles and resets the same values.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class SellScreenUIManager : Singleton<SellScreenUIManager> {

    // main card grid
    public GameObject sellCardsListPanel;
    public GameObject sellCardEntryPrefab;
    public GameObject sellCardsGridPanel;

    // sort/filter
    public GameObject statSortDropdown;
    public Text statSortDropdownText;
    public GameObject sortOrderDropdown;
    public Text sortOrderDropdownText;
    public Text totalCardsCount;

    // button text references
    public Text sellButtonQuantityText;
    public Text sellButtonTotalPriceText;

    // panel references
    public Text confirmTotalCardsCountText;
    public Text confirmDescriptionText;

    public Text completeBonusDescriptionText;
    public Text completeBaseSellPriceText;
    public Text completeBonusPriceText;
    public Text completeTotalSellPriceText;

    /// <summary>
    /// Kept index-aligned with cardObjectsSelectedToSell: every add and remove touches both, and
    /// SellResultReceived pairs them by index.
    /// </summary>
    private List<Card> cardsSelectedToSell;
    private List<GameObject> cardObjectsSelectedToSell;
    private int totalSellPrice = 0;

    /// <summary>
    /// Grid position recorded after a build and restored by ClearDeck.
    /// </summary>
    private Vector3 gridStartLoc;

    public GameObject sellCardItemPrefab;
    public GameObject deckCardLayoutGroup;

    /// <summary>
    /// deckCardItems and deckCards grow together, so ClearDeck walks both with one index.
    /// </summary>
    private List<GameObject> deckCardItems;
    private List<SellCardEntryItem> deckCards;

    public GameObject sellEnhancedConfirmScreen;
    /// <summary>
    /// Holds a single pending enhanced card; a second one chosen before an answer replaces it.
    /// </summary>
    private SellCardEntryItem tempSellCardForConfirm;

    [Header("Help Boxes")]
    public HelpBoxItemComponents[] helpBoxItems;

    // Use this for initialization
    void Awake() {
        deckCardItems = new List<GameObject>();
        deckCards = new List<SellCardEntryItem>();

        cardsSelectedToSell = new List<Card>();
        cardObjectsSelectedToSell = new List<GameObject>();
    }

    public void OnScroll() {
        foreach (var card in deckCards) {
            // Lets each tile react to the scroll through its CheckOutOfBounds.
            card.CheckOutOfBounds();
        }
    }

    public void ShowMainSellScreen(bool show) {
        sellCardsListPanel.SetActive(show);
        sellCardsGridPanel.SetActive(show);

        if (show) {
            // need the loading on here because on first logon, this button isn't pressable
            Singleton<LoadingScreenUIManager>.Instance.Loading(true);
            // this populates all your cards regardless of card type
            StartCoroutine(PopulateDeck(SingletonPersistent<GameManager>.Instance.currentCharacterDeck));

            // Runs before the coroutine has built any tiles, showing the current running total.
            UpdateSellText();
        } else {
            ClearDeck();
            ResetSellValues();
        }
    }

    IEnumerator PopulateDeck(Card[] cards) {
        // The build is deferred by one frame after Loading(true).
        yield return null;
        for (int i = 0; i < cards.Length; i++) {
            // Null entries and cards of type None get no tile.
            if (cards[i] != null && cards[i].cardType != CardType.None) {
                GameObject newCardObject = Instantiate(sellCardItemPrefab);
                newCardObject.transform.SetParent(deckCardLayoutGroup.transform, false);

                Image cardImage = newCardObject.transform.Find("CardImage").GetComponent<Image>();
                if (cards[i].cardType == CardType.Creature) {
                    // Creature sprites come from column 1 of a two-dimensional array and are sized
                    // 70 by 93 per unit; a creature 2 wide and 1 high gets 140 x 93.
                    cardImage.sprite = SingletonPersistent<GameManager>.Instance.creatureSprites[cards[i].cardID, 1];
                    cardImage.rectTransform.sizeDelta = new Vector2(cards[i].creatureWidth * 70f, cards[i].creatureHeight * 93f);
                } else if (cards[i].cardType == CardType.StackCard) {
                    cardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[cards[i].cardID];
                }
                else {
                    cardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[cards[i].cardID];
                }

                SellCardEntryItem newCardObjectDeckCard = newCardObject.GetComponent<SellCardEntryItem>();
                newCardObjectDeckCard.AssignCard(cards[i]);

                deckCardItems.Add(newCardObject);
                deckCards.Add(newCardObjectDeckCard);
            }
        }

        // Recorded once all tiles are added; Loading(false) closes the screen opened in
        // ShowMainSellScreen.
        gridStartLoc = deckCardLayoutGroup.GetComponent<RectTransform>().position;
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
    }

    private void ClearDeck() {
        for (int i = 0; i < deckCardItems.Count; i++) {
            // Each tile's rarity stars are cleared before the tile is destroyed.
            deckCards[i].rarityStars.ClearRarityStars();
            Destroy(deckCardItems[i]);
        }

        deckCardItems.Clear();
        deckCards.Clear();

        // reset its position
        deckCardLayoutGroup.transform.position = gridStartLoc;
    }

    public void SellCardsBackButtonPressed() {
        ShowMainSellScreen(false);
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
    }

    public void SellCardsSellButtonPressed() {
        // With nothing selected, the user gets a localized message and no request is sent.
        if (cardsSelectedToSell == null || cardsSelectedToSell.Count <= 0) {
            Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mSelectOneOrMoreCards", true);
        } else {
            if (SingletonPersistent<GameManager>.Instance.UserAuthenticated) {
                SingletonPersistent<GameManager>.Instance.RequestCardSell(cardsSelectedToSell.ToArray());
                // The loading screen stays up until SellResultReceived lowers it.
                Singleton<LoadingScreenUIManager>.Instance.Loading(true);
            } else {
                Debug.LogWarning("No logged in, cannot sell cards");
            }
        }
    }

    public void SellResultReceived(bool success) {
        Singleton<LoadingScreenUIManager>.Instance.Loading(false);
        if (success) {
            Debug.Log("You sold " + cardsSelectedToSell.Count + " cards " + "for " + totalSellPrice);
            // need to refresh candy count on the home screen
            Singleton<HUDUIManager>.Instance.RefreshHUD(false);

            // cycle through and remove cards from your deck
            // don't remove if is a stack card! no longer takes up a slot, now in upgrade inventory
            // remove any character cards
            for (int i = 0; i < cardsSelectedToSell.Count; i++) {
                // Only character tiles are hidden, and they are deactivated rather than destroyed;
                // ClearDeck removes them later.
                if (cardsSelectedToSell[i].cardType == CardType.Character) {
                    cardObjectsSelectedToSell[i].SetActive(false);
                }
            }

            // send the analytics event for review
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("sell_cards", "Sold " + cardsSelectedToSell.Count + " cards", "For " + totalSellPrice + " candies");

            // update the sell text to clear since used it
            ResetSellValues();
        }
        else {
            Debug.LogWarning("Could not sell cards, check with server");
        }
    }

    // enhanced cards (level above 1) need a confirmation before they are added to the sell list
    public void AddCardToSell(SellCardEntryItem item) {
        // Cards above level 1 go through the confirmation screen; the price and the lists change
        // only in AddCardToSellConfirmed.
        if (item.myCard.level > 1) {
            tempSellCardForConfirm = item;
            sellEnhancedConfirmScreen.SetActive(true);
        } else {
            totalSellPrice += SingletonPersistent<GameManager>.Instance.ComputeSellPrice(item.myCard);
            cardsSelectedToSell.Add(item.myCard);
            cardObjectsSelectedToSell.Add(item.gameObject);
            UpdateSellText();
        }
    }

    public void RemoveCardToSell(SellCardEntryItem item) {
        // The total floors at 0: a total of 30 minus a card worth 50 gives 0.
        totalSellPrice = Mathf.Max(0, totalSellPrice - SingletonPersistent<GameManager>.Instance.ComputeSellPrice(item.myCard));
        // List.Remove drops only the first matching entry.
        cardsSelectedToSell.Remove(item.myCard);
        cardObjectsSelectedToSell.Remove(item.gameObject);
        UpdateSellText();
    }

    public void AddCardToSellConfirmed() {
        totalSellPrice += SingletonPersistent<GameManager>.Instance.ComputeSellPrice(tempSellCardForConfirm.myCard);
        cardsSelectedToSell.Add(tempSellCardForConfirm.myCard);
        cardObjectsSelectedToSell.Add(tempSellCardForConfirm.gameObject);
        UpdateSellText();
        sellEnhancedConfirmScreen.SetActive(false);
    }

    public void AddCardToSellDeclined() {
        // Unticks the tile without touching the lists, since nothing was added for it.
        tempSellCardForConfirm.CheckboxPressedSelectOff();
        sellEnhancedConfirmScreen.SetActive(false);
    }

    public void LoadCharacters() {
        Debug.Log("Load only characters/carnies");
    }

    public void LoadStacks() {
        Debug.Log("Load only stack cards");
    }

    public void ConfirmSellButtonPressed() {
    }

    public void CompleteCollectButtonPressed() {
    }

    public void UpdateSellText() {
        // update the sell button with latest info
        sellButtonTotalPriceText.text = totalSellPrice.ToString();
    }

    public void ResetSellValues() {
        totalSellPrice = 0;
        // Writes the zeroed total straight to the button text, then empties both selection lists.
        sellButtonTotalPriceText.text = totalSellPrice.ToString();
        cardsSelectedToSell.Clear();
        cardObjectsSelectedToSell.Clear();
    }

    public void HelpButtonPressed() {
        Singleton<HelpBoxUIManager>.Instance.SellScreenHelpBoxButtonPressed();
    }
}
