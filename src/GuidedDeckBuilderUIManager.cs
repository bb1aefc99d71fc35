/*
 * Drives a scripted deck-building lesson on a Unity UI made of a formation grid of slot items, a
 * scrollable deck of card items, and a card detail panel that links the two.
 * ShowGuidedDeckBuilder(true) builds an all-empty grid in a coroutine and a lesson-specific deck
 * at once; each build bumps gridsPopulated, and when it reaches gridsToPopulate the loading screen
 * closes and PlayMaker hears DeckBuilderLoadingComplete. Tapping a deck card records
 * currentDeckCard, currentCard and the DeckCard mode, a later slot tap checks and places it
 * through ChangeCardInFormationSlot, and closing the panel wipes that selection. Stack (soul)
 * cards move one unit at a time between a deck item, the detail preview count and a slot, with the
 * grid's deck cost capped by the player's level. PlayMaker FSMs call the public methods to script
 * each step, and FinishedGuide requests that step's reward.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;


    /// <summary>
    /// Handlers share one selection (currentCard, currentDeckCard, currentFormationSlot,
    /// currentDetailMode), and any handler that closes the detail panel resets all of it, so code
    /// that needs the selection must run before the close.
    /// </summary>
    public class GuidedDeckBuilderUIManager : Singleton<GuidedDeckBuilderUIManager>
    {
        /// <summary>
        /// Which side the open detail panel belongs to. None means nothing is selected and
        /// currentCard may be null. DeckCard means a deck item was tapped, so a slot tap will try
        /// to place it. FormationCard means a placed slot card is shown and can be edited or
        /// removed.
        /// </summary>
        public enum DetailPanelMode
        {
            None,
            DeckCard,
            FormationCard
        }
        public GameObject deckBuilderPanel;
        public GameObject sortPanel;
        public GameObject formationSlotItemPrefab;
        public Transform formationGridObject;
        public Text currentFormationDeckCost;
        public Text maxFormationDeckCost;
        public Text formationAttack;
        public Text formationDefense;
        [HideInInspector]
        public List<DeckBuilderFormationSlotItem> formationSlots;
        /// <summary>
        /// Slot being placed into or edited; it is null while only a deck card is open, which
        /// UpdateCardDetailStats uses to decide whether to highlight empty slots.
        /// </summary>
        private DeckBuilderFormationSlotItem currentFormationSlot;
        /// <summary>
        /// Holds the same slot objects as formationSlots, indexed [row, column], for the block
        /// checks that multi-cell creatures need.
        /// </summary>
        private DeckBuilderFormationSlotItem[,] currentFormation;

        public GameObject deckCardItemPrefab;
        public GameObject deckCardLayoutGroup;
        public ScrollRect deckScrollRect;
        private GridLayoutGroup deckCardGridScript;
        /// <summary>
        /// Deck item tied to the open panel; stack units shown in the preview are drawn from this
        /// item and returned to it.
        /// </summary>
        private DeckBuilderDeckCardItem currentDeckCard;
        /// <summary>
        /// Parallel to deckCards: the GameObjects to destroy, added in the same order as their item
        /// components.
        /// </summary>
        private List<GameObject> deckCardItems;
        [HideInInspector]
        public List<DeckBuilderDeckCardItem> deckCards;

        [HeaderAttribute("Card Detail View")]
        public GameObject cardDetailPanel;
        public Image cardDetailCardImage;        //Character or Stack
        public GameObject cardDetailCreatureCardMask;
        public GameObject movingPanelForCreatureImages;
        public Image cardDetailCreatureCardImage;
        public Image cardDetailCreatureEyesImage;
        /// <summary>
        /// Horizontal offset for the creature art, indexed by cardID, so it needs an entry for
        /// every creature cardID that can be shown.
        /// </summary>
        public float[] creatureCardFromCenterOffset;
        public Image cardDetailBorder;
        public Image cardDetailRangeBox;
        public Image cardDetailRangeIcon;
        public Text cardDetailName;
        public Text cardDetailSkill;
        public Text cardDetailSkillHeader;
        public GameObject cardDetailStackCardPanel;
        public Text cardDetailStackCardQuantity;
        public GameObject cardDetailStackCardPlusButton;
        public GameObject cardDetailStackCardMinusButton;
        public GameObject cardDetailRemoveButton;
        public Text cardDetailAttack;
        public Text cardDetailDefense;
        public Text cardDetailRange;
        public Text cardDetailDeckCost;
        public Text cardDetailLevel;        //For stack it will say "Stacking Card"
        public Image[] cardDetailRarityStars;
        public EvolutionDotManager cardDetailEvolutionDotManager;
        public GameObject cardDetailCreatureInfoBox;
        public Image cardDetailCreatureShapeImage;
        public Text cardDetailCreatureLevelText;
        public GameObject enhanceCardButton;
        public CreatureHeartsManager cardDetailCreatureHearts;
        public GameObject cardDetailCreatureAwakeningTab;
        public Text cardDetailAwakeningText;
        public Text cardDetailDurability;

        [HeaderAttribute("Card Full Screen View")]
        public GameObject cardFullScreenPanel;
        public Image cardFullScreenImage;
        public Text cardFullScreenName;
        public Text cardFullScreenDescription;

        public GameObject deckSavePanel;   //Asks if you want to save or not
        public GameObject removeCardPanel; //Asks if you want to remove or not

        public Image[] rangeGridSlotItems;

        [HeaderAttribute("Category Stuff")]
        public Image characterIconImage;
        public Image creatureIconImage;
        public Image stackIconImage;
        public Sprite characterIconOn;
        public Sprite characterIconOff;
        public Sprite creatureIconOn;
        public Sprite creatureIconOff;
        public Sprite stackIconOn;
        public Sprite stackIconOff;
        public Text characterText;
        public Text creatureText;
        public Text stackText;

        [HeaderAttribute("Other")]
        public GameObject formationHelpPanel;
        public GameObject helpOptionsPanel;
        public RectTransform helpOptionPanelRectTransform;

        private Card currentCard;
        /// <summary>
        /// Units of the open stack card held in the detail preview in DeckCard mode, or copied from
        /// the slot's count in FormationCard mode.
        /// </summary>
        private int currentDetailStackCardQuantity;
        private CardType currentCardDeckType;
        /// <summary>
        /// Set by any placement, removal or quantity change; when it is true,
        /// DeckBuilderBackButtonPressed shows the save panel instead of leaving.
        /// </summary>
        private bool changesMadeToFormation;
        private DetailPanelMode currentDetailMode;
        /// <summary>
        /// Deck item waiting on a wake request; CreatureWakeResult rebinds it to the refreshed
        /// card.
        /// </summary>
        private DeckBuilderDeckCardItem currentCreatureItemToWake;
        /// <summary>
        /// Counts finished grid builds since the last ShowGuidedDeckBuilder(true) and is compared
        /// against gridsToPopulate.
        /// </summary>
        private int gridsPopulated;

        [HeaderAttribute("Guided Deck Builder Features")]
        public GameObject mainGuidePanel;
        public List<GuideStep> guideSteps;

        /// <summary>
        /// ShowGuidedDeckBuilder sets this to 2: one formation build plus one deck build.
        /// </summary>
        private int gridsToPopulate = 4;
        /// <summary>
        /// Step passed to BeginGuidedTutorial; it stops highlighting in DeckCardSelected during the
        /// Basic step and picks the reward in FinishedGuide.
        /// </summary>
        private GuidedDeckBuilderStep currentActiveStep = GuidedDeckBuilderStep.None;
        private SortType deckSortType = SortType.Level;

        [HeaderAttribute("Help Boxes")]
        public HelpBoxItemComponents[] helpBoxItems;
        /// <summary>
        /// Size and local position of the help options panel for each aspect class chosen in
        /// HelpOptionsButtonPressed; both tablet classes share one size.
        /// </summary>
        private Vector2 helpOptionsWidthPhone = new Vector2(750, 275);
        private Vector2 helpOptionsWidthTablet = new Vector2(440, 275);
        private Vector2 pivotBottomRight = new Vector2(1, 0);
        private Vector2 pivotMiddleCenter = new Vector2(0.5f, 0.5f);
        private Vector2 helpOptionsPositionPhone = new Vector2(0, -511);
        private Vector2 helpOptionsPositionTablet23 = new Vector2(170, -465);
        private Vector2 helpOptionsPositionTablet34 = new Vector2(225, -465);

        /// <summary>
        /// The lists are created here, before any handler runs, because PopulateDeck, ClearDeck and
        /// the slot loops assume they exist; the grid component is cached for SetActiveDeck.
        /// </summary>
        private void Awake()
        {
            deckCardItems = new List<GameObject>();
            formationSlots = new List<DeckBuilderFormationSlotItem>();
            deckCards = new List<DeckBuilderDeckCardItem>();
            // Panels start hidden and the mode starts at None, so a close before any selection
            // skips the highlight reset that reads currentCard.
            cardDetailStackCardPanel.SetActive(false);
            cardDetailPanel.SetActive(false);
            currentDetailMode = DetailPanelMode.None;
            helpOptionsPanel.SetActive(false);
            deckCardGridScript = deckCardLayoutGroup.GetComponent<GridLayoutGroup>();
        }

        /// <summary>
        /// Logs the deck scroll's normalized horizontal position whenever Space is read as pressed
        /// during a physics step.
        /// </summary>
        void FixedUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Debug.Log(deckScrollRect.horizontalNormalizedPosition);
            }
        }

        /// <summary>
        /// Paired with the removal in OnDisable, so a disabled manager stops reacting to connection
        /// changes.
        /// </summary>
        void OnEnable()
        {
            GameManager.onIsConnected += ConnectionStatusChanged;
        }

        void OnDisable()
        {
            GameManager.onIsConnected -= ConnectionStatusChanged;
        }

        void LateUpdate()
        {
        }

        /// <summary>
        /// On losing connection the builder switches to the Home state; a regained connection does
        /// nothing here.
        /// </summary>
        private void ConnectionStatusChanged(bool isConnected)
        {
            if (!isConnected)
            {
                UIManager.Instance.ChangeUIState(UIStateType.Home, true, true);
            }
        }

        #region Major Screen Functions
        /// <summary>
        /// Shows the step-specific tutorial with an empty formation grid and a
        /// hardcoded deck so the UI stays clean.
        /// </summary>
        /// <param name="show">If set to <c>true</c> show.</param>
        public void ShowGuidedDeckBuilder(bool show, GuidedDeckBuilderStep helpStep = GuidedDeckBuilderStep.None)
        {
            // Panel visibility follows the flag first, and the stack preview count is reset on
            // both open and close, so no quantity carries over between lessons.
            deckBuilderPanel.SetActive(show);
            currentDetailStackCardQuantity = 0;

            if (show)
            {

                // The loading screen stays up until CheckIfDeckBuilderLoadingComplete sees both
                // grids built.
                LoadingScreenUIManager.Instance.Loading(true);
                //Variables and Resets
                gridsPopulated = 0;
                gridsToPopulate = 2; //One for formation and one for deck
                Debug.Log("Loading "+helpStep);

                //Populate the grids
                PlayerFormationCard[] emptyFormation = new PlayerFormationCard[15];
                // Fifteen blank entries feed PopulateFormationGrid, which reads one per cell, so
                // formationRows × formationColumns must not exceed 15; every entry is None, so
                // each lesson starts on an empty grid.
                for (int i = 0; i < emptyFormation.Length; i++)
                {
                    emptyFormation[i] = new PlayerFormationCard();
                    emptyFormation[i].cardType = CardType.None;
                }
                // The formation build is a coroutine that waits for end of frame, so the deck
                // below is built first in this frame and PopulateDeck's check against
                // formationSlots sees none of the new slots.
                StartCoroutine(PopulateFormationGrid(emptyFormation));

                // Hardcoded deck so new players don't get overwhelmed with UI
                if (helpStep == GuidedDeckBuilderStep.Basic || helpStep == GuidedDeckBuilderStep.Range || helpStep == GuidedDeckBuilderStep.Abilities)
                {
                    // Basic, Range and Abilities share one eight-card character deck taken from
                    // fixed positions in masterCharacterDeck, with the character cell size that
                    // SetActiveDeck also uses.
                    currentCardDeckType = CardType.Character;
                    Card[] cards = new Card[8];
                    //hardcode cards
                    int[] cardIndexArray = new int[8];
                    cardIndexArray[0] = 0;
                    cardIndexArray[1] = 42;
                    cardIndexArray[2] = 29;
                    cardIndexArray[3] = 97;
                    cardIndexArray[4] = 38;
                    cardIndexArray[5] = 96;
                    cardIndexArray[6] = 11;
                    cardIndexArray[7] = 62;
                    for (int i = 0; i < cards.Length; i++)
                    {
                        cards[i] = SingletonPersistent<GameManager>.Instance.masterCharacterDeck[cardIndexArray[i]];
                    }
                    deckCardLayoutGroup.GetComponent<GridLayoutGroup>().cellSize = new Vector2(140, 186);
                    PopulateDeck(cards, true, deckCardItemPrefab);
                }else if(helpStep == GuidedDeckBuilderStep.Souls)
                {
                    // Uses the first four master stack cards, each with stackCardQuantity set to
                    // 20, so FindStackCardQuantity starts each deck item at 20 minus whatever the
                    // grid holds.
                    currentCardDeckType = CardType.StackCard;
                    Card[] cards = new Card[4];
                    for (int i = 0; i < cards.Length; i++)
                    {
                        cards[i] = SingletonPersistent<GameManager>.Instance.masterStackCardDeck[i];
                        cards[i].stackCardQuantity = 20;
                    }
                    deckCardLayoutGroup.GetComponent<GridLayoutGroup>().cellSize = new Vector2(140, 186);
                    PopulateDeck(cards, true, deckCardItemPrefab);
                }else if (helpStep == GuidedDeckBuilderStep.Creatures)
                {
                    // The five cards copy the first master creature's id, size, cost, stats, art
                    // and anchor and differ only in level and durability (1 to 5), which
                    // ShowCreatureByLevel uses to show one at a time. The 280 by 372 cell is twice
                    // the character cell on both axes.
                    currentCardDeckType = CardType.Creature;
                    Card[] cards = new Card[5];
                    //Copies of the first creature at each level
                    for(int i = 0; i < cards.Length; i++)
                    {
                        cards[i] = new Card();
                        cards[i].level = (i+1);
                        cards[i].creatureDurability = i + 1;
                        cards[i].cardID = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0].cardID;
                        cards[i].creatureHeight = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0].creatureHeight;
                        cards[i].creatureWidth = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0].creatureWidth;
                        cards[i].deckCost = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0].deckCost;
                        cards[i].attack = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0].attack;
                        cards[i].defense = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0].defense;
                        cards[i].fileName = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0].fileName;
                        cards[i].imageAnchor = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0].imageAnchor;
                        cards[i].cardType = CardType.Creature;
                    }
                    deckCardLayoutGroup.GetComponent<GridLayoutGroup>().cellSize = new Vector2(280, 372);
                    PopulateDeck(cards, true, deckCardItemPrefab);
                }
                else
                {
                    // Any other step, None included, logs an error and falls back to the first
                    // eight master characters, leaving the cell size as it was.
                    Debug.LogError("Error at GuidedDeckBuilder: Cannot find step: " + helpStep);
                    currentCardDeckType = CardType.Character;
                    Card[] cards = new Card[8];
                    for (int i = 0; i < cards.Length; i++)
                    {
                        cards[i] = SingletonPersistent<GameManager>.Instance.masterCharacterDeck[i];
                    }
                    PopulateDeck(cards, true, deckCardItemPrefab);
                }

                // Reset after the deck build so backing out of a fresh lesson never prompts to
                // save.
                changesMadeToFormation = false;

                
                // The step's PlayMaker event is broadcast in this same frame, before the formation
                // coroutine has created any slots.
                BeginGuidedTutorial(helpStep);
            }
            else
            {
                // The detail panel is closed first, while formationSlots still lists the slots, so
                // its highlight reset and stats update run on them before ClearFormation removes
                // them.
                ShowCardDetailPanel(false);
                ClearFormation();
                ClearDeck();
            }
        }

        /// <summary>
        /// Sends the commands for the next guided step
        /// </summary>
        /// <param name="guideStep">Guide step.</param>
        public void BeginGuidedTutorial(GuidedDeckBuilderStep guideStep)
        {
            // The step is stored even for None, which broadcasts nothing.
            currentActiveStep = guideStep;
            switch (guideStep) {
            case GuidedDeckBuilderStep.Basic:
                PlayMakerFSM.BroadcastEvent("DeckBuilderBeginGuide1");
                break;
            case GuidedDeckBuilderStep.Range:
                PlayMakerFSM.BroadcastEvent("DeckBuilderBeginGuide2");
                break;
            case GuidedDeckBuilderStep.Souls:
                PlayMakerFSM.BroadcastEvent("DeckBuilderBeginGuide3");
                break;
            case GuidedDeckBuilderStep.Creatures:
                PlayMakerFSM.BroadcastEvent("DeckBuilderBeginGuide4");
                break;
            case GuidedDeckBuilderStep.Abilities:
                PlayMakerFSM.BroadcastEvent("DeckBuilderBeginGuide5");
                break;
            default:
                break;
            }

        }

        /// <summary>
        /// Has an empty body; calling it changes nothing.
        /// </summary>
        public void ShowDeckBuilder(bool show)
        {
        }

        /// <summary>
        /// Populates the formation grid.
        /// </summary>
        /// <returns>The formation grid.</returns>
        /// <param name="cardFormation">Card formation.</param>
        IEnumerator PopulateFormationGrid(PlayerFormationCard[] cardFormation)
        {
            // Waiting for end of frame delays the build past the current frame, so
            // ShowGuidedDeckBuilder returns and the deck is built before any slot exists.
            yield return new WaitForEndOfFrame();

            // The array is sized from the GameManager's row and column counts and rebuilt on each
            // call, so it holds only slots from this build.
            currentFormation = new DeckBuilderFormationSlotItem[SingletonPersistent<GameManager>.Instance.formationRows,SingletonPersistent<GameManager>.Instance.formationColumns];
            // iterator walks cardFormation in row-major order alongside the nested loops. Example:
            // with 5 columns, entry 7 lands at row 1, column 2.
            int iterator = 0;
            List<DeckBuilderFormationSlotItem> creatureList = new List<DeckBuilderFormationSlotItem>();
            for (int row = 0; row < SingletonPersistent<GameManager>.Instance.formationRows; row++)
            {
                for (int column = 0; column < SingletonPersistent<GameManager>.Instance.formationColumns; column++)
                {
                    GameObject newCard = (GameObject)Instantiate(formationSlotItemPrefab);
                    // Passing false keeps the prefab's local position, rotation and scale rather
                    // than preserving its world placement.
                    newCard.transform.SetParent(formationGridObject, false);
                    DeckBuilderFormationSlotItem newCardSlotItem = newCard.GetComponent<DeckBuilderFormationSlotItem>();

                    GridPosition position = new GridPosition(row, column);
                    newCardSlotItem.ChangeGridPosition(position);

                    // Card entries are resolved through the player's current decks by cardIndex; a
                    // type other than the four checked leaves the slot without a ChangeCard call.
                    if (cardFormation[iterator].cardType == CardType.Character)
                    {
                        newCardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.currentCharacterDeck[cardFormation[iterator].cardIndex]);
                    }
                    else if (cardFormation[iterator].cardType == CardType.Creature)
                    {
                        newCardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[cardFormation[iterator].cardIndex]);
                        // Creature slots are collected instead of expanded here, because the cells
                        // they cover to the right and below have not been created yet.
                        creatureList.Add(newCardSlotItem);
                    }
                    else if (cardFormation[iterator].cardType == CardType.StackCard)
                    {
                        newCardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.currentStackCardDeck[cardFormation[iterator].cardIndex]);
                        newCardSlotItem.CurrentStackCardQuantity = cardFormation[iterator].cardQuantity;
                    }
                    else if (cardFormation[iterator].cardType == CardType.None)
                    {
                        Card blankCard = new Card();
                        blankCard.cardType = CardType.None;
                        newCardSlotItem.ChangeCard(blankCard);
                    }
                    // Each slot is recorded in both the 2D array and the flat list, so later code
                    // can use either one.
                    currentFormation[row,column] = newCardSlotItem;
                    formationSlots.Add(newCardSlotItem);
                    iterator++;
                }
            }

            // This runs only after every cell exists, because ToggleAvailabilityOnCreaturePieces
            // writes into currentFormation cells beyond the anchor.
            if (creatureList.Count > 0)
            {
                foreach (DeckBuilderFormationSlotItem slot in creatureList)
                {
                    ToggleAvailabilityOnCreaturePieces(slot, true);
                }
            }

            // Counts as one of the two builds ShowGuidedDeckBuilder waits for.
            gridsPopulated++;
            CheckIfDeckBuilderLoadingComplete();
        }

        /// <summary>
        /// Clears the formation grid.
        /// </summary>
        private void ClearFormation()
        {

            // Each slot resets its creature art and outline before its GameObject is destroyed.
            // Unity defers the destruction to the end of the frame, but the list is emptied at
            // once, so no later loop sees these slots.
            foreach (DeckBuilderFormationSlotItem slotItem in formationSlots)
            {
                slotItem.ResetCreatureCardAndOutline();
                Destroy(slotItem.gameObject);
            }
            formationSlots.Clear();
        }
        /// <summary>
        /// Shows the current deck type and snaps the deck scroll to the front.
        /// </summary>
        /// <param name="guideStep">Guide step.</param>
        private IEnumerator PopulateEntireDeck(GuidedDeckBuilderStep guideStep)
        {
            // Two end-of-frame waits separate filtering the deck from moving the scroll, so the
            // position is set after the filtered content has been laid out.
            yield return new WaitForEndOfFrame();
            SetActiveDeck(currentCardDeckType);
            yield return new WaitForEndOfFrame();
            deckScrollRect.horizontalNormalizedPosition = 0;
            yield return null;
        }

        #endregion Major Screen Functions


        #region Sorting
        /// <summary>
        /// Sort the deck by "sortName".
        /// </summary>
        /// <param name="sortName">Sort name.</param>
        public void SortDeckBy(string sortName)
        {
            SortType newSortType = SortType.None;
            // Enum.Parse matches member names case-sensitively and throws on an unknown name; the
            // catch logs and returns, leaving the deck and sort panel as they were. Example:
            // "Level" parses to SortType.Level.
            try
            {
                newSortType = (SortType)Enum.Parse(typeof(SortType), sortName);
            }
            catch (Exception)
            {
                Debug.LogWarning("Warning! The sorting id " + sortName + " was not found!");
                return;
            }

            deckSortType = newSortType;
            // The lesson's deck is rebuilt from its own cards in the new order.
            Card[] cards = deckCards.Select(d => d.myCard).ToArray();
            // The cards were read out before this point because ClearDeck destroys their items.
            // The sorted array is rebuilt with every item active, whatever tab was showing.
            ClearDeck();
            // PopulateDeck also increments gridsPopulated, which already meets gridsToPopulate
            // after loading, so each sort runs the loading-complete actions again, the PlayMaker
            // broadcast included.
            PopulateDeck(SingletonPersistent<GameManager>.Instance.SortCardArray(cards, deckSortType, SortOrder.Descending), true, deckCardItemPrefab);

            ShowSortPanel(false);
        }

        /// <summary>
        /// Shows the sort panel.
        /// </summary>
        /// <param name="show">If set to <c>true</c> show.</param>
        public void ShowSortPanel(bool show)
        {
            sortPanel.SetActive(show);
        }
        #endregion Sorting

        #region Deck Builder UI

        /// <summary>
        /// Checks if deck builder is completed loading all the cards in the
        /// formation grid and the selected deck type.
        /// </summary>
        private void CheckIfDeckBuilderLoadingComplete()
        {
            // Runs once both builds are in. The stack counts are refreshed here because only now
            // do the formation slots exist for FindStackCardQuantity to subtract.
            if (gridsPopulated >= gridsToPopulate)
            {
                LoadingScreenUIManager.Instance.Loading(false);
                UpdateStackCardDeckQuantities();
                PlayMakerFSM.BroadcastEvent("DeckBuilderLoadingComplete");
            }
        }

        /// <summary>
        /// Populates the deck.
        /// </summary>
        /// <returns>The deck.</returns>
        /// <param name="cards">Cards.</param>
        /// <param name="isActive">If set to <c>true</c> is active.</param>
        /// <param name="cardPrefab">Card prefab.</param>
        private void PopulateDeck(Card[] cards, bool isActive, GameObject cardPrefab)
        {
            for (int i = 0; i < cards.Length; i++)
            {
                // Null entries and None cards are skipped without creating an item, so the deck
                // can end up with fewer items than the array.
                if (cards[i] == null || cards[i].cardType == CardType.None)
                {
                    continue;
                }

                GameObject newDeckCard = (GameObject)Instantiate(cardPrefab);
                newDeckCard.transform.SetParent(deckCardLayoutGroup.transform, false);
                DeckBuilderDeckCardItem deckCardItem = newDeckCard.GetComponent<DeckBuilderDeckCardItem>();
                deckCardItem.ChangeCard(cards[i]);
                // Items start placeable. Only non-stack cards are blocked when a slot already
                // holds the same Card (compared with ==), because stack cards are split by
                // quantity instead of placed once.
                deckCardItem.IsPlaceable = true;
                if (cards[i].cardType != CardType.StackCard)
                {
                    for (int j = 0; j < formationSlots.Count; j++)
                    {
                        if (formationSlots[j].myDeckCard == cards[i])
                        {
                            deckCardItem.IsPlaceable = false;
                            break;
                        }
                    }
                }
                // isActive sets the starting visibility; SetActiveDeck later filters the items by
                // type.
                newDeckCard.SetActive(isActive);
                deckCardItems.Add(newDeckCard);
                deckCards.Add(deckCardItem);
            }

            // The stats refresh and the build counter run even when the array was empty.
            UpdateFormationStats();
            gridsPopulated++;
            CheckIfDeckBuilderLoadingComplete();
        }

        /// <summary>
        /// Finds the stack card quantity.
        /// </summary>
        /// <returns>The stack card quantity.</returns>
        /// <param name="stackCard">Stack card.</param>
        private int FindStackCardQuantity(Card stackCard)
        {
            // Returns the owned count minus every unit already in slots with the same cardID.
            // Example: stackCardQuantity 20 with slots holding 5 and 3 gives 12. The result is not
            // clamped at zero.
            int cardsInFormation = 0;
            for (int i = 0; i < formationSlots.Count; i++)
            {
                if (formationSlots[i].myDeckCard.cardType == CardType.StackCard
                    && formationSlots[i].myDeckCard.cardID == stackCard.cardID)
                {
                    cardsInFormation += formationSlots[i].CurrentStackCardQuantity;
                }
            }
            return stackCard.stackCardQuantity - cardsInFormation;
        }

        /// <summary>
        /// Clears the deck.
        /// </summary>
        private void ClearDeck()
        {
            // Destroying the GameObjects also removes their item components, so both lists are
            // emptied together to stay parallel.
            for (int i = 0; i < deckCardItems.Count; i++)
            {
                Destroy(deckCardItems[i]);
            }

            deckCardItems.Clear();
            deckCards.Clear();
        }

        /// <summary>
        /// Handler for when the deck's scroll rect moves.
        /// </summary>
        public void OnScroll()
        {
            // Every item checks its own bounds on each scroll event, hidden items included.
            foreach (DeckBuilderDeckCardItem deckCard in deckCards)
            {
                deckCard.CheckOutOfBounds();
            }
        }

        /// <summary>
        /// Deck builder back button pressed.
        /// </summary>
        public void DeckBuilderBackButtonPressed()
        {
            // The analytics event is sent whether or not the screen closes.
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_formation_screen");
            if (changesMadeToFormation)
            {
                // Either answer on the save panel ends in DeckSaveNoButtonPressed, which closes
                // the builder.
                deckSavePanel.SetActive(true);
            }
            else
            {
                ShowGuidedDeckBuilder(false);
                UIManager.Instance.ChangeUIState(UIStateType.Home, true, true);
            }
        }

        /// <summary>
        /// Card detail back button pressed.
        /// </summary>
        public void CardDetailBackButtonPressed()
        {

            // In DeckCard mode, the preview units were taken from the deck item when the card was
            // opened; returning them here keeps the deck total unchanged. Example: 20 owned with a
            // preview of 5 leaves the item at 15, and going back restores 20.
            if (currentDetailMode == DetailPanelMode.DeckCard && currentDeckCard.myCard.cardType == CardType.StackCard)
            {
                currentDeckCard.CurrentStackCardQuantity += currentDetailStackCardQuantity;
            }
            ShowCardDetailPanel(false);

        }

        /// <summary>
        /// Stack card plus button pressed.
        /// </summary>
        public void StackCardPlusButtonPressed()
        {
            ChangeStackCardQuantity(1);
        }

        /// <summary>
        /// Stack card minus button pressed.
        /// </summary>
        public void StackCardMinusButtonPressed()
        {
            ChangeStackCardQuantity(-1);
        }

        /// <summary>
        /// Changes the card detail view's stack card quantity.
        /// </summary>
        /// <param name="amount">Amount.</param>
        private void ChangeStackCardQuantity(int amount)
        {
            // DeckCard mode moves units only between the deck item and the preview; the grid is
            // untouched until a slot is tapped.
            if (currentDetailMode == DetailPanelMode.DeckCard)
            {
                // A plus while the deck item is at zero does nothing and shows no message.
                if (amount > 0 && currentDeckCard.CurrentStackCardQuantity > 0)
                {
                    // The preview is capped at stackCardMaxQuantity; at the cap the stack-limit
                    // message is shown instead.
                    if (currentDetailStackCardQuantity < SingletonPersistent<GameManager>.Instance.stackCardMaxQuantity)
                    {
                        changesMadeToFormation = true;
                        currentDetailStackCardQuantity++;
                        currentDeckCard.CurrentStackCardQuantity -= 1;
                    }
                    else
                    {
                        MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mStackLimit");
                    }
                }
                else if (amount < 0 && currentDetailStackCardQuantity > 1)
                {
                    // Reached only while the preview holds more than one unit, so minus never
                    // empties it; the unit goes back to the deck item.
                    changesMadeToFormation = true;
                    currentDetailStackCardQuantity--;
                    currentDeckCard.CurrentStackCardQuantity += 1;
                }
            }
            else if (currentDetailMode == DetailPanelMode.FormationCard)
            {
                // FormationCard mode edits a placed stack slot, still drawing units from
                // currentDeckCard, which FormationGridSlotSelected found by matching the slot's
                // card.
                if (amount > 0 && currentDeckCard.CurrentStackCardQuantity > 0)
                {

                    // Here the cap is checked against the slot's own count rather than the
                    // preview.
                    if (currentFormationSlot.CurrentStackCardQuantity < SingletonPersistent<GameManager>.Instance.stackCardMaxQuantity)
                    {
                        changesMadeToFormation = true;
                        currentDetailStackCardQuantity++;
                        currentFormationSlot.CurrentStackCardQuantity += 1;
                        currentDeckCard.CurrentStackCardQuantity -= 1;

                        // The unit is added first and the cost checked afterwards. Over capacity,
                        // all three counters are rolled back and the method returns before the
                        // stats refresh, so the displays stay as they were.
                        int tempCost = GetFormationStatTotals().deckCost;
                        if (tempCost > SingletonPersistent<GameManager>.Instance.GetMaxDeckCapacity(SingletonPersistent<GameManager>.Instance.playerStats.currentLevel))
                        {
                            MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNotIncreaseSoulCards");
                            currentDetailStackCardQuantity--;
                            currentFormationSlot.CurrentStackCardQuantity -= 1;
                            currentDeckCard.CurrentStackCardQuantity += 1;
                            return;
                        }
                    }
                    else
                    {
                        MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mStackLimit");
                    }
                }
                else if (amount < 0 && currentFormationSlot.CurrentStackCardQuantity > 1)
                {
                    changesMadeToFormation = true;
                    currentDetailStackCardQuantity--;
                    currentFormationSlot.CurrentStackCardQuantity -= 1;
                    currentDeckCard.CurrentStackCardQuantity += 1;
                }
            }
            // Both refreshes run on every path that reaches here, including a plus that changed
            // nothing.
            UpdateCardDetailStats();
            UpdateFormationStats();
        }

        /// <summary>
        /// Remove button pressed.
        /// </summary>
        public void RemoveButtonPressed()
        {
            // Removal must run before the close, because ShowCardDetailPanel(false) ends in
            // ClearAllSelections, which nulls the slot and deck item that
            // ChangeCardInFormationSlot needs.
            ChangeCardInFormationSlot(null);
            ShowCardDetailPanel(false);
        }
        
        /// <summary>
        /// Updates the card detail view's stats (top part).
        /// </summary>
        private void UpdateCardDetailStats()
        {
            // Stack figures scale with the preview count. Example: a level attack of 3 with a
            // preview of 5 shows attack 15; the cost comes from GetDeckCostOfStack(5) and the
            // image alpha from GetStackCardVisibility(5).
            if (currentCard.cardType == CardType.StackCard) {
                cardDetailStackCardQuantity.text = currentDetailStackCardQuantity.ToString ();
                cardDetailSkill.text = string.Empty;
                cardDetailSkillHeader.gameObject.SetActive (false);
                cardDetailAttack.text = (SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel (currentCard) * currentDetailStackCardQuantity).ToString ();
                cardDetailDefense.text = (SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel (currentCard) * currentDetailStackCardQuantity).ToString ();
                cardDetailDeckCost.text = ScriptLocalization.Get("mBattleCost", false) + " " + SingletonPersistent<GameManager>.Instance.GetDeckCostOfStack(currentDetailStackCardQuantity).ToString();
                cardDetailLevel.text = ScriptLocalization.Get("mStackingCard", false);
                cardDetailCardImage.color = new Color (cardDetailCardImage.color.r, cardDetailCardImage.color.g, cardDetailCardImage.color.b, SingletonPersistent<GameManager>.Instance.GetStackCardVisibility (currentDetailStackCardQuantity));


                // doesn't work when we are editing a formation slot card (because we always have at least 1 card in the slot)
                if (currentFormationSlot == null) {
                    // With units in the preview, empty slots light up as targets; at zero they are
                    // cleared, since a zero preview can't be placed.
                    if (currentDetailStackCardQuantity > 0) {
                        HighlightAvailableFormationSlots (true, CardType.None);
                    } else {
                        HighlightAvailableFormationSlots (false, CardType.None);
                    }
                }
            } else {
                // Other cards show level-based stats plus bonuses. Example: GetCardAttackByLevel
                // returning 40 with an attackBonus of 5 shows 45.
                cardDetailAttack.text = (SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel (currentCard) + currentCard.attackBonus).ToString ();
                cardDetailDefense.text = (SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel (currentCard) + currentCard.defenseBonus).ToString ();
                cardDetailDeckCost.text = ScriptLocalization.Get("mBattleCost", false) + " " + currentCard.deckCost.ToString ();
                cardDetailLevel.text = ScriptLocalization.Get("mLevel", false) + " " + currentCard.level.ToString ();
                cardDetailCardImage.color = Color.white;
            }
        }

        /// <summary>
        /// Shows the card full screen panel.
        /// </summary>
        public void ShowCardFullScreenPanel()
        {
            List<Card> charactersInDeck;
            // In DeckCard mode the list holds the deck's characters that share the open card's
            // cardID; otherwise it holds every character placed in the grid. The list is passed
            // with the card to the full-screen viewer.
            if (currentDetailMode == DetailPanelMode.DeckCard)
            {
                charactersInDeck = deckCards.Where(x => x.myCard.cardType == CardType.Character).Where(x => x.myCard.cardID == currentCard.cardID).Select(x => x.myCard).ToList();
            }
            else
            {
                charactersInDeck = formationSlots.Where(x => x.myDeckCard.cardType == CardType.Character).Select(x => x.myDeckCard).ToList();
            }
            FullScreenUpgradeableUIManager.Instance.InitWithCardList(currentCard, FullScreenViewMode.DeckBuilder, charactersInDeck);
        }

        public void CardFullScreenBackButtonPressed()
        {
            // The sprite shown full-screen is released with Resources.UnloadAsset once the panel
            // is hidden.
            cardFullScreenPanel.SetActive(false);

            Resources.UnloadAsset(cardFullScreenImage.sprite);
        }

        #region Formation Slot Grid


        /// <summary>
        /// Updates the formation stats.
        /// </summary>
        private void UpdateFormationStats()
        {
            // Max capacity comes from the player's current level, the same bound that placement
            // and stack changes check against.
            FormationStats stats = GetFormationStatTotals();

            currentFormationDeckCost.text = stats.deckCost.ToString();
            maxFormationDeckCost.text = SingletonPersistent<GameManager>.Instance.GetMaxDeckCapacity(SingletonPersistent<GameManager>.Instance.playerStats.currentLevel).ToString();
            formationAttack.text = stats.attackTotal.ToString();
            formationDefense.text = stats.defenseTotal.ToString();

            // Deck stack counts are recomputed only while stack cards are the current deck type.
            if (currentCardDeckType == CardType.StackCard)
            {
                UpdateStackCardDeckQuantities();
            }
        }

        private FormationStats GetFormationStatTotals()
        {
            // FormationStats is a struct here, so each field is set before the sums start.
            FormationStats stats;
            stats.deckCost = 0;
            stats.attackTotal = 0;
            stats.defenseTotal = 0;
            for (int i = 0; i < formationSlots.Count; i++)
            {
                // Stack slots add GetDeckCostOfStack of their quantity, plus their raw attack and
                // defense fields times that quantity. Example: a quantity of 4 with attack 2 adds
                // 8 attack.
                if (formationSlots[i].myDeckCard.cardType == CardType.StackCard)
                {
                    stats.deckCost += SingletonPersistent<GameManager>.Instance.GetDeckCostOfStack(formationSlots[i].CurrentStackCardQuantity);
                    stats.attackTotal += formationSlots[i].myDeckCard.attack * formationSlots[i].CurrentStackCardQuantity;
                    stats.defenseTotal += formationSlots[i].myDeckCard.defense * formationSlots[i].CurrentStackCardQuantity;
                }
                else if (formationSlots[i].myDeckCard.cardType == CardType.Character || formationSlots[i].myDeckCard.cardType == CardType.Creature)
                {
                    // Character and creature slots add their cost once, plus level-based stats and
                    // bonuses; None and any other type, CreaturePart included, add nothing.
                    stats.deckCost += formationSlots[i].myDeckCard.deckCost;
                    stats.attackTotal += SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(formationSlots[i].myDeckCard) + formationSlots[i].myDeckCard.attackBonus;
                    stats.defenseTotal += SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(formationSlots[i].myDeckCard) + formationSlots[i].myDeckCard.defenseBonus;
                }
            }
            return stats;
        }

        /// <summary>
        /// Deck cards that are already in the formation become unplaceable.
        /// </summary>
        private void UpdateDeckCardsPlaceability()
        {
            // Only ever turns placeability off, so items whose cards have left the grid keep
            // whatever value they had. Occupancy is read from myFormationCard, while the match
            // uses myDeckCard.
            for (int i = 0; i < formationSlots.Count; i++)
            {
                if (formationSlots[i].myFormationCard.cardType != CardType.None)
                {
                    for (int j = 0; j < deckCards.Count; j++)
                    {
                        if (deckCards[j].myCard == formationSlots[i].myDeckCard)
                        {
                            deckCards[j].IsPlaceable = false;
                        }
                    }
                }

            }
        }



        /// <summary>
        /// Updates the soul card deck card stack quantities. Takes in
        /// account the soul cards that are on the formation grid.
        /// </summary>
        private void UpdateStackCardDeckQuantities()
        {
            // Each stack item is set to owned minus placed through FindStackCardQuantity; items of
            // other types are left alone.
            for (int i = 0; i < deckCards.Count; i++)
            {
                if (deckCards[i].myCard.cardType == CardType.StackCard)
                {
                    deckCards[i].CurrentStackCardQuantity = FindStackCardQuantity(deckCards[i].myCard);
                }
            }
        }

        /// <summary>
        /// Deck save yes button pressed. The guide's formation holds the lesson's master cards, not
        /// the player's, so it is never saved over the player's formation: leaving is as with no.
        /// </summary>
        public void DeckSaveYesButtonPressed()
        {
            DeckSaveNoButtonPressed();
        }

        /// <summary>
        /// Deck save no button pressed.
        /// </summary>
        public void DeckSaveNoButtonPressed()
        {
            // Every slot is blanked first; ShowGuidedDeckBuilder(false) then destroys the slots,
            // and the Home state follows.
            for (int i = 0; i < formationSlots.Count; i++)
            {
                Card blankCard = new Card();
                blankCard.cardType = CardType.None;
                formationSlots[i].ChangeCard(blankCard);
            }
            deckSavePanel.SetActive(false);
            ShowGuidedDeckBuilder(false);
            UIManager.Instance.ChangeUIState(UIStateType.Home, true, true);
        }
        #endregion Formation Slot Grid
        #endregion Deck Builder UI

        #region Formation Slot Grid Methods
        /// <summary>
        /// Changes the card in currently selected (card detail) formation slot.
        /// </summary>
        /// <param name="newCard">New card.</param>
        private void ChangeCardInFormationSlot(Card newCard)
        {
            // Needs a selected slot; without one, only an error is logged and nothing changes.
            if (currentFormationSlot != null)
            {
                // Any call with a slot counts as a change and plays the placement sound, whether
                // it places or removes a card.
                SingletonPersistent<AudioManager>.Instance.deckPlaceCard.Play();
                changesMadeToFormation = true;
                if (newCard != null)
                {
                    currentFormationSlot.ChangeCard(newCard);
                    // A placed stack slot takes the preview count, while a non-stack card's deck
                    // item is locked so it can't be placed twice.
                    if (newCard.cardType == CardType.StackCard)
                    {
                        currentFormationSlot.CurrentStackCardQuantity = currentDetailStackCardQuantity;
                    }
                    else
                    {
                        currentDeckCard.IsPlaceable = false;
                    }
                    if (newCard.cardType == CardType.Creature)
                    {
                        // Cells covered by the creature's width and height beyond this slot are
                        // marked as creature parts.
                        ToggleAvailabilityOnCreaturePieces(currentFormationSlot, true);
                    }
                }
                else
                {
                    // The cleanup reads the outgoing card's type and size, so it runs before the
                    // slot is blanked. A removed stack returns currentDetailStackCardQuantity,
                    // which FormationGridSlotSelected copied from the slot, to the deck item.
                    if (currentFormationSlot.myDeckCard.cardType == CardType.Creature)
                    {
                        ToggleAvailabilityOnCreaturePieces(currentFormationSlot, false);
                    }
                    else if (currentFormationSlot.myDeckCard.cardType == CardType.StackCard)
                    {
                        currentDeckCard.CurrentStackCardQuantity += currentDetailStackCardQuantity;
                    }

                    Card blankCard = new Card();
                    blankCard.cardType = CardType.None;
                    currentFormationSlot.ChangeCard(blankCard);

                    // Removal also reads currentDeckCard, so the slot's card needs a matching deck
                    // item; non-stack items become placeable again.
                    if (currentDeckCard.myCard.cardType != CardType.StackCard)
                    {
                        currentDeckCard.IsPlaceable = true;
                    }
                }
                // Writes the same slot object back at its own grid position.
                currentFormation[currentFormationSlot.myGridPosition.row, currentFormationSlot.myGridPosition.column] = currentFormationSlot;
            }
            else
            {
                Debug.LogError("Unable to change formation slot card");
            }
        }
        #endregion Formation Slot Grid Methods

        #region Event Handling

        /// <summary>
        /// Set visibility on the enhance button on the detail view
        /// </summary>
        private void SetEnhanceButtonVisibility()
        {
            // Shown for characters and hidden for every other type.
            if (currentCard.cardType == CardType.Character)
            {
                enhanceCardButton.SetActive(true);
            }
            else
            {
                enhanceCardButton.SetActive(false);
            }
        }

        /// <summary>
        /// Deck card selected by input manager.
        /// </summary>
        /// <param name="cardItem">Card item.</param>
        public void DeckCardSelected(DeckBuilderDeckCardItem cardItem)
        {
            // The sound plays after the panel opens; in the Basic step the method returns before
            // any slot is highlighted.
            ShowCardDetails(true, cardItem);
            SingletonPersistent<AudioManager>.Instance.deckPickUpCard.Play();
            if (currentActiveStep == GuidedDeckBuilderStep.Basic)
            {
                return;
            }
            switch (currentDeckCard.myCard.cardType)
            {
                case CardType.Creature:
                    HighlightAvailableFormationSlots(true, currentDeckCard.myCard.cardType);
                    break;
                case CardType.StackCard:
                    //only highlight if we have available quantity
                    if (currentDeckCard.CurrentStackCardQuantity > 0)
                    {
                        // The item's count already leaves out the preview units ShowCardDetails
                        // took, so this highlights only while units remain beyond the preview.
                        HighlightAvailableFormationSlots(true, CardType.None);
                    }
                    break;
                case CardType.Character:
                    HighlightAvailableFormationSlots(true, CardType.None);
                    break;
            }
        }

        /// <summary>
        /// Shows the card details and sets the mode to DeckCard
        /// </summary>
        /// <param name="show">If set to <c>true</c> show.</param>
        /// <param name="cardItem">Card item.</param>
        public void ShowCardDetails(bool show, DeckBuilderDeckCardItem cardItem)
        {
            // Passing false only closes the panel; cardItem is not read.
            if (!show)
            {
                ShowCardDetailPanel(false);
                return;
            }

            currentDeckCard = cardItem;
            currentDetailMode = DetailPanelMode.DeckCard;
            currentCard = currentDeckCard.myCard;
            // For a stack card the preview restarts at 0 and takes one unit if the item has any,
            // so it opens at 1, or at 0 when every unit is in the grid; ShowCardDetailPanel then
            // tops it up, and FormationGridSlotSelected refuses a zero preview.
            if (currentDeckCard.myCard.cardType == CardType.StackCard)
            {
                currentDetailStackCardQuantity = 0;
                if (currentDeckCard.CurrentStackCardQuantity > 0)
                {
                    ChangeStackCardQuantity(1);    //Show the stack card preview
                }
            }
            ShowCardDetailPanel(show);
        }


        /// <summary>
        /// Highlights the available formation slots.
        /// For creatures, only slots with enough free space for the
        /// creature's size are highlighted; otherwise all empty slots are.
        /// </summary>
        /// <param name="hightlight">If set to <c>true</c> hightlight.</param>
        /// <param name="cardType">Card type.</param>
        private void HighlightAvailableFormationSlots(bool hightlight, CardType cardType)
        {
            // highlightForCharacters is true only for creature requests and is passed to
            // HighlightSlot unchanged.
            bool highlightForCharacters = false;
            if(cardType == CardType.Creature)
            {
                highlightForCharacters = true;
            }

            // Switching highlights off clears every slot and re-enables all slot buttons.
            if (!hightlight)
            {
                foreach (DeckBuilderFormationSlotItem slotItem in formationSlots)
                {
                    slotItem.HighlightSlot(false, highlightForCharacters, 0, 0);
                }
                EnableAllFormationSlotButtons(true);

            }
            else
            {
                if (cardType == CardType.Creature)
                {
                    // Each empty slot is tried as the creature's top-left cell: the height × width
                    // block must fit inside formationRows and formationColumns, and every cell in
                    // it must be empty. Example: a 2 × 2 creature anchored in the last column
                    // fails because column + 1 is out of range.
                    int width = currentDeckCard.myCard.creatureWidth;
                    int height = currentDeckCard.myCard.creatureHeight;
                    for (int i = 0; i < formationSlots.Count; i++)
                    {
                        if (formationSlots[i].myDeckCard.cardType == CardType.None)
                        {
                            bool allSpacesAvailable = true;
                            for (int row = formationSlots[i].myGridPosition.row; row < formationSlots[i].myGridPosition.row + height; row++)
                            {
                                if (row >= SingletonPersistent<GameManager>.Instance.formationRows)
                                {
                                    allSpacesAvailable = false;
                                    break;
                                }
                                for (int column = formationSlots[i].myGridPosition.column; column < formationSlots[i].myGridPosition.column + width; column++)
                                {
                                    if (column >= SingletonPersistent<GameManager>.Instance.formationColumns)
                                    {
                                        allSpacesAvailable = false;
                                        break;
                                    }
                                    if (currentFormation[row, column].myDeckCard.cardType != CardType.None)
                                    {
                                        allSpacesAvailable = false;
                                        break;
                                    }
                                }
                            }
                            if (allSpacesAvailable)
                            {
                                // Slots that fit are highlighted, with the creature's height and
                                // width passed along.
                                formationSlots[i].HighlightSlot(true, true, height, width);
                            }
                        }
                    }
                    // After the creature scan, every slot's button is turned off, with graphics
                    // left alone on creature slots.
                    EnableAllFormationSlotButtons(false);
                }
                else
                {
                    // For any other type, all buttons are enabled and each empty slot is
                    // highlighted.
                    EnableAllFormationSlotButtons(true);
                    foreach (DeckBuilderFormationSlotItem slotItem in formationSlots)
                    {
                        if (slotItem.myDeckCard.cardType == CardType.None)
                        {
                            slotItem.HighlightSlot(true, highlightForCharacters, 0, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables the all formation slot buttons. Doesn't toggle the graphic of creature slots.
        /// </summary>
        /// <param name="enable">If set to <c>true</c> enable.</param>
        private void EnableAllFormationSlotButtons(bool enable)
        {
            foreach (DeckBuilderFormationSlotItem slotItem in formationSlots)
            {
                slotItem.myCardButton.enabled = enable;
                // The null check on targetGraphic lets slots without one still have their button
                // toggled.
                if (slotItem.myDeckCard.cardType != CardType.Creature && slotItem.myDeckCard.cardType != CardType.CreaturePart && slotItem.myCardButton.targetGraphic != null)
                {
                    slotItem.myCardButton.targetGraphic.enabled = enable;
                }
            }
        }

        /// <summary>
        /// Shows the card detail panel.
        /// </summary>
        /// <param name="show">If set to <c>true</c> show.</param>
        public void ShowCardDetailPanel(bool show)
        {
            // Hearts are cleared on every call, so a previous creature's hearts never linger.
            cardDetailPanel.SetActive(show);
            cardDetailCreatureHearts.ClearCreatureHearts();
            if (show)
            {
                if (currentCard.cardType == CardType.Creature)
                {
                    // The creature art path is built from fileName with a PVP_ prefix and a _1
                    // suffix; the border and info box take the creature colour, while the range
                    // box, range icon and plain card image are hidden.
                    cardDetailCreatureCardImage.sprite = Resources.Load<Sprite>("CardImages/PVP_" + currentCard.fileName + "_1");
                    cardDetailBorder.color = GameManager.creatureCardColor;
                    cardDetailRangeBox.enabled = false;
                    cardDetailRangeIcon.enabled = false;
                    cardDetailCardImage.enabled = false;
                    cardDetailCreatureCardMask.SetActive(true);
                    cardDetailCreatureInfoBox.SetActive(true);
                    cardDetailCreatureInfoBox.GetComponent<Image>().color = GameManager.creatureCardColor;
                    // The shape sprite is picked by size: 2 × 2 uses index 0, width 2 by height 1
                    // uses index 1, and width 1 by height 2 uses index 2; any other size keeps the
                    // previous sprite.
                    if (currentCard.creatureWidth == 2 && currentCard.creatureHeight == 2)
                    {
                        cardDetailCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[0];
                    }
                    else if (currentCard.creatureWidth == 2 && currentCard.creatureHeight == 1)
                    {
                        cardDetailCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[1];
                    }
                    else if (currentCard.creatureWidth == 1 && currentCard.creatureHeight == 2)
                    {
                        cardDetailCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[2];
                    }

                    cardDetailCreatureLevelText.text = currentCard.level.ToString();
                    // Both the level label and the durability label show the level here.
                    cardDetailDurability.text = currentCard.level.ToString();
                    // Sleep time left, in seconds, is deckCost × creatureDurabilityMinutesToRefill
                    // × 60 minus the seconds since currentCard.sleep in UTC. Example: a cost of 3
                    // with 10 minutes gives 1800, so after 600 seconds 1200 remain.
                    var test = DateTime.UtcNow - currentCard.sleep;
                    var sleepTimeLeft = currentCard.deckCost * SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill * 60 - (int)test.TotalSeconds;
                    // The awakening tab and sleeping eyes show only while time remains and
                    // durability is 0.
                    if (sleepTimeLeft > 0 && currentCard.creatureDurability == 0)
                    {
                        StopCoroutine(TickCreatureAwakeningTimer());
                        cardDetailCreatureAwakeningTab.SetActive(true);
                        // Formatted as hours, then minutes and seconds modulo 60 in two digits.
                        // Example: 3725 seconds reads 1:02:05.
                        cardDetailAwakeningText.text = (sleepTimeLeft / 3600).ToString("D1") + ":" + ((sleepTimeLeft / 60) % 60).ToString("D2") + ":" + (sleepTimeLeft % 60).ToString("D2");
                        StartCoroutine(TickCreatureAwakeningTimer());
                        cardDetailCreatureEyesImage.enabled = true;
                        cardDetailCreatureEyesImage.sprite = Resources.Load<Sprite>("CardImages/PVP_Sleeping_Eyes_" + currentCard.fileName);
                    }
                    else
                    {
                        cardDetailCreatureEyesImage.enabled = false;
                        cardDetailCreatureAwakeningTab.SetActive(false);
                    }

                    // Hearts show durability against level; the art panel is then shifted by the
                    // offset stored for this cardID.
                    cardDetailCreatureHearts.DisplayCreatureHearts(currentCard.creatureDurability, currentCard.level);

                    movingPanelForCreatureImages.transform.localPosition = new Vector3(creatureCardFromCenterOffset[currentCard.cardID], 0, 0);
                }
                else
                {
                    // Non-creature cards use the _512 image, the stack colour on the border and
                    // range box, and a range icon indexed by (int)range; the creature-only parts
                    // are hidden.
                    cardDetailCardImage.enabled = true;
                    cardDetailCardImage.sprite = Resources.Load<Sprite>("CardImages/" + currentCard.fileName + "_512");

                    cardDetailBorder.color = GameManager.stackCardColor;
                    cardDetailRangeBox.enabled = true;
                    cardDetailRangeIcon.enabled = true;
                    cardDetailRangeBox.color = GameManager.stackCardColor;
                    cardDetailRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)currentCard.range];
                    cardDetailCreatureEyesImage.enabled = false;
                    cardDetailCreatureCardMask.SetActive(false);
                    cardDetailCreatureInfoBox.SetActive(false);
                    cardDetailCreatureAwakeningTab.SetActive(false);
                }
                // Characters then replace the stack colour with their faction colour on the border
                // and range box.
                if (currentCard.cardType == CardType.Character)
                {
                    cardDetailBorder.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)currentCard.faction];

                    cardDetailRangeBox.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)currentCard.faction];

                    cardDetailEvolutionDotManager.SetColors(currentCard.faction, currentCard.evolution);

                    for (int i = 0; i < cardDetailRarityStars.Length; i++)
                    {
                        // Star i is on when i < rarity. Example: rarity 3 lights stars 0, 1 and 2.
                        if (i < currentCard.rarity)
                        {
                            cardDetailRarityStars[i].enabled = true;
                        }
                        else
                        {
                            cardDetailRarityStars[i].enabled = false;
                        }
                    }

                    //update stat in the formation if exists
                    foreach (DeckBuilderFormationSlotItem slotItem in formationSlots)
                    {
                        if (slotItem.myDeckCard == currentCard)
                        {
                            // Rebinding the same Card redraws the slot's display, and then the
                            // deck item's; only the first match in each list is updated.
                            slotItem.ChangeCard(currentCard);
                            break;
                        }
                    }

                    // update stat in deck if exists
                    foreach (DeckBuilderDeckCardItem deckItem in deckCards)
                    {
                        if (deckItem.myCard == currentCard)
                        {
                            deckItem.ChangeCard(currentCard);
                            break;
                        }
                    }
                }
                else
                {
                    // Other types hide the evolution dots and all stars.
                    cardDetailEvolutionDotManager.HideEvolutionDots();
                    foreach (Image star in cardDetailRarityStars)
                    {
                        star.enabled = false;
                    }
                }

                if (currentCard.ability != -1)
                {
                    // Turning the skill text off and then on again makes Unity run its components'
                    // OnDisable and OnEnable once more.
                    cardDetailSkill.gameObject.SetActive(false);
                    cardDetailSkill.gameObject.SetActive(true);
                    cardDetailSkillHeader.gameObject.SetActive(true);
                }
                else
                {
                    cardDetailSkill.gameObject.SetActive(false);
                    cardDetailSkillHeader.gameObject.SetActive(false);
                }

                if (currentCard.cardType == CardType.StackCard)
                {
                    cardDetailStackCardPanel.SetActive(true);
                    if (currentDetailMode == DetailPanelMode.DeckCard)
                    {
                        // A stack card opened from the deck gets four more preview calls, aiming
                        // for five units; each call still obeys the deck-count and max-quantity
                        // checks.
                        SetScriptedStackCardCount(5);
                    }
                }
                else
                {
                    cardDetailStackCardPanel.SetActive(false);
                }
                cardDetailName.text = currentCard.cardName;

                UpdateCardDetailStats();

                // The remove button is offered only for formation cards.
                if (currentDetailMode == DetailPanelMode.DeckCard)
                {
                    cardDetailRemoveButton.SetActive(false);
                }
                else
                {
                    cardDetailRemoveButton.SetActive(true);
                }
            }
            else
            {
                // In None mode currentCard may be null, so the highlight reset runs only when a
                // card was selected; ClearAllSelections then puts the manager back in None.
                if (currentDetailMode != DetailPanelMode.None)
                {
                    HighlightAvailableFormationSlots(false, currentCard.cardType);
                }
                cardDetailStackCardPanel.SetActive(false);
                ClearAllSelections();
            }
            // Stats refresh on every open and every close.
            UpdateFormationStats();
        }

        public void SetStackCardMaxPlaceable()
        {
            // Assumes the preview already holds one unit, as ShowCardDetails leaves it, so min − 1
            // more are added. Example: 20 owned with a cap of 15 makes 14 calls, reaching 15 if
            // enough units remain.
            int min = Mathf.Min(currentCard.stackCardQuantity, SingletonPersistent<GameManager>.Instance.stackCardMaxQuantity);
            for (int i = 0; i < min - 1; i++)
            {
                ChangeStackCardQuantity(1);
            }
        }

        public void SetScriptedStackCardCount(int count)
        {
            // Adds count − 1 calls on top of the first unit: 5 makes 4 calls, and a count of 1 or
            // less makes none.
            for (int i = 0; i < count - 1; i++)
            {
                ChangeStackCardQuantity(1);
            }
        }

        IEnumerator TickCreatureAwakeningTimer()
        {
            // Each instance waits a second, redraws the countdown with the same formula as
            // ShowCardDetailPanel, yields a frame and starts a fresh instance, so the text ticks
            // about once a second. The chain stops and hides the tab when time runs out,
            // durability is no longer 0 or the card isn't a creature; a null currentCard ends it
            // without hiding.
            yield return new WaitForSeconds(1);
            if (currentCard != null)
            {
                TimeSpan test = DateTime.UtcNow - currentCard.sleep;
                int secondsToAwake = currentCard.deckCost * SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill * 60 - (int)test.TotalSeconds;

                if (secondsToAwake > 0 && currentCard.creatureDurability == 0 && currentCard.cardType == CardType.Creature)
                {
                    cardDetailAwakeningText.text = (secondsToAwake / 3600).ToString("D1") + ":" + ((secondsToAwake / 60) % 60).ToString("D2") + ":" + (secondsToAwake % 60).ToString("D2");
                    yield return null;
                    StartCoroutine(TickCreatureAwakeningTimer());
                }
                else
                {
                    cardDetailCreatureAwakeningTab.SetActive(false);
                    yield return null;
                }
            }
        }

        #region Creature Cards

        /// <summary>
        /// Selects the first placed card in the formation.
        /// Displays its fullscreen view only if character
        /// </summary>
        public void SelectFirstFormationCard()
        {
            // Slots are scanned in list order, row by row. The first slot whose type is none of
            // None, CreaturePart, StackCard or Creature is selected and its full-screen view
            // opened, and then the scan stops.
            bool eventRaised = false;
            for (int i = 0; i < formationSlots.Count; i++)
            {
                if (formationSlots[i].myDeckCard.cardType != CardType.None && 
                    formationSlots[i].myDeckCard.cardType != CardType.CreaturePart &&
                    formationSlots[i].myDeckCard.cardType != CardType.StackCard &&
                    formationSlots[i].myDeckCard.cardType != CardType.Creature )
                {
                    // Selection goes through FormationGridSlotSelected, which takes its placement
                    // path instead if a deck card is open.
                    FormationGridSlotSelected(formationSlots[i]);
                    ShowCardFullScreenPanel();
                    eventRaised = true;
                    break;
                }
            }
        }

        #endregion Creature Cards

        /// <summary>
        /// Formation grid slot selected. Replaces the formation grid slot with the current
        /// card from the deck via the card detail panel or shows the cards detail if the 
        /// current detail mode is for a formation card.
        /// </summary>
        /// <param name="slotItem">Slot item.</param>
        public void FormationGridSlotSelected(DeckBuilderFormationSlotItem slotItem)
        {
            // Placement checks run in order, and each failure shows a localized message and
            // returns. The card must be placeable, the slot must not hold a stack, a stack preview
            // must be above zero, a creature-occupied slot accepts only a creature of the same
            // size, and a creature needs durability above zero.
            if (currentDetailMode == DetailPanelMode.DeckCard)
            {
                if (!currentDeckCard.IsPlaceable)
                {
                    MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCannotPlace");
                    return;
                }
                else if (slotItem.myDeckCard.cardType == CardType.StackCard)
                {
                    MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCannotReplaceSoul");
                    return;
                }
                else if (currentDeckCard.myCard.cardType == CardType.StackCard && currentDetailStackCardQuantity <= 0)
                {
                    MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderZeroSoulPlace");
                    return;
                }
                else if (slotItem.myDeckCard.cardType != CardType.None)
                {
                    if (slotItem.myDeckCard.cardType == CardType.Creature || slotItem.myDeckCard.cardType == CardType.CreaturePart)
                    {
                        if (currentDeckCard.myCard.cardType != CardType.Creature)
                        {
                            MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderRemoveCreatureFirst");
                            currentFormationSlot = null;
                            return;
                        }
                    }
                }
                if (slotItem.myDeckCard.cardType == CardType.Creature)
                {
                    if (slotItem.myDeckCard.creatureWidth != currentDeckCard.myCard.creatureWidth ||
                        slotItem.myDeckCard.creatureHeight != currentDeckCard.myCard.creatureHeight)
                    {
                        MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCreatureSizeNotMatch");
                        currentFormationSlot = null;
                        return;
                    }
                }
                if (currentDeckCard.myCard.cardType == CardType.Creature && currentDeckCard.myCard.creatureDurability <= 0)
                {
                    MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCreatureNoDurability");
                    currentFormationSlot = null;
                    return;
                }

                // The capacity test adds the new card's cost to the current total without
                // subtracting the card being replaced. Example: a total of 40, a new cost of 8 and
                // a cap of 45 give 48, so the placement is refused.
                int tempDeckCost = GetFormationStatTotals().deckCost;
                if (currentDeckCard.myCard.cardType == CardType.StackCard)
                {
                    tempDeckCost += SingletonPersistent<GameManager>.Instance.GetDeckCostOfStack(currentDetailStackCardQuantity);
                }
                else
                {
                    tempDeckCost += currentDeckCard.myCard.deckCost;
                }
                if (tempDeckCost > SingletonPersistent<GameManager>.Instance.GetMaxDeckCapacity(SingletonPersistent<GameManager>.Instance.playerStats.currentLevel))
                {
                    MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mSurpassDeckCap");
                    return;
                }

                // Before the replacement, the outgoing card's deck item is made placeable again;
                // only the first match by reference is changed.
                currentFormationSlot = slotItem;
                if (currentFormationSlot.myFormationCard.cardType != CardType.None)
                {
                    for (int i = 0; i < deckCards.Count; i++)
                    {
                        if (deckCards[i].myCard == currentFormationSlot.myDeckCard)
                        {
                            deckCards[i].IsPlaceable = true;
                            break;
                        }
                    }
                }

                ChangeCardInFormationSlot(currentDeckCard.myCard);
                // The stack path switches to FormationCard with the slot's count just before
                // closing; either way, the close runs the highlight reset and ClearAllSelections
                // then sets the mode back to None.
                if (currentDeckCard.myCard.cardType == CardType.StackCard)
                {
                    currentDetailMode = DetailPanelMode.FormationCard;
                    currentCard = currentFormationSlot.myDeckCard;
                    currentDetailStackCardQuantity = currentFormationSlot.CurrentStackCardQuantity;
                    ShowCardDetailPanel(false);
                }
                else
                {
                    ShowCardDetailPanel(false);
                }
            }
            else if (currentDetailMode == DetailPanelMode.None || currentDetailMode == DetailPanelMode.FormationCard)
            {
                if (slotItem.myDeckCard.cardType == CardType.None)     //Do not show detail panel for unoccupied spaces
                {
                    ShowCardDetailPanel(false);
                    return;
                }
                // Opening a placed card records the slot, copies its stack count into the preview,
                // moves the remove button to the slot and finds the deck item holding the same
                // Card; if none matches, currentDeckCard keeps its previous value.
                currentDetailMode = DetailPanelMode.FormationCard;

                currentFormationSlot = slotItem;
                currentCard = currentFormationSlot.myDeckCard;
                currentDetailStackCardQuantity = currentFormationSlot.CurrentStackCardQuantity;
                cardDetailRemoveButton.transform.position = slotItem.GetRemoveButtonPos();
                for (int i = 0; i < deckCards.Count; i++)
                {
                    if (deckCards[i].myCard == currentFormationSlot.myDeckCard)
                    {
                        currentDeckCard = deckCards[i];
                        break;
                    }
                }
                ShowCardDetailPanel(true);
            }

        }

        /// <summary>
        /// Clears the selections of any card that was being displayed in the
        /// card detail panel.
        /// </summary>
        private void ClearAllSelections()
        {
            // Every close ends here, so callers can rely on mode None and null references
            // afterwards.
            currentDetailMode = DetailPanelMode.None;
            currentCard = null;
            currentFormationSlot = null;
            currentDeckCard = null;
        }


        /// <summary>
        /// Toggles the availability on creature pieces.
        /// </summary>
        /// <param name="slotItem">Slot item.</param>
        /// <param name="isCreaturePart">If set to <c>true</c> is creature part.</param>
        private void ToggleAvailabilityOnCreaturePieces(DeckBuilderFormationSlotItem slotItem, bool isCreaturePart)
        {
            // Walks the creature's height × width block from the slot, skipping the slot itself.
            // Example: a 2 × 2 creature at row 1, column 3 marks (1,4), (2,3) and (2,4). A cell
            // past the grid edge logs an error and ends that row or column walk.
            for (int row = slotItem.myGridPosition.row; row < (slotItem.myGridPosition.row + slotItem.myDeckCard.creatureHeight); row++)
            {
                if (row >= SingletonPersistent<GameManager>.Instance.formationRows)
                {
                    Debug.LogError("Not enough space to place creature");
                    break;
                }
                for (int column = slotItem.myGridPosition.column; column < (slotItem.myGridPosition.column + slotItem.myDeckCard.creatureWidth); column++)
                {
                    if (column >= SingletonPersistent<GameManager>.Instance.formationColumns)
                    {
                        Debug.LogError("Not enough space to place creature");
                        break;
                    }
                    if (!(row == slotItem.myGridPosition.row && column == slotItem.myGridPosition.column))
                    {
                        currentFormation[row, column].SetCreaturePartStatus(isCreaturePart);
                    }
                }
            }

        }
        #endregion Event Handling

        #region Categories
        /// <summary>
        /// Characters the tab pressed.
        /// </summary>
        public void CharactersTabPressed()
        {
            SetActiveDeck(CardType.Character);
        }

        /// <summary>
        /// Stacks the tab pressed.
        /// </summary>
        public void StacksTabPressed()
        {
            SetActiveDeck(CardType.StackCard);
        }

        /// <summary>
        /// Creatures the tab pressed.
        /// </summary>
        public void CreaturesTabPressed()
        {
            SetActiveDeck(CardType.Creature);
        }

        /// <summary>
        /// Sets the current active deck being displayed in the deck grid.
        /// </summary>
        /// <param name="cardType">Card type.</param>
        private void SetActiveDeck(CardType cardType)
        {
            // The creature view uses large cells, one per constraint line with wide spacing; the
            // character and stack views use half-size cells, two per line. Other types leave the
            // layout and icons untouched.
            if (cardType == CardType.Creature)
            {
                deckCardGridScript.cellSize = new Vector2(280, 372);
                deckCardGridScript.spacing = new Vector2(80, 20); ;
                deckCardGridScript.constraintCount = 1;
                creatureIconImage.sprite = creatureIconOn;
                characterIconImage.sprite = characterIconOff;
                stackIconImage.sprite = stackIconOff;
                creatureText.color = StyleSheet.Instance.EnabledSubGreenColor();
                characterText.color = StyleSheet.Instance.DisabledDarkGreyColor();
                stackText.color = StyleSheet.Instance.DisabledDarkGreyColor();
            }
            else if (cardType == CardType.Character || cardType == CardType.StackCard)
            {
                deckCardGridScript.cellSize = new Vector2(140, 186);
                deckCardGridScript.spacing = new Vector2(20, 20); ;
                deckCardGridScript.constraintCount = 2;
                switch (cardType)
                {
                    case CardType.Character:
                        creatureIconImage.sprite = creatureIconOff;
                        characterIconImage.sprite = characterIconOn;
                        stackIconImage.sprite = stackIconOff;
                        creatureText.color = StyleSheet.Instance.DisabledDarkGreyColor();
                        characterText.color = StyleSheet.Instance.EnabledSubGreenColor();
                        stackText.color = StyleSheet.Instance.DisabledDarkGreyColor();
                        break;
                    case CardType.StackCard:
                        creatureIconImage.sprite = creatureIconOff;
                        characterIconImage.sprite = characterIconOff;
                        stackIconImage.sprite = stackIconOn;
                        creatureText.color = StyleSheet.Instance.DisabledDarkGreyColor();
                        characterText.color = StyleSheet.Instance.DisabledDarkGreyColor();
                        stackText.color = StyleSheet.Instance.EnabledSubGreenColor();
                        break;
                }
            }
            // Only items of the chosen type stay active, so a type no item has hides the whole
            // deck.
            foreach (DeckBuilderDeckCardItem deckCard in deckCards)
            {
                if (deckCard.myCard.cardType == cardType)
                {
                    deckCard.gameObject.SetActive(true);
                }
                else
                {
                    deckCard.gameObject.SetActive(false);
                }
            }

            // The scroll reset waits for the frame to end, so it applies after the new visibility
            // and layout.
            StartCoroutine(SnapScrollRectToFront());
        }

        /// <summary>
        /// Snaps the scroll rect to front.
        /// </summary>
        /// <returns>The scroll rect to front.</returns>
        IEnumerator SnapScrollRectToFront()
        {
            // End of frame comes after the canvas layout has been rebuilt, so position 0, the left
            // end, is applied to the resized content.
            yield return new WaitForEndOfFrame();
            deckScrollRect.horizontalNormalizedPosition = 0;
            yield return null;
        }
        #endregion Categories

        #region Remove Card
        /// <summary>
        /// Remove card yes button pressed.
        /// </summary>
        public void RemoveCardYesButtonPressed()
        {
            // The slot is cleared before the panel hides; the slot and deck item come from the
            // current selection.
            ChangeCardInFormationSlot(null);
            removeCardPanel.SetActive(false);
        }

        /// <summary>
        /// Remove card no button pressed.
        /// </summary>
        public void RemoveCardNoButtonPressed()
        {
            // Declining drops the slot selection and leaves the grid as it is.
            currentFormationSlot = null;
            removeCardPanel.SetActive(false);
        }
        #endregion Remove Card

        #region Creature Cards
        /// <summary>
        /// Creatures the wake.
        /// </summary>
        /// <param name="creatureItem">Creature item.</param>
        /// <param name="_notEnoughCurrencyAnchor">Not enough currency anchor.</param>
        public void CreatureWake(DeckBuilderDeckCardItem creatureItem, Transform _notEnoughCurrencyAnchor)
        {
            Card creatureCard = creatureItem.myCard;
            // The cost is the minutes still left to refill (minutesToRefill × deckCost minus the
            // whole minutes since sleep) times creatureWakeCostPerMinute. Example: 10 × 3 = 30
            // minutes with 12 elapsed leaves 18, which at 2 gems each costs 36. Once those minutes
            // have passed, the cost is zero or negative and the gem check passes.
            var test = DateTime.UtcNow - creatureCard.sleep;
            int gemCost = SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill * creatureCard.deckCost - (int)test.TotalMinutes;
            gemCost *= SingletonPersistent<GameManager>.Instance.creatureWakeCostPerMinute;
            if (SingletonPersistent<GameManager>.Instance.playerStats.currentGems >= gemCost)
            {
                // The item is stored before the request so CreatureWakeResult can rebind it to the
                // refreshed creature card.
                currentCreatureItemToWake = creatureItem;
                SingletonPersistent<GameManager>.Instance.RequestCreatureWake(creatureCard);
            }
            else
            {
                NotEnoughCurrencyPopupManager.Instance.ShowNotEnoughCurrencyPopup(true, gemCost, InGameCurrency.Hard, _notEnoughCurrencyAnchor);
            }
        }

        public void CreatureWakeResult(bool success)
        {
            if (success)
            {
                // On success, the current creature deck is searched for the same cardID, skipping
                // null entries, and the item is rebound to that card; with no match nothing
                // changes.
                for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; i++)
                {
                    if (SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i] != null && SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].cardID == currentCreatureItemToWake.myCard.cardID)
                    {
                        currentCreatureItemToWake.ChangeCard(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i]);
                        break;
                    }
                }
            }
            else
            {
                MessageScreenUIManager.Instance.ShowMessagePanel(true, "Unable to wake creature");
            }
        }

        #endregion Creature Cards

        #region Guided Features

        /// <summary>
        /// Toggles the help panel with options
        /// </summary>
        public void HelpButtonPressed()
        {
            // Toggles the options panel and also forwards the press to the help box manager.
            HelpOptionsButtonPressed();
            HelpBoxUIManager.Instance.DeckBuilderHelpBoxButtonPressed();
        }

        public void HelpOptionsButtonPressed()
        {
            // Camera.main.aspect is width ÷ height, so portrait screens fall below 1. Example:
            // 1080 × 1920 gives 0.5625, the phone layout; 2:3 gives about 0.667, the first tablet
            // layout; 3:4 gives 0.75, the second.
            if (Camera.main.aspect <= 0.565f)   //phone
            {
                helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthPhone;
                helpOptionPanelRectTransform.localPosition = helpOptionsPositionPhone;
            }
            else if (Camera.main.aspect <= 0.67f)   //tablet 2:3
            {
                helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
                helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet23;
            }
            else    //tablet 3:4 
            {
                helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
                helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet34;
            }
            // Size and position are set on every press; only the visibility toggles.
            helpOptionsPanel.SetActive(!helpOptionsPanel.activeSelf);
        }

        public void HelpFAQButtonPressed()
        {
            HelpFAQUIManager.Instance.DeckBuilderFAQButtonPressed();
        }

        /// <summary>
        /// Toggles the formation help panel.
        /// </summary>
        public void ShowFormationHelpPanel()
        {
            formationHelpPanel.SetActive(!formationHelpPanel.activeSelf);
        }
        #endregion Guided Features

        #region Extras
        /// <summary>
        /// Formats the ability description.
        /// </summary>
        public void UpdateAbilityDescription()
        {
            // Needs a selected card; a negative ability id means no ability and leaves the text
            // alone.
            if(currentCard == null)
            {
                Debug.LogWarning("Warning. Current card is null!");
                return;
            }

            if (currentCard.ability < 0)
            {
                return;
            }

            // Buff and hex abilities get their localized templates; other types keep the fallback
            // text.
            string abilityDescriptionDefault = "Ability no description";
            Ability cardAbility = SingletonPersistent<GameManager>.Instance.availableAbilities[currentCard.ability];
            
            if (cardAbility.abilityType == AbilityType.StartBuff)
            {
                abilityDescriptionDefault = ScriptLocalization.Get("mAbilityInitialBuff", false);
            }
            else if (cardAbility.abilityType == AbilityType.StartHex)
            {
                abilityDescriptionDefault = ScriptLocalization.Get("mAbilityInitialHex", false);
            }
            // The percentage is the effect multiplier's distance from 1. Example: 1.25 gives 25
            // and 0.8 gives 20.
            float abilityPercent = Mathf.Round(Mathf.Abs(cardAbility.abilityEffectPercentage - 1) * 100);
            string targetFaction = cardAbility.targetFaction.ToString();

            abilityDescriptionDefault = abilityDescriptionDefault.Replace("{TARGET_TYPE}", targetFaction);
            abilityDescriptionDefault = abilityDescriptionDefault.Replace("{PERCENT}", abilityPercent.ToString());

            I2.Loc.Localize.MainTranslation = abilityDescriptionDefault;
        }
        #endregion Extras

        #region Used with playmaker

        public void SoulCardPlusButtonPressed()
        {
            // 15 is a hard stop: at 15 the method returns at once, and the PlayMaker event fires
            // on the press that reaches 15.
            if(currentDetailStackCardQuantity  == 15)
            {
                return;
            }
            ChangeStackCardQuantity(1);
            // Highlights are cleared after each added unit.
            HideAvailableFormationSlots();
            if(currentDetailStackCardQuantity == 15)
            {
                PlayMakerFSM.BroadcastEvent("StackCardsAtTen");
            }
        }

        public void HideAvailableFormationSlots()
        {
            // Both this and EnableFormationPlacement pass None, so only empty slots are involved
            // and creature sizing never applies.
            HighlightAvailableFormationSlots(false, CardType.None);
        }

        public void EnableFormationPlacement()
        {
            HighlightAvailableFormationSlots(true, CardType.None);
        }

        public void SkipToCardDetail()
        {
            // Opens the first deck item, so deckCards must not be empty.
            ShowCardDetails(true, deckCards[0]);
        }

        /// <summary>
        /// Shows the creature card corresponding to the given level
        /// </summary>
        /// <param name="level"></param>
        public void ShowCreatureByLevel(int level)
        {
            // Only items at the requested level stay visible; in the Creatures lesson each level
            // from 1 to 5 appears once.
            for (int i = 0; i < deckCards.Count; i++)
            {
                if(deckCards[i].myCard.level == level)
                {
                    deckCards[i].gameObject.SetActive(true);
                }else 
                {
                    deckCards[i].gameObject.SetActive(false);
                }
            }
        }

        #endregion  Playmaker methods
        
        /// <summary>
        /// Finished the guide
        /// </summary>
        public void FinishedGuide()
        {
            // Each lesson step maps to one reward flag, index 0 to 4, and the reward is requested
            // only while that flag is 0; None requests nothing.
            switch (currentActiveStep)
            {
                case GuidedDeckBuilderStep.Basic:
                    if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[0] == 0)
                    {
                        SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.DeckBuilderGuidedHelp1);
                    }
                    break;
                case GuidedDeckBuilderStep.Range:
                    if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[1] == 0)
                    {
                        SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.DeckBuilderGuidedHelp2);
                    }
                    break;
                case GuidedDeckBuilderStep.Souls:
                    if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[2] == 0)
                    {
                        SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.DeckBuilderGuidedHelp3);
                    }
                    break;
                case GuidedDeckBuilderStep.Creatures:
                    if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[3] == 0)
                    {
                        SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.DeckBuilderGuidedHelp4);
                    }
                    break;
                case GuidedDeckBuilderStep.Abilities:
                    if (SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[4] == 0)
                    {
                        SingletonPersistent<GameManager>.Instance.RequestAchievementReward(AchievementsInGame.DeckBuilderGuidedHelp5);
                    }
                    break;
            }
            // The guide is closed whatever the step.
            CloseGuide();
        }

        /// <summary>
        /// Closes the guide
        /// </summary>
        public void CloseGuide()
        {
            // Closing only tears down the builder; the UI state is not changed here.
            ShowGuidedDeckBuilder(false);
        }

        /// <summary>
        /// Gets the current deck builder step
        /// </summary>
        /// <returns></returns>
        public GuidedDeckBuilderStep GetCurrentDeckBuilderStep()
        {
            return currentActiveStep;
        }
    }
