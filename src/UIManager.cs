/*
 * Acts as a single switchboard for which screen of the game UI is showing. ChangeUIState first
 * closes the panels of the current state, then records that state and its HUD flags as the
 * previous one. It then applies the requested HUD visibility, opens the panels of the new state
 * and stores that state as current. ReturnToPreviousUIState replays the recorded state, so one
 * step of back navigation works without callers tracking where they came from. Awake also finds
 * the main canvas raycaster, which is toggled to turn pointer input on and off.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIManager : Singleton<UIManager>
{
	public Color categoryButtonOnStateColor;
	public Color categoryButtonOffStateColor;
	
	public Color[] ticketColors;
	public Color ghostTicketColor;
	public Color ghostTicketTextColor;
	public Color[] questRewardDropCloudColors;
	public Color[] ticketTextColors;
	public Color[] ticketTextShadowColors;
	
	public Sprite[] currencySprites;
	public Color[] currencyBackgroundColors;
	
	/// <summary>
	/// The state whose panels are open now, with the HUD flags last applied; ChangeUIState hides
	/// panels by this value before replacing it.
	/// </summary>
	private UIStateType currentUIState;
	private bool currentHUDActive = false;
	private bool currentHUDProfileActive = false;
	private bool currentHUDCandiesActive = false;
	private bool currentHUDFishheadsActive = false;
	
	/// <summary>
	/// Snapshot of the current fields, taken on each ChangeUIState call that reaches the recording
	/// step; ReturnToPreviousUIState restores only the state, HUD and profile flags from it.
	/// </summary>
	private UIStateType previousUIState;
	private bool previousHUDActive = false;
	private bool previousHUDProfileActive = false;
	private bool previousHUDCandiesActive = false;
	private bool previousHUDFishheadsActive = false;
	
	//input enabling and disabling
	private Canvas mainCanvas;
	private GraphicRaycaster mainCanvasRaycaster;
	
	private void Awake()
	{
		// Starts on Home with the HUD and profile HUD shown, so the first ChangeUIState call hides
		// the home screen.
		currentUIState = UIStateType.Home;
		currentHUDActive = true;
		currentHUDProfileActive = true;
		
		// EnableInput, DisableInput and IsInputEnabled all go through mainCanvasRaycaster, so they
		// need this lookup to find the MainUI canvas and its raycaster.
		GameObject mainUIObj = GameObject.FindGameObjectWithTag("MainUI");
		if (mainUIObj != null)
		{
			mainCanvas = mainUIObj.GetComponent<Canvas>();
		}
		if (mainCanvas != null)
		{
			mainCanvasRaycaster = mainCanvas.GetComponent<GraphicRaycaster>();
		}
		else
		{
			Debug.LogError("UIManager could not find main ui canvas.");
		}
	}
	
	//this is needed when a panel is opened after another panel, and we need to return to the original panel
	public void ReturnToPreviousUIState()
	{
		// Each call records the state it leaves as the new previous state, so calling this twice
		// in a row switches back and forth between two states.
		ChangeUIState(previousUIState, previousHUDActive, previousHUDProfileActive);
	}
	
	/// <summary>
	/// additionalParameter is read only by PVPCreature and QuestPath, where it is a boxed int
	/// creature id or null, and by CardPackOpen, where it is taken as a Card array.
	/// </summary>
	public void ChangeUIState(UIStateType newState, bool showHUD = false, bool showHUDProfile = false, object additionalParameter = null)
	{
		// Any message panel is closed on every call, even when a case below returns early.
		Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(false, "");
		
		switch (currentUIState)
		{
			case UIStateType.Splash:
				Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(false);
				// Leaving the splash screen in a beta build also brings up the beta panel.
				if (SingletonPersistent<GameManager>.Instance.isBeta)
				{
					Singleton<SplashScreenUIManager>.Instance.ShowBetaPanel(true);
				}
				break;
			
			case UIStateType.Home:
				Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(false);
				break;
			
			case UIStateType.Quest:
				// Going from a quest to a store returns before anything is recorded, so the battle
				// UI stays up, currentUIState stays Quest and the previous snapshot is unchanged.
				if (newState == UIStateType.StoreCandies || newState == UIStateType.StoreCardPacks || newState == UIStateType.StoreFishheads)
				{
					return;
				}
				Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.Hidden);
				break;
			
			case UIStateType.DeckBuilder:
				// The same early return applies from the deck builder to a store, so the deck
				// builder stays open and no state is recorded.
				if (newState == UIStateType.StoreCandies || newState == UIStateType.StoreCardPacks || newState == UIStateType.StoreFishheads)
				{
					return;
				}
				Singleton<DeckBuilderUIManager>.Instance.ShowDeckBuilder(false);
				break;
			
			case UIStateType.Collection:
				Singleton<CollectionsScreenUIManager>.Instance.ShowMainCollectionsPanel(false);
				Singleton<CollectionTabsController>.Instance.ShowCollectionOptionsTab(false);
				break;
			
			case UIStateType.Sell:
				Singleton<CollectionTabsController>.Instance.ShowCollectionOptionsTab(false);
				Singleton<SellScreenUIManager>.Instance.ShowMainSellScreen(false);
				break;
			
			case UIStateType.StoreCardPacks:
				Singleton<StoreScreenUIManager>.Instance.ShowCardPanel(false, SingletonPersistent<GameManager>.Instance.availableCardPacks);
				break;
			
			case UIStateType.StoreCandies:
				Singleton<StoreScreenUIManager>.Instance.ShowShopPanel(false, InGameCurrency.Soft);
				break;
			
			case UIStateType.StoreFishheads:
				Singleton<StoreScreenUIManager>.Instance.ShowShopPanel(false, InGameCurrency.Hard);
				break;
			
			case UIStateType.PVPCreature:
				Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureScreen(false, 0);
				break;
			
			case UIStateType.CreatureUnlocked:
				Singleton<CreatureUnlockUIManager>.Instance.ShowCreatureUnlockPanel(false, null);
				break;
			
			case UIStateType.DailyReward:
				Singleton<DailyRewardUIManager>.Instance.ShowDailyRewardPanel(false, null);
				break;
			
			case UIStateType.CardPackOpen:
				// Nothing is hidden when leaving the card pack opening state.
				break;
			
			case UIStateType.EventResult:
				Singleton<EventResultsScreenUIManager>.Instance.ShowEventResults(false);
				break;
			
			case UIStateType.EventRanking:
				Singleton<EventScreenUIManager>.Instance.ShowEventRewardsListPanel(false, EventTypes.Daily);
				break;
			
			case UIStateType.QuestPath:
				Singleton<MapUIManager>.Instance.ShowMapScreen(false);
				Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureSelect(false, 0);
				break;
			
			case UIStateType.EnergyRefill:
				Singleton<EnergyRefillUIManager>.Instance.ShowEnergyRefillUI(false, BattleType.QuestBattle);
				break;
		}
		
		//cache the ui state in case we need to go back without keeping track of things manually
		previousUIState = currentUIState;
		// This runs after the old panels are hidden and before the new ones open, so the cases
		// below can read and overwrite the snapshot.
		previousHUDActive = currentHUDActive;
		previousHUDCandiesActive = currentHUDCandiesActive;
		previousHUDFishheadsActive = currentHUDFishheadsActive;
		previousHUDProfileActive = currentHUDProfileActive;
		
		// Both HUD parts are set on every completed transition, and the false defaults mean a
		// caller that omits them hides the HUD.
		Singleton<HUDUIManager>.Instance.ShowHUD(showHUD);
		Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(showHUDProfile);
		currentHUDActive = showHUD;
		currentHUDProfileActive = showHUDProfile;
		
		switch (newState)
		{
			case UIStateType.FactionSelection:
				Singleton<FactionSelectionScreenUIManager>.Instance.ShowFactionSelectionPanel(true);
				break;
			
			case UIStateType.Home:
				Singleton<MapManager>.Instance.ShowMap(false);
				Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(true);
				SingletonPersistent<AudioManager>.Instance.BeginMainMusic();
				break;
			
			case UIStateType.Quest:
				SingletonPersistent<AudioManager>.Instance.BeginQuestingMusic();
				Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.ReadyToBattle);
				break;
				
			case UIStateType.DeckBuilder:
				Singleton<MapManager>.Instance.ShowMap(false);
				Singleton<DeckBuilderUIManager>.Instance.ShowDeckBuilder(true);
				Singleton<SpeechBubbleManager>.Instance.HideSpeechBubble();
				break;
			
			//currently only called when opening Deck Builder from collection screen.  Fake out previous state data so that the back button goes to home screen
			case UIStateType.DeckBuilderEnhance:
				// Reassigning newState makes currentUIState end up as DeckBuilder, so a later
				// transition goes through the DeckBuilder hide case.
				newState = UIStateType.DeckBuilder;
				Singleton<MapManager>.Instance.ShowMap(false);
				Singleton<DeckBuilderUIManager>.Instance.ShowDeckBuilder(true);
			
				// Overwrites the snapshot taken above, so ReturnToPreviousUIState goes to Home
				// with the HUD and profile shown instead of the screen actually left.
				previousUIState = UIStateType.Home;
				previousHUDActive = true;
				previousHUDProfileActive = true;
				
				// The first formation card is selected from a coroutine, after the frame waits in
				// DelayedDeckBuilderEnhance, not during this call.
				StartCoroutine(DelayedDeckBuilderEnhance());
				break;
			
			case UIStateType.Collection:
				Singleton<MapManager>.Instance.ShowMap(false);
				Singleton<CollectionsScreenUIManager>.Instance.ShowMainCollectionsPanel(true);
				Singleton<CollectionTabsController>.Instance.ShowCollectionOptionsTab(true);
				break;
			
			case UIStateType.Sell:
				Singleton<CollectionTabsController>.Instance.ShowCollectionOptionsTab(true);
				Singleton<SellScreenUIManager>.Instance.ShowMainSellScreen(true);
				break;
			
			case UIStateType.StoreCardPacks:
				Singleton<StoreScreenUIManager>.Instance.ShowCardPanel(true, SingletonPersistent<GameManager>.Instance.availableCardPacks);
				break;
			
			case UIStateType.StoreCandies:
				Singleton<StoreScreenUIManager>.Instance.ShowShopPanel(true, InGameCurrency.Soft);
				break;
			
			case UIStateType.StoreFishheads:
				Singleton<StoreScreenUIManager>.Instance.ShowShopPanel(true, InGameCurrency.Hard);
				break;
			
			case UIStateType.CreatureUnlocked:
				Singleton<CreatureUnlockUIManager>.Instance.ShowCreatureUnlockPanel(true, null);
				break;
			
			case UIStateType.PVPCreature:
				SingletonPersistent<AudioManager>.Instance.BeginPlayerMatchingMusic();
				
				Singleton<MapManager>.Instance.ShowMap(false);
				// With no id supplied, the screen opens on the creature already selected. The
				// (int) cast unboxes, so a non-int value throws InvalidCastException.
				if (additionalParameter == null)
				{
					additionalParameter = Singleton<PVPCreatureScreenUIManager>.Instance.selectedCreatureId;
				}
				Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureScreen(true, (int)additionalParameter);
				break;
				
			case UIStateType.PVPBattle:
				Singleton<BattleUIManager>.Instance.PVPOpponentStartBattle();
				break;
			
			case UIStateType.DailyReward:
				Singleton<DailyRewardUIManager>.Instance.ShowDailyRewardPanel(true, SingletonPersistent<GameManager>.Instance.dailyRewards);
				break;
			
			case UIStateType.CardPackOpen:
				// The as cast gives null when the parameter is not a Card array.
				Singleton<CardPackOpeningManager>.Instance.CardPackResultReceived(true, additionalParameter as Card[]);
				break;
			
			case UIStateType.EventResult:
				Singleton<EventResultsScreenUIManager>.Instance.ShowEventResults(true);
				break;
			
			case UIStateType.EventRanking:
				SingletonPersistent<AudioManager>.Instance.BeginPlayerMatchingMusic();
				
				Singleton<LoadingScreenUIManager>.Instance.Loading(true);
				Singleton<EventScreenUIManager>.Instance.ShowEventRewardsListPanel(true, EventTypes.Daily);
				Singleton<HomeScreenBackgroundManager>.Instance.ShowHomeScreenBackground(true);
				break;
			
			case UIStateType.QuestPath:
				SingletonPersistent<AudioManager>.Instance.BeginMainMusic();
				
				Singleton<MapManager>.Instance.ShowMap(true);
				Singleton<MapManager>.Instance.MoveToMapView(null);
				if (additionalParameter == null)
				{
					additionalParameter = Singleton<PVPCreatureScreenUIManager>.Instance.selectedCreatureId;
				}
				Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureSelect(true, (int)additionalParameter);
				break;
			
			case UIStateType.EnergyRefill:
				Singleton<MapManager>.Instance.ShowMap(false);
				// previousUIState already holds the state being left, so it picks the battle type:
				// PVP from the PVP creature screen or event ranking, otherwise a quest battle.
				if (previousUIState == UIStateType.PVPCreature || previousUIState == UIStateType.EventRanking)
				{
					Singleton<EnergyRefillUIManager>.Instance.ShowEnergyRefillUI(true, BattleType.PVPCreatureBattle);
				}
				else
				{
					if (previousUIState == UIStateType.Quest)
					{
						//since we're at the quest stage, we want the energy refill to go back to map screen
						previousUIState = UIStateType.QuestPath;
						// Clearing the HUD flags means going back from the refill shows the map
						// path without the HUD.
						previousHUDActive = false;
						previousHUDCandiesActive = false;
						previousHUDFishheadsActive = false;
						previousHUDProfileActive = false;
					}
					Singleton<EnergyRefillUIManager>.Instance.ShowEnergyRefillUI(true, BattleType.QuestBattle);
				}
				break;
		}
		
		// Set last, so the switch on currentUIState at the top of the next call hides whatever
		// this call opened.
		currentUIState = newState;
	}
	
	/// <summary>
	/// Waits through two end-of-frame yields after the deck builder is shown, then selects its
	/// first formation card.
	/// </summary>
	private IEnumerator DelayedDeckBuilderEnhance()
	{
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		Singleton<DeckBuilderUIManager>.Instance.SelectFirstFormationCard();
	}
	
	public void EnableInput()
	{
		// Disabling the GraphicRaycaster stops pointer events from reaching graphics on the main
		// canvas.
		mainCanvasRaycaster.enabled = true;
	}
	
	public void DisableInput()
	{
		mainCanvasRaycaster.enabled = false;
	}
	
	public bool IsInputEnabled
	{
		get
		{
			return mainCanvasRaycaster.enabled;
		}
	}
}
