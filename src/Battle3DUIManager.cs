using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class Battle3DUIManager : Singleton<Battle3DUIManager> {

	public GameObject battleCamera;
	public GameObject battleBackground;
	public Transform battleBackgroundCreature;
	public Transform battleBackgroundEvent;
	public GameObject battleGridPanel;

	[Header("Grid Parent Objects")]
	public Transform opponentFormationGridObject;
	public Transform playerFormationGridObject;

	Vector3 opponentFormationGridObjectStartPos;
	Vector3 playerFormationGridObjectStartPos;

	[Header("Prefabs")]
	public GameObject battleFormationCardSlotItemPrefab;

	public bool CardsAppearing {
		get; private set;
	}


	[Header("Creature Background")]
	public float bgCreatureTopY;
	public float bgCreatureBottomY;
	public float bgCreatureMoveTime;
	public AnimationCurve bgCreatureMoveCurve;

	public SpriteRenderer bgCreatureKeySprite;
	public SpriteRenderer bgCreatureKeyNumberSprite;
	public float bgCreatureKeyRiseTime;
	public AnimationCurve bgCreatureKeyRiseCurve;

	int lastOpponentCardCount;



	// Use this for initialization
	void Awake () {
		allCardSlots = new List<GameObject>();

		playerFormationGridObjectStartPos = playerFormationGridObject.position;
		opponentFormationGridObjectStartPos = opponentFormationGridObject.position;

		battleCameraStartPos = battleCamera.transform.position;
	}

	List<GameObject> allCardSlots;
	Vector3 battleCameraStartPos;
	float darknessAlpha;

	public void Show3DBattleUI (bool show) {
		battleCamera.SetActive( show );
		if(show){
			//	PvP Creature Battle
			if(Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle){
				// The background is set up only when it first appears, so reshowing the battle
				// does not reset the creature background again.
				if(!battleBackground.activeSelf){
					battleBackground.SetActive(true);
					battleBackgroundCreature.gameObject.SetActive(true);
					battleBackgroundEvent.gameObject.SetActive(false);
					
					Singleton<BattleManager>.Instance.UpdateCardCount();
					ResetCreatureBackground(Singleton<BattleManager>.Instance.opponentCardCount);
				}

			//	Event battles
			} else if(Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle){
				battleBackground.SetActive(true);
				battleBackgroundCreature.gameObject.SetActive(false);
				battleBackgroundEvent.gameObject.SetActive(true);
			} else {
				battleBackground.SetActive(false);
			}
		} else {
			// Card slots are destroyed when the battle is hidden so the next PrepareBattle starts
			// with empty grids.
			if(allCardSlots.Count > 0){
				//	Clear all cards in the 3d grids
				foreach(var cardSlot in allCardSlots){
					Destroy(cardSlot);
				}
			
				allCardSlots.Clear();
			}

			battleBackground.SetActive( false );
		}
	}

	//	Initializes the grids for both players and populates them with the cards
	public void PrepareBattle(){

		//	Clear all cards in the 3d grids
		if(allCardSlots.Count > 0){
			foreach(var cardSlot in allCardSlots){
				Destroy(cardSlot);
			}
			
			allCardSlots.Clear();
		}

		// Formations and camera go back to their start positions because earlier attack tweens
		// moved them.
		playerFormationGridObject.position = playerFormationGridObjectStartPos;
		opponentFormationGridObject.position = opponentFormationGridObjectStartPos;

		//	Always reset the camera position
		battleCamera.transform.position = battleCameraStartPos;

		playerFormationGridObject.GetComponent<GridLayoutGroup>().enabled = true;
		opponentFormationGridObject.GetComponent<GridLayoutGroup>().enabled = true;

		//	Populate player formation grid
		PopulateFormationGrid(
			0,
			SingletonPersistent<GameManager>.Instance.playerFormation,
			playerFormationGridObject,
			Singleton<BattleManager>.Instance.playerBattleGrid
			);

		//	Add opponent grid, determine opponent column size, diminishing the number of empty columns
		int opponentColumns = Mathf.CeilToInt(
			(float)SingletonPersistent<GameManager>.Instance.opponentFormation.Count / SingletonPersistent<GameManager>.Instance.formationColumns);
			
		Singleton<BattleManager>.Instance.opponentBattleGrid = new BattleFormationCardItem[ opponentColumns, SingletonPersistent<GameManager>.Instance.formationColumns ];
		// The coordinate array is shared by both sides, so its row size is the larger of the
		// player and opponent grid row counts.
		Singleton<BattleManager>.Instance.gridSlotPositionCoordinates = new Vector2[2, Mathf.Max(opponentColumns, Singleton<BattleManager>.Instance.playerBattleGrid.GetLength(0)), SingletonPersistent<GameManager>.Instance.formationColumns ];

		//	Populate opponent formation grid
		PopulateFormationGrid(
			1,
			SingletonPersistent<GameManager>.Instance.opponentFormation,
			opponentFormationGridObject,
			Singleton<BattleManager>.Instance.opponentBattleGrid
			);
		
		//	Deactivate the gridlayout component at the end of the frame
		StartCoroutine( DisableGridLayouts() );

		if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene){
			StartCoroutine( AnimatingCardAppearances() );

			if( Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle){
				ResetCreatureBackground(SingletonPersistent<GameManager>.Instance.opponentFormation.Count);
			}
		}
	}

	/// <summary>
	/// Empty slots and creature parts are not animated; parts are moved with their main creature
	/// card.
	/// </summary>
	bool CanAnimateCard(BattleFormationCardItem card){
		if(card == null){
			return false;
		}

		if(card.myCard.cardType == CardType.None || card.myCard.cardType == CardType.CreaturePart){
			return false;
		}

		return true;
	}

	//	Replaces the animies quad board sequences
	public IEnumerator AnimatingCardAppearances()
	{
		CardsAppearing = true;

		if(Singleton<BattleManager>.Instance.currentBattleType != BattleType.PVPCreatureBattle) {
			SingletonPersistent<AudioManager>.Instance.cardsAppearing.Play();
		}

		// The opponent wave runs without being awaited; only the player wave is yielded on, so
		// CardsAppearing clears when the player grid's delays finish.
		StartCoroutine(AnimatingCardAppearances(
			Singleton<BattleManager>.Instance.opponentBattleGrid, 100f));

		yield return StartCoroutine(AnimatingCardAppearances(
			Singleton<BattleManager>.Instance.playerBattleGrid, - 100f));

		CardsAppearing = false;
	}

	//	Replaces the animies quad board sequences
	IEnumerator AnimatingCardAppearances(BattleFormationCardItem[,] formation, float yOffset)
	{
		int rows = formation.GetLength(0);
		int cols = formation.GetLength(1);

		for (int row = 0; row < rows; row ++)
		{
			for (int col = 0; col < cols; col++)
			{
				if(CanAnimateCard(formation[row, col])){
					formation[row,col].SetAlpha(0f);
				}
			}
		}
		//	wait one frame so GridLayoutGroup can re-calculate its position
		yield return null;

		//	Wave variation
		float maxDelay = 0f;
		for (int row = 0; row < rows; row ++)
		{
			for (int col = 0; col < cols; col++)
			{
				if(CanAnimateCard(formation[row, col])){
					// Delay grows 0.21s per row and 0.21s per column away from column 2, so column
					// 2 leads and a wave spreads outward. Example: row 1, col 4 gives 0.21 + 0.42
					// = 0.63s.
					float delay = (row * 0.21f) + Mathf.Abs((col - 2) * 0.21f);
					maxDelay = Mathf.Max(maxDelay, delay);
					formation[row, col].FadeIntoFormation(delay, 1.5f, yOffset);

				}
			}
		}
		// Waits only for the last card's start delay, not its 1.5s fade, so the caller resumes
		// while the final cards are still fading in.
		yield return new WaitForSeconds(maxDelay);
	}

	//	Starts the card fade in, called from the tutorial
	//	- make sures the animation coroutine runs everytime it's called
	public void TutorialAnimateCardAppearances(){
		// Skips the call while an appearance wave is running, so two waves never overlap.
		if(!CardsAppearing){
			StartCoroutine( TutorialAnimatingCardAppearances() );
		}
	}

	//	Replaces the animies quad board sequences
	IEnumerator TutorialAnimatingCardAppearances()
	{
		CardsAppearing = true;

		//	Wait for the frame so the cards can have their info (index) set before this is ran
		yield return null;

		//	Find all cards on the board, get their grid placement, then fade them in
		BattleFormationCardItem[] cards = FindObjectsOfType<BattleFormationCardItem>();
		// Both lookup grids are fixed at 3 rows by 5 columns, so a card whose rounded position
		// falls outside that range throws an index error.
		BattleFormationCardItem[,] playerFormation = new BattleFormationCardItem[3,5];
		BattleFormationCardItem[,] enemyFormation = new BattleFormationCardItem[3,5];

		foreach(var card in cards){
			//	make sure the card has a name (checking for ID might not work since its 0 on default cards and the tutorial cards)
			if(!string.IsNullOrEmpty(card.myCard.cardName) || card.myCard.cardID > 0 || card.GetComponent<Image>().enabled){
				//	This is how we get the 'grid' coordinates from the card's local position
				Vector3 position = card.transform.localPosition;
				// Maps local x back to a column assuming 125 units between columns, with column 2
				// centred at x = 0. Example: x = -250 gives -2 + 2 = column 0.
				int x = Mathf.RoundToInt(position.x / 125f) + 2;
				// Rows assume the first row sits 80 units from the centre line and each further
				// row 165 units out. Example: y = -410 gives (410 - 80) / 165 = 2.
				int y = Mathf.RoundToInt((Mathf.Abs(position.y) - 80f) / 165f);

				// Positive y puts the card in the opponent's half, so the sign of y picks the side
				// and the distance picks the row.
				if(position.y > 0){
					enemyFormation[y,x] = card;
				} else {
					playerFormation[y,x] = card;
				}
			}
		}

		if(Singleton<BattleManager>.Instance.currentBattleType != BattleType.PVPCreatureBattle) {
			SingletonPersistent<AudioManager>.Instance.cardsAppearing.Play();
		}

		StartCoroutine(AnimatingCardAppearances(
			enemyFormation, 100f));

		yield return StartCoroutine(AnimatingCardAppearances(
			playerFormation, - 100f));


		CardsAppearing = false;
	}

	public void FadeOutRemainingPlayerCards(float time){
		FadeOutCards(Singleton<BattleManager>.Instance.playerBattleGrid, time );
	}

	//	Fades out a grid
	void FadeOutCards(BattleFormationCardItem[,] formation, float time)
	{
		int rows = formation.GetLength(0);
		int cols = formation.GetLength(1);
		
		for (int row = 0; row < rows; row ++)
		{
			for (int col = 0; col < cols; col++)
			{
				if(CanAnimateCard(formation[row, col])){
					formation[row, col].FadeOutOfFormation(time);
				}
			}
		}
	}

	//	Makes it grid turns off after the first frame, since it its not needed later
	//	Also sets the coordinates for each card slot
	IEnumerator DisableGridLayouts(){
		// End of frame is after the layout pass, so the slot positions read below are the ones the
		// grid gave them.
		yield return new WaitForEndOfFrame();

		// With the grids disabled, formations and cards can be moved by tweens without the layout
		// putting them back.
		playerFormationGridObject.GetComponent<GridLayoutGroup>().enabled = false;
		opponentFormationGridObject.GetComponent<GridLayoutGroup>().enabled = false;

		RegisterGridCoordinates();
	}

	//	Registers the position of each card along with their "grid-group" so the battlemanager can do some
	//	movement calculations from the entire formation later
	void RegisterGridCoordinates(){
		for (int i = 0; i < 2; i++) {

			BattleFormationCardItem[,] battleGrid = Singleton<BattleManager>.Instance.playerBattleGrid;
			if(i == 1 ){
				battleGrid = Singleton<BattleManager>.Instance.opponentBattleGrid;
			}

			for (int j = 0; j < battleGrid.GetLength(0); j++) {
				for (int k = 0; k < battleGrid.GetLength(1); k++) {
					// Every slot in both grids must hold a card item; an empty slot would fail
					// here.
					Transform t = battleGrid[j, k].transform;
					Singleton<BattleManager>.Instance.gridSlotPositionCoordinates[i, j, k] = new Vector2(t.localPosition.x, t.localPosition.y);
				}
			}
		}
	}

	void PopulateFormationGrid(int playerIndex, Dictionary<GridPosition,Card> cardFormation, Transform gridObject, BattleFormationCardItem[,] battleGrid){
		int cardCount = 0;
		int rows = Mathf.CeilToInt(
			(float)cardFormation.Count / SingletonPersistent<GameManager>.Instance.formationColumns);

		//	Populate formation
		for(int r = 0; r < rows; r++){
			for(int c = 0; c < SingletonPersistent<GameManager>.Instance.formationColumns; c ++){
				GridPosition position = new GridPosition(r,c);
				PlayerFormationCard card = new PlayerFormationCard();

				if(playerIndex == 0) {
					// Player cards are taken in order from playerFormationCards, so that list
					// needs at least rows × formationColumns entries.
					card = SingletonPersistent<GameManager>.Instance.playerFormationCards[cardCount];
				} else {
					// Every opponent position in the rounded-up grid must be a key in the
					// formation dictionary, or the lookup throws.
					card.cardIndex = cardFormation[position].cardID;
					card.cardType = cardFormation[position].cardType;
					card.cardQuantity = cardFormation[position].stackCardQuantity;
				}
				AddNewCardToFormation(card, position, playerIndex);

				cardCount += 1;
			}
		}

		//	This is to change the references to where creature parts should point instead of themselves
		for(int r = 0; r < rows; r++){
			for(int c = 0; c < SingletonPersistent<GameManager>.Instance.formationColumns; c ++){
				BattleFormationCardItem mainCard = battleGrid[r,c];

				//	Determine if the the card is a creature
				if(mainCard != null && mainCard.MyCard.cardType == CardType.Creature){

					//	If this is a creature, we will find all of its parts, by looping from its height and width
					for(int i = 0; i < mainCard.MyCard.creatureHeight; i++){
						for(int j = 0; j < mainCard.MyCard.creatureWidth; j++){
							// A creature spans creatureHeight × creatureWidth slots from its
							// top-left corner; every slot it covers must exist in the grid.
							BattleFormationCardItem partCard = battleGrid[r + i, c + j];
							//	skip itself
							if(partCard == mainCard){
								continue;
							}

							// Each covered slot is linked to its creature and listed on it, so
							// damage and animation can treat the creature as one unit.
							partCard.SetAsCreaturePart(mainCard);
							mainCard.MyCreaturePartItems.Add(partCard);
						}
					}
				}
			}
		}

		
	}

	//	Called for each card INDIVIDUALLY so then the battle manager cna use their references to dramatize attacks
	public void AddNewCardToFormation(PlayerFormationCard card, GridPosition position, int playerIndex){
		Transform gridObject;
		BattleFormationCardItem[,] battleGrid;

		if (playerIndex == 0){
			gridObject = playerFormationGridObject;
			battleGrid = Singleton<BattleManager>.Instance.playerBattleGrid;
		} else {
			gridObject = opponentFormationGridObject;
			battleGrid = Singleton<BattleManager>.Instance.opponentBattleGrid;
		}


		GameObject cardSlot = Instantiate(battleFormationCardSlotItemPrefab);
		cardSlot.transform.SetParent(gridObject, false);
		
		BattleFormationCardItem cardSlotItem = cardSlot.GetComponent<BattleFormationCardItem>();

		//	Determine AttackType and initialize accordingly
		if (card.cardType == CardType.StackCard){
			if(playerIndex == 0){
				cardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.currentStackCardDeck[card.cardIndex], playerIndex);
				cardSlotItem.CurrentStackCardQuantity = card.cardQuantity;

				// Stack card attack and defense scale linearly with quantity. Example: attack 10 ×
				// 3 cards = 30.
				cardSlotItem.CurrentAttack = SingletonPersistent<GameManager>.Instance.currentStackCardDeck[card.cardIndex].attack * cardSlotItem.CurrentStackCardQuantity;
				cardSlotItem.CurrentDefense = SingletonPersistent<GameManager>.Instance.currentStackCardDeck[card.cardIndex].defense * cardSlotItem.CurrentStackCardQuantity;
			} else {
				cardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.opponentFormation[position], playerIndex);
				cardSlotItem.CurrentStackCardQuantity = card.cardQuantity;
				
				cardSlotItem.CurrentAttack = SingletonPersistent<GameManager>.Instance.opponentFormation[position].attack * cardSlotItem.CurrentStackCardQuantity;
				cardSlotItem.CurrentDefense = SingletonPersistent<GameManager>.Instance.opponentFormation[position].defense * cardSlotItem.CurrentStackCardQuantity;
			}
			// Health also scales per card. Example: stackCardHealthPerCard 20 × 3 cards = 60.
			cardSlotItem.CurrentHealth = SingletonPersistent<GameManager>.Instance.stackCardHealthPerCard * cardSlotItem.CurrentStackCardQuantity;

		} else {
			
			//	Player Index 0 - Player Card Deck
			if (card.cardType == CardType.Character){
				if(playerIndex == 0){
					cardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.currentCharacterDeck[card.cardIndex], playerIndex);
				} else {
					cardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.opponentFormation[position], playerIndex);
				}
			} else if (card.cardType == CardType.Creature){
				if(playerIndex == 0){
					cardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.currentCreatureDeck[card.cardIndex], playerIndex);
				} else {
					cardSlotItem.ChangeCard(SingletonPersistent<GameManager>.Instance.opponentFormation[position], playerIndex);
				}
			}




			// Each evolution above the first adds 25 health. Example: base 100 at evolution 3
			// gives 150.
			cardSlotItem.CurrentHealth = cardSlotItem.myCard.health + (25 * (cardSlotItem.myCard.evolution - 1));
			cardSlotItem.CurrentAttack = SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(cardSlotItem.myCard) + cardSlotItem.myCard.attackBonus;
			cardSlotItem.CurrentDefense = SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(cardSlotItem.myCard)  + cardSlotItem.myCard.defenseBonus;
		}


		cardSlotItem.ChangeGridPosition(position);
		// The grid entry is filled after the card is set up, so the fill pass above can read type
		// and creature size from it.
		battleGrid[position.row, position.column] = cardSlotItem;

		allCardSlots.Add( cardSlot );
	}

	public void MoveEntireFormation(Transform gridObject, float moveAmount, float moveTime){
		if(Singleton<BattleManager>.Instance.showBattleAnimation){
			iTween.MoveBy(gridObject.gameObject, iTween.Hash(
				"amount", new Vector3( 0f, moveAmount, 0f),
				"time", moveTime,
				"easetype", iTween.EaseType.easeInQuad
			));
		}
	}

	//	Moves the camera vertically by the given amount
	public void MoveBattleCamera(float moveAmount, float moveTime){
		if(Singleton<BattleManager>.Instance.showBattleAnimation){
			
			iTween.MoveBy(battleCamera, iTween.Hash(
				"amount", new Vector3( 0f, moveAmount, 0f),
				"time", moveTime,
				"easetype", iTween.EaseType.easeInOutQuad
				));
		}
	}

	public void TutorialChangeFlinkLevel(){
		allCardSlots[3].GetComponentInChildren<BattleFormationCardItem>().myCardLevelText.text = "30";
	}


	//	CREATURE BACKGROUND FUNCTIONS

	public void ResetCreatureBackground(int opponentCardCount){
		//	Reset key sprite
		bgCreatureKeySprite.gameObject.SetActive(false);

		//	Set the  background's position to the cardcount just in case it wasn't caught in the mover method
		Vector3 endPos = battleBackgroundCreature.localPosition;
		// Card count is mapped onto the background's travel range over 15 cards: 15 or more sits
		// at the top, 0 at the bottom. Example: 6 cards puts it 40% of the way up.
		endPos.y = Mathf.Lerp(bgCreatureBottomY, bgCreatureTopY, (float)opponentCardCount / 15f);
		battleBackgroundCreature.localPosition = endPos;

		//	Reset count
		lastOpponentCardCount = opponentCardCount;
	}

	public float MoveCreatureBackground(int opponentCardCount){
		//	Only movea  background when the card count isn't the same!
		if(lastOpponentCardCount != opponentCardCount){
			// Duration is proportional to how many cards fell. Example: 3 cards lost with
			// bgCreatureMoveTime 0.5 gives 1.5s.
			float speed = (float)Mathf.Abs(opponentCardCount - lastOpponentCardCount) * bgCreatureMoveTime;
			// The final move to zero cards takes twice as long.
			if(opponentCardCount == 0){
				speed *= 2;
			}

			//	Set last count to the current opponent card count
			lastOpponentCardCount = opponentCardCount;

			//	Determine end position
			Vector3 endPos = battleBackgroundCreature.localPosition;
			endPos.y = Mathf.Lerp(bgCreatureBottomY, bgCreatureTopY, (float)opponentCardCount / 15f);

			StartCoroutine(Auto.MoveTo(battleBackgroundCreature, endPos, speed, bgCreatureMoveCurve.Evaluate));

			// Returns the move's duration so the caller can wait for it; 0 means nothing moved.
			return speed;
		}
		return 0f;
	}

	//	Called after winning a PVP Creature BossBattle
	// 		- Moves the key to replace it's original position
	//	Param 1: the index of the card that's returned from the Board3DPVPCreature scene, which should be the opponent's creature ID
	//	Param 2: the KeyNumber needed for the key sprite (the item ID that's actually given out), which should be the opponent's creature piece ID (NOT INDEX)
	public void MoveCreatureBackgroundToWinPosition(int creatureID, int keyNumberWon){
		StartCoroutine(MoveCreatureBackgroundToWinPositionAnim(creatureID, keyNumberWon));
	}

	IEnumerator MoveCreatureBackgroundToWinPositionAnim(int creatureID, int keyNumberWon){
		int creatureLevel = 0;

		Card creatureCard = SingletonPersistent<GameManager>.Instance.GetCreatureCardFromPlayerDeck(Singleton<BattleManager>.Instance.currentPVPCreaturePiece / 5);
		if(creatureCard != null){
			// Key colour index is capped at 4, so levels above 4 share the last colour.
			creatureLevel = Mathf.Min( 4, creatureCard.level);
		}

		bgCreatureKeySprite.gameObject.SetActive(true);
		bgCreatureKeySprite.sprite = SingletonPersistent<GameManager>.Instance.creatureKeyImages[creatureID];


		//	Changes the keynumber from [1-15] to [1-5]
		keyNumberWon = SingletonPersistent<GameManager>.Instance.GetCreaturePieceIndexFromPieceID(keyNumberWon);

		bgCreatureKeyNumberSprite.sprite = SingletonPersistent<GameManager>.Instance.GetRomanNumeralSprite(keyNumberWon);
		Color creatureColor = SingletonPersistent<GameManager>.Instance.creatureKeyColors[creatureLevel];


		bgCreatureKeySprite.color = creatureColor;
		bgCreatureKeyNumberSprite.color = creatureColor;

		SingletonPersistent<AudioManager>.Instance.winBattleKeyRevealed.Play();
		// The fade is started without waiting, so it runs at the same time as the rise and both
		// take bgCreatureKeyRiseTime.
		StartCoroutine(FadeInKey(bgCreatureKeyRiseTime));

		Vector3 startPos = bgCreatureKeySprite.transform.localPosition;
		// The key rises from 200 units below its set position back to that position.
		startPos.y -= 200f;

		yield return StartCoroutine(Auto.MoveFrom(bgCreatureKeySprite.transform, startPos, 
			bgCreatureKeyRiseTime, bgCreatureKeyRiseCurve.Evaluate));

		// Bobbing starts only after the rise ends, so its base position is the key's resting
		// place.
		StartCoroutine(KeyBobAnimation());
	}

	IEnumerator FadeInKey(float duration){
		Color c = bgCreatureKeySprite.color;
		for(float t = 0f; t < duration; t += Time.deltaTime){
			// Alpha goes linearly from 0 to 1 over duration; the final assignment below makes sure
			// it ends fully opaque.
			c.a = t / duration;
			bgCreatureKeySprite.color = c;

			yield return null;
		}

		c.a = 1f;
		bgCreatureKeySprite.color = c;
	}

	IEnumerator KeyBobAnimation(){
		float mult = 0f;

		Transform key = bgCreatureKeySprite.transform;
		Vector3 pos1 = key.localPosition;

		Vector3 pos2 = pos1;
		// The bob is 5 units high above the resting position.
		pos2.y += 5f;

		// The loop stops once the key is hidden, such as when ResetCreatureBackground deactivates
		// it.
		while(key.gameObject.activeInHierarchy){
			Vector3 pos = Auto.Wave(2f, pos1, pos2);

			// mult eases from 0 to 1 over about one second so the bob starts gently and does not
			// jump to the wave position.
			mult = Mathf.MoveTowards(mult, 1f, Time.deltaTime);
			key.localPosition = Vector3.Lerp(pos1, pos, mult);
			yield return null;
		}
	}

	public void DisableBackground(){
		battleBackground.SetActive(false);
	}
}
