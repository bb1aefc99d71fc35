/*
 * Runs a scripted first-play tutorial by putting fixed data into the game's singleton managers in
 * place of server results. SetupPlayerStatsForTutorial installs a template player, the character,
 * stack and creature decks and a formation in GameManager. Later steps feed prerecorded battle
 * steps to BattleManager and drive fake shop, level-up, enhance, PvP, collection and deck builder
 * screens. Most methods are short entry points that act on those managers and broadcast PlayMaker
 * events, so the sequence moves on through event names and PlayMaker global variables rather than
 * through calls between methods. Many methods read or write fixed slots of
 * GameManager.currentCharacterDeck (0, 2, 3 and 4 to 6), so setup must run before them.
 * SaveTutorialProgress stores the step and key stats in PlayerPrefs, and LoadTutorialProgress
 * reads them back to resume at one of eight steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TextFx;
using TextFx.LegacyContent;

public class TutorialManager : Singleton<TutorialManager> {	

	/// <summary>
	/// Template player record. SetupPlayerStatsForTutorial fills it in and installs it as
	/// GameManager's playerStats, and ProcessFakeCardPackPurchase later writes its leaderCardID
	/// again.
	/// </summary>
	[SerializeField]
	public Player startingPlayerStats;
	/// <summary>
	/// Formation handed to GameManager.PlayerFormationDownloaded at setup. Setup points entry 2 at
	/// character deck slot 2, so the array needs at least three entries.
	/// </summary>
	[SerializeField]
	public PlayerFormationCard[] playerFormationCards;

	/// <summary>
	/// Card IDs looked up in masterCharacterDeckByCardID, in order, to build the starting character
	/// deck. The deck gets five spare slots past these.
	/// </summary>
	public int[] playerCharacterDeckIDs;
	/// <summary>
	/// Stack deck IDs. That deck is sized exactly to this list, with no spare slots.
	/// </summary>
	public int[] playerStackDeckIDs;
	/// <summary>
	/// Creature deck IDs. That deck is also sized exactly to this list.
	/// </summary>
	public int[] playerCreatureDeckIDs;

	/// <summary>
	/// Scripted battles chosen by index. StartTutorialBattle takes any index, and
	/// BeginFakePVPBattle always replays entry 5, so at least six entries are needed.
	/// </summary>
	[SerializeField] public TutorialBattle[] tutorialBattles;
	[System.Serializable]
	public struct TutorialBattle {
		public BattleType battleType;
		public BattleStepDetails[] battleSteps;
	}		
	[Header("Entering Afterland")]
	public Image fullScreenWhiteBG;
	[Header("Intro with Horus and Star")]
	public GameObject characterHorus;
	public GameObject characterStar;
	public Blur characterStarCameraBlur;
	[Header("New Intro with Keymaker")]
	public GameObject characterKeymaker;
	public Image keymakerImage;
	[Header("Card Received")]
	public Image cardReceivedRangeIcon;
	public Sprite shortRangeIcon;
	public Sprite mediumRangeIcon;
	[Header("Enhancing")]
	public GameObject flinkObject;
	public Image enhanceBgImage;
	[Header("HUD Soft Currency Text")]
	public Text softCurrencyText;
	public Text hardCurrencyText;
	[Header("Shop Screen")]
	public GameObject featuredCardItemPrefab;
	/// <summary>
	/// Packs offered in the fake shop. ProcessFakeCardPackPurchase only completes for a pack
	/// costing 300 in hard currency, the same amount GivePlayerFreeFish grants.
	/// </summary>
	[SerializeField] public CardPack[] tutorialCardPacks;
	private Card factionCardReceived;
	/// <summary>
	/// Overlay that is reparented onto whichever shop entry the player taps when it is not the
	/// accepted pack.
	/// </summary>
	public GameObject puppetBlocker;
	public Transform puppetBlockerBubbleSpawn;
	[Header("Fake Level Up")]
	public Image fakeLevelUpEnergyBar;
	public Image fakeLevelUpXPBar;
	public Text fakeLevelUpLevelText;
	[Header("Fake PVP")]
	public PVPPlayerEntryItem pvpPlayerEntryButton;
	public Text pvpResultScoreText;
	[HideInInspector]
	public List<BattleStepDetails> pvpBattleSteps;
	/// <summary>
	/// Opponent whose formation array fills the opponent grid in ZoomIntoPVPComplete, read row by
	/// row. It needs at least formationRows × formationColumns entries.
	/// </summary>
	public PVPOpponent tutorialPVPOpponent;
	/// <summary>
	/// Local Y targets for the PvP screen tweens: the key sits at 0 when not owned and at -46 when
	/// owned, and the bar sits at 87 on screen and 850 off screen.
	/// </summary>
	private float keyNotOwnedYPosition = 0f;
	private float keyOwnedYPosition = -46f;
	private float barOffScreenYPosition = 850f;
	private float barOnScreenYPosition = 87f;
	[Header("Fake Collections")]
	public Image collectionNewCardImage;
	public Text collectionCardNameText;
	/// <summary>
	/// The deck builder steps address range slots up to index 7 directly.
	/// DeckBuilderSelectSecondCardStep treats them in groups of five: 0–4, 5–9 and 10–14.
	/// </summary>
	[Header("Fake Deck Builder")]
	public List<TutorialRangeSlot> deckBuilderRangeSlots;
	
	/// <summary>
	/// Replaces the values in the startingPlayerStats with null equivalent values, and then overwrites the Game Manager's player stats with this object
	/// </summary>
	public void SetupPlayerStatsForTutorial() {
		// Starts with no creature pieces. Faction, leader and name are copied from whatever
		// GameManager holds before the swap below, so they must already be set there.
		startingPlayerStats.creaturePieces = new List<int>();
		startingPlayerStats.playerFaction = SingletonPersistent<GameManager>.Instance.playerStats.playerFaction;
		startingPlayerStats.leaderCardID = SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID;
		startingPlayerStats.playerName = SingletonPersistent<GameManager>.Instance.playerStats.playerName;
		// Energy is fixed at 8 and the maximum is set to match, so the player starts at 8 of 8.
		startingPlayerStats.currentQuestEnergy = 8;
		startingPlayerStats.maxQuestEnergy = startingPlayerStats.currentQuestEnergy;
		// Installs the template record. From here on, playerStats is read through GameManager.
		SingletonPersistent<GameManager>.Instance.playerStats = startingPlayerStats;
        // Later steps write fixed indexes 2 to 6 directly. For example, 3 IDs give 8 slots (0–7);
        // slots from the ID count upward stay null until something fills them.
        SingletonPersistent<GameManager>.Instance.currentCharacterDeck = new Card[playerCharacterDeckIDs.Length + 5];  //+5 for buffer room.
		for (int i = 0; i < playerCharacterDeckIDs.Length; i++)
		{
			// Slot i follows playerCharacterDeckIDs[i], and every ID must be present in the master
			// lookup.
			SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i] = new Card(SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[playerCharacterDeckIDs[i]]);
		}
		SingletonPersistent<GameManager>.Instance.currentStackCardDeck = new Card[playerStackDeckIDs.Length];
		for (int i = 0; i < playerStackDeckIDs.Length; i++)
		{	
			SingletonPersistent<GameManager>.Instance.currentStackCardDeck[i] = new Card(SingletonPersistent<GameManager>.Instance.masterStackCardDeckByCardID[playerStackDeckIDs[i]]);
		}
		SingletonPersistent<GameManager>.Instance.currentCreatureDeck = new Card[playerCreatureDeckIDs.Length];
		for (int i = 0; i < playerCreatureDeckIDs.Length; i++)
		{	
			SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i] = new Card(SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[playerCreatureDeckIDs[i]]);
		}

		// Slot 2 is given master card 29, assigned as is without new Card, and formation entry 2
		// is aimed at it. DisplayAllStartingCards later leaves this slot out.
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[2] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[29];
		playerFormationCards[2].cardIndex = 2;

		// Replace leader ID
		startingPlayerStats.leaderCardID = SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID;
		// The current leader ID goes into firstLeaderCardID and deck slot 3 before the template's
		// leaderCardID is set to 29 below.
		SingletonPersistent<GameManager>.Instance.firstLeaderCardID = SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID;
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[3] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID];
        Debug.Log(string.Concat("Starting faction : ", startingPlayerStats.playerFaction.ToString()));
		// The template's leader becomes 29, the same card ID placed in deck slot 2 above.
		startingPlayerStats.leaderCardID = 29;
        // Runs last, after every deck slot the formation may refer to has been filled.
        SingletonPersistent<GameManager>.Instance.PlayerFormationDownloaded(playerFormationCards);
	}

	public void StartTutorialBattle( int battleID ) {	
		Debug.Log("Starting tutorial quest " + battleID);
		// battleID indexes tutorialBattles directly, so it must be in range.
		TutorialBattle tut = tutorialBattles[ battleID ];

		// Only QuestBattle entries start. Any other type returns without doing anything.
		if( tut.battleType == BattleType.QuestBattle ) {
			// The steps are copied into a fresh list, so BattleManager receives its own List
			// rather than the serialized array. The visualization buffer is cleared before they
			// start, and BeginBattle is broadcast only after that.
			var battleSteps = new List<BattleStepDetails>( tut.battleSteps );
			Singleton<BattleManager>.Instance.ClearVisualizationBuffer();
			Singleton<BattleManager>.Instance.StartServerBattle( battleSteps );
            PlayMakerFSM.BroadcastEvent("BeginBattle");
		}
	}
	public void SetupTutorialBattle( int questID ) {
		// Builds the opponent and resets quest progress before BattleManager sets up the quest.
		// The camera rail then uses BattleManager's current quest ID rather than questID, at rail
		// position 0.
		SingletonPersistent<GameManager>.Instance.BuildOpponentFormation( questID );
		SingletonPersistent<GameManager>.Instance.playerStats.currentQuest = questID;
		SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled = 0;
		Singleton<BattleManager>.Instance.SetupQuestBattle( SingletonPersistent<GameManager>.Instance.quests[ questID ] );
		Singleton<MapManager>.Instance.MoveToBattleView( null );
    	Singleton<MapManager>.Instance.SetCameraRailPosition( Singleton<BattleManager>.Instance.myCurrentQuest.QuestID , 0 );
	}

	public void CheckTutorialBattleOver() {
		// The battle ends once kills reach the quest's card total; >= also ends it if the count
		// overshoots, such as 5 kills in a 4-card area. Exactly one of the two events is sent per
		// call.
		if( Singleton<BattleManager>.Instance.currentAreaCardsKilled >= Singleton<BattleManager>.Instance.myCurrentQuest.QuestAreaCardTotal ) {
			PlayMakerFSM.BroadcastEvent("EndTutorialBattle");
		}
		else {
			PlayMakerFSM.BroadcastEvent("ContinueTutorialBattle");
		}
	}

	public void ShowEndBattleEvent() {
		Debug.Log("SHOW THE KEYMAKER!");
		PlayMakerFSM.BroadcastEvent("ShowKeyMaker");
	}

	public void ShowAreaCompleteTutorial() {
	}

	public void UpdateBattleHandUI( bool activated ) {
		// Show or hide UI to help new player choose the correct card.
		if( activated ) {
			// The activated flag maps straight to the confirm button's active state.
			Singleton<BattleUIManager>.Instance.confirmButton.gameObject.SetActive(true);
		} else {
			Singleton<BattleUIManager>.Instance.confirmButton.gameObject.SetActive(false);
		}
	}
	
	public void SendEventToAnalytics( string description, string parameter ) {
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent(description, parameter);
	}
	public void SendEventToAnalyticsWithString2( string description, string parameter, string parameter2  ) {
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent(description, parameter, parameter2);
	}
	public void SendEventToAnalyticsWithString3( string description, string parameter, string parameter2, string parameter3  ) {
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent(description, parameter, parameter2, parameter3);
	}
	public void AnalyticsGoldPackCard1( string description, string parameter  ) {
    	// Reports the card in deck slot 3, the slot that setup fills with the leader and that the
    	// fake pack purchase shows as its drawn card.
    	string cardName = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[3].cardName;
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent(description, parameter, cardName);
	}
	public void AnalyticsSecondFactionChosen( string description, string parameter  ) {
    	string factionName = SingletonPersistent<GameManager>.Instance.playerStats.playerFaction.ToString();
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent(description, parameter, factionName);
	}
	public void AnalyticsAvatarSelected( string description, string parameter  ) {
    	string cardName = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[3].cardName;
		// Sends two names: the card in deck slot 3 and the master card matching
		// playerStats.leaderCardID. After ProcessFakeCardPackPurchase, both refer to the slot 3
		// card.
		string avatarName = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID].cardName;
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent(description, parameter, cardName, avatarName);
	}

	public void ShowWhiteFlashBackground() {
		StartCoroutine( AnimateWhiteFlashBG() );
	}

	IEnumerator AnimateWhiteFlashBG() {
		// The flash runs in three steps. It fades to opaque over 0.1 s, then starts a 3 s fade-out
		// while broadcasting ContinueCutscene so the cutscene carries on under it, and it switches
		// the image off once the wait ends.
		fullScreenWhiteBG.gameObject.SetActive(true);
		// The true argument makes CrossFadeAlpha ignore Time.timeScale.
		fullScreenWhiteBG.CrossFadeAlpha(1f, 0.1f, true);
		yield return new WaitForSeconds(0.1f);
		fullScreenWhiteBG.CrossFadeAlpha(0f, 3f, true);
		PlayMakerFSM.BroadcastEvent("ContinueCutscene");
		yield return new WaitForSeconds(3f);
		fullScreenWhiteBG.gameObject.SetActive(false);
	}

	public void ShowStarCameraBlur( bool show ) {
		// Enables or disables the Blur component on the star camera.
		characterStarCameraBlur.enabled = show;
	}

	public void FadeOutStar() {
		// Half-second ease in and out to fully transparent. FadeInStar runs the same tween back to
		// fully opaque.
		iTween.FadeTo(characterStar, iTween.Hash("alpha", 0f, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
	}

	public void FadeInStar() {
		iTween.FadeTo(characterStar, iTween.Hash("alpha", 1f, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
	}

	public void HorusTweenFadeFrom() {
		// Fades Horus in from alpha 0 to its current alpha over one second.
		iTween.FadeFrom(characterHorus, 0f, 1f);
	}

	public void FadeOutHorus() {
		// The fade and the shrink are two tweens with the same 0.5 s delay and 1.5 s time, so they
		// start and end together. The scale ends at 0.8 in X and Y, with Z kept at 1.
		iTween.FadeTo(characterHorus, iTween.Hash("alpha", 0f, "time", 1.5f, "delay", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
		iTween.ScaleTo(characterHorus, iTween.Hash("scale", new Vector3(0.8f, 0.8f, 1f), "time", 1.5f, "delay", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
	}

	public void FadeOutKeymaker() {
		// A 0.01 s fade hides the image almost at once, ready for FadeInKeymaker to fade it back
		// up.
		keymakerImage.CrossFadeAlpha(0f, 0.01f, false);
	}

	public void FadeInKeymaker() {		
		StartCoroutine( AnimateKeymaker() );
	}

	IEnumerator AnimateKeymaker() {
		// Fades the image in and slides the character to local (1, 0, 0), both over 0.3 s.
		// FinishedAnimate is broadcast once that time has passed.
		keymakerImage.CrossFadeAlpha(1f, 0.3f, false);
		iTween.MoveTo(characterKeymaker, iTween.Hash("position", new Vector3(1f, 0, 0), "time", 0.3f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
		yield return new WaitForSeconds(0.3f);
		PlayMakerFSM.BroadcastEvent("FinishedAnimate");
	}

	public void PlayRabbitBrotherRevealSound() {
		SingletonPersistent<AudioManager>.Instance.PlayAudioEffectWithVolume("winBattleKeyRevealed" ,0.3f);
	}

	public void FadeEnhanceBackground() {
		// ValueTo tweens a plain number from 0 to 0.78 over 1.5 s. Each value is passed by name to
		// UpdateEnhanceBackgroundAlpha on this object, so that method's name must stay exactly as
		// written.
		Hashtable imageAlpha = iTween.Hash("from", 0, "to", 0.78f, "time", 1.5f, "onupdate", "UpdateEnhanceBackgroundAlpha");
		iTween.ValueTo(gameObject, imageAlpha);
	}

	void UpdateEnhanceBackgroundAlpha(float alphaValue) {
		// The colour stays black; only the alpha follows the tween, ending at 0.78.
		enhanceBgImage.color = new Color(0f, 0f, 0f, alphaValue);
	}

	public void ScaleUpFlink() {
		// Grows to double size in X and Y after a 0.5 s delay, keeping Z at 1.
		iTween.ScaleTo(flinkObject, iTween.Hash("scale", new Vector3(2f, 2f, 1f), "time", 1.5f, "delay", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
	}

	public void MaxLevelFlink() {
		// Sets the card in deck slot 0 to level 30; the enhance screen methods open this same
		// slot. The 3D battle UI is then told about the change.
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[0].level = 30;
		Singleton<Battle3DUIManager>.Instance.TutorialChangeFlinkLevel();
	}

	public void DisplayAllStartingCards() {
		// Fills deck slots 4 to 6 from the player's faction, treating any faction other than
		// Mayhem or Mischief as Misery. Each of these calls also broadcasts its faction event and
		// sets secondFactionSelected.
		if (SingletonPersistent<GameManager>.Instance.playerStats.playerFaction == FactionType.Mayhem)
		{
			CollectionMayhemSelected();
		}
		else if (SingletonPersistent<GameManager>.Instance.playerStats.playerFaction == FactionType.Mischief)
		{
			CollectionMischiefSelected();
		}
		else
		{
			CollectionMiserySelected();
		}

		// The six result places hold the deck minus slot 2. With a 7-slot deck, indexes 0, 1, 3,
		// 4, 5 and 6 fill places 0 to 5, so the deck must have at most seven slots for every copy
		// to fit.
		Card[] cardPackResult = new Card[6];
		int index = 0;

		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length; i++) {
            if (i == 2) continue;
			cardPackResult[index] = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i];

            // Reading cardName here means every copied slot must hold a card.
            Debug.Log(cardPackResult[index].cardName + "," + i + " Rarity: " + cardPackResult[index].rarity);
			index++;
		}

		// Formation entries are set before the pack result is shown. Formation slots 3, 1 and 0
		// get deck indexes 0, 1 and 3.
		TutorialAddCardToFormation();
		TutorialAddCardToFormation2();
		TutorialAddCardToFormation3();

		Singleton<CardPackOpeningManager>.Instance.CardPackResultReceived(true, cardPackResult);
	}

	public void DisplayStartingCard() {
		// Each DisplayStartingCard method shows one fixed card through the pack opening screen. It
		// indexes masterCharacterDeck, not the ByCardID lookup used elsewhere in this class.
		Card cardToDisplay = SingletonPersistent<GameManager>.Instance.masterCharacterDeck[89]; //ID for Luck
		Card[] cardPackResult = new Card[1] { cardToDisplay };
		Singleton<CardPackOpeningManager>.Instance.CardPackResultReceived(true, cardPackResult);
	}
	public void DisplayStartingCard2() {
		Card cardToDisplay = SingletonPersistent<GameManager>.Instance.masterCharacterDeck[10]; //ID for Belladonna
		Card[] cardPackResult = new Card[1] { cardToDisplay };
		Singleton<CardPackOpeningManager>.Instance.CardPackResultReceived(true, cardPackResult);
	}
	public void DisplayStartingCard3() {
		Card cardToDisplay = SingletonPersistent<GameManager>.Instance.masterCharacterDeck[45]; //ID for Perkele
		Card[] cardPackResult = new Card[1] { cardToDisplay };
		Singleton<CardPackOpeningManager>.Instance.CardPackResultReceived(true, cardPackResult);
	}

	public void PlayHomeScreenMusic() {
		SingletonPersistent<AudioManager>.Instance.BeginMainMusic(false);
	}

	public void PlayQuestScreenMusic() {
		SingletonPersistent<AudioManager>.Instance.BeginQuestingMusic(false);
	}

	public void SaveCoinHUDValue() {
		int hudValue = 0;
		// Reads the coin count back from the HUD text. "450" stores 450, while text that is not a
		// plain integer, such as "1,250", makes TryParse fail, leaving hudValue at 0 and the coins
		// at 0.
		int.TryParse(softCurrencyText.text, out hudValue);
		Debug.Log("Tutorial: SET COINS to " + hudValue);
		SingletonPersistent<GameManager>.Instance.playerStats.currentCoins = hudValue;
	}

	public void GivePlayerFreeFish() {
		// Sets gems to exactly 300 rather than adding to them, which covers the 300 hard-currency
		// pack the fake shop accepts. The HUD text is then updated to match.
		SingletonPersistent<GameManager>.Instance.playerStats.currentGems = 300;
		hardCurrencyText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentGems.ToString();
	}

	public void DeductFishFromIrene() {
		// Sets gems straight to 0 rather than subtracting a price, and updates the HUD text.
		SingletonPersistent<GameManager>.Instance.playerStats.currentGems = 0;
		hardCurrencyText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentGems.ToString();
	}

	public void DeductCoinsFromEnhance() {
		// The cost comes from GameManager's enhance formula with arguments 1 and 30. It is
		// subtracted from coins and the HUD text is refreshed.
		int cost = SingletonPersistent<GameManager>.Instance.ComputeEnhanceCost(1, 30);
		Debug.Log("Tutorial: ENHANCE cost is " + cost);
		SingletonPersistent<GameManager>.Instance.playerStats.currentCoins -= cost;
		softCurrencyText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentCoins.ToString();
	}

	public void DisplayFakeAreaCompleteWindow() {
		// Shows the results panel and redraws the current quest's path at 0.08. It then animates
		// the path for the FSM's CurrentTutorialQuestID, using 3 for quest 0 and 4 for any other
		// ID, and hides the key drop layer last.
		Singleton<BattleUIManager>.Instance.battleResultsPanel.SetActive(true);
		Singleton<MapManager>.Instance.AnimateQuestPathProgress( Singleton<BattleManager>.Instance.myCurrentQuest.QuestID , 0.08f, true );
		int mapID = PlayMakerGlobals.Instance.Variables.GetFsmInt("CurrentTutorialQuestID").Value;
		if (mapID == 0) {
			Singleton<MapManager>.Instance.AnimateQuestPathProgress( mapID, 3f, true );
		} else {
			Singleton<MapManager>.Instance.AnimateQuestPathProgress( mapID, 4f, true );
		}
		Singleton<BattleUIManager>.Instance.keyDropLayer.SetActive(false);
	}

	public void GoToMapViewFromBattle() {
		// Hides the battle UI and both HUD parts. LoadTutorialProgress also calls this when
		// resuming at steps 6 and 7.
		Singleton<BattleUIManager>.Instance.HideBattleGoToMapTutorial();
		Singleton<HUDUIManager>.Instance.ShowHUD(false);
		Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(false);
	}

	public void UpdateTutorialMapLastAreaTiles(int questID) {
	}

	public void HideFakeAreaCompleteWindow() {
		// Hide the fake area complete window
		Singleton<BattleUIManager>.Instance.battleResultsPanel.SetActive(false);
	}

	public void ContinueNextTutorialArea() {
		// Requests details for the quest after BattleManager's current one; for example, quest 2
		// leads to a request for quest 3.
		SingletonPersistent<GameManager>.Instance.RequestQuestDetails( Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1 );
	}

	public void FakeLevelUpChangeEnergyColor() {
		// factionColors is indexed by the FactionType's integer value, so its order must follow
		// the enum.
		Color playerColor = SingletonPersistent<GameManager>.Instance.factionColors[ (int)SingletonPersistent<GameManager>.Instance.playerStats.playerFaction ];
		fakeLevelUpEnergyBar.color = playerColor;
	}

	public void FakeLevelUpChangeArrowColorByFaction( GameObject arrow ) {
		// GetComponentInChildren checks the arrow object itself before its children and skips
		// inactive ones by default. If it finds no Image, the colour is left unchanged and an
		// error is logged.
		Image circleArrow = arrow.GetComponentInChildren<Image>();
		Color playerColor = SingletonPersistent<GameManager>.Instance.factionColors[ (int)SingletonPersistent<GameManager>.Instance.playerStats.playerFaction ];

		if ( circleArrow != null ) {
			circleArrow.color = playerColor;
		} else {
			Debug.LogError("Error at Fake Level Up Screen: Arrow has no Image component");
		}
	}

	public void FakeLevelUpUpdateXPBar( float newValue ) {
		// The bar's present fill is passed in as the starting value of the animation.
		StartCoroutine(AnimateXPBar(newValue, fakeLevelUpXPBar.fillAmount));
	}

	public void FakeLevelUpUpdateEnergyBar( float newValue ) {
		StartCoroutine(AnimateEnergyBar(newValue, fakeLevelUpEnergyBar.fillAmount));
	}

	public void FakeLevelUpSetLevelText( int level ) {
		fakeLevelUpLevelText.text = level.ToString();
	}

	IEnumerator AnimateXPBar( float newXp, float prevXp ) {
		float t = 0.0f;
		// Each frame sets the fill to prevXp minus curve(t) × (prevXp − newXp), capped at 0.5. For
		// example, prev 0.2 and new 0.4 give a difference of −0.2, and the fill reaches 0.4 when
		// the curve reads 1; a new value of 0.8 would stop at the 0.5 cap.
		float differenceXp = prevXp - newXp;
		AnimationCurve barSpeedCurve = Singleton<HUDUIManager>.Instance.barSpeedCurve;
		float maxBarIncrement = 0.5f;

		var animationComplete = false;

		while (!animationComplete) {
			// Once t passes the last key's time, it is clamped there and one final frame is drawn
			// at the curve's end before the loop stops. This reads the last key, so the curve
			// needs at least one.
			if( t > barSpeedCurve.keys[barSpeedCurve.keys.Length - 1].time ) {
				t = barSpeedCurve.keys[barSpeedCurve.keys.Length - 1].time;
				animationComplete = true;
			}

			float xpReduction = barSpeedCurve.Evaluate(t) * differenceXp;
			fakeLevelUpXPBar.fillAmount = Mathf.Min( maxBarIncrement,  (prevXp - xpReduction) );
			
			// Time.deltaTime is scaled time, so the bar does not advance while Time.timeScale is
			// 0.
			t += Time.deltaTime;

			yield return null;
		}

		yield return null;
	}

	IEnumerator AnimateEnergyBar( float newEnergy, float prevEnergy ) {
		float t = 0.0f;
		// Same scheme as AnimateXPBar, applied to the energy bar with the same 0.5 cap.
		float differenceEnergy = prevEnergy - newEnergy;
		AnimationCurve barSpeedCurve = Singleton<HUDUIManager>.Instance.barSpeedCurve;
		float maxBarIncrement = 0.5f;

		bool animationComplete = false;

		while (!animationComplete) {

			if( t > barSpeedCurve.keys[barSpeedCurve.keys.Length - 1].time ) {
				t = barSpeedCurve.keys[barSpeedCurve.keys.Length - 1].time;
				animationComplete = true;
			}

			float energyReduction = barSpeedCurve.Evaluate(t) * differenceEnergy;
			fakeLevelUpEnergyBar.fillAmount = Mathf.Min( maxBarIncrement, ( prevEnergy - energyReduction ) );
			
			t += Time.deltaTime;

			yield return null;
		}

		yield return null;
	}

	public void TutorialCutsceneBlockerClicked() {
		// A tap first deals with text that is still animating. Playing legacy TextFx effects are
		// jumped to their end and the tap is used up; if any TextFxUGUI animation is still
		// playing, the tap is ignored. DisplayNextDialogue is broadcast only when nothing was
		// playing or no DialogueText object is set.
		bool playing = false;

		GameObject dialogueTextObject = PlayMakerGlobals.Instance.Variables.FindFsmGameObject("DialogueText").Value;

		if( dialogueTextObject != null ) {
            TextFx.LegacyContent.EffectManager[] effectManagers = dialogueTextObject.GetComponentsInChildren<TextFx.LegacyContent.EffectManager>();
            TextFxUGUI[] textFxUGUIs = dialogueTextObject.GetComponentsInChildren<TextFxUGUI>();

            foreach (TextFx.LegacyContent.EffectManager em in effectManagers) {
                if (em.Playing) {
                    playing = true;
                    // Every playing legacy effect is ended, not only the first one, before the
                    // UGUI check runs.
                    em.SetEndState();
                }
            }

            foreach (TextFxUGUI tf in textFxUGUIs) {
                if (tf.AnimationManager.Playing) {
                    // Returning here skips the advance and leaves the UGUI animation to finish on
                    // its own.
                    return;
                }
            }
        }

		if (!playing) {
			PlayMakerFSM.BroadcastEvent( "DisplayNextDialogue" );
		}

		return;
	}

	public void InitializeTutorialQuestPathLight( int currQuestID ) {
		// Makes the same 0.08 path call that DisplayFakeAreaCompleteWindow makes for the current
		// quest, but for a given quest ID.
		Singleton<MapManager>.Instance.AnimateQuestPathProgress( currQuestID , 0.08f, true );
	}

	public void SetHUDImage() {
		HUDUIManager manager = Singleton<HUDUIManager>.Instance;
		// cardSprites is indexed by leader card ID and playerLevels by the current level, so both
		// must cover those values. The HUD is refreshed after the avatar and the bars are set.
		manager.SetPlayerAvatar( SingletonPersistent<GameManager>.Instance.cardSprites[ SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID ] );
		manager.SetEnergyAndXPValues(	SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy, 
										SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy,
										SingletonPersistent<GameManager>.Instance.playerStats.currentExperience, 
										SingletonPersistent<GameManager>.Instance.playerLevels[ SingletonPersistent<GameManager>.Instance.playerStats.currentLevel ].xpToNextLevel );
		manager.RefreshHUD(false);
	}

	public void UpdateRangeIcon( int rangeNumber ) {
		// 1 shows the short-range icon and 2 the medium one. Any other value leaves the previous
		// sprite in place.
		if (rangeNumber == 1) {
			cardReceivedRangeIcon.sprite = shortRangeIcon;
		}
		else if( rangeNumber == 2 ) {
			cardReceivedRangeIcon.sprite = mediumRangeIcon;
		}
	}

	public void MoveFromMapToBattle( int questID ) {
		// The same camera move SetupTutorialBattle makes, without building a battle.
		Singleton<MapManager>.Instance.MoveToBattleView( null );
    	Singleton<MapManager>.Instance.SetCameraRailPosition( questID , 0 );
	}

	public void BeginIntroMusic() {
    	SingletonPersistent<AudioManager>.Instance.BeginIntroMusic( false );
	}

	public void TutorialSetPlayerXP( int xp ) {
		SingletonPersistent<GameManager>.Instance.playerStats.currentExperience = xp;
	}

	public void TutorialSetPlayerEnergy( int currEnergy, int maxEnergy ) {
		SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy = currEnergy;
		SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy = maxEnergy;
	}

	public void TutorialDeductEnergy() {
		SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy--;
	}

	public void CheckWillLevelUp() {
		// ReadyToLevelUp is sent only when TutorialXP is at least 6 and LevelUpTutorialComplete is
		// still false. Otherwise nothing is broadcast.
		if( PlayMakerGlobals.Instance.Variables.GetFsmInt("TutorialXP").Value >= 6 && !PlayMakerGlobals.Instance.Variables.GetFsmBool("LevelUpTutorialComplete").Value ) {
			PlayMakerFSM.BroadcastEvent("ReadyToLevelUp");
		}
	}

	public void SetNewHUDValues( int level ) {
		// At the given level, energy is set full (current and maximum both equal baseEnergy) and
		// XP is set to 0 out of that level's xpToNextLevel.
		Singleton<HUDUIManager>.Instance.SetEnergyAndXPValues( SingletonPersistent<GameManager>.Instance.playerLevels[level].baseEnergy, 
														       SingletonPersistent<GameManager>.Instance.playerLevels[ level ].baseEnergy, 
															   0, 
															   SingletonPersistent<GameManager>.Instance.playerLevels[ level ].xpToNextLevel );
	}

	public void TutorialPlayerLevelUp() {
		// The level is raised and XP zeroed before SetNewHUDValues reads playerLevels at the new
		// level, so playerLevels must hold an entry for it.
		SingletonPersistent<GameManager>.Instance.playerStats.currentLevel++;
		SingletonPersistent<GameManager>.Instance.playerStats.currentExperience = 0;
		Singleton<HUDUIManager>.Instance.ResetCircularBars();
		SetNewHUDValues( SingletonPersistent<GameManager>.Instance.playerStats.currentLevel );
		Singleton<HUDUIManager>.Instance.SetPlayerLevelText();		
		Singleton<LevelUpUIManager>.Instance.ShowLevelUpScreen(true);
	}

	public void TutorialAddCardToFormation() {
        // Each formation helper replaces one entry of GameManager's playerFormationCards with a
        // new one-card Character entry, so calling it again just overwrites the same slot. This
        // one puts deck index 0 in formation slot 3.
        PlayerFormationCard cardToAdd = new PlayerFormationCard();
		cardToAdd.cardType = CardType.Character;
		cardToAdd.cardIndex = 0;
		cardToAdd.cardQuantity = 1;
        SingletonPersistent<GameManager>.Instance.playerFormationCards[3] = cardToAdd;

	}

	public void TutorialAddCardToFormation2() {
		// Puts deck index 1 in formation slot 1.
		PlayerFormationCard cardToAdd2 = new PlayerFormationCard();
		cardToAdd2.cardType = CardType.Character;
		cardToAdd2.cardIndex = 1;
		cardToAdd2.cardQuantity = 1;
		SingletonPersistent<GameManager>.Instance.playerFormationCards[1] = cardToAdd2;
	}

	public void TutorialAddCardToFormation3() {
		// Puts deck index 3 in formation slot 0.
		PlayerFormationCard cardToAdd3 = new PlayerFormationCard();
		cardToAdd3.cardType = CardType.Character;
		cardToAdd3.cardIndex = 3;
		cardToAdd3.cardQuantity = 1;
		SingletonPersistent<GameManager>.Instance.playerFormationCards[0] = cardToAdd3;
	}

	public void AddCardToFormation4() {
		// Puts deck indexes 5 and 6 in formation slots 4 and 7. These are the same numbers the
		// deck builder placement steps use for deck cards and formation slots.
		PlayerFormationCard cardToAdd4 = new PlayerFormationCard();
		cardToAdd4.cardType = CardType.Character;
		cardToAdd4.cardIndex = 5;
		cardToAdd4.cardQuantity = 1;
		SingletonPersistent<GameManager>.Instance.playerFormationCards[4] = cardToAdd4;

		PlayerFormationCard cardToAdd5 = new PlayerFormationCard();
		cardToAdd5.cardType = CardType.Character;
		cardToAdd5.cardIndex = 6;
		cardToAdd5.cardQuantity = 1;
		SingletonPersistent<GameManager>.Instance.playerFormationCards[7] = cardToAdd5;
	}	

	public void TutorialBattleCallAnalytics() {
		// Both FSM values are raised by one. For example, step count 0 in quest ID 2 gives the
		// parameter "quest3Tap1".
		int tutorialCounter = PlayMakerGlobals.Instance.Variables.GetFsmInt("TutorialBattleStepCount").Value + 1;
		int tutorialQuestID = PlayMakerGlobals.Instance.Variables.GetFsmInt("CurrentTutorialQuestID").Value + 1;
		Debug.Log("Log analytics event " + tutorialQuestID + "-" + tutorialCounter);
    	string parameter = "quest" + tutorialQuestID + "Tap" + tutorialCounter;
    	string description = PlayMakerGlobals.Instance.Variables.GetFsmString("tutorialEventName").Value;
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent(description, parameter);
	}

	public void TutorialBattleCheckMidwayEvent() {
		// These values are used without the +1. Step 4 of quest 3 triggers EnhanceEvent, step 3 of
		// quest 4 triggers KeymakerEvent, and anything else sends NoEvent, so exactly one event
		// goes out per call.
		int tutorialCounter = PlayMakerGlobals.Instance.Variables.GetFsmInt("TutorialBattleStepCount").Value;
		int tutorialQuestID = PlayMakerGlobals.Instance.Variables.GetFsmInt("CurrentTutorialQuestID").Value;

		if (tutorialCounter == 4 && tutorialQuestID == 3) {			
			PlayMakerFSM.BroadcastEvent("EnhanceEvent");
		}
		else if (tutorialCounter == 3 && tutorialQuestID == 4) {			
			PlayMakerFSM.BroadcastEvent("KeymakerEvent");
		}
		else {						
			PlayMakerFSM.BroadcastEvent("NoEvent");
		}
	}

	public void TutorialOpenEnhanceScreen() {

		// Tutorial screen opens up to the first card in the character deck
		int indexOfFumina = 0;
		// Slot 0 holds the same card that MaxLevelFlink raises and TutorialEnhanceButtonClicked
		// upgrades.
		Card cardToDisplay = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[ indexOfFumina ];
		List<Card> allCards;

		// Only the one card being upgraded is shown.
		var myCurrentHand = new List<Card>();
		myCurrentHand.Add( cardToDisplay );
		allCards = myCurrentHand;


		Singleton<FullScreenUpgradeableUIManager>.Instance.InitWithCardList( cardToDisplay, FullScreenViewMode.DeckBuilder, allCards );
	}

	public void TutorialForceMaxLevelEnhance() {
		// Freezes the upgrade scroll at 0.93. TutorialEnhanceButtonClicked uses the same call to
		// set it back to 0.
		Singleton<FullScreenUpgradeableUIManager>.Instance.FreezeUpgradeScrollAt( false, 0.93f );
	}
	
	public void TutorialEnhanceButtonClicked() {
		// Get the card
		int indexOfFumina = 0;
		Card cardToDisplay = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[ indexOfFumina ];
		
		// Max out card
		Singleton<UpgradeResultsScreenUIManager>.Instance.SimulateTutorialEnhanceAnimation( cardToDisplay );
		// Reset back to normal for real gameplay
		Singleton<FullScreenUpgradeableUIManager>.Instance.FreezeUpgradeScrollAt( false, 0f );
		// Refresh HUD
		Singleton<HUDUIManager>.Instance.RefreshHUD(false);
		// Hide UpgradeCardWindow
		Singleton<FullScreenUpgradeableUIManager>.Instance.TutorialHideWindow();
	}

	public void CloseEnhanceResultScreen() {		
		// Closes the results screen before telling the FSM that the stats window is closing.
		Singleton<UpgradeResultsScreenUIManager>.Instance.TutorialCloseEnhanceScreen();
		PlayMakerFSM.BroadcastEvent("CloseCardStatsWindow");
	}

	public void TutorialShopButtonClicked() {
		PlayMakerFSM.BroadcastEvent("CardPackButtonClicked");
	}

	public void DisplaySpeechBubbleAt( GameObject bubbleDestination, string message, bool isLeft ) {
		SpeechBubbleOrientation orientation;
		// isLeft only picks the side. This method uses the bottom orientations, and
		// DisplaySpeechBubbleAtDownward uses the top ones.
		if (isLeft) {
			orientation = SpeechBubbleOrientation.bottomLeft;
		}
		else {
			orientation = SpeechBubbleOrientation.bottomRight;
		}

		Singleton<SpeechBubbleManager>.Instance.ShowSpeechBubble( true, message, bubbleDestination.transform, orientation, true );
	}

	public void DisplaySpeechBubbleAtDownward( GameObject bubbleDestination, string message, bool isLeft ) {
		SpeechBubbleOrientation orientation;
		if (isLeft) {
			orientation = SpeechBubbleOrientation.topLeft;
		}
		else {
			orientation = SpeechBubbleOrientation.topRight;
		}

		Singleton<SpeechBubbleManager>.Instance.ShowSpeechBubble( true, message, bubbleDestination.transform, orientation, true );
	}

	public void TutorialDisplayShopScreen() {
		Singleton<StoreScreenUIManager>.Instance.ShowCardPanel(true, tutorialCardPacks);
	}

	public void ProcessFakeCardPackPurchase( CardPack tutorialPackToDraw, ShopCardItemEntry entry) {
		// Only the pack costing 300 in hard currency completes. It shows deck slot 3 as the drawn
		// card, makes that card the leader in both the template and the live stats, and updates
		// the avatar. Any other pack is refused with the blocker and a speech bubble.
		if (tutorialPackToDraw.cost == 300 && tutorialPackToDraw.currency == InGameCurrency.Hard) {
			Singleton<UpgradeResultsScreenUIManager>.Instance.TutorialShowCardDrawn( SingletonPersistent<GameManager>.Instance.currentCharacterDeck[3] );
			PlayMakerFSM.BroadcastEvent("FakePurchaseComplete");
            startingPlayerStats.leaderCardID = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[3].cardID;
    		SingletonPersistent<GameManager>.Instance.playerStats.leaderCardID = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[3].cardID;
    		Singleton<HUDUIManager>.Instance.SetPlayerAvatar( SingletonPersistent<GameManager>.Instance.cardSprites[ SingletonPersistent<GameManager>.Instance.currentCharacterDeck[3].cardID ] );
		}
		else {
			PlayMakerFSM.BroadcastEvent("DisplayPuppetBlocker");
			// SetParent keeps the world position, so localPosition is zeroed afterwards to place
			// the blocker at the tapped entry image's origin.
			puppetBlocker.transform.SetParent( entry.entryImage.transform );
			puppetBlocker.GetComponent<RectTransform>().localPosition = Vector3.zero;
			Singleton<SpeechBubbleManager>.Instance.ShowSpeechBubble(true, "mTutGetGoldPack", puppetBlockerBubbleSpawn, SpeechBubbleOrientation.bottomLeft, true);
			// Resets ShopClickedGoldOnly to false after a wrong pick.
			PlayMakerGlobals.Instance.Variables.GetFsmBool("ShopClickedGoldOnly").Value = false;
		}
	}

	public void TutorialShopBackButtonPressed() {
		PlayMakerFSM.BroadcastEvent("ExitShop");
	}

	public void InitFakePVPBattle() {
		Debug.Log("Start fake PVP Battle!");
		StartCoroutine( PrepareFakePVPBattle() );
	}

	IEnumerator PrepareFakePVPBattle() {		
		// Input is off while the entry button flashes for 0.4 s. If the button is missing, an
		// error is logged and there is no wait, but input is restored and BeginFakePVPBattle is
		// broadcast either way.
		Singleton<UIManager>.Instance.DisableInput();
		if (pvpPlayerEntryButton != null) {
			pvpPlayerEntryButton.FlashButton();
			yield return new WaitForSeconds(0.4f);
		} else {
			Debug.LogError("Error, pvpPlayerEntryButton is null!");
		}
		Singleton<UIManager>.Instance.EnableInput();

		PlayMakerFSM.BroadcastEvent("BeginFakePVPBattle");
	}

	public void ZoomIntoPVPComplete() {
		// PvP energy is set to 8 and the creature piece to 4 before the battle is built.
		SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy = 8;
		Singleton<PVPCreatureScreenUIManager>.Instance.PlayerSelected(tutorialPVPOpponent);
		Singleton<BattleManager>.Instance.currentPVPCreaturePiece = 4;
		// The opponent grid is cleared, so only this opponent's cells remain. The formation is
		// then read row by row, with index = row × formationColumns + column; with 5 columns, row
		// 1 column 2 reads formation[7].
		SingletonPersistent<GameManager>.Instance.opponentFormation.Clear ();
		int i = 0;
		for (int j = 0; j < SingletonPersistent<GameManager>.Instance.formationRows ; j++)
		{
			for (int k = 0; k < SingletonPersistent<GameManager>.Instance.formationColumns ; k++)
			{
				GridPosition gridTemp = new GridPosition(j, k);
				SingletonPersistent<GameManager>.Instance.opponentFormation.Add (gridTemp , tutorialPVPOpponent.formation[i]);
				i++;
			}
		}

		// The loading screen comes first. Then the PvP and map views are hidden and the battle
		// type is set to PVPEventBattle before the battle UI coroutine starts.
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		// Hide the screen
		Singleton<PVPCreatureScreenUIManager>.Instance.ShowPVPCreatureScreen(false);
		Singleton<MapManager>.Instance.ShowMap(false);

		Singleton<BattleManager>.Instance.currentBattleType = BattleType.PVPEventBattle;
		// This coroutine is started on TutorialManager, so it stops if this object is disabled or
		// destroyed.
		StartCoroutine(Singleton<BattleUIManager>.Instance.PVPOpponentStartBattleTutorial());
		Singleton<BattleUIManager>.Instance.UpdateBattleUI( BattleUIManager.BattleUIState.InBatte );
		StartCoroutine( BeginFakePVPBattle() );
	}

	public void AnimatePVPCardsEntry() {
	}

	public void HardcodeFakePVPScore() {
		StartCoroutine( HardcoreFakePVPScoreDelay() );
	}

	IEnumerator HardcoreFakePVPScoreDelay() {
		// Waits 0.01 s, then writes 428, the total that SetFakePVPScore builds from 150 + 210 +
		// 68.
		yield return new WaitForSeconds(0.01f);
		pvpResultScoreText.text = "428";
		yield return null;
    }

	public void PVPScreenSlideBarToScreen( GameObject myKey, GameObject myBar, float time) {
		// The key and the bar move together with no delay, both in local space. The key goes to
		// the not-owned Y of 0 and the bar to the on-screen Y of 87.
		iTween.MoveTo(myKey, iTween.Hash("y", keyNotOwnedYPosition, "time", time, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
		iTween.MoveTo(myBar, iTween.Hash("y", barOnScreenYPosition, "time", time, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
	}

	public void PVPScreenMoveKeyNotOwned( GameObject myKey, float time, float delay ) {
		// Only Y changes, in local space, after the given delay; the other axes stay where they
		// are.
		iTween.MoveTo(myKey, iTween.Hash("y", keyNotOwnedYPosition, "time", time, "islocal", true, "delay", delay, "easetype", iTween.EaseType.easeInOutQuad));
	}

	public void PVPScreenMoveKeyOwned( GameObject myKey, float time, float delay ) {
		iTween.MoveTo(myKey, iTween.Hash("y", keyOwnedYPosition, "time", time, "islocal", true, "delay", delay, "easetype", iTween.EaseType.easeInOutQuad));
	}

	public void PVPScreenMoveBarUpward( GameObject myBar, float time, float delay ) {
		iTween.MoveTo(myBar, iTween.Hash("y", barOffScreenYPosition, "time", time, "islocal", true, "delay", delay, "easetype", iTween.EaseType.easeInOutQuad));
	}

	IEnumerator BeginFakePVPBattle() {		
		// Polls once per frame until the 3D UI reports that cards have stopped appearing, then
		// waits another 2 s.
		while( Singleton<Battle3DUIManager>.Instance.CardsAppearing ) {
			yield return null;
		}

		yield return new WaitForSeconds(2.0f);

		// The list is cleared first so repeated fake battles do not pile up steps. Unlike
		// StartTutorialBattle, entry 5 is replayed whatever its battleType is.
		pvpBattleSteps.Clear();

		// Hardcode battle sequence here
		for( int i = 0; i < tutorialBattles[5].battleSteps.Length; i++ ) {
			pvpBattleSteps.Add( tutorialBattles[5].battleSteps[i] );
		}

		Singleton<BattleManager>.Instance.StartServerBattle( pvpBattleSteps );
	}

	public void SetFakePVPScore( BattleUIManager battleManager ) {
		// Fixed score parts: 150 and 210 star points plus a 68 survival bonus give the 428 shown
		// in both totals.
		battleManager.starPoints[0].text = "150";
		battleManager.starPoints[1].text = "210";
		battleManager.survivalBonus.text = "68";
		battleManager.pointsTotal.text = "428";
		battleManager.quickPointsTotal.text = "428";
	}

	public void EndFakePVPBattle() {
		PlayMakerFSM.BroadcastEvent("EndFakePVPBattle");
	}

	public void DisplayCreatureUnlockScreen() {
		// Opening and closing both pass the first entry of masterCreatureDeck.
		Singleton<CreatureUnlockUIManager>.Instance.ShowCreatureUnlockPanel( true, SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0] );
	}

	public void CloseCreatureUnlockScreen() {
		Singleton<CreatureUnlockUIManager>.Instance.ShowCreatureUnlockPanel( false, SingletonPersistent<GameManager>.Instance.masterCreatureDeck[0] );
	}

	public void DisplayCollectionsScreen() {
		PlayMakerFSM.BroadcastEvent("GoToCollectionScreen");
	}

	public void GetPlayerFaction() {
		FactionType playerFaction = SingletonPersistent<GameManager>.Instance.playerStats.playerFaction;
		// Any faction other than the three named logs an error and falls back to MiserySelected,
		// so exactly one of the three events is always sent.
		if (playerFaction == FactionType.Misery) {
			PlayMakerFSM.BroadcastEvent("MiserySelected");
		}
		else if (playerFaction == FactionType.Mischief) {
			PlayMakerFSM.BroadcastEvent("MischiefSelected");
		} else if (playerFaction == FactionType.Mayhem) {
			PlayMakerFSM.BroadcastEvent("MayhemSelected");
		}
		else {
			Debug.LogError("Error, player has no starting faction, returning Misery to prevent a block.");
			PlayMakerFSM.BroadcastEvent("MiserySelected");
		}
	}

	public void CollectionMiserySelected() {
		// Each Collection…Selected method fills deck slots 4 to 6 with three fixed master cards,
		// sets the faction, stores a number in secondFactionSelected and broadcasts the faction
		// event. Slot 6 must exist, which needs at least two starting character IDs at setup.
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[4] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[0];
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[5] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[6];
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[6] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[1];
		SingletonPersistent<GameManager>.Instance.playerStats.playerFaction = FactionType.Misery;
		// Misery stores 0, Mayhem 1 and Mischief 2. LoadTutorialProgress casts the saved number
		// straight back to FactionType, so these must equal the enum's values.
		PlayMakerGlobals.Instance.Variables.GetFsmInt("secondFactionSelected").Value = 0;
		PlayMakerFSM.BroadcastEvent("MiserySelected");
	}

	public void CollectionMischiefSelected() {
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[4] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[72];
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[5] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[73];
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[6] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[74];
		SingletonPersistent<GameManager>.Instance.playerStats.playerFaction = FactionType.Mischief;
		PlayMakerGlobals.Instance.Variables.GetFsmInt("secondFactionSelected").Value = 2;
		PlayMakerFSM.BroadcastEvent("MischiefSelected");
	}

	public void CollectionMayhemSelected() {
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[4] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[37];
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[5] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[42];
		SingletonPersistent<GameManager>.Instance.currentCharacterDeck[6] = SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[38];
		PlayMakerGlobals.Instance.Variables.GetFsmInt("secondFactionSelected").Value = 1;
		SingletonPersistent<GameManager>.Instance.playerStats.playerFaction = FactionType.Mayhem;
		PlayMakerFSM.BroadcastEvent("MayhemSelected");
	}

	public void CollectionDisplayNewCard1() {
		// Each CollectionDisplayNewCard method shows one of deck slots 4, 5 and 6 in turn: the
		// name, the range icon through UpdateRangeIcon, and a sprite loaded from Resources at
		// CardImages/<fileName>_512. If no sprite is found there, Resources.Load returns null and
		// the image is cleared.
		Card cardToDisplay = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[4];
		collectionCardNameText.text = cardToDisplay.cardName;
		UpdateRangeIcon( (int)cardToDisplay.range );
		collectionNewCardImage.sprite = Resources.Load<Sprite>( "CardImages/" + cardToDisplay.fileName + "_512" );
	}

	public void CollectionDisplayNewCard2() {
		Card cardToDisplay = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[5];
		collectionCardNameText.text = cardToDisplay.cardName;
		UpdateRangeIcon( (int)cardToDisplay.range );
		collectionNewCardImage.sprite = Resources.Load<Sprite>( "CardImages/" + cardToDisplay.fileName + "_512" );
	}

	public void CollectionDisplayNewCard3() {
		Card cardToDisplay = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[6];
		collectionCardNameText.text = cardToDisplay.cardName;
		UpdateRangeIcon( (int)cardToDisplay.range );
		collectionNewCardImage.sprite = Resources.Load<Sprite>( "CardImages/" + cardToDisplay.fileName + "_512" );
	}

	public void LoadRealCollectionsScreen() {
		Singleton<CollectionsScreenUIManager>.Instance.ShowMainCollectionsPanel(true);
	}

	public void CloseCollectionsFullScreenView() {
		PlayMakerFSM.BroadcastEvent("CloseFullScreen");
	}

	public void FinishCollectionsTutorial() {
		PlayMakerFSM.BroadcastEvent("FinishCollectionsTutorial");
	}

	public void DisplayDeckBuilderScreen() {
		PlayMakerFSM.BroadcastEvent("GoToDeckBuilderScreen");
	}

	public void LoadFakeDeckBuilderScreen() {
		Singleton<DeckBuilderUIManager>.Instance.ShowDeckBuilder(true);
	}

	public void SetDeckBuilderTutorialMode() {
		// Disable formation slots buttons
		for (int i = 0; i < Singleton<DeckBuilderUIManager>.Instance.formationSlots.Count; i++) {
			Singleton<DeckBuilderUIManager>.Instance.formationSlots[i].GetComponent<Button>().interactable = false;
			Singleton<DeckBuilderUIManager>.Instance.formationSlots[i].GetComponent<Button>().enabled = false;
		}

		for (int j = 0; j < Singleton<DeckBuilderUIManager>.Instance.deckCards.Count; j++) {
			Singleton<DeckBuilderUIManager>.Instance.deckCards[j].GetComponent<Button>().interactable = false;
			Singleton<DeckBuilderUIManager>.Instance.deckCards[j].GetComponent<Button>().enabled = false;
		}

		// Hide all the range indicators
		for (int i = 0; i < deckBuilderRangeSlots.Count; i++) {
			deckBuilderRangeSlots[i].SetHidden();
		}

		// Setup the inactive card colors
		for( int i = 0; i < 4; i++ ) {
			Singleton<DeckBuilderUIManager>.Instance.formationSlots[i].TutorialSetAsInactiveCard();
		}
	}

	public void DeckBuilderSelectFirstCardStep( bool activate ) {
		// Set all other cards in formation to inactive first
		for( int i = 0; i < Singleton<DeckBuilderUIManager>.Instance.deckCards.Count; i++ ) {
			Singleton<DeckBuilderUIManager>.Instance.deckCards[i].TutorialSetAsInactiveCard();
		}

		// Cards in deck
		Singleton<DeckBuilderUIManager>.Instance.deckCards[5].GetComponent<Button>().interactable = activate;
		Singleton<DeckBuilderUIManager>.Instance.deckCards[5].GetComponent<Button>().enabled = activate;
		
		if( activate ) {
			// Sets active red card color
			Singleton<DeckBuilderUIManager>.Instance.deckCards[5].TutorialSetAsActiveCard();
		}		
	}

	public void DeckBuilderPlaceFirstCardStep( bool activate ) {
		// Calling the select step with false disables card 5 and leaves all cards greyed.
		// Formation slot 4 is then opened and highlighted, and deck card 5's details are shown or
		// hidden, according to activate.
		DeckBuilderSelectFirstCardStep( false );

		// Formation Slots
		Singleton<DeckBuilderUIManager>.Instance.formationSlots[4].GetComponent<Button>().interactable = activate;
		Singleton<DeckBuilderUIManager>.Instance.formationSlots[4].GetComponent<Button>().enabled = activate;

		// Highlight of leader slot
		Singleton<DeckBuilderUIManager>.Instance.formationSlots[4].HighlightSlot( activate , false, 0, 0 );

		Singleton<DeckBuilderUIManager>.Instance.ShowCardDetails( activate, Singleton<DeckBuilderUIManager>.Instance.deckCards[5] );
	}

	public void ShowShortRangeCards() {
		// Range slots 0 to formationColumns − 1 are emphasised, then slot 4 is hidden and
		// formation slot 4 made unclickable. With 5 columns, that leaves slots 0–3 emphasised.
		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.formationColumns; i++) {
			deckBuilderRangeSlots[i].SetEmphasis( true );
		}	
		deckBuilderRangeSlots[4].SetHidden();
		Singleton<DeckBuilderUIManager>.Instance.formationSlots[4].GetComponent<Button>().interactable = false;
	}

	public void DeckBuilderSelectSecondCardStep( bool activate ) {
		// Cards in deck
		Singleton<DeckBuilderUIManager>.Instance.deckCards[6].GetComponent<Button>().interactable = activate;
		Singleton<DeckBuilderUIManager>.Instance.deckCards[6].GetComponent<Button>().enabled = activate;

		if( activate ) {

			Singleton<DeckBuilderUIManager>.Instance.deckCards[6].TutorialSetAsActiveCard();

			Singleton<DeckBuilderUIManager>.Instance.deckCards[5].TutorialSetAsInactiveCard();

			// Make leader formation slot red
			Singleton<DeckBuilderUIManager>.Instance.formationSlots[4].TutorialSetAsInactiveCard();

			// Range slots are handled in groups of five: 0–4 hidden, 5–9 emphasised and 10–14
			// hidden. Any slot from 15 on is left unchanged.
			for (int i = 0; i < deckBuilderRangeSlots.Count; i++) {
				if (i >= 0 && i <= 4) {
					deckBuilderRangeSlots[i].SetHidden();
				}
				else if (i >= 5 && i <= 9) {
					deckBuilderRangeSlots[i].SetEmphasis( true );
				}
				else if (i >= 10 && i <= 14) {
					deckBuilderRangeSlots[i].SetHidden();
				}
			}
		}
	}

	public void DeckBuilderPlaceSecondCardStep( bool activate ) {
		// The select step with false only disables card 6, so colours set earlier stay. Formation
		// slot 7 then follows activate, and range slot 7 is de-emphasised and hidden so the target
		// slot shows no indicator.
		DeckBuilderSelectSecondCardStep( false );

		// Formation Slots
		Singleton<DeckBuilderUIManager>.Instance.formationSlots[7].GetComponent<Button>().interactable = activate;
		Singleton<DeckBuilderUIManager>.Instance.formationSlots[7].GetComponent<Button>().enabled = activate;

		Singleton<DeckBuilderUIManager>.Instance.formationSlots[7].HighlightSlot( activate , false, 0, 0 );
		
		// Range indicator
		deckBuilderRangeSlots[7].SetEmphasis( false );
		deckBuilderRangeSlots[7].SetHidden();

		Singleton<DeckBuilderUIManager>.Instance.ShowCardDetails( activate, Singleton<DeckBuilderUIManager>.Instance.deckCards[6] );
	}

	public void DeckBuilderHideGuideVisuals() {
		// Range indicator
		for (int i = 0; i < deckBuilderRangeSlots.Count; i++) {
			deckBuilderRangeSlots[i].SetHidden();
		}

		for (int i = 0; i < Singleton<DeckBuilderUIManager>.Instance.formationSlots.Count; i++) {
			Singleton<DeckBuilderUIManager>.Instance.formationSlots[i].TutorialSetAsActiveCard();
		}

		for (int i = 0; i < Singleton<DeckBuilderUIManager>.Instance.deckCards.Count; i++) {
			Singleton<DeckBuilderUIManager>.Instance.deckCards[i].TutorialSetAsActiveCard();
		}
	}

	public void ResetAudioToNormal() {
		SingletonPersistent<AudioManager>.Instance.TutorialResetToNormalVolume();
	}

	public void ConnectToFacebookButtonPressed() {
		Debug.Log("Connect with FB");
		// PlayWithFB is broadcast and useFBProfileImage is set before the login finishes.
		// SavePlayersFacebookToken runs on success, and FacebookConnectFailed clears the flag on
		// failure.
		PlayMakerFSM.BroadcastEvent("PlayWithFB");
		SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage = true;
		SingletonPersistent<SocialManager>.Instance.CallFBLogin( SavePlayersFacebookToken, FacebookConnectFailed );
	}	

	public void SavePlayersFacebookToken()
	{
		// Stores the user ID under "token" and the login kind under "connect", then saves
		// PlayerPrefs at once.
		PlayerPrefs.SetString("token",SingletonPersistent<SocialManager>.Instance.GetFBUserID());
		PlayerPrefs.SetString("connect","facebook");
		PlayerPrefs.Save();
	}	

	public void FacebookConnectFailed() {
		SingletonPersistent<GameManager>.Instance.playerStats.useFBProfileImage = false;
	}
	
	public void ConnectAsGuest() {
		Debug.Log("Connect as Guest");
		PlayMakerFSM.BroadcastEvent("PlayAsGuest");
	}
	
	public void TutorialOfficiallyComplete() {
		SingletonPersistent<GameManager>.Instance.TutorialCompleted();
	}

	public void SaveTutorialProgress( int index ) {
		// Coins are re-read from the HUD text first, so the saved coin value matches what the HUD
		// shows.
		SaveCoinHUDValue();

		try
		{
			// These key names must match the ones LoadTutorialProgress reads. The quest and
			// second-faction values come from PlayMaker globals, not from GameManager.
			PlayerPrefs.SetInt("tutorialProgress", index);
			PlayerPrefs.SetInt("tutorialLevel", SingletonPersistent<GameManager>.Instance.playerStats.currentLevel );
			PlayerPrefs.SetInt("tutorialXP", PlayMakerGlobals.Instance.Variables.GetFsmInt("TutorialXP").Value );
			PlayerPrefs.SetInt("tutorialEnergy", SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy );
			PlayerPrefs.SetInt("tutorialCoins", SingletonPersistent<GameManager>.Instance.playerStats.currentCoins);
			PlayerPrefs.SetInt("tutorialLeaderCardID",  SingletonPersistent<GameManager>.Instance.currentCharacterDeck[3].cardID );
			PlayerPrefs.SetInt("tutorialCurrentQuest", PlayMakerGlobals.Instance.Variables.GetFsmInt("CurrentTutorialQuestID").Value  );
			PlayerPrefs.SetInt("tutorialSecondFaction", PlayMakerGlobals.Instance.Variables.GetFsmInt("secondFactionSelected").Value );
			PlayerPrefs.SetString("tutorialPlayerName", SingletonPersistent<GameManager>.Instance.playerStats.playerName );
			PlayerPrefs.Save();
		}
		catch( System.Exception exception )
		{
			// Any exception is logged with the step index and swallowed, so a failed save does not
			// stop the tutorial flow.
			Debug.LogError( "Error! Something went wrong with Saving in Tutorial index " + index + ": " + exception.ToString() );
		}
	}

	public void LoadTutorialProgress() {
		// A missing key and a stored 0 both mean no progress, so the tutorial restarts from the
		// beginning and nothing else is restored.
		if (!PlayerPrefs.HasKey("tutorialProgress") || PlayerPrefs.GetInt("tutorialProgress") == 0) {
			Debug.Log ("No tutorial key found, start from beginning");
			PlayMakerFSM.BroadcastEvent("TutorialStartFromBeginning");
		} else {
    		int tutorialID = PlayerPrefs.GetInt("tutorialProgress");
    		// Stats are restored before the step is checked, so they stay set even when an
    		// out-of-range step causes a restart.
    		SingletonPersistent<GameManager>.Instance.playerStats.currentLevel = PlayerPrefs.GetInt("tutorialLevel");
    		PlayMakerGlobals.Instance.Variables.GetFsmInt("TutorialXP").Value = PlayerPrefs.GetInt("tutorialXP");
    		// The saved XP feeds both the FSM's TutorialXP, which CheckWillLevelUp reads, and the
    		// player's experience.
    		SingletonPersistent<GameManager>.Instance.playerStats.currentExperience = PlayerPrefs.GetInt("tutorialXP");

    		// Above level 1, the level-up step is marked done, so CheckWillLevelUp will not send
    		// ReadyToLevelUp again.
    		if( SingletonPersistent<GameManager>.Instance.playerStats.currentLevel > 1 ) {
    			PlayMakerGlobals.Instance.Variables.GetFsmBool("LevelUpTutorialComplete").Value = true;
    		}

    		SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy = PlayerPrefs.GetInt("tutorialEnergy");
    		SingletonPersistent<GameManager>.Instance.playerStats.currentCoins = PlayerPrefs.GetInt("tutorialCoins");
			softCurrencyText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentCoins.ToString();
			PlayMakerGlobals.Instance.Variables.GetFsmInt("CurrentTutorialQuestID").Value = PlayerPrefs.GetInt("tutorialCurrentQuest");
			SingletonPersistent<GameManager>.Instance.playerStats.currentQuest = PlayerPrefs.GetInt("tutorialCurrentQuest");
			// The saved number is cast to FactionType. A value matching none of the three leaves
			// deck slots 4 to 6 as they were; a match also rebroadcasts that faction's event.
			FactionType playerFactionSecond = (FactionType)PlayerPrefs.GetInt("tutorialSecondFaction");
			if (playerFactionSecond == FactionType.Misery) {
				CollectionMiserySelected();
			} else if (playerFactionSecond == FactionType.Mischief) {
				CollectionMischiefSelected();
			} else if (playerFactionSecond == FactionType.Mayhem) {
				CollectionMayhemSelected();
			}
			SingletonPersistent<GameManager>.Instance.playerStats.playerName = PlayerPrefs.GetString("tutorialPlayerName");

    		// The HUD bars are set from the stats restored above.
    		Singleton<HUDUIManager>.Instance.SetCircularBarsToPlayerStats();

    		// Steps 1 to 5 resume in the battle view at a fixed camera rail: quests 1 to 4, with
    		// step 5 at (4, 2). Steps 6 and 7 resume from rail 1 and return to the map, and step 8
    		// only rebuilds the formation. Formation entries grow with the step: one from step 3,
    		// two from step 4, three from step 5 on.
    		if (tutorialID == 1)
    		{
    			Singleton<MapManager>.Instance.MoveToBattleView( null );
    			Singleton<MapManager>.Instance.SetCameraRailPosition( 1 , 0 );
    			Singleton<MapManager>.Instance.UpdateQuestPathProgress();
	    		PlayMakerFSM.BroadcastEvent("TutorialStartIrene1");
	    	}

    		if (tutorialID == 2)
    		{
	    		Singleton<MapManager>.Instance.MoveToBattleView( null );
    			Singleton<MapManager>.Instance.SetCameraRailPosition( 2 , 0 );
    			Singleton<MapManager>.Instance.UpdateQuestPathProgress();
	    		PlayMakerFSM.BroadcastEvent("TutorialStartIrene2");
	    	}

	    	if (tutorialID == 3)
    		{
	    		Singleton<MapManager>.Instance.MoveToBattleView( null );
    			Singleton<MapManager>.Instance.SetCameraRailPosition( 3 , 0 );
    			Singleton<MapManager>.Instance.UpdateQuestPathProgress();

				TutorialAddCardToFormation();
	    		PlayMakerFSM.BroadcastEvent("TutorialStartIrene3");
	    	}

	    	if (tutorialID == 4)
    		{
	    		Singleton<MapManager>.Instance.MoveToBattleView( null );
    			Singleton<MapManager>.Instance.SetCameraRailPosition( 4 , 0 );
    			Singleton<MapManager>.Instance.UpdateQuestPathProgress();
				TutorialAddCardToFormation();
				TutorialAddCardToFormation2();
	    		PlayMakerFSM.BroadcastEvent("TutorialStartShop");
	    	}
	    	
	    	if (tutorialID == 5)
    		{
	    		Singleton<MapManager>.Instance.MoveToBattleView( null );
    			Singleton<MapManager>.Instance.SetCameraRailPosition( 4 , 2 );  //if splitting the story, this must be 4
    			Singleton<MapManager>.Instance.UpdateQuestPathProgress();
				TutorialAddCardToFormation();
				TutorialAddCardToFormation2();
				TutorialAddCardToFormation3();
	    		PlayMakerFSM.BroadcastEvent("TutorialStartKeymaker");
	    	}

			if (tutorialID == 6)
    		{
	    		Singleton<MapManager>.Instance.MoveToBattleView( null );
    			Singleton<MapManager>.Instance.SetCameraRailPosition( 1, 0 ); 
    			Singleton<MapManager>.Instance.UpdateQuestPathProgress();
				GoToMapViewFromBattle();
				TutorialAddCardToFormation();
				TutorialAddCardToFormation2();
				TutorialAddCardToFormation3();
	    		PlayMakerFSM.BroadcastEvent("TutorialStartCollections");
	    	}

			if (tutorialID == 7)
    		{
	    		Singleton<MapManager>.Instance.MoveToBattleView( null );
    			Singleton<MapManager>.Instance.SetCameraRailPosition( 1 , 0 );
    			Singleton<MapManager>.Instance.UpdateQuestPathProgress();
				GoToMapViewFromBattle();
				TutorialAddCardToFormation();
				TutorialAddCardToFormation2();
				TutorialAddCardToFormation3();
	    		PlayMakerFSM.BroadcastEvent("TutorialStartDeckBuilder");
	    	}

	    	// The range check below is chained only to this test, but steps 1 to 7 fail it anyway.
	    	// In effect it catches any value outside 1 to 8.
	    	if (tutorialID == 8)
    		{
				TutorialAddCardToFormation();
				TutorialAddCardToFormation2();
				TutorialAddCardToFormation3();
	    		PlayMakerFSM.BroadcastEvent("TutorialStartAccountCreate");
	    	}

    		else if (tutorialID < 1 || tutorialID > 8) {
    			// A saved step such as 9 or -1 lands here. The restored stats stay, but the
    			// tutorial restarts and returns before SetHUDImage.
    			Debug.LogWarning("Tutorial ID not found. Restarting from beginning. " + tutorialID);
    			PlayMakerFSM.BroadcastEvent("TutorialStartFromBeginning");
    			return;
    		}

    		// Valid steps end by redrawing the HUD avatar and bars from the restored leader, level
    		// and energy.
    		SetHUDImage();
    		Debug.Log("Begin tutorial from " + tutorialID);
		}
	}
}
