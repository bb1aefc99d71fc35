/*
 * Runs the deck-builder screen. It builds a formation grid of slot items from the player's saved
 * formation and a scrollable strip of owned cards. The player picks a deck card, sees the
 * formation slots that can take it, and places or removes it, while deck cost, attack and defense
 * totals are checked against a level-based cap. Loading happens in coroutines that each add to a
 * shared counter, and the loading screen closes once four populate steps have reported. One set of
 * selection fields (current card, deck item, slot, detail mode and held stack quantity) is shared
 * by the detail panel and the grid handlers, and closing the panel resets it. Saving copies slot
 * contents into the GameManager, declining blanks every slot, and a guided-tutorial region sets
 * tip buttons from reward flags.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using PlayerIOClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;


/// <summary>
/// Scene-scoped singleton. Its public methods are wired to buttons and called by slot and deck item
/// components, so the order in which the player taps drives the selection state below.
/// </summary>
public class DeckBuilderUIManager : Singleton<DeckBuilderUIManager> {
	public GameObject deckBuilderPanel;
	public GameObject sortPanel;
	public GameObject formationSlotItemPrefab;
	public Transform formationGridObject;
	public Text currentFormationDeckCost;
	public Text maxFormationDeckCost;
	public Text formationAttack;
	public Text formationDefense;
	/// <summary>
	/// Every slot in row-major order as created by PopulateFormationGrid. Index i lines up with
	/// entry i of the saved PlayerFormationCard array, which is what lets DeckSaveYesButtonPressed
	/// write slots back by index.
	/// </summary>
	[HideInInspector] public List<DeckBuilderFormationSlotItem> formationSlots;
	/// <summary>
	/// The slot being edited or inspected. It is null when no slot is chosen, and
	/// ClearAllSelections resets it whenever the detail panel closes.
	/// </summary>
	private DeckBuilderFormationSlotItem currentFormationSlot;
	/// <summary>
	/// The same slot objects as formationSlots, addressed as [row, column], so creature footprints
	/// can reach the cells to the right and below an anchor slot.
	/// </summary>
	private DeckBuilderFormationSlotItem[,] currentFormation;

	public GameObject deckCardItemPrefab;
	public GameObject deckCardLayoutGroup;
	public ScrollRect deckScrollRect;
	private GridLayoutGroup deckCardGridScript;
	private DeckBuilderDeckCardItem currentDeckCard;
	/// <summary>
	/// Spawned deck card GameObjects, kept so ClearDeck can destroy them. The list runs parallel to
	/// deckCards.
	/// </summary>
	private List<GameObject> deckCardItems;
	[HideInInspector] public List<DeckBuilderDeckCardItem> deckCards;


	[Header("Card Detail View")]
	public GameObject cardDetailPanel;
	public Image cardDetailCardImage;

	public GameObject cardDetailCreatureCardMask;
	public GameObject movingPanelForCreatureImages; // This moves back and forth behind the card mask
	public Image cardDetailCreatureCardImage;
	public Image cardDetailCreatureEyesImage;
	/// <summary>
	/// Indexed by the creature's cardID. Each entry is the x offset applied to
	/// movingPanelForCreatureImages so the creature art sits centred behind the mask.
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
	public Text cardDetailLevel;
	public Image[] cardDetailRarityStars;
	public EvolutionDotManager cardDetailEvolutionDotManager;

//	Creature Info Boxes and Loading
	public GameObject cardDetailCreatureInfoBox;
	public Image cardDetailCreatureShapeImage;
	public Text cardDetailCreatureLevelText;
	public GameObject enhanceCardButton;
	public CreatureHeartsManager cardDetailCreatureHearts;

	public GameObject cardDetailCreatureAwakeningTab;
	public Text cardDetailAwakeningText;
	public Text cardDetailDurability;

//	Full Screen Stuff
	[Header("Card Full Screen View")]
	public GameObject cardFullScreenPanel;
	public Image cardFullScreenImage;
	public Text cardFullScreenName;
	public Text cardFullScreenDescription;

	public GameObject deckSavePanel;
	public GameObject removeCardPanel;
	public Image[] rangeGridSlotItems;

	public enum DetailPanelMode {None, DeckCard, FormationCard}

	private Card currentCard;
	/// <summary>
	/// How many copies of the selected stack card the detail panel is holding. In DeckCard mode
	/// these copies have already been subtracted from the deck item's shown quantity and are
	/// returned if the panel is backed out of.
	/// </summary>
	private int currentDetailStackCardQuantity;
	/// <summary>
	/// Deck tab chosen when the builder opens. UpdateFormationStats refreshes stack quantities only
	/// while this is StackCard.
	/// </summary>
	private CardType currentCardDeckType;
	/// <summary>
	/// Set by any placement, removal or stack quantity change. Back shows the save prompt only
	/// while it is true.
	/// </summary>
	private bool changesMadeToFormation;
	private DetailPanelMode currentDetailMode;
	private DeckBuilderDeckCardItem currentCreatureItemToWake;
	/// <summary>
	/// Counts finished populate steps. It is compared with gridsToPopulate in
	/// CheckIfDeckBuilderLoadingComplete.
	/// </summary>
	private int gridsPopulated;
	private int gridsToPopulate = 4;
	private SortType deckSortType = SortType.Level;

	[Header("Category Stuff")]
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

	[Header("Other")]
	public GameObject formationHelpPanel;
	public GameObject helpOptionsPanel;
	public RectTransform helpOptionPanelRectTransform;

	[Header("Help Boxes")]
	public HelpBoxItemComponents[] helpBoxItems;

	/// <summary>
	/// Help options panel size and position per screen shape. HelpOptionsButtonPressed picks one
	/// pair based on the camera aspect.
	/// </summary>
	private Vector2 helpOptionsWidthPhone = new Vector2(750.0f,275.0f);
	private Vector2 helpOptionsWidthTablet = new Vector2(440.0f,275.0f);
	private Vector2 pivotBottomRight = new Vector2(1f, 0f);
	private Vector2 pivotMiddleCenter = new Vector2(0.5f, 0.5f);
	private Vector2 helpOptionsPositionPhone = new Vector2(0.0f, -511.0f);
	private Vector2 helpOptionsPositionTablet23 = new Vector2(170.0f, -465.0f);
	private Vector2 helpOptionsPositionTablet34 = new Vector2(225.0f, -465.0f);

	/// <summary>
	/// Lists are created here, before any populate coroutine can add to them. Panels start hidden,
	/// the info button starts in normal text color and the four tip buttons start greyed.
	/// </summary>
	void Awake () {
		deckCardItems = new List<GameObject>();
		formationSlots = new List<DeckBuilderFormationSlotItem>();
		deckCards = new List<DeckBuilderDeckCardItem>();
		cardDetailStackCardPanel.SetActive(false);
		cardDetailPanel.SetActive(false);
		currentDetailMode = DetailPanelMode.None;
		helpOptionsPanel.SetActive(false);
		deckCardGridScript = deckCardLayoutGroup.GetComponent<GridLayoutGroup>();

		infoButtonImage.color = StyleSheet.Instance.mainTextColor();
		tipButton1Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
		tipButton2Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
		tipButton3Image.color = StyleSheet.Instance.DisabledDarkGreyColor();
		tipButton4Image.color = StyleSheet.Instance.DisabledDarkGreyColor();

		currentKilleTipSignal.SetActive(false);
	}

	/// <summary>
	/// Writes the deck scroll position to the log whenever Space is pressed.
	/// </summary>
	void FixedUpdate () {
		if (Input.GetKeyDown(KeyCode.Space)) {
			UnityEngine.Debug.Log(deckScrollRect.horizontalNormalizedPosition);
		}
	}

	/// <summary>
	/// Paired with OnDisable, so ConnectionStatusChanged only reacts while this object is enabled.
	/// </summary>
	void OnEnable(){
		GameManager.onIsConnected += ConnectionStatusChanged;
	}

	void OnDisable(){
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}

	/// <summary>
	/// Escape closes the card detail panel if it is open, but not while the upgrade results panel
	/// is showing. With no detail panel open, Escape leaves the builder through the same path as
	/// the Back button, save prompt included.
	/// </summary>
	void LateUpdate () {
		if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene) {
			if (Input.GetKeyDown(KeyCode.Escape) && deckBuilderPanel.activeSelf) {
				if(cardDetailPanel.activeSelf && !Singleton<FullScreenUpgradeableUIManager>.Instance.resultsPanel.activeSelf)
					CardDetailBackButtonPressed();
				else if(!cardDetailPanel.activeSelf)
					DeckBuilderBackButtonPressed();
			}
		}
	}

	/// <summary>
	/// Losing the connection sends the UI straight to Home. No save prompt is shown and nothing is
	/// saved.
	/// </summary>
	private void ConnectionStatusChanged(bool isConnected){
		if(isConnected == false){
			Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true);
		}
	}

	/// <summary>
	/// Showing the builder resets the loading counter and starts both populate coroutines under the
	/// loading screen. Hiding it closes the detail panel first, because that step walks
	/// formationSlots to clear highlights, and only then destroys the slots and deck items.
	/// </summary>
	public void ShowDeckBuilder(bool show){
		deckBuilderPanel.SetActive(show);
		currentDetailStackCardQuantity = 0;
		if(show){
			Singleton<LoadingScreenUIManager>.Instance.Loading(true);
			gridsPopulated = 0;
			// One formation grid plus three PopulateDeck calls (characters, stack cards,
			// creatures) make four steps.
			gridsToPopulate = 4; // Manual Update
			StartCoroutine(PopulateFormationGrid(SingletonPersistent<GameManager>.Instance.playerFormationCards));
			currentCardDeckType = CardType.Character;
			StartCoroutine(PopulateEntireDeck());
			changesMadeToFormation = false;
		} else {
			ShowCardDetailPanel(false);
			ClearFormation();
			ClearDeck();
		}
	}

	/// <summary>
	/// Waits one frame, then creates rows × columns slots and reads cardFormation row-major through
	/// a single running index. With 3 rows and 4 columns, slot (1,2) reads entry 1*4+2 = 6. The
	/// array therefore needs at least rows × columns entries, and each cardIndex must be valid in
	/// the matching GameManager deck.
	/// </summary>
	IEnumerator PopulateFormationGrid(PlayerFormationCard[] cardFormation){
		yield return new WaitForEndOfFrame();
		// The grid is rebuilt on every open, so lookups into it only point at live slots.
		currentFormation = new DeckBuilderFormationSlotItem[SingletonPersistent<GameManager>.Instance.formationRows, SingletonPersistent<GameManager>.Instance.formationColumns];
		int iterator = 0;
		List<DeckBuilderFormationSlotItem> creatureList = new List<DeckBuilderFormationSlotItem>();
		for(int i=0; i < SingletonPersistent<GameManager>.Instance.formationRows; i++){
			for(int j=0; j < SingletonPersistent<GameManager>.Instance.formationColumns; j++){
				GameObject newCard = Instantiate(formationSlotItemPrefab) as GameObject;
				newCard.transform.SetParent(formationGridObject, false);
				DeckBuilderFormationSlotItem newCardSlotItem = newCard.GetComponent<DeckBuilderFormationSlotItem>();
				GridPosition position = new GridPosition(i,j);
				newCardSlotItem.ChangeGridPosition(position);
				// The saved type selects which GameManager deck cardIndex points into. Stack
				// entries also restore how many copies sit in the slot.
				if(cardFormation[iterator].cardType == CardType.Character){
					newCardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.currentCharacterDeck[cardFormation[iterator].cardIndex]);
				} else if(cardFormation[iterator].cardType == CardType.Creature){
					newCardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[cardFormation[iterator].cardIndex]);
					creatureList.Add(newCardSlotItem);
				} else if(cardFormation[iterator].cardType == CardType.StackCard){
					newCardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.currentStackCardDeck[cardFormation[iterator].cardIndex]);
					newCardSlotItem.CurrentStackCardQuantity = cardFormation[iterator].cardQuantity;
				} else if(cardFormation[iterator].cardType == CardType.None){
					// Empty cells hold a blank card of type None rather than null. Code throughout
					// this class reads myDeckCard.cardType without a null check.
					Card blankCard = new Card();
					blankCard.cardType = CardType.None;
					newCardSlotItem.ChangeCard(blankCard);
				}
				currentFormation[i,j] = newCardSlotItem;
				formationSlots.Add(newCardSlotItem);
				iterator++;
			}
		}
		// Creature parts are marked only after the whole grid exists, because a creature's
		// footprint reaches cells to the right and below that the loop has not created yet.
		if(creatureList.Count > 0){
			foreach(DeckBuilderFormationSlotItem slot in creatureList){
				ToggleAvailabilityOnCreaturePieces(slot, true);
			}
		}
		gridsPopulated ++;
		CheckIfDeckBuilderLoadingComplete();
	}

	/// <summary>
	/// Outlines are reset before each slot is destroyed. The list is then emptied so later loops
	/// never touch destroyed slots.
	/// </summary>
	private void ClearFormation(){
		foreach(DeckBuilderFormationSlotItem slot in formationSlots){
			slot.ResetCreatureCardAndOutline();
			Destroy(slot.gameObject);
		}
		formationSlots.Clear();
	}

	/// <summary>
	/// Waits a frame, then spawns items for all three decks. Characters are sorted descending by
	/// deckSortType except in the tutorial scene, and stack cards and creatures keep their array
	/// order. SetActiveDeck then shows only the chosen tab.
	/// </summary>
	IEnumerator PopulateEntireDeck(){
		yield return new WaitForEndOfFrame();
		if(SingletonPersistent<GameManager>.Instance.IsTutorialScene){
			PopulateDeck(SingletonPersistent<GameManager>.Instance.currentCharacterDeck, true, deckCardItemPrefab);
		} else {
			PopulateDeck(SingletonPersistent<GameManager>.Instance.SortCardArray(SingletonPersistent<GameManager>.Instance.currentCharacterDeck, deckSortType, SortOrder.Descending), true, deckCardItemPrefab);
		}
		PopulateDeck(SingletonPersistent<GameManager>.Instance.currentStackCardDeck, false, deckCardItemPrefab);
		PopulateDeck(SingletonPersistent<GameManager>.Instance.currentCreatureDeck, false, deckCardItemPrefab);
		SetActiveDeck(currentCardDeckType);
		// The layout needs a frame to size the new items before the scroll position can be reset
		// to the left edge.
		yield return new WaitForEndOfFrame();
		deckScrollRect.horizontalNormalizedPosition = 0;
		yield return null;
	}

	/// <summary>
	/// Forces Level sort and rebuilds the deck. StartCoroutine returns at the coroutine's first
	/// yield, so the placeability pass below runs against the list ClearDeck has just emptied.
	/// </summary>
	public void SortDeckTEST(){
		deckSortType = SortType.Level;
		ClearDeck();
		StartCoroutine(PopulateEntireDeck());
		UpdateDeckCardsPlaceability();
	}

	/// <summary>
	/// sortName must name a SortType member, and Enum.Parse is case-sensitive here. An unknown name
	/// logs a warning and returns, which leaves the current sort and the sort panel unchanged.
	/// </summary>
	public void SortDeckBy(string sortName){
		SortType newSortType = SortType.None;
		try{
			newSortType = (SortType) Enum.Parse(typeof(SortType), sortName);
		} catch(Exception){
			UnityEngine.Debug.LogWarning("Warning! The sorting id " + sortName + " was not found!");
			return;
		}

		deckSortType = newSortType;
		// Rebuilding calls PopulateDeck three more times. The counter is already at four or more
		// by then, so each call repeats the loading-complete step.
		ClearDeck();
		StartCoroutine(PopulateEntireDeck());
		ShowSortPanel(false);
	}

	public void ShowSortPanel(bool show){
		sortPanel.SetActive(show);
	}

	/// <summary>
	/// Stack quantities are computed here because they need both the formation slots and the deck
	/// items in place. The PlayMaker broadcast lets other listeners react once loading has
	/// finished.
	/// </summary>
	private void CheckIfDeckBuilderLoadingComplete(){
		if(gridsPopulated >= gridsToPopulate){
			Singleton<LoadingScreenUIManager>.Instance.Loading(false);
			UpdateStackCardDeckQuantities();
			PlayMakerFSM.BroadcastEvent("DeckBuilderLoadingComplete");
		}
	}

	/// <summary>
	/// Null entries and entries of type None are skipped. Each new item starts placeable and is
	/// made unplaceable if a formation slot holds the very same Card object, a reference
	/// comparison. Stack cards are never marked unplaceable, since their copies are split by
	/// quantity instead.
	/// </summary>
	private void PopulateDeck(Card[] cards, bool isActive, GameObject cardPrefab){
		for(int i=0; i < cards.Length; i++){
			if(cards[i] == null || cards[i].cardType == CardType.None){
				continue;
			}

			GameObject newCard = Instantiate(cardPrefab) as GameObject;
			newCard.transform.SetParent(deckCardLayoutGroup.transform, false);
			DeckBuilderDeckCardItem cardItem = newCard.GetComponent<DeckBuilderDeckCardItem>();
			cardItem.ChangeCard(cards[i]);
			cardItem.IsPlaceable = true;

			if(cards[i].cardType != CardType.StackCard){
				for(int j=0; j < formationSlots.Count; j++){
					UnityEngine.Debug.Log(formationSlots[j].myDeckCard.cardName + " vs " + cards[i].cardName);
					if(formationSlots[j].myDeckCard == cards[i]){
						cardItem.IsPlaceable = false;
						break;
					}
				}
			}

			newCard.SetActive(isActive);
			deckCardItems.Add(newCard);
			deckCards.Add(cardItem);
		}
		// Every call also counts as one populate step toward the four that end loading.
		UpdateFormationStats();
		gridsPopulated ++;
		CheckIfDeckBuilderLoadingComplete();

	}

	/// <summary>
	/// Owned copies minus every copy already placed in slots with the same cardID. Owning 5, with
	/// slots holding 2 and 1, returns 2.
	/// </summary>
	private int FindStackCardQuantity(Card stackCard){
		int currentStackQuanity = 0;
		for(int i=0; i < formationSlots.Count; i++){
			if(formationSlots[i].myDeckCard.cardType == CardType.StackCard && formationSlots[i].myDeckCard.cardID == stackCard.cardID){
				currentStackQuanity += formationSlots[i].CurrentStackCardQuantity;
			}
		}
		return stackCard.stackCardQuantity - currentStackQuanity;
	}

	private void ClearDeck(){
		for(int i=0; i < deckCardItems.Count; i++){
			Destroy(deckCardItems[i]);
		}
		deckCardItems.Clear();
		deckCards.Clear();
	}

	/// <summary>
	/// Called as the deck strip scrolls. Each item checks for itself whether it has left the
	/// visible area.
	/// </summary>
	public void OnScroll(){
		foreach(DeckBuilderDeckCardItem cardItem in deckCards){
			cardItem.CheckOutOfBounds();
		}
	}

	/// <summary>
	/// With unsaved changes the save prompt opens, and its Yes/No buttons then decide whether the
	/// formation is written. Otherwise the UI goes straight Home.
	/// </summary>
	public void DeckBuilderBackButtonPressed(){
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_formation_screen");
		if(changesMadeToFormation){
			deckSavePanel.SetActive(true);
		} else {
			Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true);
		}
	}

	/// <summary>
	/// In DeckCard mode the copies held by the panel were taken from the deck item, so backing out
	/// gives them back. An item showing 2 while the panel holds 3 returns to 5.
	/// </summary>
	public void CardDetailBackButtonPressed(){
		if(currentDetailMode == DetailPanelMode.DeckCard && currentDeckCard.myCard.cardType == CardType.StackCard){
			currentDeckCard.CurrentStackCardQuantity += currentDetailStackCardQuantity;
		}
		ShowCardDetailPanel(false);
	}

	public void StackCardPlusButtonPressed(){
		ChangeStackCardQuantity(1);
	}

	public void StackCardMinusButtonPressed(){
		ChangeStackCardQuantity(-1);
	}

	/// <summary>
	/// Moves one stack copy at a time. In DeckCard mode the copy moves between the deck item and
	/// the panel's held count. In FormationCard mode it also moves into or out of the slot. Adding
	/// needs at least one copy left on the deck item and stays under stackCardMaxQuantity, and
	/// removing never goes below 1.
	/// </summary>
	private void ChangeStackCardQuantity(int amount){
		if(currentDetailMode == DetailPanelMode.DeckCard){
			if(amount > 0 && currentDeckCard.CurrentStackCardQuantity > 0){
					if(currentDetailStackCardQuantity < SingletonPersistent<GameManager>.Instance.stackCardMaxQuantity){
						changesMadeToFormation = true;
						currentDetailStackCardQuantity ++;
						currentDeckCard.CurrentStackCardQuantity -= 1;
					} else {
						// At the per-slot limit the player gets a message and nothing moves.
						Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mStackLimit", true);
					}
			} else if (amount < 0 && currentDetailStackCardQuantity > 1){
				changesMadeToFormation = true;
				currentDetailStackCardQuantity --;
				currentDeckCard.CurrentStackCardQuantity += 1;
			}
		} else if(currentDetailMode == DetailPanelMode.FormationCard){
			if(amount > 0 && currentDeckCard.CurrentStackCardQuantity > 0){
					if(currentFormationSlot.CurrentStackCardQuantity < SingletonPersistent<GameManager>.Instance.stackCardMaxQuantity){
						changesMadeToFormation = true;
						currentDetailStackCardQuantity ++;
						currentFormationSlot.CurrentStackCardQuantity += 1;
						currentDeckCard.CurrentStackCardQuantity -= 1;
						// The cost is recomputed after the copy has been added, so the check
						// includes it. If that pushes the formation over the level cap, all three
						// counters are rolled back and the stats are left untouched.
						int deckCost = GetFormationStatTotals().deckCost;
						if(deckCost > SingletonPersistent<GameManager>.Instance.GetMaxDeckCapacity(SingletonPersistent<GameManager>.Instance.playerStats.currentLevel)){
							Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNotIncreaseSoulCards", true);
							currentDetailStackCardQuantity --;
							currentFormationSlot.CurrentStackCardQuantity -= 1;
							currentDeckCard.CurrentStackCardQuantity += 1;
							return;
						}
					} else {
						Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mStackLimit", true);
					}
			} else if (amount < 0 && currentFormationSlot.CurrentStackCardQuantity > 1){
				changesMadeToFormation = true;
				currentDetailStackCardQuantity --;
				currentFormationSlot.CurrentStackCardQuantity -= 1;
				currentDeckCard.CurrentStackCardQuantity += 1;
			}
		}
		// Both displays refresh after every call, even when no copy moved.
		UpdateCardDetailStats();
		UpdateFormationStats();
	}

	/// <summary>
	/// The slot is cleared before the panel closes, because closing nulls the selected slot and
	/// deck item that the clearing step needs.
	/// </summary>
	public void RemoveButtonPressed(){
			ChangeCardInFormationSlot(null);
			ShowCardDetailPanel(false);
	}

	/// <summary>
	/// For stacks, attack and defense are the level-based per-copy values times the held count, the
	/// cost comes from GetDeckCostOfStack, and the card art's alpha comes from
	/// GetStackCardVisibility. Other cards show level-based stats plus their bonuses, with full
	/// opacity.
	/// </summary>
	private void UpdateCardDetailStats(){
		if(currentCard.cardType == CardType.StackCard){
			cardDetailStackCardQuantity.text = currentDetailStackCardQuantity.ToString();
			cardDetailSkill.text = string.Empty;
			cardDetailSkillHeader.gameObject.SetActive(false);
			cardDetailAttack.text = (SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(currentCard) * currentDetailStackCardQuantity).ToString();
			cardDetailDefense.text = (SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(currentCard) * currentDetailStackCardQuantity).ToString();
			cardDetailDeckCost.text = I2.Loc.ScriptLocalization.Get("mBattleCost") + " " + SingletonPersistent<GameManager>.Instance.GetDeckCostOfStack(currentDetailStackCardQuantity).ToString();
			cardDetailLevel.text = I2.Loc.ScriptLocalization.Get("mStackingCard");
			cardDetailCardImage.color = new Color(cardDetailCardImage.color.r, cardDetailCardImage.color.g, cardDetailCardImage.color.b, SingletonPersistent<GameManager>.Instance.GetStackCardVisibility(currentDetailStackCardQuantity));

			// When no slot is selected, empty slots are highlighted only while the panel holds at
			// least one copy.
			if(currentFormationSlot == null){
				if(currentDetailStackCardQuantity > 0){
					HighlightAvailableFormationSlots(true, CardType.None);
				} else {
					HighlightAvailableFormationSlots(false, CardType.None);
				}
			}
		} else {
			cardDetailAttack.text = (SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(currentCard) + currentCard.attackBonus).ToString();
			cardDetailDefense.text = (SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(currentCard) + currentCard.defenseBonus).ToString();
			cardDetailDeckCost.text = I2.Loc.ScriptLocalization.Get("mBattleCost") + " " + currentCard.deckCost.ToString();
			cardDetailLevel.text = I2.Loc.ScriptLocalization.Get("mLevel") + " " + currentCard.level.ToString();
			cardDetailCardImage.color = Color.white;
		}
	}

	/// <summary>
	/// From the deck, the list holds every character item sharing the selected cardID. From the
	/// formation, it holds every character card placed in the grid. The list is handed to the
	/// full-screen upgrade view along with the selected card.
	/// </summary>
	public void ShowCardFullScreenPanel(){
		List<Card> cardsInDeck;
		if(currentDetailMode == DetailPanelMode.DeckCard){
			cardsInDeck = deckCards.Where(x=> x.myCard.cardType == CardType.Character)
									.Where(x=> x.myCard.cardID == currentCard.cardID)
									.Select(x=> x.myCard)
									.ToList();
		} else {
			cardsInDeck = formationSlots.Where(x=> x.myDeckCard.cardType == CardType.Character)
										.Select(x=> x.myDeckCard)
										.ToList();
		}
		Singleton<FullScreenUpgradeableUIManager>.Instance.InitWithCardList(currentCard, FullScreenViewMode.DeckBuilder, cardsInDeck);
	}

	public void CardFullScreenBackButtonPressed(){
		cardFullScreenPanel.SetActive(false);
		// Releases the sprite that was loaded from Resources for the full-screen image.
		Resources.UnloadAsset(cardFullScreenImage.sprite);
	}

	/// <summary>
	/// The maximum shown is GetMaxDeckCapacity for the player's current level, the same cap that
	/// placement and stack changes check against.
	/// </summary>
	private void UpdateFormationStats(){
		FormationStats stats = GetFormationStatTotals();
		currentFormationDeckCost.text = stats.deckCost.ToString();
		maxFormationDeckCost.text = SingletonPersistent<GameManager>.Instance.GetMaxDeckCapacity(SingletonPersistent<GameManager>.Instance.playerStats.currentLevel).ToString();
		formationAttack.text = stats.attackTotal.ToString();
		formationDefense.text = stats.defenseTotal.ToString();

		if(currentCardDeckType == CardType.StackCard){
			UpdateStackCardDeckQuantities();
		}
	}

	/// <summary>
	/// Stack slots add GetDeckCostOfStack of their count, plus raw attack and defense times that
	/// count. A slot of attack 10 holding 3 adds 30. Character and creature slots add deckCost and
	/// level-based stats plus bonuses. None and CreaturePart cells add nothing, so a multi-cell
	/// creature counts once.
	/// </summary>
	private FormationStats GetFormationStatTotals(){
		FormationStats stats = new FormationStats();
		stats.deckCost = 0;
		stats.attackTotal = 0;
		stats.defenseTotal = 0;
		for(int i=0; i < formationSlots.Count; i++){
			if(formationSlots[i].myDeckCard.cardType == CardType.StackCard){
				stats.deckCost += SingletonPersistent<GameManager>.Instance.GetDeckCostOfStack(formationSlots[i].CurrentStackCardQuantity);
				stats.attackTotal += formationSlots[i].myDeckCard.attack * formationSlots[i].CurrentStackCardQuantity;
				stats.defenseTotal += formationSlots[i].myDeckCard.defense * formationSlots[i].CurrentStackCardQuantity;
			} else if(formationSlots[i].myDeckCard.cardType == CardType.Character || formationSlots[i].myDeckCard.cardType == CardType.Creature){
				stats.deckCost += formationSlots[i].myDeckCard.deckCost;
				stats.attackTotal += SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(formationSlots[i].myDeckCard) + formationSlots[i].myDeckCard.attackBonus;
				stats.defenseTotal += SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(formationSlots[i].myDeckCard) + formationSlots[i].myDeckCard.defenseBonus;
			}
		}
		return stats;
	}

	/// <summary>
	/// Only ever clears IsPlaceable, for deck items whose Card object sits in an occupied slot. It
	/// never sets items back to placeable.
	/// </summary>
	private void UpdateDeckCardsPlaceability(){
		for(int i=0; i < formationSlots.Count; i++){
			if(formationSlots[i].myFormationCard.cardType != CardType.None){
				for(int j = 0; j < deckCards.Count; j++){
					if(deckCards[j].myCard == formationSlots[i].myDeckCard){
						deckCards[j].IsPlaceable = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Recomputes the remaining count for every stack item, whichever tab is showing.
	/// </summary>
	private void UpdateStackCardDeckQuantities(){
		for(int i=0; i < deckCards.Count; i++){
			if(deckCards[i].myCard.cardType == CardType.StackCard){
				deckCards[i].CurrentStackCardQuantity = FindStackCardQuantity(deckCards[i].myCard);
			}
		}
	}

	/// <summary>
	/// The array has one entry per cell and is filled in formationSlots order, which is row-major.
	/// playerFormation gets the live Card for each grid position. Creature part cells are stored as
	/// None so a creature is saved only at its anchor. Each entry's quantity is copied from the
	/// slot.
	/// </summary>
	public void DeckSaveYesButtonPressed(){
		PlayerFormationCard[] cardFormation = new PlayerFormationCard[SingletonPersistent<GameManager>.Instance.formationRows * SingletonPersistent<GameManager>.Instance.formationColumns];
		for(int i=0; i < formationSlots.Count; i++){
			SingletonPersistent<GameManager>.Instance.playerFormation[formationSlots[i].myGridPosition] = formationSlots[i].myDeckCard;
			cardFormation[i] = formationSlots[i].myFormationCard;
			if(cardFormation[i].cardType == CardType.CreaturePart)
				cardFormation[i].cardType = CardType.None;
			cardFormation[i].cardQuantity = formationSlots[i].CurrentStackCardQuantity;

		}
		SingletonPersistent<GameManager>.Instance.SavePlayerFormation(cardFormation);
		deckSavePanel.SetActive(false);
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true);
	}

	/// <summary>
	/// Declining blanks every slot in the builder and then leaves. GameManager's formation data is
	/// not written.
	/// </summary>
	public void DeckSaveNoButtonPressed(){
		for(int i=0; i < formationSlots.Count; i++){
			Card placeHolder = new Card();
			placeHolder.cardType = CardType.None;
			formationSlots[i].ChangeCard(placeHolder);
		}
		deckSavePanel.SetActive(false);
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true);
	}

	/// <summary>
	/// A null card clears the selected slot. Placing a stack gives the slot the panel's held count.
	/// Placing any other card marks its deck item unplaceable, and a creature also claims the rest
	/// of its footprint. Either way the slot is written back into currentFormation at its position.
	/// Both branches use currentDeckCard.
	/// </summary>
	private void ChangeCardInFormationSlot(Card newCard){


		if(currentFormationSlot != null){
			SingletonPersistent<AudioManager>.Instance.deckPlaceCard.Play();
			changesMadeToFormation = true;
			if(newCard != null){
				currentFormationSlot.ChangeCard(newCard);
				if(newCard.cardType == CardType.StackCard){
					currentFormationSlot.CurrentStackCardQuantity = currentDetailStackCardQuantity;
				} else {
					currentDeckCard.IsPlaceable = false;
				}
				if(newCard.cardType == CardType.Creature){
					ToggleAvailabilityOnCreaturePieces(currentFormationSlot, true);
				}
			} else {
				// Parts are released while the slot still holds the creature, because
				// ToggleAvailabilityOnCreaturePieces reads the footprint size from that card.
				// Swapping in the blank first would make the footprint unknown.
				if(currentFormationSlot.myDeckCard.cardType == CardType.Creature){
					ToggleAvailabilityOnCreaturePieces(currentFormationSlot, false);
				} else if(currentFormationSlot.myDeckCard.cardType == CardType.StackCard){
					// The held stack copies go back to the deck item before the slot is blanked.
					currentDeckCard.CurrentStackCardQuantity += currentDetailStackCardQuantity;
				}
				Card placeHolder = new Card();
				placeHolder.cardType = CardType.None;
				currentFormationSlot.ChangeCard(placeHolder);
				if(currentDeckCard.myCard.cardType != CardType.StackCard) currentDeckCard.IsPlaceable = true;
			}
			currentFormation[currentFormationSlot.myGridPosition.row, currentFormationSlot.myGridPosition.column] = currentFormationSlot;
		} else {
			Debug.LogError("Unable to change formation slot card");
		}
	}

	/// <summary>
	/// Only character cards show the enhance button.
	/// </summary>
	private void SetEnhanceButtonVisibility(){
		if(currentCard.cardType == CardType.Character){
			enhanceCardButton.SetActive(true);
		} else {
			enhanceCardButton.SetActive(false);
		}
	}

	/// <summary>
	/// Opens the detail panel, then highlights targets. Creatures get footprint-aware highlighting.
	/// Stack cards highlight empty slots only if any copies are left. Characters highlight every
	/// empty slot.
	/// </summary>
	public void DeckCardSelected(DeckBuilderDeckCardItem cardItem){
		ShowCardDetails(true, cardItem);
		SingletonPersistent<AudioManager>.Instance.deckPickUpCard.Play();
		switch(currentDeckCard.myCard.cardType){
		case CardType.Creature:
			HighlightAvailableFormationSlots(true, currentDeckCard.myCard.cardType);
			break;
		case CardType.StackCard:
			if(currentDeckCard.CurrentStackCardQuantity > 0){
				HighlightAvailableFormationSlots(true, CardType.None);
			}
			break;
		case CardType.Character:
			HighlightAvailableFormationSlots(true, CardType.None);
			break;
		}
	}

	/// <summary>
	/// For a stack, the held count starts at 0 and takes one copy if any remain.
	/// ShowCardDetailPanel then tops it up through SetStackCardMaxPlaceable. Owning 5 free copies
	/// with a per-slot max of 3 ends with the panel holding 3 and the deck item showing 2.
	/// </summary>
	public void ShowCardDetails(bool show, DeckBuilderDeckCardItem cardItem){
		if(!show){
			ShowCardDetailPanel(false);
			return;
		}
		currentDeckCard = cardItem;
		currentDetailMode = DetailPanelMode.DeckCard;
		currentCard = currentDeckCard.myCard;
		if(currentDeckCard.myCard.cardType == CardType.StackCard){
			currentDetailStackCardQuantity = 0;
			if(currentDeckCard.CurrentStackCardQuantity > 0){
				ChangeStackCardQuantity(1);
			}
		}
		SetEnhanceButtonVisibility();
		ShowCardDetailPanel(show);
	}

	/// <summary>
	/// Without highlight, every slot is unhighlighted and re-enabled. For a creature, each empty
	/// slot is tested as an anchor for a height × width block that must fit inside the grid and
	/// contain only None cells, then every slot button is disabled. Other card types re-enable all
	/// buttons and highlight the empty slots.
	/// </summary>
	private void HighlightAvailableFormationSlots(bool hightlight, CardType cardType){
		bool isSpecial = false;
		if(cardType == CardType.Creature)
			isSpecial = true;
		if(!hightlight){
			foreach(DeckBuilderFormationSlotItem slot in formationSlots){
				slot.HighlightSlot(false, isSpecial, 0, 0);
			}
			EnableAllFormationSlotButtons(true);
		} else {
			if(cardType == CardType.Creature){
				int width = currentDeckCard.myCard.creatureWidth;
				int height = currentDeckCard.myCard.creatureHeight;
				for(int i=0; i < formationSlots.Count; i++){
					// Creature part cells are not None, so they block new footprints as firmly as
					// placed cards do. On a 3-row grid, a 2-high creature can never anchor in row
					// 2, because row 3 is out of bounds.
					if(formationSlots[i].myDeckCard.cardType == CardType.None){
						bool canPlace = true;
						for(int x = formationSlots[i].myGridPosition.row; x < formationSlots[i].myGridPosition.row+height; x++){
							if(x >= SingletonPersistent<GameManager>.Instance.formationRows){
								canPlace = false;
								break;
							}
							for(int y = formationSlots[i].myGridPosition.column; y < formationSlots[i].myGridPosition.column+width; y++){
								if(y >= SingletonPersistent<GameManager>.Instance.formationColumns){
									canPlace = false;
									break;
								}
								if(currentFormation[x,y].myDeckCard.cardType != CardType.None){
									canPlace = false;
									break;
								}
							}
						}
						if(canPlace){
							formationSlots[i].HighlightSlot(true, true, height, width);
						}
					}
				}
				EnableAllFormationSlotButtons(false);
			} else {
				EnableAllFormationSlotButtons(true);
				foreach(DeckBuilderFormationSlotItem slot in formationSlots){
					if(slot.myDeckCard.cardType == CardType.None){
						slot.HighlightSlot(true, isSpecial, 0, 0);
					}
				}
			}
		}
	}

	/// <summary>
	/// Slots holding a creature or creature part keep their target graphic as it is. Only their
	/// button component follows the flag.
	/// </summary>
	private void EnableAllFormationSlotButtons(bool enable){
			foreach(DeckBuilderFormationSlotItem slot in formationSlots){
				slot.myCardButton.enabled = enable;
				if(slot.myDeckCard.cardType != CardType.Creature && slot.myDeckCard.cardType != CardType.CreaturePart &&  slot.myCardButton.targetGraphic != null){
						slot.myCardButton.targetGraphic.enabled = enable;
				}
			}
	}

	/// <summary>
	/// Fills or closes the detail panel for currentCard. Creatures show masked art, a shape icon,
	/// hearts and, when durability is 0, a sleep countdown. Other cards show full art with a range
	/// icon. Characters then take faction colors and rarity stars. Closing removes highlights and
	/// clears the selection, and the formation stats refresh either way.
	/// </summary>
	public void ShowCardDetailPanel(bool show){
		cardDetailPanel.SetActive(show);
		cardDetailCreatureHearts.ClearCreatureHearts();
		if(show){
			if(currentCard.cardType == CardType.Creature){
				cardDetailCreatureCardImage.sprite = Resources.Load<Sprite>("CardImages/PVP_" + currentCard.fileName + "_1");
				cardDetailBorder.color = GameManager.creatureCardColor;
				cardDetailRangeBox.enabled = false;
				cardDetailRangeIcon.enabled = false;
				cardDetailCardImage.enabled = false;
				cardDetailCreatureCardMask.SetActive(true);
				cardDetailCreatureInfoBox.SetActive(true);
				cardDetailCreatureInfoBox.GetComponent<Image>().color = GameManager.creatureCardColor;
				// Only 2×2, 2×1 and 1×2 shapes pick a sprite. Any other size keeps whichever shape
				// sprite was shown last.
				if(currentCard.creatureWidth == 2 && currentCard.creatureHeight == 2){
					cardDetailCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[0];
				} else if(currentCard.creatureWidth == 2 && currentCard.creatureHeight == 1){
					cardDetailCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[1];
				} else if(currentCard.creatureWidth == 1 && currentCard.creatureHeight == 2){
					cardDetailCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[2];
				}
				cardDetailCreatureLevelText.text = currentCard.level.ToString();
				cardDetailDurability.text = currentCard.level.ToString();

				TimeSpan timePassedSinceSleep = DateTime.UtcNow - currentCard.sleep;
				// Seconds left to wake equal deckCost × refill minutes × 60 minus the seconds
				// since sleep. With deckCost 3, 10 refill minutes and 600 seconds slept, 1800 −
				// 600 = 1200, shown as 0:20:00.
				int secondsToAwake = currentCard.deckCost * SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill*60 - (int)timePassedSinceSleep.TotalSeconds;
				if(secondsToAwake > 0 && currentCard.creatureDurability == 0){
					StopCoroutine(TickCreatureAwakeningTimer());
					cardDetailCreatureAwakeningTab.SetActive(true);
					cardDetailAwakeningText.text = (secondsToAwake / 3600).ToString("D1") + ":" + ((secondsToAwake / 60) % 60).ToString("D2") + ":" + (secondsToAwake%60).ToString("D2");
					StartCoroutine(TickCreatureAwakeningTimer());
					cardDetailCreatureEyesImage.enabled = true;
					cardDetailCreatureEyesImage.sprite = Resources.Load<Sprite>("CardImages/PVP_Sleeping_Eyes_" + currentCard.fileName);
				} else {
					cardDetailCreatureEyesImage.enabled = false;
					cardDetailCreatureAwakeningTab.SetActive(false);
				}
				cardDetailCreatureHearts.DisplayCreatureHearts(currentCard.creatureDurability, currentCard.level);
				movingPanelForCreatureImages.transform.localPosition = new Vector3(creatureCardFromCenterOffset[currentCard.cardID], 0, 0);
			} else {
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


			if(currentCard.cardType == CardType.Character){
				cardDetailBorder.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)currentCard.faction];
				cardDetailRangeBox.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)currentCard.faction];
				cardDetailEvolutionDotManager.SetColors(currentCard.faction, currentCard.evolution);
				for(int i=0; i < cardDetailRarityStars.Length; i++){
					if(i < currentCard.rarity){
						cardDetailRarityStars[i].enabled = true;
					} else {
						cardDetailRarityStars[i].enabled = false;
					}
				}
				// Any formation slot and deck item holding this same Card object are re-bound to
				// it, so they show its current values.
				foreach(DeckBuilderFormationSlotItem formationCardItem in formationSlots){
					if(formationCardItem.myDeckCard == currentCard){
						formationCardItem.ChangeCard(currentCard);
						break;
					}
				}
				foreach(DeckBuilderDeckCardItem deckCardItem in deckCards){
					if(deckCardItem.myCard == currentCard){
						deckCardItem.ChangeCard(currentCard);
						break;
					}
				}
			} else {
				cardDetailEvolutionDotManager.HideEvolutionDots();
				foreach(Image star in cardDetailRarityStars){
					star.enabled = false;
				}
			}
			// Deactivating and reactivating the skill text re-runs OnEnable on its components,
			// even when it was already active.
			if(currentCard.ability != -1){
				cardDetailSkill.gameObject.SetActive(false);
				cardDetailSkill.gameObject.SetActive(true);
				cardDetailSkillHeader.gameObject.SetActive(true);
			} else {
				cardDetailSkill.gameObject.SetActive(false);
				cardDetailSkillHeader.gameObject.SetActive(false);
			}

			if(currentCard.cardType == CardType.StackCard){
				cardDetailStackCardPanel.SetActive(true);
				// From the deck, the held count is topped up to as many copies as allowed. From
				// the formation, it keeps the slot's count.
				if(currentDetailMode == DetailPanelMode.DeckCard){
					SetStackCardMaxPlaceable();
				}
			} else {
				cardDetailStackCardPanel.SetActive(false);
			}
			cardDetailName.text = currentCard.cardName;
			UpdateCardDetailStats();
			if(currentDetailMode == DetailPanelMode.DeckCard){
				cardDetailRemoveButton.SetActive(false);
			} else {
				cardDetailRemoveButton.SetActive(true);
			}
		} else {
			if(currentDetailMode != DetailPanelMode.None)
				HighlightAvailableFormationSlots(false, currentCard.cardType);
			cardDetailStackCardPanel.SetActive(false);
			ClearAllSelections();
		}
		UpdateFormationStats();
	}

	/// <summary>
	/// Adds min(owned, per-slot max) − 1 copies, on top of the one ShowCardDetails already took.
	/// Each step still needs the deck item to have a copy left, so fewer may move.
	/// </summary>
	public void SetStackCardMaxPlaceable(){
		int quantity = Mathf.Min(currentCard.stackCardQuantity, SingletonPersistent<GameManager>.Instance.stackCardMaxQuantity);
		for(int i=0; i < quantity-1; i++){
			ChangeStackCardQuantity(1);
		}
	}

	/// <summary>
	/// Ticks once a second by starting a fresh copy of itself. It stops once the countdown ends,
	/// durability is no longer 0, or the selected card is not a creature, and a null selection ends
	/// it silently. Because it reads currentCard, selecting another card retargets it.
	/// </summary>
	IEnumerator TickCreatureAwakeningTimer(){
		yield return new WaitForSeconds(1);
		if(currentCard != null){
			TimeSpan timePassedSinceSleep = DateTime.UtcNow - currentCard.sleep;
			int secondsToAwake = currentCard.deckCost * SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill*60 - (int)timePassedSinceSleep.TotalSeconds;
			if(secondsToAwake > 0 && currentCard.creatureDurability == 0 && currentCard.cardType == CardType.Creature){
				cardDetailAwakeningText.text = (secondsToAwake / 3600).ToString("D1") + ":" + ((secondsToAwake / 60) % 60).ToString("D2") + ":" + (secondsToAwake%60).ToString("D2");
				yield return null;
				StartCoroutine(TickCreatureAwakeningTimer());
			} else {
				cardDetailCreatureAwakeningTab.SetActive(false);
				yield return null;
			}
		}
	}

	/// <summary>
	/// In row-major order, takes the first slot holding a card that is not None, a creature part, a
	/// stack or a creature. That slot is selected into the detail panel and the full-screen view
	/// opens.
	/// </summary>
	public void SelectFirstFormationCard(){
		bool foundCard = false;
		for(int i=0; i < formationSlots.Count; i++){
			if(formationSlots[i].myDeckCard.cardType != CardType.None && formationSlots[i].myDeckCard.cardType != CardType.CreaturePart && formationSlots[i].myDeckCard.cardType != CardType.StackCard && formationSlots[i].myDeckCard.cardType != CardType.Creature){
				FormationGridSlotSelected(formationSlots[i]);
				ShowCardFullScreenPanel();
				foundCard = true;
				break;
			}
		}
	}

	/// <summary>
	/// With a deck card chosen, a series of guards runs before placement, each showing a message on
	/// failure: the card must be placeable, stack slots cannot be replaced, a stack needs copies
	/// held, and creatures can only be replaced by a creature of the same size. A creature also
	/// needs durability, and the cost must fit under the cap. Without a deck card, tapping an
	/// occupied slot inspects it and tapping an empty slot closes the panel.
	/// </summary>
	public void FormationGridSlotSelected(DeckBuilderFormationSlotItem slotItem){
		if(currentDetailMode == DetailPanelMode.DeckCard){
			// if Card is not placeable, display a message and don't change the card detail
			if(!currentDeckCard.IsPlaceable){
				Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCannotPlace", true);
				return;
			}

			if(slotItem.myDeckCard.cardType == CardType.StackCard){
				Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCannotReplaceSoul", true);
				return;
			}

			if(currentDeckCard.myCard.cardType == CardType.StackCard && currentDetailStackCardQuantity <= 0){
				Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderZeroSoulPlace", true);
				return;
			}

			if(slotItem.myDeckCard.cardType != CardType.None){ 		// Not placing on blank card
				if(slotItem.myDeckCard.cardType == CardType.Creature || slotItem.myDeckCard.cardType == CardType.CreaturePart){ 	// Cannot replace a creature
					if(currentDeckCard.myCard.cardType != CardType.Creature){ 			// Unless the currentCard is also a Creature
						Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderRemoveCreatureFirst", true);
						currentFormationSlot = null;
						return;
					}
				}
			}

			if(slotItem.myDeckCard.cardType == CardType.Creature){									// Slot is Creature
				if(slotItem.myDeckCard.creatureWidth != currentDeckCard.myCard.creatureWidth || slotItem.myDeckCard.creatureHeight != currentDeckCard.myCard.creatureHeight){										//Creature size does not match
					Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCreatureSizeNotMatch", true);
					currentFormationSlot = null;
					return;
				}
			}

			if(currentDeckCard.myCard.cardType == CardType.Creature && currentDeckCard.myCard.creatureDurability <= 0){
				Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mDeckBuilderCreatureNoDurability", true);
				currentFormationSlot = null;
				return;
			}

			// The incoming card's cost is added to the current total, which still includes any
			// card in the target slot. With a total of 40, an incoming cost of 8 and a cap of 45,
			// 48 is rejected.
			int tempDeckCost = GetFormationStatTotals().deckCost;
			if(currentDeckCard.myCard.cardType == CardType.StackCard){
				tempDeckCost += SingletonPersistent<GameManager>.Instance.GetDeckCostOfStack(currentDetailStackCardQuantity);
			} else {
				tempDeckCost += currentDeckCard.myCard.deckCost;
			}
			if(tempDeckCost > SingletonPersistent<GameManager>.Instance.GetMaxDeckCapacity(SingletonPersistent<GameManager>.Instance.playerStats.currentLevel)){
				Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mSurpassDeckCap", true);
				return;
			}

			currentFormationSlot = slotItem;

			// The card being replaced becomes placeable again on its deck item before the new card
			// goes in.
			if(currentFormationSlot.myFormationCard.cardType != CardType.None){
				for(int i=0; i < deckCards.Count; i++){
					if(deckCards[i].myCard == currentFormationSlot.myDeckCard){
						deckCards[i].IsPlaceable = true;
						break;
					}
				}
			}

			ChangeCardInFormationSlot(currentDeckCard.myCard);
			
			// For stacks, the selection is pointed at the slot and its count just before the panel
			// closes. Both branches then reset every selection field through
			// ShowCardDetailPanel(false).
			if(currentDeckCard.myCard.cardType == CardType.StackCard){
				currentDetailMode = DetailPanelMode.FormationCard;
				currentCard = currentFormationSlot.myDeckCard;
				currentDetailStackCardQuantity = currentFormationSlot.CurrentStackCardQuantity;
				ShowCardDetailPanel(false);
			} else {
				ShowCardDetailPanel(false);
			}
		} else if(currentDetailMode == DetailPanelMode.None || currentDetailMode == DetailPanelMode.FormationCard){
			if(slotItem.myDeckCard.cardType == CardType.None){
				ShowCardDetailPanel(false);
				return;
			}
			currentDetailMode = DetailPanelMode.FormationCard;
			currentFormationSlot = slotItem;
			currentCard = currentFormationSlot.myDeckCard;
			currentDetailStackCardQuantity = currentFormationSlot.CurrentStackCardQuantity;
			// The remove button is moved onto the tapped slot before the panel opens.
			cardDetailRemoveButton.transform.position = slotItem.GetRemoveButtonPos();
			SetEnhanceButtonVisibility();
			// The deck item is found by Card reference. If no item holds the same object,
			// currentDeckCard keeps its previous value.
			for(int i=0; i < deckCards.Count; i++){
				if(deckCards[i].myCard == currentFormationSlot.myDeckCard){
					currentDeckCard = deckCards[i];
					break;
				}
			}
			ShowCardDetailPanel(true);
		}
	}

	/// <summary>
	/// Returns to the no-selection state. FormationGridSlotSelected treats None the same as
	/// inspecting a formation card.
	/// </summary>
	private void ClearAllSelections(){
		currentDetailMode = DetailPanelMode.None;
		currentCard = null;
		currentFormationSlot = null;
		currentDeckCard = null;
	}

	/// <summary>
	/// Marks every cell of the footprint except the anchor as a creature part, or frees it when
	/// passed false. A creature 2 wide and 1 high at (0,1) marks (0,2). Cells past the grid edge
	/// log an error and are skipped.
	/// </summary>
	private void ToggleAvailabilityOnCreaturePieces(DeckBuilderFormationSlotItem slotItem, bool isCreaturePart){
		for(int i=slotItem.myGridPosition.row; i < slotItem.myGridPosition.row + slotItem.myDeckCard.creatureHeight; i++){
			if(i >= SingletonPersistent<GameManager>.Instance.formationRows){
				Debug.LogError("Not enough space to place creature");
				break;
			}
			for(int j=slotItem.myGridPosition.column; j < slotItem.myGridPosition.column + slotItem.myDeckCard.creatureWidth; j++){
				if(j >= SingletonPersistent<GameManager>.Instance.formationColumns){
					Debug.LogError("Not enough space to place creature");
					break;
				}
				if(i != slotItem.myGridPosition.row || j != slotItem.myGridPosition.column){
					currentFormation[i,j].SetCreaturePartStatus(isCreaturePart);
				}
			}
		}
	}

	public void CharactersTabPressed(){
		SetActiveDeck(CardType.Character);
	}

	public void StacksTabPressed(){
		SetActiveDeck(CardType.StackCard);
	}

	public void CreaturesTabPressed(){
		SetActiveDeck(CardType.Creature);
	}

	/// <summary>
	/// Creatures use large cells one row high, while characters and stack cards use small cells two
	/// rows high. The tab icons and labels are recolored to match. Only items of the chosen type
	/// stay active, and the strip snaps back to the start.
	/// </summary>
	private void SetActiveDeck(CardType cardType){
		if(cardType == CardType.Creature){
			deckCardGridScript.cellSize = new Vector2(280, 372);
			deckCardGridScript.spacing = new Vector2(80, 20);
			deckCardGridScript.constraintCount = 1;
			creatureIconImage.sprite = creatureIconOn;
			characterIconImage.sprite = characterIconOff;
			stackIconImage.sprite = stackIconOff;
			creatureText.color = StyleSheet.Instance.EnabledSubGreenColor();
			characterText.color = StyleSheet.Instance.DisabledDarkGreyColor();
			stackText.color = StyleSheet.Instance.DisabledDarkGreyColor();
		} else if(cardType == CardType.Character || cardType == CardType.StackCard){
			deckCardGridScript.cellSize = new Vector2(140, 186);
			deckCardGridScript.spacing = new Vector2(20, 20);
			deckCardGridScript.constraintCount = 2;
			switch(cardType){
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

		foreach(DeckBuilderDeckCardItem deckCard in deckCards){
			if(deckCard.myCard.cardType == cardType){
				deckCard.gameObject.SetActive(true);
			} else {
				deckCard.gameObject.SetActive(false);
			}
		}

		StartCoroutine(SnapScrollRectToFront());
	}

	/// <summary>
	/// Waits for the layout to rebuild before resetting the scroll position.
	/// </summary>
	IEnumerator SnapScrollRectToFront(){
		yield return new WaitForEndOfFrame();
		deckScrollRect.horizontalNormalizedPosition = 0;
		yield return null;
	}

	/// <summary>
	/// Confirmed removal clears the selected slot but leaves the rest of the selection set.
	/// </summary>
	public void RemoveCardYesButtonPressed(){
		ChangeCardInFormationSlot(null);
		removeCardPanel.SetActive(false);
	}

	/// <summary>
	/// Cancelling only forgets the slot.
	/// </summary>
	public void RemoveCardNoButtonPressed(){
		currentFormationSlot = null;
		removeCardPanel.SetActive(false);
	}

	/// <summary>
	/// The gem cost is (refill minutes × deckCost − whole minutes since sleep) × gems per minute.
	/// With 10 refill minutes, deckCost 3 and 12 minutes slept, it comes to 18 × the per-minute
	/// rate. The item is remembered so CreatureWakeResult can refresh it when the request answers.
	/// </summary>
	public void CreatureWake(DeckBuilderDeckCardItem creatureItem, Transform _notEnoughCurrencyAnchor){
		Card creature = creatureItem.myCard;
		TimeSpan timeAlive = DateTime.UtcNow - creature.sleep;
		int cost = SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill*creature.deckCost - (int)timeAlive.TotalMinutes;
		cost = cost * SingletonPersistent<GameManager>.Instance.creatureWakeCostPerMinute;
		if(SingletonPersistent<GameManager>.Instance.playerStats.currentGems >= cost){
			currentCreatureItemToWake = creatureItem;
			SingletonPersistent<GameManager>.Instance.RequestCreatureWake(creature);
		} else {
			Singleton<NotEnoughCurrencyPopupManager>.Instance.ShowNotEnoughCurrencyPopup(true, cost, InGameCurrency.Hard, _notEnoughCurrencyAnchor);
		}
	}

	/// <summary>
	/// On success, the refreshed creature is found by cardID in GameManager's creature deck and
	/// bound to the remembered item. On failure, a fixed message is shown.
	/// </summary>
	public void CreatureWakeResult(bool success){
		// If success modified card returned
		if(success){
			for(int i=0; i < SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; i++){
				if(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i] != null && SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].cardID == currentCreatureItemToWake.myCard.cardID){
					currentCreatureItemToWake.ChangeCard(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i]);
					break;
				}
			}
		} else {
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Unable to wake creature", true);
		}
	}

	public void HelpButtonPressed()
	{
		HelpOptionsButtonPressed();
		Singleton<HelpBoxUIManager>.Instance.DeckBuilderHelpBoxButtonPressed();
	}

	/// <summary>
	/// Aspect is width over height. Ratios up to 0.565 (9:16 is 0.5625) use the phone layout, up to
	/// 0.67 (2:3 is about 0.667) use the first tablet position, and anything wider (3:4 is 0.75)
	/// uses the second. Each press toggles the panel.
	/// </summary>
	public void HelpOptionsButtonPressed()
	{
		if((float)Camera.main.aspect <= 0.565)
		{
			helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthPhone;
			helpOptionPanelRectTransform.localPosition = helpOptionsPositionPhone;
		}
		else if((float)Camera.main.aspect <= 0.67)
		{
			helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
			helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet23;
		}
		else
		{
			helpOptionPanelRectTransform.sizeDelta = helpOptionsWidthTablet;
			helpOptionPanelRectTransform.localPosition = helpOptionsPositionTablet34;
		}
		helpOptionsPanel.SetActive(!helpOptionsPanel.activeSelf);
	}

	public void HelpFAQButtonPressed()
	{
		Singleton<HelpFAQUIManager>.Instance.DeckBuilderFAQButtonPressed();
	}

	public void ShowFormationHelpPanel()
	{
		formationHelpPanel.SetActive(!formationHelpPanel.activeSelf);
	}

	/// <summary>
	/// The ability's index selects its entry in availableAbilities. Only StartBuff and StartHex get
	/// localized text, and other types keep the fallback string. The percentage is |effect − 1| ×
	/// 100 rounded, so 1.15 gives 15 and 0.8 gives 20.
	/// </summary>
	public void UpdateAbilityDescription(){
		if(currentCard == null){
			UnityEngine.Debug.LogWarning("Warning. Current card is null!");
			return;
		}
		if(currentCard.ability < 0){
			return;
		}
		string description = "Ability no description";
		Ability ability = SingletonPersistent<GameManager>.Instance.availableAbilities[currentCard.ability];
		if(ability.abilityType == AbilityType.StartBuff){
			description = I2.Loc.ScriptLocalization.Get("mAbilityInitialBuff");
		} else if(ability.abilityType == AbilityType.StartHex){
			description = I2.Loc.ScriptLocalization.Get("mAbilityInitialHex");
		}

		float abilityEffectPercentage = Mathf.Round(Mathf.Abs(ability.abilityEffectPercentage-1f)*100);
		string targetType = ability.targetFaction.ToString();

		description = description.Replace("{TARGET_TYPE}", targetType);
		description = description.Replace("{PERCENT}", abilityEffectPercentage.ToString());
		I2.Loc.Localize.MainTranslation = description;
	}

	#region GuidedTutorial

	[Header("Guided Tutorial")]
	public GameObject guidePanel;
	public Image infoButtonImage;

	public Image tipButton1Image;
	public Button tipButton1Button;
	public Image tipButton2Image;
	public Button tipButton2Button;
	public Image tipButton3Image;
	public Button tipButton3Button;
	public Image tipButton4Image;
	public Button tipButton4Button;
	public Sprite tipButtonAchieved;
	/// <summary>
	/// Color that marks the tip the player should look at next.
	/// </summary>
	public Color currentTipButtonColor;
	public Sprite tipButton1Sprite;
	public Sprite tipButton2Sprite;
	public Sprite tipButton3Sprite;
	
	public GameObject infoButtonNotification;
	public GameObject currentKilleTipSignal;
	/// <summary>
	/// Raised by ContinueTriggerTwo and cleared by ToggleGuidePanel. WaitForTriggerTwoToFinish
	/// polls it.
	/// </summary>
	public bool doFirstClickIntoKillerTips = false; 


	[Header("Guided Tutorial - Game Objects")]
	public List<GameObject> fishHeadWonLayer;

	private void CloseFishHeadWonLayers(){
		for(int i=0; i < fishHeadWonLayer.Count; i++){
			fishHeadWonLayer[i].SetActive(false);
		}
	}

	/// <summary>
	/// Opening the guide sets up the tip buttons from the highest reward flag that is 1, checking
	/// index 3 down to 0. If flag n is highest and below 3, tips 1 to n+1 show as achieved and
	/// disabled, tip n+2 gets the current color and the marker, and later tips are disabled. With
	/// no flag set, tip 1 is current. Flag 3 enables all four normally.
	/// </summary>
	public void ToggleGuidePanel(){
		CloseFishHeadWonLayers();
		
		// Opening or closing the guide ends the wait started by ContinueTriggerTwo.
		if(doFirstClickIntoKillerTips){
			doFirstClickIntoKillerTips = false;
		}

		guidePanel.SetActive(!guidePanel.activeSelf);
		if(guidePanel.activeSelf){	//Info Button has been pressed

			infoButtonImage.color = StyleSheet.Instance.EnabledSubGreenColor();

			if(SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[3] == 1){
				currentKilleTipSignal.SetActive(false);
				tipButton1Image.color = StyleSheet.Instance.mainTextColor();
				tipButton1Button.enabled =true;
				tipButton1Image.sprite = tipButton1Sprite;
				tipButton2Image.color = StyleSheet.Instance.mainTextColor();
				tipButton2Button.enabled =true;
				tipButton2Image.sprite = tipButton2Sprite;
				tipButton3Image.color = StyleSheet.Instance.mainTextColor();
				tipButton3Button.enabled =true;
				tipButton3Image.sprite = tipButton3Sprite;
				tipButton4Image.color = StyleSheet.Instance.mainTextColor();
				tipButton4Button.enabled =true;
				
			}else
			if(SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[2] == 1){
				currentKilleTipSignal.SetActive(true);
				currentKilleTipSignal.transform.SetParent(tipButton4Button.transform);
				currentKilleTipSignal.transform.localPosition = new Vector2(0,0);
				tipButton1Button.enabled = false;
				tipButton1Image.color = StyleSheet.Instance.mainTextColor();
				tipButton1Image.sprite = tipButtonAchieved;
				tipButton2Button.enabled = false;
				tipButton2Image.color = StyleSheet.Instance.mainTextColor();
				tipButton2Image.sprite = tipButtonAchieved;
				tipButton3Button.enabled = false;
				tipButton3Image.color = StyleSheet.Instance.mainTextColor();
				tipButton3Image.sprite = tipButtonAchieved;
				tipButton4Button.enabled =true;
				tipButton4Image.color = currentTipButtonColor;

			}else
			if(SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[1] == 1){
				currentKilleTipSignal.SetActive(true);
				currentKilleTipSignal.transform.SetParent(tipButton3Button.transform);
				currentKilleTipSignal.transform.localPosition = new Vector2(0,0);
				tipButton1Button.enabled = false;
				tipButton1Image.color = StyleSheet.Instance.mainTextColor();
				tipButton1Image.sprite = tipButtonAchieved;
				tipButton2Button.enabled = false;
				tipButton2Image.color = StyleSheet.Instance.mainTextColor();
				tipButton2Image.sprite = tipButtonAchieved;
				tipButton3Button.enabled =true;
				tipButton3Image.color = currentTipButtonColor;
				tipButton4Button.enabled = false;
			}else
			if(SingletonPersistent<GameManager>.Instance.playerStats.achievementInGameRewardsGottenOrNot[0] == 1){
				currentKilleTipSignal.SetActive(true);
				currentKilleTipSignal.transform.SetParent(tipButton2Button.transform);
				currentKilleTipSignal.transform.localPosition = new Vector2(0,0);
				tipButton1Button.enabled = false;
				tipButton1Image.color = StyleSheet.Instance.mainTextColor();
				tipButton1Image.sprite = tipButtonAchieved;
				tipButton2Button.enabled =true;
				tipButton2Image.color = currentTipButtonColor;
				tipButton3Button.enabled = false;
				tipButton4Button.enabled = false;
			}else {
				currentKilleTipSignal.SetActive(true);
				currentKilleTipSignal.transform.SetParent(tipButton1Button.transform);
				currentKilleTipSignal.transform.localPosition = new Vector2(0,0);
				tipButton2Button.enabled = false;
				tipButton3Button.enabled = false;
				tipButton4Button.enabled = false;
				tipButton1Image.color = currentTipButtonColor;
				tipButton1Button.enabled =true;
			}
		}else{	//Closing the tips, Info Button Image back to normal color
			infoButtonImage.color = StyleSheet.Instance.mainTextColor();
		}
	}

	/// <summary>
	/// Shows the reward window that matches the guided step currently active.
	/// </summary>
	public void ShowFishHeadWonWindow(){
		GuidedDeckBuilderStep currentStep = Singleton<GuidedDeckBuilderUIManager>.Instance.GetCurrentDeckBuilderStep();
		fishHeadWonLayer[(int)currentStep].SetActive(true);
	}

	/// <summary>
	/// step is cast straight to GuidedDeckBuilderStep, so it must be a defined value of that enum.
	/// </summary>
	public void LoadGuidedDeckBuilder(int step){

		GuidedDeckBuilderStep thisStep = (GuidedDeckBuilderStep)step;
		Singleton<GuidedDeckBuilderUIManager>.Instance.ShowGuidedDeckBuilder(true, thisStep);
		CloseFishHeadWonLayers();
	}

	/// <summary>
	/// Shows the info button notification and waits for the player to open the guide.
	/// </summary>
	public void ContinueTriggerTwo(){

		doFirstClickIntoKillerTips = true;
		infoButtonNotification.SetActive(true);
		StartCoroutine(WaitForTriggerTwoToFinish());
	}

	/// <summary>
	/// Checks every 0.2 seconds until the guide has been toggled. The notification is then cleared
	/// on the home screen and here, and a PlayerPrefs flag is saved so this prompt is recorded as
	/// seen.
	/// </summary>
	public IEnumerator WaitForTriggerTwoToFinish(){
		while(doFirstClickIntoKillerTips){
			yield return new WaitForSeconds(0.2f);
		}
		Singleton<HomeScreenUIManager>.Instance.SetDeckbuilderTriggerTwoNotificationToDisabled();
		infoButtonNotification.SetActive(false);
		PlayerPrefs.SetInt("SeenTriggerTwoDeckbuilder", 1);
		PlayerPrefs.Save();
	}

	#endregion

}
