/*
 * Builds the paged collection screen, with one grid cell of card slots per family and a matching
 * description tab per page. Showing the panel turns on the loading screen and starts PopulateDeck,
 * which rebuilds every page from the master deck and marks each slot owned or locked against the
 * player's deck. Hiding the panel calls ClearDeck, which destroys the generated objects. The snap
 * scroller's index change keeps the pagination dots and the description scroller on the same page.
 * A lost connection while the panel is open returns to Home.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;

public class CollectionsScreenUIManager : Singleton<CollectionsScreenUIManager>
{
	public GameObject collectionsPanel;
	public GameObject collectionsSlotPrefab;
    public GameObject collectionsEmptySlotPrefab;
	public GameObject collectionsLayoutGroup;
    public GameObject collectionsGridCellPrefab;
    public ScrollRect collectionsScrollRect;
    public ScrollRect descriptionsScrollRect;
    public ScrollRectSnapToTargetJust collectionsScrollRectSnap;
    public ScrollRectSnapToTargetJust descriptionScrollRectSnap;
    public Text unlockCardCountLabel;
    public PaginationDotView paginatedDotView;
    public List<FamilyType> familyOrder;
    [Header("Help Boxes")]
    public HelpBoxItemComponents[] helpBoxItems;

    private List<GameObject> collectionsCardObjects;
    private List<GameObject> familyCellElements;
	private List<CollectionCardSlotItem> collectionsCardItems;

    private Vector3 gridStartLoc;

    void Awake()
	{
        collectionsCardObjects = new List<GameObject> ();
		collectionsCardItems = new List<CollectionCardSlotItem> ();
        familyCellElements = new List<GameObject>();
    }

    void Start()
    {
        collectionsScrollRectSnap.onIndexChange = (i) =>
        {
            CollectionsViewIndexChanged(i);
        };
    }

    void OnEnable()
    {
        // Removing with a new delegate instance in OnDisable still detaches this handler, because
        // delegate equality compares the target and the method.
        GameManager.onIsConnected += new GameManager.ConnectionStatusUpdated(ConnectionStatusChanged);
    }

	void OnDisable()
	{
        GameManager.onIsConnected -= new GameManager.ConnectionStatusUpdated(ConnectionStatusChanged);
	}
    void LateUpdate()
    {
        
    }

    private void ConnectionStatusChanged(bool isConnected)
    {
        if (!isConnected && collectionsPanel.activeSelf)
        {
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true, null);
        }
    }

	public void ShowMainCollectionsPanel(bool show)
	{
		collectionsPanel.SetActive (show);
		if (show) {
            Singleton<LoadingScreenUIManager>.Instance.Loading (true);
            StartCoroutine (PopulateDeck (SingletonPersistent<GameManager>.Instance.currentCharacterDeck));
		}
		else {
			ClearDeck ();
		}
	}


	public void OnScroll()
	{
        foreach(var card in collectionsCardItems)
        {
            card.CheckOutOfBounds();
        }

        // The scroll position is clamped to 0..1 before being mapped to an item index.
        float horPos = Mathf.Clamp01 (collectionsScrollRect.horizontalNormalizedPosition);
		int itemIndex = Mathf.FloorToInt (horPos * 8f);
	}

    public void CollectionsViewIndexChanged(int index) {
        paginatedDotView.UpdateWithSelectedIndex(index);
        descriptionScrollRectSnap.JumpToIndex(index);

        DeactivateInactiveCards(index);
    }

    public void DeactivateInactiveCards(int index) {
        foreach(var card in collectionsCardItems)
        {
            if(card.myCard.family == familyOrder[index] ||
              (card.myCard.family == FamilyType.Muerto && familyOrder[index] == FamilyType.Urban))
            {
                continue;
            }
        }
    }

    /// <summary>
    /// The first yield defers the rebuild by a frame after the panel becomes active.
    /// </summary>
    private IEnumerator PopulateDeck(Card[] cards) {
        yield return null;
        ClearDeck();

        // With an empty familyOrder, eleven pages are built, and each page index is cast straight
        // to FamilyType (page 0 is family value 0).
        bool usingCustomOrder = familyOrder.Count > 0;
        int familyCountUpperBound = usingCustomOrder ? familyOrder.Count : 11;

        paginatedDotView.InitWithDotCount(familyCountUpperBound);

        for (int index = 0; index < familyCountUpperBound; index++) {
            FamilyType targetFamily;
            if(usingCustomOrder) {
                targetFamily = familyOrder[index];
            } else {
                targetFamily = (FamilyType)index;
            }



            Transform descriptionCell = GetSiblingOfFamilyType(targetFamily);
            descriptionCell.GetComponent<CollectionFamilyInfoTab>().UpdateCountText();
            // Moving each description tab to its page index makes the description scroller follow
            // the same order as the card pages.
            descriptionCell.SetSiblingIndex(index);

            int cardsIter = 0;
            GameObject familyGridCell = Instantiate(collectionsGridCellPrefab);
            familyGridCell.transform.SetParent(collectionsLayoutGroup.transform, false);
            familyCellElements.Add(familyGridCell);

            // Muerto cards are shown on the Urban page and Roadies on the Aristocrats page, as their
            // tabs count them; neither has a page of its own.
            List<Card> familyCardList = (from x in SingletonPersistent<GameManager>.Instance.masterCharacterDeck
                                         where x.family == targetFamily ||
                                         (targetFamily == FamilyType.Urban && x.family == FamilyType.Muerto) ||
                                         (targetFamily == FamilyType.Aristocrats && x.family == FamilyType.Roadies)
                                         select x).ToList();
            // Cards on a page are ordered by rarity.
            familyCardList = familyCardList.OrderBy(x => x.rarity).ToList();
            
            for (int i = 0; i < familyCardList.Count; ++i)
            {
                if(familyCardList[i].cardType == CardType.None)
                {
                    continue;
                }

                bool hasCard = false;

                for (int j = 0; j < cards.Length; ++j)
                {
                    // A master card counts as owned only when some deck entry has the same cardID
                    // and a cardType equal to the enum's default value.
                    if (cards[j].cardType == default(CardType) && familyCardList[i].cardID == cards[j].cardID)
                    {
                        hasCard = true;
                    }
                }

                GameObject newCardObject =
                    Instantiate(collectionsSlotPrefab);
                newCardObject.transform.SetParent(familyGridCell.transform, false);
                CollectionCardSlotItem newCardObjectDeckCard =
                    newCardObject.GetComponent<CollectionCardSlotItem>();

                newCardObjectDeckCard.AssignCard(familyCardList[i]);
                // AssignCard must run before UpdateCardStatus, which reads the assigned card's ID
                // to pick sprites.
                newCardObjectDeckCard.UpdateCardStatus(hasCard);

                collectionsCardObjects.Add(newCardObject);
                collectionsCardItems.Add(newCardObjectDeckCard);

                cardsIter++;
            }
            
        }
        // Disabling and re-enabling the description GridLayoutGroup makes it lay out again after
        // the sibling reordering above.
        descriptionsScrollRect.content.GetComponent<GridLayoutGroup>().enabled = false;
        descriptionsScrollRect.content.GetComponent<GridLayoutGroup>().enabled = true;

        gridStartLoc = collectionsLayoutGroup.GetComponent<RectTransform>().position;


        // The loading screen turned on by ShowMainCollectionsPanel is turned off only here, after
        // all pages exist.
        Singleton<LoadingScreenUIManager>.Instance.Loading (false);
        unlockCardCountLabel.text = UnlockedCardCountString();
	}

	private void ClearDeck()
	{
		// Both scrollers return to the first page so a reopened screen starts at the left.
		collectionsScrollRect.horizontalNormalizedPosition = 0;
        descriptionsScrollRect.horizontalNormalizedPosition = 0;

        for (int i = 0; i < collectionsCardObjects.Count; i++) {
			Destroy (collectionsCardObjects [i]);
		}

        foreach(var g in familyCellElements)
        {
            Destroy(g);
        }

		collectionsCardObjects.Clear ();
        collectionsCardItems.Clear();

        // Every remaining child of the card scroller's content is destroyed as well as the tracked
        // objects.
        foreach(Transform t in collectionsScrollRect.content)
        {
            Destroy(t.gameObject);
        }
	}

	public void CollectionsScreenBackButtonPressed()
	{
        SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_collection_screen");
        // The analytics event is sent on every press, but the scrollers are reset and Home is
        // shown only when the panel is active in the hierarchy.
        if (collectionsPanel.activeInHierarchy) {
            paginatedDotView.Reset();
            collectionsScrollRectSnap.Clear();
            descriptionScrollRectSnap.Clear();
            Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true, null);
        }
	}

    private string UnlockedCardCountString()
    {
        // Owned cards count once per distinct Character cardID, while the total counts every
        // enabled master card; two copies of one card add 1 to the count.
        int count = (from x in SingletonPersistent<GameManager>.Instance.currentCharacterDeck
                     where x.cardType == CardType.Character
                     select x.cardID).Distinct().Count();
        int maxCount = (from x in SingletonPersistent<GameManager>.Instance.masterCharacterDeck
                        where x.isEnabled
                        select x).Count<Card>();
        return count + " " + ScriptLocalization.Get("hOutOf") + " " + maxCount + " " + ScriptLocalization.Get("hCardsCollected");
    }

    /// <summary>
    /// Returns the first description child whose tab has the requested family, or null when none
    /// does.
    /// </summary>
    private Transform GetSiblingOfFamilyType(FamilyType type) {
        foreach(Transform t in descriptionsScrollRect.content) {
            if(t.GetComponent<CollectionFamilyInfoTab>().familyType == type) {
                return t;
            }
        }
        return null;
    }

    public void HelpButtonPressed()
    {
        Singleton<HelpBoxUIManager>.Instance.CollectionScreenHelpBoxButtonPressed();
    }
}
