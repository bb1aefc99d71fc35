/*
 * Plays back a battle that the server has already resolved, given as a list of steps, and animates
 * it on two card grids. While the state is Processing, Update handles one step per frame through
 * ProcessServerBattleSteps, and the step index grows after each one. Attack, kill, reward and
 * ability steps only collect data into dictionaries and buffers. The "end of" steps stop stepping
 * and start ProcessVisualization, which takes one queued visual at a time. Each visual calls
 * ProcessVisualization again when it finishes, whether through a coroutine, Invoke or a callback
 * from another manager. When the queue is empty, stepping resumes. When the server battle is off,
 * setup, start and unpause are passed to BattleManagerLocal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PlayerIOClient;
using System.Linq;

public class BattleManager : Singleton<BattleManager> {
	public delegate void HealthBarUpdater(bool updateHealthBar);
	public static event HealthBarUpdater onUpdateHealthBars;
	
	/// <summary>
	/// Only Move steps read this flag. When it is false, the card does not slide to its new slot,
	/// but its grid position and both grid arrays are still updated.
	/// </summary>
	public bool showBattleAnimation = true;
	
	/// <summary>
	/// Both grids are indexed [row, column] and sized in Awake. A step with playerIndex 0 acts from
	/// playerBattleGrid, and any other index acts from opponentBattleGrid.
	/// </summary>
	public BattleFormationCardItem[,] opponentBattleGrid;
	public BattleFormationCardItem[,] playerBattleGrid;
	
	//X is 0 for player grid, 1 for opponent grid, Y is row, Z is column
	public Vector2[,,] gridSlotPositionCoordinates;
	
	/// <summary>
	/// StartBattle sets this to false and a lost connection sets it to true.
	/// </summary>
	public bool battleOver;
	
	/// <summary>
	/// Both counts are recomputed only by UpdateCardCount, so between calls they hold the numbers
	/// from the last count.
	/// </summary>
	public int playerCardCount { get; private set; }
	public int opponentCardCount { get; private set; }
	public BattleType currentBattleType = BattleType.QuestBattle;

	[HideInInspector]
	public Quest myCurrentQuest = null;
	
	/// <summary>
	/// Holds one entry per attacked card for the current round. Damage from every Attack step
	/// against that card is summed here, and each distinct attacker is listed once. ShowCardAttacks
	/// plays these entries and then clears them.
	/// </summary>
	Dictionary<BattleFormationCardItem, BattleAttackInfo> attacksByTarget = new Dictionary<BattleFormationCardItem, BattleAttackInfo>();
	/// <summary>
	/// Maps each killed card to its killer. ShowCardAttack only checks whether a target is a key,
	/// so it can play a kill even when the summed damage is below the target's health.
	/// </summary>
	Dictionary<BattleFormationCardItem, BattleFormationCardItem> killsByTarget = new Dictionary<BattleFormationCardItem, BattleFormationCardItem>();
	/// <summary>
	/// Holds quest coin amounts that have no reward ID. Each opponent kill animation uses up the
	/// first amount, in the order the Reward steps arrived.
	/// </summary>
	List<int> bufferedCoinRewards = new List<int>();
	/// <summary>
	/// This holds the same list object that was passed to StartServerBattle, so clearing it here
	/// also empties the caller's list.
	/// </summary>
	List<BattleStepDetails> currentServerBattleSteps;
	int currentServerBattleStep = 0;
	ServerBattleStateType currentServerBattleState;
	
	bool continueToNextBattle;
	/// <summary>
	/// Counts player-side kills since the last StartBattle or PauseBattle. It decides whether
	/// progress, map and reward visuals are queued, and it scales the progress bar gain.
	/// </summary>
	int currentRoundCardsKilled;
	int _currentAreaCardsKilled;
	/// <summary>
	/// SetupQuestBattle seeds this value and each player kill adds one. It is then passed to the
	/// map path, camera and reward box calls.
	/// </summary>
	public int currentAreaCardsKilled {
		get {
			return _currentAreaCardsKilled;
		}
		set {
			_currentAreaCardsKilled = value;
		}
	}
	List<BattleRewards> bufferedBattleRewards = new List<BattleRewards>();

	/// <summary>
	/// Works first in, first out: ProcessVisualization always takes index 0.
	/// </summary>
	List<BattleVisualizationStruct> visualizationBuffer = new List<BattleVisualizationStruct>();
	/// <summary>
	/// Holds StartBuff and StartHex casts and hits until the StartAbilities visual plays them.
	/// Entries are removed as they are animated.
	/// </summary>
	List<BattleStartAbilityStruct> startAbilityBuffer = new List<BattleStartAbilityStruct>();
	/// <summary>
	/// Recomputed at the start of every step. In quick mode, non-lethal attacks skip projectiles
	/// and waits.
	/// </summary>
	bool quickBattleMode = false;
	/// <summary>
	/// StartBattle sets this to true so the first EndOfMoves queues HideRangeBoxes.
	/// FadeOutRangeBoxes then sets it to false, so later rounds do not queue that visual again.
	/// </summary>
	bool rangeBoxesVisible = false;

	[HideInInspector]
	public int currentPVPCreaturePiece = -1;
	
	/// <summary>
	/// The coordinate array's first dimension has size 2, one layer per side, and matches the
	/// playerIndex values used in Move steps.
	/// </summary>
	void Awake(){
		playerBattleGrid = new BattleFormationCardItem[SingletonPersistent<GameManager>.Instance.formationRows,SingletonPersistent<GameManager>.Instance.formationColumns];
		opponentBattleGrid = new BattleFormationCardItem[SingletonPersistent<GameManager>.Instance.formationRows,SingletonPersistent<GameManager>.Instance.formationColumns];
		
		gridSlotPositionCoordinates = new Vector2[2, SingletonPersistent<GameManager>.Instance.formationRows, SingletonPersistent<GameManager>.Instance.formationColumns];

		visualizationBuffer = new List<BattleVisualizationStruct>();
		startAbilityBuffer = new List<BattleStartAbilityStruct>();
		bufferedBattleRewards = new List<BattleRewards>();
	}
	/// <summary>
	/// Subscribes only while enabled, so a disabled manager does not react to connection changes.
	/// </summary>
	void OnEnable(){
		GameManager.onIsConnected += ConnectionStatusChanged;
	}
	void OnDisable(){
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}
	/// <summary>
	/// Only a disconnect does anything here. It stops Update from stepping and drops all buffered
	/// attacks, kills and rewards. The card grids themselves are left as they are.
	/// </summary>
	void ConnectionStatusChanged(bool isConnected){
		if(!isConnected){
			currentServerBattleState = ServerBattleStateType.WaitingToStart;
			currentServerBattleStep = 0;

			//stop battle
			if(currentServerBattleSteps != null){
				currentServerBattleSteps.Clear();
			}
			battleOver = true;
			attacksByTarget.Clear();
			killsByTarget.Clear();
			bufferedCoinRewards.Clear();
			bufferedBattleRewards.Clear();
			ClearVisualizationBuffer();
		}
	}

	/// <summary>
	/// Handles at most one step per frame. An EndOfAttacks step, for example, switches the state to
	/// WaitingToStart, and stepping then pauses until the visual queue drains.
	/// </summary>
	void Update(){
		if(SingletonPersistent<GameManager>.Instance.serverBattle){
			if(currentServerBattleState != ServerBattleStateType.WaitingToStart){
				if(currentServerBattleState == ServerBattleStateType.Processing){
					ProcessServerBattleSteps();
				}
			}
		}
	}
	/// <summary>
	/// Stepping resumes only when something sets the state back to Processing, either
	/// StartServerBattle or ProcessVisualization finding an empty queue.
	/// </summary>
	public void TutorialForceBattlePause(){
		currentServerBattleState = ServerBattleStateType.WaitingToStart;
	}
	public void SetupQuestBattle(Quest quest){
		currentBattleType = BattleType.QuestBattle;
		myCurrentQuest = quest;
		
		//was it just beaten
		if(myCurrentQuest.QuestID == SingletonPersistent<GameManager>.Instance.playerStats.currentQuest){
			currentAreaCardsKilled = SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled;
		}else{
			currentAreaCardsKilled = 0;
		}
		currentRoundCardsKilled = 0;
		
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Quest, true, true);
		
		// With the server battle off, the local battle builds the quest's formation and prepares
		// the screens.
		if(!SingletonPersistent<GameManager>.Instance.serverBattle){
			Singleton<BattleManagerLocal>.Instance.SetupQuestBattle(quest);
			return;
		}
		Singleton<BattleUIManager>.Instance.PrepareBattle();
		Singleton<Battle3DUIManager>.Instance.PrepareBattle();
	}
	/// <summary>
	/// Hands the battle to the local manager or asks the server for the steps. The server's reply
	/// arrives later through StartServerBattle.
	/// </summary>
	public void StartBattle(){
		// With the server battle off, the local battle fights on the grids the screen was given.
		if(!SingletonPersistent<GameManager>.Instance.serverBattle){
			BattleManagerLocal local = Singleton<BattleManagerLocal>.Instance;
			// Arrays are reference types, so the local manager works on the same grid objects this
			// class holds.
			local.playerBattleGrid = playerBattleGrid;
			local.opponentBattleGrid = opponentBattleGrid;
			local.gridSlotPositionCoordinates = gridSlotPositionCoordinates;
			local.currentBattleType = currentBattleType;
			local.StartBattle();
			return;
		}
		// Stays 0 for non-quest battles, and that 0 is sent as the quest value in the start
		// request.
		int currentQuest = 0;
		if(currentBattleType == BattleType.QuestBattle){
			Debug.Log(myCurrentQuest.QuestID + " CURRENT QUEST");
			currentQuest = myCurrentQuest.QuestID;

			if(continueToNextBattle){
				continueToNextBattle = false;
				Singleton<MapManager>.Instance.SetCameraRailPosition(myCurrentQuest.QuestID, 0);
			}
		}
		
		// Resets all per-battle state before the request goes out, so no steps or rewards from an
		// earlier battle leak into the new one.
		currentServerBattleStep = 0;
		currentRoundCardsKilled = 0;
		battleOver = false;
		
		attacksByTarget.Clear();
		killsByTarget.Clear();
		bufferedCoinRewards.Clear();
		bufferedBattleRewards.Clear();

		rangeBoxesVisible = true;
			
		// Refreshes the energy and XP display. It uses the next-level XP of the player's current
		// level entry.
		Singleton<HUDUIManager>.Instance.SetEnergyAndXPValues(SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy, SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy, SingletonPersistent<GameManager>.Instance.playerStats.currentExperience, SingletonPersistent<GameManager>.Instance.playerLevels[SingletonPersistent<GameManager>.Instance.playerStats.currentLevel].xpToNextLevel);
		
		SingletonPersistent<GameManager>.Instance.RequestStartBattle(currentBattleType, currentQuest);
	}
	/// <summary>
	/// Processes the first step at once instead of waiting for the next Update. The visual queue is
	/// cleared first so leftover visuals cannot run before this battle's steps.
	/// </summary>
	public void StartServerBattle(List<BattleStepDetails> battleSteps){
		this.currentServerBattleState = ServerBattleStateType.Processing;
		this.currentServerBattleSteps = battleSteps;
		ClearVisualizationBuffer();
		ProcessServerBattleSteps();
	}

	//to calm the list of visualizations
	public void ClearVisualizationBuffer(){
		visualizationBuffer.Clear();
		startAbilityBuffer.Clear();
	}

	/// <summary>
	/// Counts live cards on both sides by searching the scene. Cards with zero health, type None or
	/// type CreaturePart are not counted.
	/// </summary>
	public void UpdateCardCount(){
		playerCardCount = 0;
		opponentCardCount = 0;

		BattleFormationCardItem[] cards = FindObjectsOfType<BattleFormationCardItem>();
		for(int i = 0; i < cards.Length;i++){
			if(cards[i].CurrentHealth > 0 && cards[i].myCard.cardType != CardType.None && cards[i].myCard.cardType != CardType.CreaturePart){
				if(cards[i].IsPlayerTeam){
					playerCardCount += 1;
				}else{
					opponentCardCount += 1;
				}
			}
		}
	}
	
	/// <summary>
	/// Handles exactly one step per call. Quest battles take quick mode from a setting. Other
	/// battles turn it on when both sides together exceed a threshold: with a threshold of 20, 12
	/// player cards plus 10 opponent cards gives 22, so quick mode is on.
	/// </summary>
	public void ProcessServerBattleSteps(){
		if(currentBattleType == BattleType.QuestBattle){
			quickBattleMode = SingletonPersistent<GameManager>.Instance.quickBattleModeQuest;
		}else{
			UpdateCardCount();
			quickBattleMode = (playerCardCount + opponentCardCount) > SingletonPersistent<GameManager>.Instance.quickBattleModePvpThreshold;
		}

		// An empty step list ends the battle at once. It shows a message, hides the battle UI and
		// goes back to the home screen and map.
		if(currentServerBattleSteps.Count <= 0){
			Debug.LogError("No battle steps!");
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoBattleSteps", true);
			currentServerBattleState = ServerBattleStateType.WaitingToStart;
			Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.Hidden);
			Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(true);
			Singleton<MapManager>.Instance.MoveToMapView();
			return;
		}
		
		// Past the last step, the type of the final step decides the outcome. EndRound pauses the
		// battle and returns to the map, and EndBattle shows the result. An EndBattle step with
		// playerIndex 0 counts as a player win.
		if(currentServerBattleStep >= currentServerBattleSteps.Count){
			currentServerBattleState = ServerBattleStateType.WaitingToStart;
			attacksByTarget.Clear();
			killsByTarget.Clear();
			bufferedCoinRewards.Clear();
			
			//we don't want to show battle results if were returning from a pause to quest map
			BattleStepDetails lastStep = currentServerBattleSteps[currentServerBattleSteps.Count - 1];
			if(lastStep.action == BattleAction.EndRound){
				PauseBattle(true);
			}
			else if(lastStep.action == BattleAction.EndBattle){
				bool playerWin = false;
				BattleStepDetails lastLastStep = currentServerBattleSteps[currentServerBattleSteps.Count - 1];
				if(lastLastStep.playerIndex == 0){
					playerWin = true;
				}
				if(currentBattleType == BattleType.PVPCreatureBattle){
					//store creature piece index if won
					if (playerWin){
						SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces.Add(currentPVPCreaturePiece);
					}
				}
				Singleton<BattleUIManager>.Instance.EndBattle(playerWin);
			}
			
			Singleton<HUDUIManager>.Instance.SetEnergyAndXPValues(SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy, SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy, SingletonPersistent<GameManager>.Instance.playerStats.currentExperience, SingletonPersistent<GameManager>.Instance.playerLevels[SingletonPersistent<GameManager>.Instance.playerStats.currentLevel].xpToNextLevel);
			
			// Clearing the list means a later PauseBattle(false) sees no steps and asks the server
			// to continue.
			currentServerBattleStep = 0;
			currentServerBattleSteps.Clear();
			
			return;
		}
		
		//first determine which current card effect it - player's or opponent's
		BattleFormationCardItem currentCard;
		BattleFormationCardItem[,] currentCardGrid;
		BattleFormationCardItem[,] currentTargetGrid;
		BattleStepDetails currentStepDetails = currentServerBattleSteps[currentServerBattleStep];
		
		// Picks the acting card from the step's own row and column. The target grid is the other
		// side's grid, while buffs and heals look up their target on the acting side's grid
		// instead.
		if(currentStepDetails.playerIndex == 0){
			currentCard = playerBattleGrid[currentStepDetails.row, currentStepDetails.column];
			currentCardGrid = playerBattleGrid;
			currentTargetGrid = opponentBattleGrid;
		}else{
			currentCard = opponentBattleGrid[currentStepDetails.row, currentStepDetails.column];
			currentCardGrid = opponentBattleGrid;
			currentTargetGrid = playerBattleGrid;
		}
		
		switch(currentStepDetails.action){
			// Looks one step ahead. If the next step is ReceiveAbility, the cast has a target;
			// otherwise a start ability is stored without an ability and other abilities use the
			// no-target visual.
			case BattleAction.FireAbility:
				if(currentCard == null){
					Debug.LogError("Ability Step error, current card is null on step " + currentServerBattleStep);
					break;
				}
				
				Ability currentAbility = SingletonPersistent<GameManager>.Instance.availableAbilities[currentStepDetails.ability];
				
				AbilityType type = currentAbility.abilityType;
				
				bool abilityAtCard = (currentServerBattleSteps[currentServerBattleStep + 1].action == BattleAction.ReceiveAbility);
				
				if(type == AbilityType.StartBuff){
					startAbilityBuffer.Add(new BattleStartAbilityStruct(BattleStartAbilityStep.BuffCast, currentCard, abilityAtCard ? currentAbility: null));
				}else if(type == AbilityType.StartHex){
					// Hex casts are tagged by the caster's side. The matching hit steps below use
					// the opposite tag, so a player hex is paired with a hit on the enemy.
					BattleStartAbilityStep step = currentStepDetails.playerIndex == 0 ? BattleStartAbilityStep.HexCastPlayer : BattleStartAbilityStep.HexCastEnemy;
					startAbilityBuffer.Add(new BattleStartAbilityStruct(step, currentCard, abilityAtCard ? currentAbility: null));
				}else{
					BattleVisualization visualization = abilityAtCard? BattleVisualization.AbilityCast : BattleVisualization.AbilityCastNoTargets;
					
					visualizationBuffer.Add(new BattleVisualizationStruct(visualization, currentStepDetails.ability, currentCard));
				}
				break;

			// Damage and hexes land on the other side's grid, and buffs and heals land on the
			// acting side's grid. Any other ability type leaves the target null.
			case BattleAction.ReceiveAbility:
				
				currentAbility = SingletonPersistent<GameManager>.Instance.availableAbilities[currentStepDetails.ability];
				
				type = currentAbility.abilityType;
				
				BattleFormationCardItem targetCard;
				switch(type){
					case AbilityType.Damage:
					case AbilityType.StartHex:
					case AbilityType.BattleHex:
						targetCard = currentTargetGrid[currentStepDetails.targetRow,currentStepDetails.targetColumn];
						break;
					case AbilityType.StartBuff:
					case AbilityType.Heal:
					case AbilityType.BattleBuff:
						targetCard = currentCardGrid[currentStepDetails.targetRow,currentStepDetails.targetColumn];
						break;
					default:
						targetCard = null;
						break;
				}
				
				if(type == AbilityType.StartBuff){
					startAbilityBuffer.Add(new BattleStartAbilityStruct(BattleStartAbilityStep.BuffHit, targetCard, currentAbility));
				}else if(type == AbilityType.StartHex){
					BattleStartAbilityStep step = currentStepDetails.playerIndex == 0 ? BattleStartAbilityStep.HexHitEnemy : BattleStartAbilityStep.HexHitPlayer;
					startAbilityBuffer.Add(new BattleStartAbilityStruct(step, targetCard, currentAbility));
				}else{
					visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.AbilityReceive, currentStepDetails.ability, targetCard));
				}
				break;
				
			// Stops stepping and plays the queued ability visuals. The step index still grows
			// below, so stepping resumes after this marker.
			case BattleAction.EndOfAbilities:
				currentServerBattleState = ServerBattleStateType.WaitingToStart;
				ProcessVisualization();
				break;

			// Adds up the damage from every attacker of the same target this round. Two steps with
			// healthChange -3 and -4 on one card give one entry with damage 7 and two sources. Abs
			// makes the sum work whichever sign the step uses.
			case BattleAction.Attack:
				BattleFormationCardItem target = currentTargetGrid[currentStepDetails.targetRow, currentStepDetails.targetColumn];
				if(target == null){
					Debug.LogError("Attack Step error, target card is null on step " + currentServerBattleStep);
					break;
				}
				
				BattleAttackInfo attackInfo;
				if(!attacksByTarget.TryGetValue(target, out attackInfo)){
					attackInfo = new BattleAttackInfo(target);
				}
				if(!attackInfo.sources.Contains(currentCard)){
					attackInfo.sources.Add(currentCard);
				}
				attackInfo.damage += Mathf.Abs(currentStepDetails.healthChange);
				// Stores the entry, which adds it the first time this target is seen.
				attacksByTarget[target] = attackInfo;
				
				break;
				
			case BattleAction.Kill:
				
				target = currentTargetGrid[currentStepDetails.targetRow, currentStepDetails.targetColumn];
				if(target == null || currentCard == null){
					Debug.LogError("Kill Step error, target card is null on step " + currentServerBattleStep);
					break;
				}
				// Only kills made by the player's side add to the round and area kill counts.
				if(currentStepDetails.playerIndex == 0){
					currentRoundCardsKilled += 1;
					currentAreaCardsKilled += 1;
				}
				killsByTarget[target] = currentCard;
				break;
			
			// The attack animation is queued first. Quest progress visuals follow only if the
			// player killed something this round.
			case BattleAction.EndOfAttacks:
				visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.CardAttack));
				currentServerBattleState = ServerBattleStateType.WaitingToStart;
				
				//only add progress bar and map animations to visuals if battle type if quest, and cards were actually killed in this round
				if(currentBattleType == BattleType.QuestBattle && currentRoundCardsKilled > 0){
					visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.ProgressBarsIncrement));
					visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.MapPathProgress));
					visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.MapPathCameraMove));
				}
				if(currentBattleType == BattleType.PVPCreatureBattle){
					visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.MoveCreatureBackground));
				}
				
				ProcessVisualization();
				break;
				
			// The target row and column give the destination slot. The move uses the acting side's
			// layer of the coordinate array.
			case BattleAction.Move:
				if(currentCard == null){
					Debug.LogError("Move Step error, target card is null on step " + currentServerBattleStep);
					break;
				}
				
				//row and column belong to the card being moved
				if (showBattleAnimation){
					currentCard.MoveCard(gridSlotPositionCoordinates[currentStepDetails.playerIndex, currentStepDetails.targetRow, currentStepDetails.targetColumn]);
				}
				currentCard.ChangeGridPosition(currentStepDetails.targetRow, currentStepDetails.targetColumn);
				// Writes the card into its destination slot before clearing its old slot.
				currentCardGrid[currentStepDetails.targetRow,currentStepDetails.targetColumn] = currentCard;
				currentCardGrid[currentStepDetails.row,currentStepDetails.column] = null;
				break;
				
			// Queues visuals in this order: wait for card moves, start abilities if any are
			// buffered, hide the range boxes once, rewards, then level up. The level-up check
			// skips an EndOfMoves that is the first step of the list.
			case BattleAction.EndOfMoves:
				currentServerBattleState = ServerBattleStateType.WaitingToStart;
				
				visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.FormationUpdate));
				
				if(startAbilityBuffer.Count > 0){
					visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.StartAbilities));
				}

				if(rangeBoxesVisible){
					visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.HideRangeBoxes));
				}

				//only add rewards window to visuals if battle type if quest, and cards were actually killed in this round, and not the first round
				if(currentBattleType == BattleType.QuestBattle && currentRoundCardsKilled > 0){
					visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.Rewards));
				}
				if(currentBattleType == BattleType.QuestBattle && currentServerBattleStep != 0 && SingletonPersistent<GameManager>.Instance.playerLeveledUpThisBattle){
					SingletonPersistent<GameManager>.Instance.playerLeveledUpThisBattle = false;
					visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.LevelUp));
				}
				ProcessVisualization();
				break;
				
			case BattleAction.EndRound:
				if(currentBattleType == BattleType.QuestBattle){
				}
				break;
				
			// A quest battle shows buffered rewards only when the player's side won, and shows
			// level up if one happened. Other battle types recount the cards, and play a win
			// animation only when no opponent cards remain.
			case BattleAction.EndBattle:
				currentServerBattleState = ServerBattleStateType.WaitingToStart;
				if(currentBattleType == BattleType.QuestBattle){
					if(currentStepDetails.playerIndex == 0 && bufferedBattleRewards.Count > 0){
						visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.Rewards));
					}
					if(SingletonPersistent<GameManager>.Instance.playerLeveledUpThisBattle){
						SingletonPersistent<GameManager>.Instance.playerLeveledUpThisBattle = false;
						visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.LevelUp));
					}
				}else{
					UpdateCardCount();
					if(opponentCardCount == 0){
						if(currentBattleType == BattleType.PVPCreatureBattle){
							visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.CreatureBattleWin));
						}else if(currentBattleType == BattleType.PVPEventBattle){
							visualizationBuffer.Add(new BattleVisualizationStruct(BattleVisualization.EventBattleWin));
						}
					}
				}
				
				ProcessVisualization();
				break;
			case BattleAction.Pause:
				currentServerBattleState = ServerBattleStateType.WaitingToStart;
				PauseBattle(true);
				break;
			// Creature piece and stack card rewards open the map reward box whichever side the
			// step names. Player coins in a quest go to the reward window when they carry a reward
			// ID, and otherwise to the per-kill coin counter.
			case BattleAction.Reward:
				//player reward
				if(currentStepDetails.reward == RewardType.NewCreaturePiece || currentStepDetails.reward == RewardType.NewStackCard){
					Singleton<MapManager>.Instance.ShowRewardBox(myCurrentQuest.QuestID, currentAreaCardsKilled, true);
					
					if(currentStepDetails.reward == RewardType.NewCreaturePiece){
						bufferedBattleRewards.Add(new BattleRewards(0,0,0,0,0, currentStepDetails.rewardID));
					}else if(currentStepDetails.reward == RewardType.NewStackCard){
						bufferedBattleRewards.Add(new BattleRewards(0,0,0, currentStepDetails.rewardID, 1));
					}
				}else if(currentStepDetails.playerIndex == 0 && currentStepDetails.reward == RewardType.Coins){
					if(currentBattleType == BattleType.QuestBattle){
						if(currentStepDetails.rewardID != -1){
							bufferedBattleRewards.Add(new BattleRewards(0,currentStepDetails.rewardAmount,0,0,0, 0, 0, currentStepDetails.rewardID));
						}else{
							bufferedCoinRewards.Add(currentStepDetails.rewardAmount);
						}
					}
				}else if(currentStepDetails.reward == RewardType.Ticket){
					bufferedBattleRewards.Add(new BattleRewards(0, 0, 0, 0, 0, 0, 0, -1, currentStepDetails.rewardID));

				}else if(currentStepDetails.reward == RewardType.Gems){
					bufferedBattleRewards.Add(new BattleRewards(0,0, currentStepDetails.rewardAmount,0,0, 0, 0, currentStepDetails.rewardID, -1));
				}
				break;
		}

		// Runs after every case, including the early breaks for null cards, so a failed step is
		// skipped rather than retried.
		currentServerBattleStep += 1;
	}

	/// <summary>
	/// Takes one visual off the queue and starts it. Every visual leads back here when it ends.
	/// With an empty queue, stepping resumes only if steps remain; after the final step the list
	/// has been cleared, so the state stays WaitingToStart.
	/// </summary>
	void ProcessVisualization(){
		if(visualizationBuffer.Count <= 0){
			if(currentServerBattleSteps.Count > 0){
				currentServerBattleState = ServerBattleStateType.Processing;
			}
			return;
		}
		
		BattleVisualizationStruct currentBattleVisualization = visualizationBuffer[0];
		visualizationBuffer.RemoveAt(0);
		
		switch(currentBattleVisualization.battleVisualization){
			case BattleVisualization.CardAttack:
				StartCoroutine(ShowCardAttacks());
				break;
			case BattleVisualization.FormationUpdate:
				// Waits the configured card move time so the slides started by Move steps can
				// finish.
				Invoke("ProcessVisualization", SingletonPersistent<GameManager>.Instance.cardMoveTime);
				break;
			case BattleVisualization.MapPathProgress:
				Singleton<MapManager>.Instance.AnimateQuestPathProgress(myCurrentQuest.QuestID, currentAreaCardsKilled, true, MapPathProgressFinished);
				break;
			case BattleVisualization.MapPathComplete:
				// Fills the path to the quest's total card count instead of the current kill
				// count.
				float questCardCount = SingletonPersistent<GameManager>.Instance.quests[myCurrentQuest.QuestID].QuestAreaCardTotal;
				Singleton<MapManager>.Instance.AnimateQuestPathProgress(myCurrentQuest.QuestID, questCardCount, true, MapPathProgressFinished);
				break;
			case BattleVisualization.MapPathCameraMove:
				Singleton<MapManager>.Instance.SetCameraRailPosition(myCurrentQuest.QuestID, currentAreaCardsKilled,null);
				ProcessVisualization();
				break;
			case BattleVisualization.ProgressBarsIncrement:
				// For example, an energy cost of 3 and 4 kills this round gives 12, which is
				// passed as both bar values.
				int cardsGained = myCurrentQuest.QuestEnergyCost * currentRoundCardsKilled;
				Singleton<HUDUIManager>.Instance.UpdateCircularBars(cardsGained, cardsGained);
				ProcessVisualization();
				break;
			case BattleVisualization.BattleResults:
			
				break;
			// If a LevelUp visual is still queued, each reward screen gets ProcessVisualization as
			// its callback and the queue waits for it. Otherwise the screens open with no callback
			// and the queue moves on at once.
			case BattleVisualization.Rewards:
				
				if(bufferedBattleRewards.Count > 0){
					//check if there's a level up coming and wait for level up animation before showing rewards
					bool levelUpInVisualizations = false;
					foreach(BattleVisualizationStruct visualization in visualizationBuffer){
						if(visualization.battleVisualization == BattleVisualization.LevelUp){
							levelUpInVisualizations = true;
							break;
						}
					}
					
					if(levelUpInVisualizations){
						Debug.Log("vis includes level up and reward");
						foreach (BattleRewards bufferedBattleReward in bufferedBattleRewards){
							Singleton<RewardScreenUIManager>.Instance.ShowRewards(bufferedBattleReward, ProcessVisualization);
						}
					}else{
						foreach (BattleRewards bufferedBattleReward in bufferedBattleRewards){
							Singleton<RewardScreenUIManager>.Instance.ShowRewards(bufferedBattleReward, null);
						}
					}
					bufferedBattleRewards.Clear();
					
					//if there's no level up, process next visualization
					if(!levelUpInVisualizations){
						ProcessVisualization();
					}
					
				}else{
					ProcessVisualization();
				}
				break;
			// The level-up screen's callback continues the queue.
			case BattleVisualization.LevelUp:
				Singleton<HUDUIManager>.Instance.SetPlayerLevelText();
				Singleton<LevelUpUIManager>.Instance.ShowLevelUpScreen(true, ProcessVisualization);
				break;

			case BattleVisualization.AbilityCastNoTargets:
				StartCoroutine(ShowAbilityCasterFeedback(currentBattleVisualization));
				break;
			// Also shows the ability on the battle UI, besides the caster feedback.
			case BattleVisualization.AbilityCast:
				StartCoroutine(ShowAbilityCasterFeedback(currentBattleVisualization));
				Singleton<BattleUIManager>.Instance.ShowAbilityCasted(currentBattleVisualization.myAbility);
				break;
			// Every received ability shows its effect on the target. Hexes and buffs also spawn
			// effect text and flash the card.
			case BattleVisualization.AbilityReceive:
				Ability currentAbility = SingletonPersistent<GameManager>.Instance.availableAbilities[currentBattleVisualization.myAbility];
				Vector3 worldPosition = currentBattleVisualization.cardToShowAbility.transform.position;
				
				Singleton<EffectManager>.Instance.ShowAbilityCastEffect(currentBattleVisualization.cardToShowAbility, currentAbility);
				
				switch(currentAbility.abilityType){
					case AbilityType.Damage:

						break;
					
					case AbilityType.Heal:

						break;
						
					case AbilityType.StartHex:
					case AbilityType.BattleHex:
						Singleton<EffectManager>.Instance.SpawnAbilityEffectText(worldPosition, currentAbility);
						currentBattleVisualization.cardToShowAbility.FlashFactionColor(1f,2);
						break;
					
					case AbilityType.StartBuff:
					case AbilityType.BattleBuff:

						Singleton<EffectManager>.Instance.SpawnAbilityEffectText(worldPosition, currentAbility);
						currentBattleVisualization.cardToShowAbility.FlashFactionColor(1f,2);
						break;
				}
				
				// While more visuals remain, the next one starts in the same frame, so a batch of
				// hits plays together. After the last one there is a one-second pause.
				if(visualizationBuffer.Count == 0){
					//give a little delay at the end of a batch of ability effects
					StartCoroutine(DelayToNextVisualization());
				}else{
					ProcessVisualization();
				}
				
				
				break;
			case BattleVisualization.StartAbilities:
				StartCoroutine(AnimateStartAbilities());
				break;
			case BattleVisualization.HideRangeBoxes:
				StartCoroutine(FadeOutRangeBoxes());
				break;
			case BattleVisualization.MoveCreatureBackground:
				StartCoroutine(MovingCreatureBackground());
				break;
			case BattleVisualization.CreatureBattleWin:
				StartCoroutine(CreatureBattleWinAnimation());
				break;
			case BattleVisualization.EventBattleWin:
				StartCoroutine(EventBattleWinAnimation());
				break;
		}
	}
	
	IEnumerator EventBattleWinAnimation(){
		yield return new WaitForSeconds(1f);
		ProcessVisualization();
	}
	
	IEnumerator CreatureBattleWinAnimation(){
		
		// Passes the piece index divided by 5 (integer division, so 12 gives 2) together with the
		// index itself.
		Singleton<Battle3DUIManager>.Instance.MoveCreatureBackgroundToWinPosition(currentPVPCreaturePiece / 5, currentPVPCreaturePiece);
		
		yield return new WaitForSeconds(Singleton<Battle3DUIManager>.Instance.bgCreatureMoveTime);
		ProcessVisualization();
	}
	/// <summary>
	/// Moves the background by the remaining opponent count. While opponents remain, only half the
	/// returned move time is waited. With none left, the player's cards fade out and the full time
	/// is waited.
	/// </summary>
	IEnumerator MovingCreatureBackground(){
		UpdateCardCount();
		
		float waitTime = Singleton<Battle3DUIManager>.Instance.MoveCreatureBackground(opponentCardCount);
		
		if(opponentCardCount > 0){
			waitTime *= 0.5f;
		}else{
			Singleton<Battle3DUIManager>.Instance.FadeOutRemainingPlayerCards(1);
		}
		
		
		yield return new WaitForSeconds(waitTime);
		ProcessVisualization();
	}

	/// <summary>
	/// Alpha falls by 2 per second, so the fade takes about half a second. It applies to the cards
	/// found when the fade begins, and their range boxes are then switched off.
	/// </summary>
	IEnumerator FadeOutRangeBoxes(){
		rangeBoxesVisible = false;
		BattleFormationCardItem[] cards = FindObjectsOfType<BattleFormationCardItem>();

		float alpha = 1;
		while(alpha > 0){
			for(int i = 0; i < cards.Length; i++){
				cards[i].myRangeBox.canvasRenderer.SetAlpha(alpha);
			}
			alpha -= Time.deltaTime * 2;
			yield return(null);
		}

		for(int i = 0; i < cards.Length; i++){
			cards[i].myRangeBox.gameObject.SetActive(false);
		}

		ProcessVisualization();
	}
	
	/// <summary>
	/// Runs three passes in a fixed order: buffs, then player hexes, then enemy hexes. The final
	/// Clear removes entries the passes left behind, such as hits from a pass that had no cast.
	/// </summary>
	IEnumerator AnimateStartAbilities(){
		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(AnimateStartAbilities(BattleStartAbilityStep.BuffCast, BattleStartAbilityStep.BuffHit));
		yield return StartCoroutine(AnimateStartAbilities(BattleStartAbilityStep.HexCastPlayer, BattleStartAbilityStep.HexHitEnemy));
		yield return StartCoroutine(AnimateStartAbilities(BattleStartAbilityStep.HexCastEnemy, BattleStartAbilityStep.HexHitPlayer));
		startAbilityBuffer.Clear();
		ProcessVisualization();
	}
	/// <summary>
	/// A pass with no cast entries ends at once. Otherwise it waits 1 second between casts and
	/// hits, 0.75 seconds after hits if any hit effect was shown, and 2 seconds after the feedback.
	/// </summary>
	IEnumerator AnimateStartAbilities(BattleStartAbilityStep castStep, BattleStartAbilityStep hitStep){
		bool abilityCasted = false;
		//show cast effects
		for(int i = 0; i < startAbilityBuffer.Count; i++){
			BattleStartAbilityStruct startAbility = startAbilityBuffer[i];
			if(startAbility.step == castStep){
				Singleton<EffectManager>.Instance.ShowAbilityCastEffect(startAbilityBuffer[i].card, startAbilityBuffer[i].ability);
				// Decrements i so the entry moved into this index is not skipped after the
				// removal.
				startAbilityBuffer.RemoveAt(i--);
				abilityCasted = true;
			}
		}
		
		if(!abilityCasted){
			yield break;
		}
		
		//play cast sound
		switch(castStep){
			case BattleStartAbilityStep.BuffCast:
				SingletonPersistent<AudioManager>.Instance.buffsCasted.Play();
				break;
			case BattleStartAbilityStep.HexCastPlayer:
			case BattleStartAbilityStep.HexCastEnemy:
				SingletonPersistent<AudioManager>.Instance.hexesCasted.Play();
				break;
		}
		
		//add delay
		yield return new WaitForSeconds(1);
		
		//play hit sound
		switch(castStep){
			case BattleStartAbilityStep.BuffCast:
				SingletonPersistent<AudioManager>.Instance.buffsHit.Play();
				break;
			case BattleStartAbilityStep.HexCastPlayer:
			case BattleStartAbilityStep.HexCastEnemy:
				SingletonPersistent<AudioManager>.Instance.hexesHit.Play();
				break;
		}
		
		//show hit effects
		bool hitEffectShown = false;
		// Groups the hits by card, so each card gets one text spawn listing all the abilities that
		// hit it.
		Dictionary<BattleFormationCardItem, List<Ability>> abilitiesByCard = new Dictionary<BattleFormationCardItem, List<Ability>>();
		HashSet<Ability> usedAbilities = new HashSet<Ability>();
		for(int i = 0; i < startAbilityBuffer.Count; i++){
			BattleStartAbilityStruct startAbility = startAbilityBuffer[i];
			if(startAbility.step == hitStep){
				List<Ability> abilities;
				
				if(!abilitiesByCard.TryGetValue(startAbilityBuffer[i].card, out abilities)){
					abilities = new List<Ability>();
					abilitiesByCard[startAbilityBuffer[i].card] = abilities;
				}
				abilities.Add(startAbilityBuffer[i].ability);
				
				hitEffectShown |= Singleton<EffectManager>.Instance.ShowAbilityHitEffect(startAbilityBuffer[i].card, startAbilityBuffer[i].ability);
				
				startAbilityBuffer.RemoveAt(i--);
			}
		}
		
		//add delay
		if(hitEffectShown){
			yield return new WaitForSeconds(0.75f);
		}
		
		//show abilities feedback
		foreach(var item in abilitiesByCard){	
			Singleton<EffectManager>.Instance.SpawnAbilityEffectText(item.Key.transform.position, item.Value);
			
			item.Key.FlashFactionColor(1.5f,2);
		}
		
		yield return new WaitForSeconds(2);
	}
	
	IEnumerator DelayToNextVisualization(){
		yield return new WaitForSeconds(1);
		ProcessVisualization();
	}
	
	/// <summary>
	/// A cast without targets only shakes the caster. A cast with targets shows the cast effect.
	/// The queue continues one second later.
	/// </summary>
	IEnumerator ShowAbilityCasterFeedback(BattleVisualizationStruct currentBattleVisualization){
		if(currentBattleVisualization.battleVisualization == BattleVisualization.AbilityCastNoTargets){
			currentBattleVisualization.cardToShowAbility.ShakeCard();
		}else{
			Singleton<EffectManager>.Instance.ShowAbilityCastEffect(currentBattleVisualization.cardToShowAbility, SingletonPersistent<GameManager>.Instance.availableAbilities[currentBattleVisualization.myAbility]);
		}
		yield return new WaitForSeconds(1);
		ProcessVisualization();
		yield return null;
	}
	
	/// <summary>
	/// Any call resets the round kill count. Pausing stops stepping and hands control to the battle
	/// UI. Unpausing first checks energy: with 4 energy and a cost of 5, the result is -1, so the
	/// refill screen opens instead of resuming.
	/// </summary>
	public void PauseBattle(bool pause){
		currentRoundCardsKilled = 0;
		if(pause){
			currentServerBattleState = ServerBattleStateType.WaitingToStart;
			PlayMakerFSM.BroadcastEvent("PauseTutorialBattle");
			
			if(myCurrentQuest.QuestID == SingletonPersistent<GameManager>.Instance.playerStats.currentQuest){
			}
			
			//return to map view3
			Singleton<BattleUIManager>.Instance.PauseBattle(true);
		}else{
			if(SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy - myCurrentQuest.QuestEnergyCost < 0){
				SingletonPersistent<GameManager>.Instance.SetEnergyRefillTimes();
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EnergyRefill, true, false);
				Singleton<HUDUIManager>.Instance.RefreshHUD(true);
			}else if(!SingletonPersistent<GameManager>.Instance.serverBattle){
				Singleton<BattleManagerLocal>.Instance.PauseBattle(false);
			}else{
				// An empty list means the last batch was fully played, so the server is asked to
				// continue. Otherwise the remaining steps are started again.
				if(currentServerBattleSteps.Count <= 0){
					currentServerBattleStep = 0;
					currentServerBattleSteps.Clear();
					//send continue battle request
					SingletonPersistent<GameManager>.Instance.RequestContinueBattle();
				}else{
					StartServerBattle(currentServerBattleSteps);
				}
			}
		}
	}
	
	/// <summary>
	/// A Character scores by rarity, with rarity 1 reading index 0. A StackCard scores per card in
	/// the stack. A Creature with deckCost 3 at level 3 scores 3 × 40 × 1.2 = 144. Any other type
	/// scores 0.
	/// </summary>
	int GetCardScore(Card card, int stackQuantity, bool winBonus){
		int points = 0;
		if(card.cardType == CardType.Character){
			points = SingletonPersistent<GameManager>.Instance.basePointsPerRarity[card.rarity - 1];
		}else if(card.cardType == CardType.StackCard){
			points = SingletonPersistent<GameManager>.Instance.basePointsPerStackCard * stackQuantity;
		}else if(card.cardType == CardType.Creature){
			points = (int)(card.deckCost * 40 * (1 + 0.1f * (card.level - 1)));
		}
		return points;
	}
	
	IEnumerator ShowCardAttack(BattleAttackInfo attack){
		//if battle is quick and this isnt a kill then dont wait or fire projectiles
		bool killAttack = attack.target.CurrentHealth <= attack.damage;
		if(!killAttack && killsByTarget.ContainsKey(attack.target)){
			killAttack = true;
		}
		// Projectiles, the wait and the hit flash run unless the battle is in quick mode and the
		// attack does not kill.
		if(!quickBattleMode || killAttack){
			WaitForSeconds wait = new WaitForSeconds(0.1f);
			foreach(BattleFormationCardItem source in attack.sources){
				if(source.isActiveAndEnabled && source.myBattleState == CardBattleStateType.Alive){
					source.AttackTilt();
					//attack displays
					Singleton<EffectManager>.Instance.FireProjectile(source.transform.position, attack.target.transform.position, source.myCard);
					yield return wait;
				}
			}
			
			yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.timeBetweenAttacks);
			attack.target.HitFlash();
		}
		
		// The stack size is read before damage is applied, so the hit branch can work out how many
		// cards were lost.
		int stackQuantity = attack.target.CurrentStackCardQuantity;
		Card card = attack.target.myCard;
		// A kill deals exactly the remaining health, so the card ends at zero whatever the summed
		// damage was.
		attack.target.ReceiveDamage(!killAttack ? attack.damage:attack.target.CurrentHealth);
		
		attack.target.UpdateHealthBar(true);
		
		if(killAttack){
			//kill animation
			if(attack.target.myCard.cardType == CardType.StackCard){
				Singleton<EffectManager>.Instance.SpawnStackingCardEffects(attack.target.transform.position, attack.target.myCard, stackQuantity);
			}
			
			yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.cardDeathFlashTime);
			
			// Each opponent kill uses the oldest buffered coin amount. It fires 5 candy
			// projectiles and delays the coin counter by the earliest landing time they return.
			if (!attack.target.IsPlayerTeam && bufferedCoinRewards.Count > 0){
				float coinDelay = FireCandyProjectiles(attack.target.transform.position, 5);
				Singleton<RewardScreenUIManager>.Instance.IncrementCoinDisplay(bufferedCoinRewards[0], coinDelay);
				SingletonPersistent<AudioManager>.Instance.candyParticle.Play();
				bufferedCoinRewards.RemoveAt(0);
			}
			
			
			SingletonPersistent<AudioManager>.Instance.cardKilled.Play();
			Singleton<EffectManager>.Instance.SpawnCoinFeedbackParticle(attack.target.transform.position);
			attack.target.KillCard();
			
			//apply points
			if(!attack.target.IsPlayerTeam && currentBattleType == BattleType.PVPEventBattle){
				int points = GetCardScore(card, stackQuantity, true);
				int effectMult = 1;
				// The opponent count comes from the last UpdateCardCount and is not refreshed
				// here. With one opponent left, the particle count triples: a rarity 3 Character
				// then fires 3 × 2 × 3 = 18 effects.
				if(opponentCardCount == 1){
					effectMult = 3;
				}
				if(card.cardType == CardType.Character){
					int effectCount = attack.target.myCard.rarity * 2;
					FirePointEffect(attack.target.transform.position, card.rarity * 2 * effectMult, points);
				}else if(card.cardType == CardType.StackCard){
					FirePointEffect(attack.target.transform.position, Mathf.Max(stackQuantity / 5, 1) * effectMult, points);
				}else if(card.cardType == CardType.Creature){
					FirePointEffect(attack.target.transform.position, 8 * effectMult, points);
				}
			}
			
			yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.timeBetweenKills);
		}else{
			//hit animation
			if(attack.target.myCard.cardType == CardType.StackCard){
				// For example, 20 cards before the hit and 13 after means 7 are lost. In an event
				// battle that fires max(7 / 5, 1) = 1 point effect.
				int cardsLost = stackQuantity - attack.target.CurrentStackCardQuantity;
				Singleton<EffectManager>.Instance.SpawnStackingCardEffects(attack.target.transform.position, attack.target.myCard, cardsLost);
			
				if(!attack.target.IsPlayerTeam && currentBattleType == BattleType.PVPEventBattle && card.cardType == CardType.StackCard){
					int points = SingletonPersistent<GameManager>.Instance.basePointsPerStackCard * cardsLost;
					FirePointEffect(attack.target.transform.position, Mathf.Max(cardsLost / 5, 1), points);
				}
			}
			
			if(!quickBattleMode){
				attack.target.HitTilt();
				yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.timeBetweenKills);
			}
		}
	}
	/// <summary>
	/// Fires count effects and passes the earliest returned time, capped at 2, as the score delay.
	/// With count 0 the delay stays 2.
	/// </summary>
	public void FirePointEffect(Vector3 position, int count, int points){
		SingletonPersistent<AudioManager>.Instance.pointsParticle.Play();
		
		float max = 2f;
		for (int i = 0; i < count; i++){
			max = Mathf.Min(max, Singleton<EffectManager>.Instance.FirePointEffect(position));
		}
		Singleton<BattleUIManager>.Instance.AddPointsToScore(points, max);
	}
	public float FireCandyProjectiles(Vector3 position, int count){
		float max = 2f;
		for (int i = 0; i < count; i++){
			max = Mathf.Min(max, Singleton<EffectManager>.Instance.FireCandyProjectile(position));
		}
		return max;
	}
	
	/// <summary>
	/// Plays non-lethal attacks first and lethal ones last, using the health each target had before
	/// this pass. A target with a Kill step but a lower damage sum plays in the first loop, still
	/// as a kill. Afterwards the round's attack data is dropped and the queue continues.
	/// </summary>
	IEnumerator ShowCardAttacks(){
		List<BattleAttackInfo> killAttacks = new List<BattleAttackInfo>();
		foreach(BattleAttackInfo attack in attacksByTarget.Values){
			if(attack.target.CurrentHealth > attack.damage){
				yield return StartCoroutine(ShowCardAttack(attack));
			}else{
				killAttacks.Add(attack);
			}
		}
		
		foreach(BattleAttackInfo attack in killAttacks){
			yield return StartCoroutine(ShowCardAttack(attack));
		}
		
		attacksByTarget.Clear();
		killsByTarget.Clear();
		bufferedCoinRewards.Clear();
		ProcessVisualization();
		yield break;
	}
	
	/// <summary>
	/// Waits the given time and then sets the step state, which resumes Update's stepping if the
	/// new state is Processing.
	/// </summary>
	IEnumerator ContinueServerBattle(float waitTime, ServerBattleStateType nextState){
		yield return new WaitForSeconds(waitTime);
		currentServerBattleState = nextState;
		Debug.Log(nextState + " time:" + Time.time);
	}
	
	/// <summary>
	/// Callbacks from the map and HUD managers, each continuing the visual queue.
	/// </summary>
	public void MapPathProgressFinished(){
		ProcessVisualization();
	}
	
	public void MapCameraMoveFinished(){
		ProcessVisualization();
	}
	
	public void ProgressBarsAnimationComplete(){
		ProcessVisualization();
	}
	
	public void StartRandomizedBattle(){
	
	}
	public ServerBattleStateType GetCurrentBattleState(){
		return this.currentServerBattleState;
	}
	/// <summary>
	/// Reads the first step of the list, not the current index, so the list must not be empty.
	/// </summary>
	public BattleAction GetCurrentBattleAction(){
		return currentServerBattleSteps[0].action;
	}
}
