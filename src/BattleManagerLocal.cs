using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;

public class BattleManagerLocal : Singleton<BattleManagerLocal> {
	
	//Stores the current battle states
	public BattleFormationCardItem[,] opponentBattleGrid;
	public BattleFormationCardItem[,] playerBattleGrid;

	public Vector2[,,] gridSlotPositionCoordinates;

	public bool battleOver;
	public bool abilitiesProcessedThisRound;

	public BattleStateType currentBattleState;

	public BattleType currentBattleType;
	public BattleSelectionMode currentBattleSelectionMode;
	public int battleRoundsCounter;

	//Stores the quest parameters
	[HideInInspector]
	public Quest myCurrentQuest;
	[HideInInspector]
	public int currentPVPCreaturePiece;

	public bool showBattleAnimation = true;

	//Local variable to check for when the server sends us steps
	List<BattleStepDetails> currentServerBattleSteps;
	//Local variable to check when the servers delivers the last one
	BattleAction lastBattleAction;
	//Local variable to store the current server battle state
	BattleStateType currentServerBattleState;

	//Local processing state
	int damageProcessingCounter;
	bool preBattleProcessed;
	bool formationUpdateComplete;
	bool formationBumpComplete;
	bool continueToNextBattle;
	int _currentAreaCardsKilled;

	List<BattleFormationCardItem> attackingCards = new List<BattleFormationCardItem>();
	List<BattleFormationCardItem> hitCards = new List<BattleFormationCardItem>();

	//Hookable event
	public delegate void HealthBarUpdater(bool updateHealthBar);
	public static event HealthBarUpdater onUpdateHealthBars;

	public int currentAreaCardsKilled
	{
		get
		{
			return _currentAreaCardsKilled;
		}
		set
		{
			_currentAreaCardsKilled = value;
		}
	}
	
	void Awake()
	{
		playerBattleGrid = new BattleFormationCardItem[SingletonPersistent<GameManager>.Instance.formationRows, SingletonPersistent<GameManager>.Instance.formationColumns];
		opponentBattleGrid = new BattleFormationCardItem[SingletonPersistent<GameManager>.Instance.formationRows, SingletonPersistent<GameManager>.Instance.formationColumns];
		gridSlotPositionCoordinates = new Vector2[2, SingletonPersistent<GameManager>.Instance.formationRows, SingletonPersistent<GameManager>.Instance.formationColumns];

		currentBattleState = BattleStateType.WaitingToStart;
	}

	void Update()
	{
		if (!SingletonPersistent<GameManager>.Instance.serverBattle && currentBattleState != BattleStateType.WaitingToStart)
		{
			if (showBattleAnimation)
			{
				ProcessBattle();
			}
			else
			{
				// Without animation the whole battle runs inside this one frame. This only ends
				// because the non-animated paths set formationUpdateComplete synchronously and
				// never wait on a coroutine.
				while (currentBattleState != BattleStateType.WaitingToStart)
				{
					ProcessBattle();
				}
			}
		}
	}

	/// <summary>
	/// Advances the battle by at most one state step per call. Waiting states return without
	/// changing state until a coroutine or Invoke sets their completion flag, so with animation on
	/// the battle moves at most one step per frame.
	/// </summary>
	void ProcessBattle()
	{
		switch (currentBattleState)
		{
			case BattleStateType.PreBattleProcessing:
				// The state is set before abilities run so that the waiting state is in place when
				// ContinueBattle later moves it to UpdateFormation.
				currentBattleState = BattleStateType.WaitingForFormationUpdate;

				if (ProcessAbilities(true))
				{
					if(showBattleAnimation)
					{
						// After the delay the state becomes UpdateFormation, which calls
						// UpdateFormation again, so the formation settles once the start buffs and
						// hexes have been shown.
						formationUpdateComplete = false;
						StartCoroutine(ContinueBattle(SingletonPersistent<GameManager>.Instance.abilityEffectTime, BattleStateType.UpdateFormation));
					}
					else
					{
						UpdateFormation();
					}
				}
				else
				{
					// UpdateFormation is called directly here and leaves the state at
					// WaitingForFormationUpdate, which then waits for formationUpdateComplete.
					UpdateFormation();
				}

				break;
			case BattleStateType.FindingAttackTargets:
				// Clearing this flag at the start of each round lets CheckingAbilties run once
				// after the next formation update.
				abilitiesProcessedThisRound = false;
				FindTargetsForAttack();
				currentBattleState = BattleStateType.ProcessingDamage;
				damageProcessingCounter = 0;
				break;
			case BattleStateType.ProcessingDamage:
				// Damage rounds repeat without a state change until a card dies or
				// battleRoundsPerAnimation rounds have passed, so one bump animation stands for
				// several damage rounds.
				if(ProcessDamage() || battleRoundsCounter >= SingletonPersistent<GameManager>.Instance.battleRoundsPerAnimation)
				{
					battleRoundsCounter = 0;

					//Play the animation for the formations bumping into each other
					if(showBattleAnimation)
					{
						currentBattleState = BattleStateType.WaitingForFormationBumpUpdate;

						StartCoroutine(BumpFormations());
					}
					else
					{
						currentBattleState = BattleStateType.UpdateFormation;
					}
				}
				else
				{
					damageProcessingCounter++;

					//Check to make sure there is no damage processing issue
					if(damageProcessingCounter > 10000)
					{
						Debug.LogError("No card has died after 10,000 rounds of damage, check Battle Manager ProcessDamage");

						currentBattleState = BattleStateType.WaitingToStart;

						Singleton<BattleUIManager>.Instance.EndBattle(false);
					}
				}
				break;
			case BattleStateType.WaitingForFormationBumpUpdate:
				//Once the formation bump animation is done, check for cards deaths
				if(formationBumpComplete)
				{
					currentBattleState = BattleStateType.UpdateFormation;
				}
				break;
			case BattleStateType.WaitingForCardDeaths:
				//Wait to update the formation based on card deaths
				break;
			case BattleStateType.UpdateFormation:
				currentBattleState = BattleStateType.WaitingForFormationUpdate;

				UpdateFormation();
				break;
			case BattleStateType.WaitingForFormationUpdate:
				//Once the formation has been updated, check to see if anyone has won
				if(formationUpdateComplete)
				{
					currentBattleState = BattleStateType.CheckingForBattleEnd;
				}
				break;
			case BattleStateType.CheckingForBattleEnd:
				// 0 means the player won, 1 means the opponent won, and -1 means nobody has won
				// yet. EndBattle treats anything other than 0 as a loss.
				int isBattleEnd = CheckForBattleEnd();

				//If no one has won, process abilities, otherwise end the round
				if (battleOver)
				{
					// EndBattle sets the state to WaitingToStart straight away, so this branch
					// runs only once.
					StartCoroutine(EndBattle(isBattleEnd));
				}
				else if(abilitiesProcessedThisRound || !SingletonPersistent<GameManager>.Instance.useAbilities)
				{
					currentBattleState = BattleStateType.EndOfRound;
				}
				else
				{
					currentBattleState = BattleStateType.CheckingAbilties;
				}
				break;
			case BattleStateType.CheckingAbilties:
				abilitiesProcessedThisRound = true;

				// Passing false runs only Damage, Heal and the Battle buffs and hexes. The Start
				// variants are skipped.
				if (ProcessAbilities(false))
				{
					//If a card's stats are changed wait for the formation to update, otherwise check to see if anyone has won
					if(showBattleAnimation)
					{
						currentBattleState = BattleStateType.WaitingForFormationUpdate;
						// With animation, the wait uses cardDeathFlashTime and does not call
						// UpdateFormation. Dying cards are then removed during the next
						// FindingAttackTargets and ProcessingDamage cycle.
						Invoke("FormationUpdated", SingletonPersistent<GameManager>.Instance.cardDeathFlashTime);
					}
					else
					{
						currentBattleState = BattleStateType.UpdateFormation;
					}
				}
				else
				{
					currentBattleState = BattleStateType.EndOfRound;
				}
				break;
			case BattleStateType.EndOfRound:
				// With pauseAfterEachRound set, a quest battle pauses at the end of every round
				// except the first one after StartBattle. That first round only sets
				// preBattleProcessed.
				if(SingletonPersistent<GameManager>.Instance.pauseAfterEachRound)
				{
					//Check to see if there has already been a battle, if there has, pause, otherwise find an attack target
					if (preBattleProcessed && currentBattleType == BattleType.QuestBattle)
					{
						PauseBattle(true);
					}
					else
					{
						preBattleProcessed = true;
						currentBattleState = BattleStateType.FindingAttackTargets;
					}
				}
				else
				{
					currentBattleState = BattleStateType.FindingAttackTargets;
				}
				break;
		}
	}

