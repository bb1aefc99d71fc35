/*
 * Runs a step-by-step evolve flow. The player picks a first card from the current character deck,
 * then a second card with the same type and ID, previews both, and sends the evolve request; the
 * result then comes back to EvolveResultReceived. Each step switches panels on or off.
 * PopulateDeck fills a grid inside a coroutine and picks the grid by checking whether the
 * second-card panel is active at that time. ClearDeck destroys both grids' items and puts the
 * grids back where they started. The back button walks the steps in reverse, based on which panel
 * is showing.
 */
using UnityEngine;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class EvolveScreenUIManager : Singleton<EvolveScreenUIManager> {
	
	public GameObject evolveSelectFirstCardPanel;
	public GameObject evolveSelectSecondCardPanel;
	public GameObject evolvePreviewPanel;
	public GameObject evolveFirstCardGridPanel;
	public GameObject evolveSecondCardGridPanel;
	
	public GameObject evolveItemPrefab;
	public GameObject deckCardLayoutGroup;
	public GameObject secondDeckCardLayoutGroup;

	public GameObject statSortDropdown;
	public GameObject sortOrderDropdown;
	
	[Header("Preview Card 1")]
	public Image card1Image;
	public Image card1Border;
	public Image card1RangeBox;
	public Image card1RangeIcon;
	
	public Text card1EvolutionText;
	public Text card1LevelText;
	public Text card1AttackText;
	public Text card1DefenseText;
	public Text card1HealthText;
	
	[Header("Preview Card 2")]
	public Image card2Image;

	
	public Image card2Border;
	public Image card2RangeBox;
	public Image card2RangeIcon;
	
	public Text card2EvolutionText;
	public Text card2LevelText;
	public Text card2AttackText;
	public Text card2DefenseText;
	public Text card2HealthText;
	
	[Header("Results Panel")]
	public GameObject resultsPanel;
	
	private Card selectedCard1;
	private Card selectedCard2;
	
	/// <summary>
	/// The GameObject lists hold the spawned items so ClearDeck can destroy them. The matching
	/// component lists are used for scroll bounds checks.
	/// </summary>
	private List<GameObject> deckCardItems;
	private List<EvolveCardSlotItem> deckCards;
	
	private List<GameObject> secondDeckCardItems;
	private List<EvolveCardSlotItem> secondDeckCards;
	
	/// <summary>
	/// Recorded at the end of each PopulateDeck and restored in ClearDeck, so a grid that was
	/// scrolled comes back to its start position when it is refilled.
	/// </summary>
	Vector3 gridStartLoc1;
	Vector3 gridStartLoc2;
	
	private void Awake(){
		deckCardItems = new List<GameObject>();
		deckCards = new List<EvolveCardSlotItem>();
		
		secondDeckCardItems = new List<GameObject>();
		secondDeckCards = new List<EvolveCardSlotItem>();
		
		// If no panel is linked in the Inspector, this falls back to the results screen manager's
		// panel and logs an error if that is also missing.
		if(resultsPanel == null){
			resultsPanel = Singleton<UpgradeResultsScreenUIManager>.Instance.resultsPanel;
			if(resultsPanel == null){
				Debug.LogError("Results Panel not linked in Evolve Screen UI Manager");
			}
		}
	}

	public void OnScroll(){
		// Only the first-card grid's items are checked for being out of bounds.
		if(evolveSelectFirstCardPanel.activeInHierarchy){
			foreach(EvolveCardSlotItem deckCard in deckCards){
				deckCard.CheckOutOfBounds();
			}
		}

	}
	
	public void ShowMainEvolveScreen(bool show){
		evolveSelectFirstCardPanel.SetActive(show);
		evolveFirstCardGridPanel.SetActive(show);
				
		// Showing the screen hides the avatar HUD and turns on the loading screen; PopulateDeck
		// turns loading off when it finishes. Hiding the screen clears both grids.
		if(show){
			Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(false);
			Singleton<LoadingScreenUIManager>.Instance.Loading(true);	
			StartCoroutine(PopulateDeck(SingletonPersistent<GameManager>.Instance.currentCharacterDeck));
		}
		else {			
			ClearDeck();
		}
	}
	
	public void ShowSecondCardEvolveScreen(bool show){

		if(show){
			List<Card> deckCards = new List<Card>();
		
			for(int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length; i++){
				Card newCard = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i];
				// Needs selectedCard1 to be set. A partner must have the same cardType and cardID
				// and be a different object, so the chosen card never lists itself. PopulateDeck
				// later drops partners that are empty or at max evolution.
				if(newCard != null && newCard.cardType == selectedCard1.cardType && newCard.cardID == selectedCard1.cardID && selectedCard1 != newCard){
					deckCards.Add(newCard);
				}
			}
			if(deckCards.Count > 0){
				Singleton<LoadingScreenUIManager>.Instance.Loading(true);			
				StartCoroutine(PopulateDeck(deckCards.ToArray()));
			}
			else {
				// With no partner, the method returns before turning on the second-step panels.
				return;
			}
		}
		else {
			ClearDeck();
		}
		
		// These panels turn on after StartCoroutine. PopulateDeck waits one frame before it checks
		// the panel, so it sees the panel active and fills the second grid.
		evolveSelectSecondCardPanel.SetActive(show);
		evolveSecondCardGridPanel.SetActive(show);
	}
	
	public void ShowPreviewScreen(bool show){
		evolvePreviewPanel.SetActive(show);
		
		if(show){
			
			// Both card images load from Resources by fileName and are unloaded again when the
			// preview is hidden. Magic and Protection show base value plus bonus; Health has no
			// bonus.
			card1Image.sprite = Resources.Load<Sprite>("CardImages/" + selectedCard1.fileName + "_512");
			
			card1LevelText.text = ScriptLocalization.Get("mLevel") + " " + selectedCard1.level.ToString();
			
			card1EvolutionText.text = ScriptLocalization.Get("mEvolution") + " " + selectedCard1.evolution.ToString();
			
			card1AttackText.text = ScriptLocalization.Get("mMagic") + " " + (selectedCard1.attack + selectedCard1.attackBonus).ToString();
			
			card1DefenseText.text = ScriptLocalization.Get("mProtection") + " " +  (selectedCard1.defense + selectedCard1.defenseBonus).ToString();
			
			card1HealthText.text = ScriptLocalization.Get("mHealth") + " " + selectedCard1.health.ToString();
			
			card1RangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)selectedCard1.range];
			
			card1Border.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)selectedCard1.faction];
			
			card1RangeBox.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)selectedCard1.faction];
			
			card2Image.sprite = Resources.Load<Sprite>("CardImages/" + selectedCard2.fileName + "_512");
			
			card2LevelText.text =  ScriptLocalization.Get("mLevel") + " " + selectedCard2.level.ToString();
			
			card2EvolutionText.text =  ScriptLocalization.Get("mEvolution") + " " + selectedCard2.evolution.ToString();
			
			card2AttackText.text = ScriptLocalization.Get("mMagic") + " " + (selectedCard2.attack + selectedCard2.attackBonus).ToString();
			
			card2DefenseText.text = ScriptLocalization.Get("mProtection") + " " +  (selectedCard2.defense + selectedCard2.defenseBonus).ToString();
			
			card2HealthText.text = ScriptLocalization.Get("mHealth") + " " + selectedCard2.health.ToString();
			
			card2RangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)selectedCard2.range];
			
			card2Border.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)selectedCard2.faction];
			
			card2RangeBox.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)selectedCard2.faction];
		}
		else {
			Resources.UnloadAsset(card1Image.sprite);
			Resources.UnloadAsset(card2Image.sprite);
		}
	}
	
	public void EvolveCardsBackButtonPressed(){
		
		// Only the first active panel in this order decides the step. Backing out of results
		// returns to the first-card screen, not to the preview.
		if(evolveSelectFirstCardPanel.activeInHierarchy){
			ShowMainEvolveScreen(false);
			Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(true);
		}else if(evolveSelectSecondCardPanel.activeInHierarchy){
			ShowSecondCardEvolveScreen(false);
			ShowMainEvolveScreen(true);
		}else if(evolvePreviewPanel.activeInHierarchy){
			ShowPreviewScreen(false);
			ShowSecondCardEvolveScreen(true);	
		}else if(resultsPanel.activeInHierarchy){
			
			Singleton<UpgradeResultsScreenUIManager>.Instance.ShowResultsScreen(false, null, ResultScreenViewMode.Evolve);
			ShowMainEvolveScreen(true);
		}
	}
	
	IEnumerator PopulateDeck( Card[] cards){
		// Waiting one frame lets the caller turn on the target panel before the grid is chosen
		// below.
		yield return null;
		GameObject gridParent;
		
		
		if(evolveSelectSecondCardPanel.activeInHierarchy){
			
			gridParent = secondDeckCardLayoutGroup;
			
		}else {
	
			gridParent = deckCardLayoutGroup;
		
		}
		
		
		for(int i = 0; i < cards.Length; i++){
			// Skips empty slots, cards of type None, and cards already at or above
			// maxCardEvolution.
			if(cards[i] == null || cards[i].cardType == CardType.None || cards[i].evolution >= SingletonPersistent<GameManager>.Instance.maxCardEvolution){
				continue;
			}
			GameObject newCardObject = Instantiate(evolveItemPrefab);
			newCardObject.transform.SetParent(gridParent.transform, false);
		
			//change the sprite on this card based on its ID.
			Image cardImage = newCardObject.transform.Find("CardImage").GetComponent<Image>();
			if(cards[i].cardType == CardType.Creature){
				cardImage.sprite = SingletonPersistent<GameManager>.Instance.creatureSprites[cards[i].cardID,1];
				// Creature images are sized from their footprint. For example, a creature 2 wide
				// and 1 high gets 140 by 93.
				cardImage.rectTransform.sizeDelta = new Vector2(cards[i].creatureWidth*70, cards[i].creatureHeight*93);
			} else if(cards[i].cardType == CardType.StackCard){
				cardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[cards[i].cardID];
			} else {
				cardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[cards[i].cardID];
			}
			
			
			//add this card to the list of card items currently on the deck screen
			EvolveCardSlotItem newCardObjectDeckCard = newCardObject.GetComponent<EvolveCardSlotItem>();
			newCardObjectDeckCard.ChangeCard(cards[i]);
			
			// Items on the second-step grid get no canEvolve check, because every card passed in
			// was already matched to the first card.
			if(evolveSelectSecondCardPanel.activeInHierarchy){
				secondDeckCardItems.Add(newCardObject);
				secondDeckCards.Add(newCardObjectDeckCard);
			}else {
				deckCardItems.Add(newCardObject);
				deckCards.Add(newCardObjectDeckCard);
			
				//format this card depending on if there is more than one card of this with some evo left.
				for(int j = 0; j < cards.Length; j++){
					Card cardToCheck = cards[j];
					if(cardToCheck == null){
						continue;
					}
					if(cardToCheck.cardType == cards[i].cardType && cardToCheck.cardID == cards[i].cardID && cardToCheck != cards[i]){
						//if we found another card off the same type that is evolvable, mark this himself evolvable too.
						newCardObjectDeckCard.canEvolve = true;
						break;
					}
				}
			
				if(!newCardObjectDeckCard.canEvolve){
					//if we didn't find another card, make this one grayed out and colored to show he can't evolve
					cardImage.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
				}
			}
		}
		
		// Both grid positions are recorded here, so later calls overwrite the starting positions
		// with wherever the grids are at that moment.
		gridStartLoc1 = deckCardLayoutGroup.GetComponent<RectTransform>().position; 
		gridStartLoc2 = secondDeckCardLayoutGroup.GetComponent<RectTransform>().position;
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
	}
	
	
	
	/// <summary>
	/// Clears both grids whichever step is active, so every switch between steps rebuilds its grid
	/// from scratch.
	/// </summary>
	private void ClearDeck(){
		for(int i = 0; i < deckCardItems.Count; i++){
			Destroy(deckCardItems[i]);
		}
		for(int i = 0; i < secondDeckCardItems.Count; i++){
			Destroy(secondDeckCardItems[i]);
		}
		
		deckCardItems.Clear();
		deckCards.Clear();
		
		secondDeckCardItems.Clear();
		secondDeckCards.Clear();
		
		deckCardLayoutGroup.transform.position = gridStartLoc1;
		secondDeckCardLayoutGroup.transform.position = gridStartLoc2;
	}
	
	public void SetFirstCard(Card c){
		selectedCard1 = c;
	}
	
	public void SetSecondCard(Card c){
		selectedCard2 = c;
	}
	
	public void EvolveCardEntrySelected(EvolveCardSlotItem cardItem){
		
		if(evolveSelectFirstCardPanel.activeInHierarchy){
		
			// A first card can only move on to the second step if PopulateDeck found a partner for
			// it; otherwise a localized message explains why.
			if(cardItem.canEvolve){
				
				SetFirstCard(cardItem.myCard);
				
				ShowMainEvolveScreen(false);
				ShowSecondCardEvolveScreen(true);
			}
			else {
				Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true,"mCannotEvolveSingle", true);
				Debug.Log("Cannot evolve this card, no available cards to evolve with");					
			}
			
		}else if(evolveSelectSecondCardPanel.activeInHierarchy){
			
			SetSecondCard(cardItem.myCard);
			
			ShowSecondCardEvolveScreen(false);
			ShowPreviewScreen(true);
		}
	}
	
	public void EvolveButtonPressed(){
		// Evolving needs a logged-in user. The loading screen stays up until EvolveResultReceived
		// turns it off.
		if(SingletonPersistent<GameManager>.Instance.UserAuthenticated){
			// The results screen works the evolved card out from the pair.
			Singleton<UpgradeResultsScreenUIManager>.Instance.AssignCardsForEvolve(selectedCard1, selectedCard2);
			SingletonPersistent<GameManager>.Instance.RequestCardEvolve(selectedCard1, selectedCard2);
			Singleton<LoadingScreenUIManager>.Instance.Loading(true);	
		}else{
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true,"mNotLoginEvolve", true);
			Debug.LogWarning("Cannot evolve, not logged in");
		}
		
	}
	
	public void EvolveResultReceived(bool success){
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);	
		if (success)
		{
			
			//get the updated card
			selectedCard1 = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[selectedCard1.deckIndex];
			ShowPreviewScreen(false);
			
			
			//show the results panel
			Singleton<UpgradeResultsScreenUIManager>.Instance.ShowResultsScreen(true, selectedCard1, ResultScreenViewMode.Evolve);
			// The gains shown are the card's total attack and defense bonuses after evolving.
			Singleton<UpgradeResultsScreenUIManager>.Instance.ShowAttackGain(selectedCard1.attackBonus);
			Singleton<UpgradeResultsScreenUIManager>.Instance.ShowDefenseGain(selectedCard1.defenseBonus);
		}
		else {
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true,"mServerErrorEvolve", true);
			
			Debug.LogWarning("Could not evolve card, check with server");
		}
	}
	
	public void ResultsOKButtonPressed(){
		
		Singleton<UpgradeResultsScreenUIManager>.Instance.ShowResultsScreen(false, null, ResultScreenViewMode.Evolve);
		// Confirming the results goes back to the first-card step with a freshly populated deck.
		ShowMainEvolveScreen(true);
	}
}