	#region Setup
	/// <summary>
	/// Loads the quest's opponent formation and carries over the kill count only when this is the
	/// player's highest quest. Any other quest starts from zero kills.
	/// </summary>
	public void SetupQuestBattle(Quest quest)
	{
		currentBattleType = BattleType.QuestBattle;

		myCurrentQuest = quest;
		
		if(myCurrentQuest.QuestID == SingletonPersistent<GameManager>.Instance.playerStats.currentQuest)
		{
			currentAreaCardsKilled = SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled;
		}
		else
		{
			currentAreaCardsKilled = 0;
		}
		
		Debug.Log("loading battle, current cards killed: " + currentAreaCardsKilled);

		SingletonPersistent<GameManager>.Instance.BuildOpponentFormation(myCurrentQuest.QuestID);
		
		Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.ReadyToBattle);
		Singleton<BattleUIManager>.Instance.PrepareBattle();
		Singleton<Battle3DUIManager>.Instance.PrepareBattle();
	}
	#endregion
	
	#region Battle Start
	/// <summary>
	/// Quest battles need energy greater than zero to start but take no energy here. PvP battles
	/// take their cost up front without checking the balance, so PvP energy can go negative.
	/// </summary>
	public void StartBattle()
	{
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("Battle Started", 1);

		//Check to see if you can battle
		if(currentBattleType == BattleType.QuestBattle)
		{	
			Debug.Log(myCurrentQuest.QuestID + " CURRENT QUEST");

			//Check to see if we have enough energy
			if(SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy <= 0)
			{
				Singleton<EnergyRefillUIManager>.Instance.ShowEnergyRefillUI(true, BattleType.QuestBattle);
				
				Singleton<BattleUIManager>.Instance.UpdateBattleUI(BattleUIManager.BattleUIState.ReadyToBattle);

				return;
			}

			// This flag is set by EndBattle after it moves on to the next quest, so the camera
			// rail is reset to that quest's start only once.
			if(continueToNextBattle)
			{
				continueToNextBattle = false;
				
				Singleton<MapManager>.Instance.SetCameraRailPosition(myCurrentQuest.QuestID, 0, null);
			}
		}
		else if (currentBattleType == BattleType.PVPCreatureBattle)
		{
			SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy -= SingletonPersistent<GameManager>.Instance.pvpCreatureBattleEnergyCost;
		}
		else if (currentBattleType == BattleType.PVPEventBattle)
		{
			SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy -= SingletonPersistent<GameManager>.Instance.pvpEventBattleEnergyCost;
		}

		//Start the battle
		battleRoundsCounter = 0;
		preBattleProcessed = false;
		battleOver = false;

		currentBattleState = BattleStateType.PreBattleProcessing;
	}
	#endregion

	#region Battle Pause
	/// <summary>
	/// Pausing stops the state machine at WaitingToStart. Resuming skips the pre-battle processing
	/// and goes straight to target finding.
	/// </summary>
	public void PauseBattle(bool pause)
	{
		if (pause)
		{
			Debug.Log("current quest: " + myCurrentQuest.QuestID + " highest quest: " + SingletonPersistent<GameManager>.Instance.playerStats.currentQuest);

			//Check to see if the quest we are in is the highest quest, if so store the current formation
			if(myCurrentQuest.QuestID == SingletonPersistent<GameManager>.Instance.playerStats.currentQuest)
			{
				SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled = currentAreaCardsKilled;

				//Store the current formation
				SingletonPersistent<GameManager>.Instance.currentQuestFormation = new Card[SingletonPersistent<GameManager>.Instance.formationRows * SingletonPersistent<GameManager>.Instance.formationColumns];

				//Store the opponent formation
				int currentSearchIndex = 0;
				for (int i = 0; i < opponentBattleGrid.GetLength(0); i++)
				{
					for (int j = 0; j < opponentBattleGrid.GetLength(1); j++)
					{
						Card searchCard = new Card();

						// Dead, dying, empty and creature-part slots are stored with cardType None
						// so that the array keeps exactly one entry per grid slot.
						if (opponentBattleGrid[i, j] != null && opponentBattleGrid[i, j].myBattleState == CardBattleStateType.Alive && 
						    opponentBattleGrid[i, j].MyCard.cardType != CardType.CreaturePart && opponentBattleGrid[i, j].MyCard.cardType != CardType.None)
						{
							searchCard = opponentBattleGrid[i, j].MyCard;
							// stackCardQuantity is written onto the stored MyCard object. Whether
							// this changes the live card depends on whether Card is a class or a
							// struct.
							searchCard.stackCardQuantity = opponentBattleGrid[i, j].CurrentStackCardQuantity;
						}
						else
						{
							searchCard.cardType = CardType.None;
						}

						SingletonPersistent<GameManager>.Instance.currentQuestFormation[currentSearchIndex] = searchCard;
						currentSearchIndex++;
					}
				}
			}

			battleRoundsCounter = 0;
			currentBattleState = BattleStateType.WaitingToStart;

			Singleton<BattleUIManager>.Instance.PauseBattle(true);
		}
		else
		{
			currentBattleState = BattleStateType.FindingAttackTargets;
		}
	}
	#endregion

	#region Battle State Processing
	/// <summary>
	/// Sets MyTargetCardItem for every living non-part card on both sides. Cards with no reachable
	/// target get null, and ProcessDamage then skips them.
	/// </summary>
	void FindTargetsForAttack()
	{
		//Run through the grids
		for (int i = 0; i < 2; i++)
		{
			BattleFormationCardItem[,] myGrid = playerBattleGrid;
			BattleFormationCardItem[,] opponentGrid = opponentBattleGrid;

			// The same loop runs twice: on pass 0 the player attacks the opponent, and on pass 1
			// the sides swap.
			if (i == 1)
			{
				myGrid = opponentBattleGrid;
				opponentGrid = playerBattleGrid;
			}

			for (int j = 0; j < myGrid.GetLength(0); j++)
			{
				for (int k = 0; k < myGrid.GetLength(1); k++)
				{
					//Only deal with cards that are alive and are not creature parts or empty
					if (myGrid[j, k] != null && myGrid[j, k].myBattleState == CardBattleStateType.Alive && 
					    myGrid[j, k].MyCard.cardType != CardType.CreaturePart && myGrid[j, k].MyCard.cardType != CardType.None)
					{
						BattleFormationCardItem myBattleCard = myGrid[j, k];

						RangeType attackRange = myBattleCard.MyCard.range;

						//If we are using only short range, always set the attack range to short
						if(SingletonPersistent<GameManager>.Instance.useOnlyShortRangeAttacks)
						{
							attackRange = RangeType.Short;
						}

						//Get all the possible targets
						List<BattleFormationCardItem> possibleTargets = FindTargets(myBattleCard, attackRange, opponentGrid);
						
						//Store the attack target
						if(possibleTargets.Count > 0 && possibleTargets[0] != null)
						{
							myBattleCard.MyTargetCardItem = possibleTargets[0];
						}
						else
						{
							myBattleCard.MyTargetCardItem = null;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns at most one target for the ranged and RandomOne cases, or every living non-part card
	/// for All. The list is empty when nothing can be reached.
	/// </summary>
	List<BattleFormationCardItem> FindTargets(BattleFormationCardItem attackingCard, RangeType range, BattleFormationCardItem[,] targetGrid)
	{
		int myGridRow = attackingCard.myGridPosition.row;
		int myGridColumn = attackingCard.myGridPosition.column;

		bool isTargetAll = false;

		List<BattleFormationCardItem> possibleTargetCards = new List<BattleFormationCardItem>();
		List<BattleFormationCardItem> returnPossibleTargetCards = new List<BattleFormationCardItem>();

		//Check for all the target possibilities for the attack
		switch (range)
		{
			case RangeType.Short:
			case RangeType.Medium:
			case RangeType.Long:
				//MELEE, only target a front card, if not can't target, otherwise target anything infront of you
				if (range == RangeType.Short && myGridRow == 0 || (range == RangeType.Medium || range == RangeType.Long))
				{
					//MID/LONG
					//Try and find something in front of you first
					if (range == RangeType.Medium)
					{
						// Medium and Long overwrite the attacker's row with a fixed search start:
						// row 0 for Medium and row 1 for Long. Long therefore looks at row 1 first
						// and then falls back to row 0.
						myGridRow = 0;
					}
					else if (range == RangeType.Long)
					{
						myGridRow = 1;
					}

					//Check to see if we can find a target
					for (int i = myGridRow; i >= 0; i--)
					{
						//SHORT/MID/LONG
						//Check to see if the card directly in front of us is there
						if (targetGrid[i, myGridColumn] != null && targetGrid[i, myGridColumn].myBattleState == CardBattleStateType.Alive)
						{
							possibleTargetCards.Add(targetGrid[i, myGridColumn]);	//If so, target it
						}
						//Otherwise check to see if there is a card to our left in the same row
						else if (targetGrid[i, Mathf.Max(0, myGridColumn - 1)] != null && targetGrid[i, Mathf.Max(0, myGridColumn - 1)].myBattleState == CardBattleStateType.Alive)
						{
							possibleTargetCards.Add(targetGrid[i, Mathf.Max(0, myGridColumn - 1)]); //If so, target it
						}
						//Otherwise check to see if there is a card to our right in the same row
						else if (targetGrid[i, Mathf.Min(targetGrid.GetLength(1) - 1, myGridColumn + 1)] != null && targetGrid[i, Mathf.Min(targetGrid.GetLength(1) - 1, myGridColumn + 1)].myBattleState == CardBattleStateType.Alive)
						{
							possibleTargetCards.Add(targetGrid[i, Mathf.Min(targetGrid.GetLength(1) - 1, myGridColumn + 1)]); //If so, target it
						}

						//Check to see if we added any possible targets, if so, break out
						if (possibleTargetCards.Count > 0)
						{
							break;
						}
					}
				}
				break;
			case RangeType.RandomOne:
				//RANDOM
				//Add all possible targets
				for (int i = 0; i < targetGrid.GetLength(0); i++)
				{
					for (int j = 0; j < targetGrid.GetLength(1); j++)
					{
						if (targetGrid[i, j] != null && targetGrid[i, j].myBattleState == CardBattleStateType.Alive)
						{
							possibleTargetCards.Add(targetGrid[i, j]);
						}
					}
				}
				break;
			case RangeType.All:
				//ALL
				//Add all possible targets
				isTargetAll = true;
		
				for (int i = 0; i < targetGrid.GetLength(0); i++)
				{
					for (int j = 0; j < targetGrid.GetLength(1); j++)
					{
						// Parts are excluded here so that each creature is counted once, through
						// its parent card.
						if (targetGrid[i, j] != null && targetGrid[i, j].myBattleState == CardBattleStateType.Alive && targetGrid[i, j].MyCard.cardType != CardType.CreaturePart)
						{
							possibleTargetCards.Add(targetGrid[i, j]);
						}
					}
				}
		
				break;
		}

		//Randomize the target only if we have one
		if (possibleTargetCards.Count > 0)
		{
			if (!isTargetAll)
			{
				// RandomOne picks evenly among every living slot, creature parts included. A part
				// that is picked is then swapped for its parent card.
				returnPossibleTargetCards.Add(possibleTargetCards[UnityEngine.Random.Range(0, possibleTargetCards.Count)]);

				//This is a creature card, target the parent instead
				if(returnPossibleTargetCards[0].MyCard.cardType == CardType.CreaturePart)
				{
					returnPossibleTargetCards[0] = returnPossibleTargetCards[0].MyCreatureParentCardItem;
				}
			}
			else
			{
				returnPossibleTargetCards = possibleTargetCards;
			}
		}

		return returnPossibleTargetCards;
	}
	
	/// <summary>
	/// Rolls every ability-bearing card that is not Dead or None on both sides. Returns true if a
	/// damage ability left its target Dying, or, at battle start, if any buff or hex landed, which
	/// tells the caller to update the formation.
	/// </summary>
	bool ProcessAbilities(bool isBattleStart)
	{
		bool anyAbilityUsedKillingCard = false;

		for (int i = 0; i < 2; i++)
		{
			BattleFormationCardItem[,] myGrid = playerBattleGrid;
			BattleFormationCardItem[,] opponentGrid = opponentBattleGrid;
			
			if (i == 1)
			{
				myGrid = opponentBattleGrid;
				opponentGrid = playerBattleGrid;
			}

			for (int j = 0; j < myGrid.GetLength(0); j++)
			{
				for (int k = 0; k < myGrid.GetLength(1); k++)
				{
					if (myGrid[j, k] == null)
					{
						continue;
					}

					BattleFormationCardItem battleCard = myGrid[j, k];

					if (battleCard.myBattleState != CardBattleStateType.Dead && battleCard.myBattleState != CardBattleStateType.None && 
					    battleCard.MyCard.ability >= 0 && battleCard.MyCard.ability < SingletonPersistent<GameManager>.Instance.availableAbilities.Length)
					{
						Ability ability = SingletonPersistent<GameManager>.Instance.availableAbilities[battleCard.MyCard.ability];

						//Check to see if the ability goes off
						if(UnityEngine.Random.Range(0, SingletonPersistent<GameManager>.Instance.abilityPercentMaxValue) < ability.abilityTriggerChance)
						{
							List<BattleFormationCardItem> abilityTargets = new List<BattleFormationCardItem>();

							//Find the targets
							switch(ability.abilityType)
							{
								case AbilityType.Damage:
									if(isBattleStart)
									{
										// Inside the switch, continue moves to the next grid cell
										// and not just out of the switch.
										continue;
									}
									
									abilityTargets = FindTargets(battleCard, ability.abilityRange, opponentGrid);
									
									if (abilityTargets.Count > 0 && abilityTargets[0] != null)
									{
										Singleton<EffectManager>.Instance.FireAbility(battleCard.transform.position, abilityTargets[0].transform.position);

										// The damage is the card's base attack times the effect
										// percentage, cut down to an int, and defense does not
										// reduce it. For example, attack 50 × 0.3 gives 15.
										float damage = battleCard.MyCard.attack * ability.abilityEffectPercentage;
										abilityTargets[0].ReceiveDamage((int)damage);
										
										if (abilityTargets[0].myBattleState == CardBattleStateType.Dying)
										{
											anyAbilityUsedKillingCard = true;
										}
									}
									
									break;
								case AbilityType.Heal:
									if(isBattleStart)
									{
										continue;
									}

									abilityTargets = FindTargets(battleCard, ability.abilityRange, myGrid);
									
									foreach(BattleFormationCardItem targetCard in abilityTargets)
									{
										Singleton<EffectManager>.Instance.FireAbility(battleCard.transform.position, targetCard.transform.position);
										// Healing adds a share of the card's base health. No cap
										// is applied in this code. For example, health 80 × 0.25
										// gives +20.
										targetCard.CurrentHealth += Mathf.RoundToInt(targetCard.MyCard.health * ability.abilityEffectPercentage);
									}

									break;
								case AbilityType.StartBuff:
								case AbilityType.BattleBuff:
								case AbilityType.StartHex:
								case AbilityType.BattleHex:
									// Start variants fire only when isBattleStart is true, and
									// Battle variants only when it is false.
									if(isBattleStart && (ability.abilityType == AbilityType.BattleBuff || ability.abilityType == AbilityType.BattleHex))
									{
										continue;
									}
									
									if(!isBattleStart && (ability.abilityType == AbilityType.StartBuff || ability.abilityType == AbilityType.StartHex))
									{
										continue;
									}

									BattleFormationCardItem[,] targetedFormation;

									if(ability.abilityType == AbilityType.StartBuff || ability.abilityType == AbilityType.BattleBuff)
									{
										//Buff your formation
										targetedFormation = myGrid;
									}
									else
									{
										//Hex your opponent's formation
										targetedFormation = opponentGrid;
									}

									//Check for targeting by faction and family
									if(ability.targetFaction != FactionType.None)
									{
										abilityTargets = FindTargetsByFaction(targetedFormation, ability.targetFaction);
									}
									else if(ability.targetFamily != FamilyType.None)
									{
										abilityTargets = FindTargetsByFamily(targetedFormation, ability.targetFamily);
									}

									foreach(BattleFormationCardItem targetCard in abilityTargets)
									{
										// The percentage multiplies the current values, so buffs
										// that fire repeatedly stack. For example, attack 40 × 1.2
										// becomes 48, and then 58 the next time.
										targetCard.CurrentAttack = Mathf.RoundToInt(targetCard.CurrentAttack * ability.abilityEffectPercentage);
										targetCard.CurrentDefense = Mathf.RoundToInt(targetCard.CurrentDefense * ability.abilityEffectPercentage);

										Singleton<EffectManager>.Instance.FireAbility(battleCard.transform.position, targetCard.transform.position);
										
										if(isBattleStart)
										{
											//We need to update the formation if it's the battle start
											anyAbilityUsedKillingCard = true;
										}
									}

									break;
							}
						}
					}
				}
			}
		}

		return anyAbilityUsedKillingCard;
	}

	List<BattleFormationCardItem> FindTargetsByFaction(BattleFormationCardItem[,] targetGrid, FactionType targetFaction)
	{
		List<BattleFormationCardItem> possibleTargetCards = new List<BattleFormationCardItem>();
		
		//Add all possible targets
		for (int i = 0; i < targetGrid.GetLength(0); i++)
		{
			for (int j = 0; j < targetGrid.GetLength(1); j++)
			{
				//Skip empty slots, missing cards and creatures
				if (targetGrid[i, j] == null || targetGrid[i, j].MyCard == null || 
				    targetGrid[i, j].MyCard.cardType == CardType.None || 
				    targetGrid[i, j].MyCard.cardType == CardType.Creature || targetGrid[i, j].MyCard.cardType == CardType.CreaturePart)
				{
					continue;
				}
				
				//Factions 1:1
				if (targetFaction == targetGrid[i, j].MyCard.faction)
				{
					possibleTargetCards.Add(targetGrid[i, j]);
				}
			}
		}
		
		return possibleTargetCards;
	}

	List<BattleFormationCardItem> FindTargetsByFamily(BattleFormationCardItem[,] targetGrid, FamilyType targetFamily)
	{
		List<BattleFormationCardItem> possibleTargetCards = new List<BattleFormationCardItem>();
		
		//Add all possible targets
		for (int i = 0; i < targetGrid.GetLength(0); i++)
		{
			for (int j = 0; j < targetGrid.GetLength(1); j++)
			{
				//Skip empty slots, missing cards and creatures
				if (targetGrid[i, j] == null || targetGrid[i, j].MyCard == null || 
				    targetGrid[i, j].MyCard.cardType == CardType.None || 
				    targetGrid[i, j].MyCard.cardType == CardType.Creature || targetGrid[i, j].MyCard.cardType == CardType.CreaturePart)
				{
					continue;
				}
				
				//Families 1:1
				if (targetFamily == targetGrid[i, j].MyCard.family)
				{
					possibleTargetCards.Add(targetGrid[i, j]);
				}
			}
		}
		
		return possibleTargetCards;
	}

	/// <summary>
	/// Runs one exchange of attacks and returns true if any card reached the Dying state. Attack
	/// targets are not recalculated here, so the same pairs keep fighting until a target dies.
	/// </summary>
	bool ProcessDamage()
	{
		bool anyCardDeaths = false;

		//Cache possible cards that have already been hit
		List<BattleFormationCardItem> cacheHitDeathCards = new List<BattleFormationCardItem>();

		//Run through the grids
		for (int i = 0; i < 2; i++)
		{
			BattleFormationCardItem[,] myGrid = playerBattleGrid;
			
			if (i == 1)
			{
				myGrid = opponentBattleGrid;
			}

			for (int j = 0; j < myGrid.GetLength(0); j++)
			{
				for (int k = 0; k < myGrid.GetLength(1); k++)
				{
					if (myGrid[j, k] == null)
					{
						continue;
					}

					BattleFormationCardItem attackingCard = myGrid[j, k];

					//Only deal with cards that are alive
					if (attackingCard.myBattleState != CardBattleStateType.None && attackingCard.myBattleState != CardBattleStateType.Dead)
					{
						if (attackingCard.MyTargetCardItem != null)
						{
							//Check to see if we already hit this card, if so don't process damage again
							if (cacheHitDeathCards.Contains(attackingCard.MyTargetCardItem))
							{
								continue;
							}

							// The damage is (attack − defense) × a random factor from 0.95 to
							// 1.05, divided by 10, and never less than 1. For example, (120 − 40)
							// × 1.0 / 10 gives 8, and a negative difference still gives 1.
							int damageTaken = (int)((attackingCard.CurrentAttack - attackingCard.MyTargetCardItem.CurrentDefense) * UnityEngine.Random.Range(0.95f, 1.05f));
							damageTaken = Mathf.Max(1, damageTaken/10);

							attackingCard.MyTargetCardItem.ReceiveDamage(damageTaken);
							
							//If the card has died, remove it from the formation and push up all cards behind it
							if (attackingCard.MyTargetCardItem.myBattleState == CardBattleStateType.Dying)
							{
								//Store this card death in the cache
								cacheHitDeathCards.Add(attackingCard.MyTargetCardItem);

								// The projectile is delayed by the bump move time so that it lands
								// when the formations touch.
								StartCoroutine(Singleton<EffectManager>.Instance.FireProjectileDelayed(attackingCard.transform.position, attackingCard.MyTargetCardItem.transform.position, 
								                                                                       attackingCard.MyCard, 
								                                                                       SingletonPersistent<GameManager>.Instance.formationBumpMoveTime));

								anyCardDeaths = true;

								//Increment card deaths if you're playing a quest
								if(currentBattleType == BattleType.QuestBattle && i == 0)
								{
									//Check to see if this is an area card and count only that
									AreaCardKilled();

									//If our energy is out, stop the battle
									if(SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy <= 0)
									{
										// Returning here skips the rest of the attacks and also
										// skips the battleRoundsCounter increment for this call.
										return anyCardDeaths;
									}
								}
							}

							//Add the cards to the formation bump lists
							if (i == 0 && !attackingCards.Contains(attackingCard))
							{
								attackingCards.Add(attackingCard);
							}

							if (i == 0 && !hitCards.Contains(attackingCard.MyTargetCardItem))
							{
								hitCards.Add(attackingCard.MyTargetCardItem);
							}
						}
					}
				}
			}
		}

		//Increment the battle round counter
		battleRoundsCounter++;

		return anyCardDeaths;
	}

	void AreaCardKilled()
	{
		currentAreaCardsKilled += 1;
	}

	/// <summary>
	/// Plays one clash. The player formation moves forward, the hit cards play their defend
	/// animation, and the opponent formation is moved. FormationBumped is called after move time
	/// plus fade time, and only then does the state machine continue.
	/// </summary>
	IEnumerator BumpFormations()
	{
		formationBumpComplete = false;
		// The kill count is taken now because the camera rail update runs later, after more kills
		// may have happened.
		int areaCardsKilledAtBump = currentAreaCardsKilled;

		float delayTime = SingletonPersistent<GameManager>.Instance.formationBumpMoveTime;

		//If there is no battle animation, boost up the speed
		if(!showBattleAnimation)
		{
			delayTime = 0;
		}

		//Pre-bump delay
		yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.formationPreBumpDelay);

		if(attackingCards.Count > 0)
		{
			foreach(BattleFormationCardItem card in attackingCards)
			{
				card.PlayAttackAnimation();
			}
			
			attackingCards.Clear();
		}

		//Bump forward
		Singleton<Battle3DUIManager>.Instance.MoveEntireFormation(Singleton<Battle3DUIManager>.Instance.playerFormationGridObject, 
		                                             SingletonPersistent<GameManager>.Instance.formationBumpDistance, SingletonPersistent<GameManager>.Instance.formationBumpMoveTime);

		//Bump delay
		yield return new WaitForSeconds(delayTime);

		//Update healthbars
		if(onUpdateHealthBars != null)
		{
			onUpdateHealthBars(true);
		}

		//Go through the cards that have been bumped and trigger their defend animation & effects
		if(hitCards.Count > 0)
		{
			foreach(BattleFormationCardItem card in hitCards)
			{
				card.PlayDefendAnimation();
			}
			
			hitCards.Clear();
		}

		//Go backwards
		Singleton<Battle3DUIManager>.Instance.MoveEntireFormation(Singleton<Battle3DUIManager>.Instance.opponentFormationGridObject, 
		                                             SingletonPersistent<GameManager>.Instance.formationBumpDistance, SingletonPersistent<GameManager>.Instance.formationBumpMoveTime);

		//Once the formation bump is fully completed, perform the movement
		Invoke ("FormationBumped", SingletonPersistent<GameManager>.Instance.formationBumpMoveTime + SingletonPersistent<GameManager>.Instance.cardDeathFadeTime);
		
		//Wait for the formation bump animation to be completed
		yield return new WaitForSeconds(delayTime);

		//Move the camera to get a better shot of the formation
		Singleton<Battle3DUIManager>.Instance.MoveBattleCamera(SingletonPersistent<GameManager>.Instance.formationBumpDistance, 
		                                          SingletonPersistent<GameManager>.Instance.formationBumpMoveTime);

		yield return new WaitForSeconds(SingletonPersistent<GameManager>.Instance.formationBumpMoveTime * 4);

		if(currentBattleType == BattleType.QuestBattle)
		{
			Singleton<MapManager>.Instance.SetCameraRailPosition(myCurrentQuest.QuestID, areaCardsKilledAtBump, null);
		}
	}

	void FormationBumped()
	{
		formationBumpComplete = true;
	}

	/// <summary>
	/// The area-kill goal ends a quest as a win before any cards are counted.
	/// </summary>
	int CheckForBattleEnd()
	{
		if(currentBattleType == BattleType.QuestBattle && currentAreaCardsKilled >= myCurrentQuest.QuestAreaCardTotal)
		{
			battleOver = true;
			return 0;
		}

		int[] battleSides = new int[2];

		//Run through the grids
		for (int i = 0; i < 2; i++)
		{
			BattleFormationCardItem[,] myGrid = playerBattleGrid;
			
			if (i == 1)
			{
				myGrid = opponentBattleGrid;
			}

			for (int j = 0; j < myGrid.GetLength(0); j++)
			{
				for (int k = 0; k < myGrid.GetLength(1); k++)
				{
					if (myGrid[j, k] != null && myGrid[j, k].myBattleState == CardBattleStateType.Alive)
					{
						battleSides[i]++;
					}
				}
			}
		}

		// If both sides are empty at the same time, the result is 1, which counts as a player
		// loss.
		if(battleSides[0] == 0 || battleSides[1] == 0)
		{
			battleOver = true;
		}

		if(battleSides[0] == 0)
		{
			return 1;
		}
		else if(battleSides[1] == 0)
		{
			return 0;
		}

		return -1;
	}

	/// <summary>
	/// For each column, dying cards are removed, living cards behind a hole are moved toward row 0,
	/// and an empty column is then filled by pulling cards in from the side. Sets
	/// formationUpdateComplete either straight away or after battleFormationUpdateDelay when
	/// animating.
	/// </summary>
	void UpdateFormation()
	{
		bool needToUpdate = false;
		formationUpdateComplete = false;

		for (int i = 0; i < 2; i++)
		{
			BattleFormationCardItem[,] myGrid = playerBattleGrid;
			
			if (i == 1)
			{
				myGrid = opponentBattleGrid;
			}

			//Run through the formation columns from left to right
			for (int j = 0; j < myGrid.GetLength(1); j++)
			{
				bool columnEmpty = true;

				//Run through the formation rows, from bottom to top
				for (int k = 0; k < myGrid.GetLength(0); k++)
				{
					//Handle dying cards
					if (myGrid[k, j] != null)
					{
						BattleFormationCardItem currentBattleCardItem = myGrid[k, j];

						if (currentBattleCardItem.myBattleState == CardBattleStateType.Dying)
						{
							//Remove the card
							currentBattleCardItem.myBattleState = CardBattleStateType.Dead;
							// A dying creature clears all of its part slots too, so none of its
							// parts stay in the grid.
							myGrid[k, j] = null;

							if (currentBattleCardItem.MyCard.cardType == CardType.Creature)
							{
								//Remove the creature parts
								for (int l = 0; l < currentBattleCardItem.MyCreaturePartItems.Count; l++)
								{
									currentBattleCardItem.MyCreaturePartItems[l].myBattleState = CardBattleStateType.None;
									myGrid[currentBattleCardItem.MyCreaturePartItems[l].myGridPosition.row, 
									       currentBattleCardItem.MyCreaturePartItems[l].myGridPosition.column] = null;
								}
							}
						}
						else if (currentBattleCardItem.myBattleState == CardBattleStateType.Alive)
						{
							//There is a live card in the row, skip this column
							columnEmpty = false;
							// A living card at row k already fills its slot, so there is nothing
							// to compact from this row.
							continue;
						}
					}

					//Brute force the card movement
					int storeLastCardRow = k;

					//Try to push as many cards up as possible when there is a dead card
					for (int l = k + 1; l < myGrid.GetLength(0); l++)
					{
						//Keep looking until we find a card
						if (myGrid[l, j] == null)
						{
							continue;
						}

						BattleFormationCardItem currentBattleCardItem = myGrid[l, j];

						//If it's a live card, check the card above
						if (currentBattleCardItem.myBattleState == CardBattleStateType.Alive)
						{
							columnEmpty = false;

							if (currentBattleCardItem.MyCard.cardType == CardType.Creature || currentBattleCardItem.MyCard.cardType == CardType.CreaturePart)
							{
								//Start by moving up
								if (MoveCreature(currentBattleCardItem.MyCreatureParentCardItem, myGrid, MoveDirection.Up, i))
								{
									needToUpdate = true;

									// After a creature moves up, the next free row is the one just
									// past its body.
									storeLastCardRow += currentBattleCardItem.MyCreatureParentCardItem.MyCard.creatureHeight;
								}
								//Otherwise, check to see if we are empty
								else if (!needToUpdate)
								{
									columnEmpty = true;
								}
							}
							else if (currentBattleCardItem.MyCard.cardType != CardType.Creature && currentBattleCardItem.MyCard.cardType != CardType.CreaturePart)
							{
								needToUpdate = true;

								if(showBattleAnimation)
								{
									currentBattleCardItem.MoveCard(gridSlotPositionCoordinates[i, storeLastCardRow, j]);
								}

								currentBattleCardItem.ChangeGridPosition(storeLastCardRow, j);
								myGrid[storeLastCardRow, j] = currentBattleCardItem;
								myGrid[l, j] = null;
								// The slot this card left becomes the place where the next card
								// further back will land.
								storeLastCardRow = l;
							}
						}
						//Update stats on dying cards
						else if (currentBattleCardItem.myBattleState == CardBattleStateType.Dying)
						{
							currentBattleCardItem.myBattleState = CardBattleStateType.Dead;
						}
					}

					//If the column is empty, push left or right, starting off in the center
					if (columnEmpty)
					{
						//Check to see if there is at least one live card in that formation, if so, start updating
						List<int> possibleEmptyColumns = new List<int>();
						bool anyLiveCardsLeft = false;

						//MidLeft test
						int startCardPullIndex = 0;

						// Columns left of the center pull from the left only, and columns right of
						// the center pull from the right only. The center column tries the left
						// side first and then the right.
						if (j < SingletonPersistent<GameManager>.Instance.formationCenterColumn)
						{
							// For columns left of the center this flag is set before the search,
							// so the right side is never tried from here.
							anyLiveCardsLeft = true;
						}
						//MidRight test
						else if (j > SingletonPersistent<GameManager>.Instance.formationCenterColumn)
						{
							startCardPullIndex = 1;
						}

						for (int l = startCardPullIndex; l < 2; l++)
						{
							int startColumnRow = Mathf.Max(0, j - 1);
							int endColumnRow = j;
							int moveChange = -1;

							if (l == 1)
							{
								startColumnRow = Mathf.Min(myGrid.GetLength(1) - 1, j + 1);
								endColumnRow = myGrid.GetLength(1);
								moveChange = 1;
							}

							// possibleEmptyColumns is reset for each row, starting with the empty
							// column j. Each card that is pulled across then frees its own column
							// as the next place to fill.
							for (int m = k; m < myGrid.GetLength(0); m++)
							{
								possibleEmptyColumns.Clear();
								possibleEmptyColumns.Add(j);

								//Look for live cards
								for (int n = startColumnRow; n >= 0 && n < endColumnRow; n += moveChange)
								{
									//Protect against trying to pull from the card in the same formation position
									if (n != j && myGrid[m, n] != null)
									{
										BattleFormationCardItem currentBattleCardItem = myGrid[m, n];

										//If we find a live card, keep checking for horizontal empty space
										if (currentBattleCardItem.myBattleState == CardBattleStateType.Alive)
										{
											if (currentBattleCardItem.MyCard.cardType == CardType.Creature || currentBattleCardItem.MyCard.cardType == CardType.CreaturePart)
											{
												//Attempt to move left or right
												MoveDirection pullDirection = MoveDirection.Right;

												if (l == 1)
												{
													pullDirection = MoveDirection.Left;
												}

												if (MoveCreature(currentBattleCardItem.MyCreatureParentCardItem, myGrid, pullDirection, i))
												{
													needToUpdate = true;
												}
											}
											else if (currentBattleCardItem.MyCard.cardType != CardType.Creature && currentBattleCardItem.MyCard.cardType != CardType.CreaturePart)
											{
												needToUpdate = true;

												if(showBattleAnimation)
												{
													currentBattleCardItem.MoveCard(gridSlotPositionCoordinates[i, m, possibleEmptyColumns[0]]);
												}
												currentBattleCardItem.ChangeGridPosition(m, possibleEmptyColumns[0]);
												myGrid[m, possibleEmptyColumns[0]] = currentBattleCardItem;
												myGrid[m, n] = null;
											}

											// needToUpdate is shared across the whole call. Once
											// anything has moved, this branch runs for every later
											// living card, even creatures that could not move.
											if (needToUpdate)
											{
												possibleEmptyColumns.RemoveAt(0);
												possibleEmptyColumns.Add(n);

												if (l == 0)
												{
													anyLiveCardsLeft = true;
												}
											}
										}
										//Update stats on dying cards (Just in case) we could've broken it if we auto updated previously
										else if (currentBattleCardItem.myBattleState == CardBattleStateType.Dying)
										{
											possibleEmptyColumns.Add(n);
											currentBattleCardItem.myBattleState = CardBattleStateType.Dead;
										}
									}
									//If we find a hole, store it so we can begin pulling from it
									else if (myGrid[m, n] == null)
									{
										possibleEmptyColumns.Add(n);
									}
								}
							}

							//If we found a live card to the left, don't check the right
							if (anyLiveCardsLeft)
							{
								break;
							}
						}
					}
				}
			}
		}

		if (needToUpdate)
		{
			//Because we are animating, wait to process this
			if(showBattleAnimation)
			{
				Invoke("FormationUpdated", SingletonPersistent<GameManager>.Instance.battleFormationUpdateDelay);
			}
			else
			{
				formationUpdateComplete = true;
			}
		}
		else
		{
			formationUpdateComplete = true;
		}
	}

	void FormationUpdated()
	{
		formationUpdateComplete = true;
	}

	IEnumerator ContinueBattle(float waitTime, BattleStateType nextState)
	{
		yield return new WaitForSeconds(waitTime);

		currentBattleState = nextState;
	}

	IEnumerator EndBattle(int winner)
	{
		currentBattleState = BattleStateType.WaitingToStart;
		
		if(currentBattleType == BattleType.QuestBattle)
		{
			//Reset the formation
			if(myCurrentQuest.QuestID == SingletonPersistent<GameManager>.Instance.playerStats.currentQuest)
			{
				SingletonPersistent<GameManager>.Instance.currentQuestFormation = null;

				SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled = currentAreaCardsKilled;
			}

			if(showBattleAnimation)
			{
				yield return new WaitForSeconds(2f);
			}
			
			// The next quest index is capped at the last quest, so finishing the final quest loads
			// it again.
			if(winner == 0)
				myCurrentQuest = SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.quests.Length - 1, myCurrentQuest.QuestID + 1)];

			// This index lookup expects the quest at position QuestID in the quests array to have
			// that same ID.
			SetupQuestBattle(SingletonPersistent<GameManager>.Instance.quests[myCurrentQuest.QuestID]);

			continueToNextBattle = true;
		}
		
		//Check for player wins/losses
		if(winner == 0)
		{
			Singleton<BattleUIManager>.Instance.EndBattle(true);
		}
		else
		{
			Singleton<BattleUIManager>.Instance.EndBattle(false);
		}
		
		yield return false;
	}

	/// <summary>
	/// Moves a creature and all of its parts by one slot, Up meaning toward row 0. Returns false
	/// and leaves the grid unchanged if the creature would leave the grid or a living card blocks
	/// the way.
	/// </summary>
	bool MoveCreature(BattleFormationCardItem creatureCardItem, BattleFormationCardItem[,] grid, MoveDirection direction, int gridID)
	{
		int rowChange = 0;
		int columnChange = 0;

		switch (direction)
		{
			case MoveDirection.Up:
				rowChange = 1;
				break;
			case MoveDirection.Left:
				columnChange = -1;
				break;
			case MoveDirection.Right:
				columnChange = 1;
				break;
		}

		//Make sure the creature stays inside the formation
		if (creatureCardItem.myGridPosition.row - rowChange < 0 || creatureCardItem.myGridPosition.column + columnChange < 0 || 
		    creatureCardItem.myGridPosition.column + creatureCardItem.MyCard.creatureWidth > SingletonPersistent<GameManager>.Instance.formationColumns)
		{
			return false;
		}

		//Check that the slots the creature moves into are free
		if (direction == MoveDirection.Up)
		{
			for (int i = 0; i < creatureCardItem.MyCard.creatureWidth; i++)
			{
				BattleFormationCardItem slotCard = grid[creatureCardItem.myGridPosition.row - rowChange, creatureCardItem.myGridPosition.column + i];

				if (slotCard != null && slotCard.myBattleState == CardBattleStateType.Alive)
				{
					return false;
				}
			}
		}
		else if (direction == MoveDirection.Left)
		{
			for (int i = 0; i < creatureCardItem.MyCard.creatureHeight; i++)
			{
				if (creatureCardItem.myGridPosition.column + columnChange < 0 || 
				    (grid[creatureCardItem.myGridPosition.row + i, creatureCardItem.myGridPosition.column + columnChange] != null && 
				     grid[creatureCardItem.myGridPosition.row + i, creatureCardItem.myGridPosition.column + columnChange].myBattleState == CardBattleStateType.Alive))
				{
					return false;
				}
			}
		}
		else if (direction == MoveDirection.Right)
		{
			for (int i = 0; i < creatureCardItem.MyCard.creatureHeight; i++)
			{
				if (creatureCardItem.myGridPosition.column + creatureCardItem.MyCard.creatureWidth >= SingletonPersistent<GameManager>.Instance.formationColumns || 
				    (grid[creatureCardItem.myGridPosition.row + i, creatureCardItem.myGridPosition.column + creatureCardItem.MyCard.creatureWidth] != null && 
				     grid[creatureCardItem.myGridPosition.row + i, creatureCardItem.myGridPosition.column + creatureCardItem.MyCard.creatureWidth].myBattleState == CardBattleStateType.Alive))
				{
					return false;
				}
			}
		}

		//Move the creature itself
		grid[creatureCardItem.myGridPosition.row, creatureCardItem.myGridPosition.column] = null;
		for (int i = 0; i < creatureCardItem.MyCreaturePartItems.Count; i++)
		{
			grid[creatureCardItem.MyCreaturePartItems[i].myGridPosition.row, creatureCardItem.MyCreaturePartItems[i].myGridPosition.column] = null;
		}
		creatureCardItem.ChangeGridPosition(creatureCardItem.myGridPosition.row - rowChange, creatureCardItem.myGridPosition.column + columnChange);
		grid[creatureCardItem.myGridPosition.row, creatureCardItem.myGridPosition.column] = creatureCardItem;

		//Move the creature parts along with it
		for (int i = 0; i < creatureCardItem.MyCreaturePartItems.Count; i++)
		{
			BattleFormationCardItem partItem = creatureCardItem.MyCreaturePartItems[i];

			// All old slots were cleared above before any new slot is written, so the order in
			// which the parts are moved does not matter.
			partItem.ChangeGridPosition(partItem.myGridPosition.row - rowChange, partItem.myGridPosition.column + columnChange);
			grid[partItem.myGridPosition.row, partItem.myGridPosition.column] = partItem;
		}

		if (showBattleAnimation)
		{
			creatureCardItem.MoveCard(gridSlotPositionCoordinates[gridID, creatureCardItem.myGridPosition.row, creatureCardItem.myGridPosition.column]);
		}

		return true;
	}
	#endregion
}
