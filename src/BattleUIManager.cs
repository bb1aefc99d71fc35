/*
 * Runs the battle screen's 2D interface as a small state machine: currentUIState decides which
 * panels, buttons and HUD parts are shown, and every change of state is applied through
 * UpdateBattleUI. Player input (start, confirm, attack, back, collect, the Escape key), a lost
 * connection and BattleManager's call to EndBattle move the state along. When the UI returns to
 * Hidden, control passes to UIManager, MapManager or the home screen. Quest wins advance the map
 * to the next quest, while PVP battles end on a win or lose panel with an event point breakdown,
 * share buttons and ad buttons. PrepareBattle must run before AddPointsToScore, since the score
 * counter only animates while its icon is active.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class BattleUIManager : Singleton<BattleUIManager>
{
	/// <summary>
	/// UpdateBattleUI has specific handling only for Hidden, ReadyToBattle, InBatte,
	/// QuestBattleResult, PVPBattleResult and BattlePaused; any other value only gets the general
	/// "battle panel visible" layout from its first switch.
	/// </summary>
	public enum BattleUIState { Hidden = 0, ReadyToBattle = 1, InBatte = 2, QuestBattleResult = 3, LevelUp = 4, QuestAreaComplete = 5, PVPBattleResult = 6, PVPBattleCreatureProgress = 7, PVPBattleCreatureComplete = 8, BattlePaused = 9}
	
	public GameObject battlePanel;
	[Header("Possible Key Drops")]
	public GameObject keyDropLayer;
	public Image[] keyDropImages;
	public Text creatureName;
	/// <summary>
	/// Built on first use by InitializeQuestKeysPanel and reused after that; entry i holds the key
	/// colour index shown by keyDropImages[i].
	/// </summary>
	int[] questDropKeys;
	
	[Header("Buttons & Info")]
	public Text battleStatusText;
	public GameObject battleStartButton;
	public Text battleStartButtonText;
	public GameObject battleBackButton;
	public Image battleBackButtonImage;
	public GameObject battleCollectButton;
	public GameObject battleAttackButton;
	public GameObject confirmButton;
	public Sprite backButtonActiveSprite;
	public Sprite backButtonInactiveSprite;
	public GameObject scoreIcon;
	public Text scoreText;
	
	[Header("Battle Results")]
	public GameObject battleResultsPanel;
	public Text battleResultsText;
	public Slider battleResultsAreaProgressSlider;
	public Slider battleResultsExperienceProgressSlider;
	public Text battleResultsCreditsEarnedText;
	public Text battleResultsRewardsText;
	public GameObject battleResultQuestAreaClear;
	public Text abilityTriggeredText;
	float abilityTextTimer = 0;
	
	BattleUIState currentUIState;
	/// <summary>
	/// Cleared together with its timer whenever ConfirmPressed accepts input.
	/// </summary>
	bool waitingForPlayerInput = false;
	float waitingForPlayerInputTimer = 0;
	float playerInputTimerLimit = 5;
	
	[Header("PVP Results")]
	public RectTransform spinnerRectTransform;
	public Image spinnerImage;
	public GameObject PVPWinPanel;
	public GameObject PVPLosePanel;
	public Text keyNumberText;
	public GameObject eventPointsInfoButton;
	public GameObject eventPointsPanel;
	public GameObject eventPointsPopUpPanel;
	public Text battleTipText;
	public GameObject battleLoseEnhanceButton;
	public GameObject battleLoseDeckBuilderButton;
	public GameObject battleLoseShopButton;
	/// <summary>
	/// Holds the translated tip text returned by ScriptLocalization, not the lookup key.
	/// </summary>
	string battleTipMessageKey = string.Empty;
	
	//Event UI
	[Header("Event Results")]
	public Text[] starPoints;
	public Text stackBonus;
	public Text creatureBonus;
	public Text killBonus;
	public Text survivalBonus;
	public Text pointsTotal;
	public Text pointsTotalEye;
	public Text quickPointsTotal;
	
    [Header("For EveryPlay")]
	public UnityEngine.UI.Button everyPlayEventShareButton;
    public UnityEngine.UI.Button everyPlayEventWinShareButton;
	public UnityEngine.UI.Button everyPlayShareButton;

    [Header("For AppLovin")]
    public GameObject adButtonsPanel;
    public UnityEngine.UI.Button showAdButton;
    public UnityEngine.UI.Text noRewardAdText;
    public UnityEngine.UI.Button loadRewardAdButton;
    /// <summary>
    /// The logical score. AddPointsAnimation adds to it at once, before the animation shows the
    /// change, so overlapping animations start from the right base. For example, with 10 points,
    /// adding 5 and then 3 animates 10→15 and then 15→18.
    /// </summary>
    int scoreValue;
    /// <summary>
    /// Reset to -1 at the start of every EndBattle and set only by PopulateEventPoints. Creature
    /// battles therefore pass -1 to the delayed stop-recording call, and event battles pass the
    /// final point total.
    /// </summary>
    int tempPointsTotalForEveryPlay = -1;

    /// <summary>
    /// The Hidden state is set here without calling UpdateBattleUI, so the share and ad controls
    /// and the points panel are switched off directly.
    /// </summary>
    void Start ()
	{
		currentUIState = BattleUIState.Hidden;
		
		TurnOffEveryPlayButtons();
		adButtonsPanel.SetActive(false);
        showAdButton.gameObject.SetActive(false);
        noRewardAdText.gameObject.SetActive(false);
        loadRewardAdButton.gameObject.SetActive(false);
		eventPointsPanel.SetActive(false);
	}

	/// <summary>
	/// Escape works as the back button only in the main gameplay scene and only in ReadyToBattle or
	/// QuestBattleResult. In other states the key is ignored, so it cannot interrupt a running
	/// battle or a PVP result.
	/// </summary>
	void LateUpdate ()
	{
		if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene && Input.GetKeyDown(KeyCode.Escape))
		{
			if (currentUIState == BattleUIState.ReadyToBattle || currentUIState == BattleUIState.QuestBattleResult)
			{
				BattleBackButtonPressed();
			}
		}
	}

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps the handler tied to the component's
	/// enabled lifetime.
	/// </summary>
	void OnEnable ()
	{
		GameManager.onIsConnected += ConnectionStatusChanged;
	}

	void OnDisable ()
	{
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}

	/// <summary>
	/// Losing the connection while any battle UI is visible leaves through the back-button path,
	/// which hides the UI and opens the quest path view.
	/// </summary>
	void ConnectionStatusChanged (bool isConnected)
	{
		if (!isConnected && currentUIState != BattleUIState.Hidden)
		{
			BattleBackButtonPressed();
		}
	}
	
	/// <summary>
	/// Resets the event-battle score to 0 and shows its icon. For other battle types the icon is
	/// hidden, which makes AddPointsToScore do nothing.
	/// </summary>
	public void PrepareBattle ()
	{
		if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle)
		{
			everyPlayShareButton.gameObject.SetActive (false);
		}
		
		if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
		{
			scoreIcon.SetActive (true);
			scoreText.text = "0";
			scoreValue = 0;
		}
		else
		{
			scoreIcon.SetActive (false);
		}
	}
	
	/// <summary>
	/// Leaves the battle UI for the map view with no analytics or sound, unlike
	/// BattleBackButtonPressed.
	/// </summary>
	public void HideBattleGoToMapTutorial ()
	{
		currentUIState = BattleUIState.Hidden;
		UpdateBattleUI();

		Singleton<MapManager>.Instance.ShowMap(true);
		Singleton<MapManager>.Instance.MoveToMapView(null);
	}

	/// <summary>
	/// This is the shared exit used by the back button, Escape, a disconnect, a lost quest battle
	/// and a missing next path. It logs the exit, hides the UI, then opens the quest path view for
	/// the current quest's creature.
	/// </summary>
	public void BattleBackButtonPressed ()
	{
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_quest_back_button");
		SingletonPersistent<AudioManager>.Instance.backButtonPressed.Play();

		currentUIState = BattleUIState.Hidden;
		UpdateBattleUI();
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.QuestPath, true, true, Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID);
	}

	/// <summary>
	/// Does nothing while cards are still animating in. Otherwise it clears the input wait and acts
	/// on the current state: it starts the battle, resumes a pause, moves on to the next quest, or
	/// closes a PVP result.
	/// </summary>
	public void ConfirmPressed ()
	{
		if(Singleton<Battle3DUIManager>.Instance.CardsAppearing)
		{
			return;
		}
		
		SingletonPersistent<AudioManager>.Instance.questBattleButton.Play();
		
		waitingForPlayerInput = false;
		waitingForPlayerInputTimer = 0;
		confirmButton.SetActive(false);
		
		//Quest Battle
		if (currentUIState == BattleUIState.ReadyToBattle)
		{
			currentUIState = BattleUIState.InBatte;
			UpdateBattleUI();
			StartCoroutine(ContinueBattle());
		}
		else if (currentUIState == BattleUIState.BattlePaused)
		{
			currentUIState = BattleUIState.InBatte;
			UpdateBattleUI();
			PauseBattle(false);
		}
		else if (currentUIState == BattleUIState.QuestBattleResult)
		{
			// The next quest is QuestID + 1. If the map has no path for it, the player is sent
			// back instead of being shown a quest that does not exist.
			if (!Singleton<MapManager>.Instance.DoesPathExistForQuest(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1))
			{
				BattleBackButtonPressed();
				return;
			}
			
			// Animates the finished path, moves the camera rail to the start of the next quest,
			// and requests that quest's details. Returning to ReadyToBattle brings back the
			// confirm button for the next fight.
			Singleton<MapManager>.Instance.AnimateQuestPathProgress(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID, 0.08f, true);
			Singleton<MapManager>.Instance.SetCameraRailPosition(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1, 0);
			SingletonPersistent<GameManager>.Instance.RequestQuestDetails(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1);
			currentUIState = BattleUIState.ReadyToBattle;
			UpdateBattleUI();
		}
		//PVP Battle
		else if (currentUIState == BattleUIState.PVPBattleResult)
		{
			everyPlayEventShareButton.gameObject.SetActive(false);
			everyPlayEventWinShareButton.gameObject.SetActive(false);
			
			currentUIState = BattleUIState.Hidden;
			UpdateBattleUI();
			Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);
			// Returns to the creature or event ranking screen to match the battle that just ended;
			// other battle types only hide the UI.
			if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle)
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true);
			else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventRanking, true, false);
		}
	}

	/// <summary>
	/// Closes the battle UI and the reward twirl and opens the deck builder.
	/// DeckBuilderButtonPressed does the same.
	/// </summary>
	public void LevelUpButtonPressed ()
	{
		currentUIState = BattleUIState.Hidden;
		UpdateBattleUI();
		
		Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);

		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder, false, false);
		
	}

    public void DeckBuilderButtonPressed()
    {
        currentUIState = BattleUIState.Hidden;
        UpdateBattleUI();

		Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);

        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder, false, false);
    }

    public void ShopButtonPressed ()
	{
		currentUIState = BattleUIState.Hidden;
		UpdateBattleUI();
		
		Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);

		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreCardPacks, true, false);
	}

	/// <summary>
	/// With no opponent formation, goes straight back to the map and home screen. Otherwise it
	/// routes by battle type. UpdateBattleUI also calls this method on entering QuestBattleResult,
	/// so a quest result moves on right away without waiting for a press.
	/// </summary>
	public void CollectButtonPressed ()
	{
		if (SingletonPersistent<GameManager>.Instance.opponentFormation.Count <= 0)
		{
			Debug.Log("Player current quest : " + SingletonPersistent<GameManager>.Instance.playerStats.currentQuest);
			currentUIState = BattleUIState.Hidden;
			UpdateBattleUI();

			Singleton<MapManager>.Instance.ShowMap(true);
			Singleton<HomeScreenUIManager>.Instance.ShowHomeScreen(true);
		}
		else
		{
			if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle)
			{
				currentUIState = BattleUIState.Hidden;
				UpdateBattleUI();

				Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl(false);
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true);
			}
			else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
			{
				currentUIState = BattleUIState.Hidden;
				UpdateBattleUI();

				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EventRanking, true, false);
			}
			else
			{
				// Only quest battles advance the map. Any other non-PVP type goes directly to
				// QuestAreaComplete.
				if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle)
				{
					if (!Singleton<MapManager>.Instance.DoesPathExistForQuest(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1))
					{
						BattleBackButtonPressed();
						return;
					}
					
					// Unlike ConfirmPressed, this animates the path of QuestID + 1 before moving
					// the camera to it and requesting its details.
					Singleton<MapManager>.Instance.AnimateQuestPathProgress(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1, 0.08f, true);
					Singleton<MapManager>.Instance.SetCameraRailPosition(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1, 0);
					SingletonPersistent<GameManager>.Instance.RequestQuestDetails(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1);
					
				}
				
				
				// QuestAreaComplete has no case of its own in UpdateBattleUI, so only the shared
				// visible layout is applied.
				currentUIState = BattleUIState.QuestAreaComplete;
				UpdateBattleUI();
			}
		}
	}

	/// <summary>
	/// Resumes a paused battle. The UI state is set to InBatte first, because PauseBattle(false)
	/// only tells BattleManager to resume and leaves the UI alone.
	/// </summary>
	public void BattleAttackButtonPressed ()
	{
		//if the cards are still appearing on the screen, don't do anything.
		if(Singleton<Battle3DUIManager>.Instance.CardsAppearing)
		{
			return;
		}
		
		currentUIState = BattleUIState.InBatte;
		UpdateBattleUI();
		PauseBattle(false);
	}

	public void BattleStartButtonPressed ()
	{
		if(Singleton<Battle3DUIManager>.Instance.CardsAppearing)
		{
			return;
		}
		
		currentUIState = BattleUIState.InBatte;
		UpdateBattleUI();
		StartCoroutine(ContinueBattle());
	}

	/// <summary>
	/// Refuses to start without an opponent formation. Waiting for the end of the frame lets the
	/// InBatte layout set by the caller take effect before the loading screen is dropped and
	/// BattleManager starts the battle.
	/// </summary>
	IEnumerator ContinueBattle()
	{
		if (SingletonPersistent<GameManager>.Instance.opponentFormation.Count <= 0)
		{
			Debug.LogError("No opponent formation");
			yield break;
		}
		
		yield return new WaitForEndOfFrame();

		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		Singleton<BattleManager>.Instance.StartBattle();
	}

	/// <summary>
	/// The two directions work differently. Pausing only switches the UI to BattlePaused, while
	/// resuming only tells BattleManager to continue, so callers set InBatte themselves.
	/// </summary>
	public void PauseBattle (bool pause)
	{
		if (pause)
		{
			currentUIState = BattleUIState.BattlePaused;
			UpdateBattleUI();
		}
		else
		{
			Singleton<BattleManager>.Instance.PauseBattle(false);
		}
	}

	public void ShowAbilityCasted (int abilityId)
	{
	}

	/// <summary>
	/// Clears and hides the ability text after abilityTextTimer seconds.
	/// </summary>
	IEnumerator HideAbilityText()
	{
		yield return new WaitForSeconds(abilityTextTimer);
		
		abilityTriggeredText.text = string.Empty;
		abilityTriggeredText.gameObject.SetActive(false);
		yield return null;
	}

	/// <summary>
	/// The first switch decides overall visibility: Hidden turns off the battle panel and 3D UI and
	/// brings back the full HUD. In PVP, the HUD stays visible only while the lose panel is active,
	/// and EndBattle activates that panel before calling this method. The second switch then sets
	/// the buttons and result panels for the specific state.
	/// </summary>
	void UpdateBattleUI()
	{
		switch (currentUIState)
		{
			case BattleUIState.Hidden:
			
				Singleton<Battle3DUIManager>.Instance.Show3DBattleUI(false);
				battlePanel.SetActive(false);
				confirmButton.SetActive(false);
				Singleton<HUDUIManager>.Instance.ShowHUD(true);
				Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(true);
				PVPWinPanel.SetActive(false);
				PVPLosePanel.SetActive(false);
				eventPointsPanel.SetActive(false);
				eventPointsPopUpPanel.SetActive(false);
				adButtonsPanel.SetActive(false);

				break;

			default:
				Singleton<Battle3DUIManager>.Instance.Show3DBattleUI(true);
				battlePanel.SetActive(true);
			
				if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle)
				{
					Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(true);
				}
				else
				{
					if (PVPLosePanel.activeSelf == true)
					{
						Singleton<HUDUIManager>.Instance.ShowHUD(true);
					}
					else
					{
						Singleton<HUDUIManager>.Instance.ShowHUD(false);
					}
				}

				break;
		}

		switch (currentUIState)
		{
			case BattleUIState.Hidden:
			
				ShowBackButton(false);
				battleResultsPanel.SetActive(false);
				break;

			case BattleUIState.ReadyToBattle:
			
				confirmButton.SetActive(true);
				ShowBackButton(true);
				battleResultsPanel.SetActive(false);
				break;

			case BattleUIState.InBatte:
			
				confirmButton.SetActive(false);
				ShowBackButton(false);
				battleResultsPanel.SetActive(false);
				PVPWinPanel.SetActive(false);
				PVPLosePanel.SetActive(false);
				eventPointsPanel.SetActive(false);
				eventPointsPopUpPanel.SetActive(false);
				break;

			case BattleUIState.QuestBattleResult:
			
				ShowBackButton(true);
				battleBackButtonImage.sprite = backButtonActiveSprite;
				battleResultsPanel.SetActive(true);
				// Plays the area-clear effect. CollectButtonPressed then moves on at once, so
				// QuestBattleResult lasts only for this call.
				QuestAreaCompleted();
				
				CollectButtonPressed();

				break;

			// Nothing is changed here because EndBattle has already arranged the PVP win or lose
			// panels before entering this state.
			case BattleUIState.PVPBattleResult:
				
				break;

			case BattleUIState.BattlePaused:
				confirmButton.SetActive(true);
				ShowBackButton(true);
				break;
		}
	}

	/// <summary>
	/// Public entry point for other managers to set the state and refresh the UI in one call.
	/// </summary>
	public void UpdateBattleUI (BattleUIState uiState)
	{
		currentUIState = uiState;
		UpdateBattleUI();
	}

	/// <summary>
	/// In quest battles a hidden back button stays on screen, greyed out, with its Button component
	/// disabled so it cannot be clicked. In other battle types it is removed entirely.
	/// </summary>
	public void ShowBackButton (bool show)
	{
		if (show)
		{
			battleBackButton.SetActive(true);
			battleBackButtonImage.sprite = backButtonActiveSprite;
			battleBackButton.gameObject.GetComponent<Button>().enabled = true;
		}
		else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle)
		{
			battleBackButton.SetActive(true);
			battleBackButtonImage.sprite = backButtonInactiveSprite;
			battleBackButton.gameObject.GetComponent<Button>().enabled = false;
		}
		else
		{
			battleBackButton.SetActive(false);
		}
	}

	/// <summary>
	/// Quest wins fill the path progress to the quest's card total, complete the node for QuestID +
	/// 1 and enter QuestBattleResult; quest losses leave through the back path. PVP results set up
	/// the win or lose panels, event points, analytics, stingers, share buttons and ad panel, then
	/// enter PVPBattleResult. Other battle types change nothing.
	/// </summary>
	public void EndBattle (bool battleWon)
	{
		tempPointsTotalForEveryPlay = -1;
		if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.QuestBattle)
		{
			if (battleWon)
			{
				Singleton<MapManager>.Instance.AnimateQuestPathProgress(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID, Singleton<BattleManager>.Instance.myCurrentQuest.QuestAreaCardTotal, true);
				currentUIState = BattleUIState.QuestBattleResult;
                battleStatusText.gameObject.SetActive(false);
                Singleton<MapManager>.Instance.CompleteNode(Singleton<BattleManager>.Instance.myCurrentQuest.QuestID + 1);
				SingletonPersistent<AnalyticsManager>.Instance.SendEvent("quest_complete", Singleton<BattleManager>.Instance.myCurrentQuest.QuestID);
				UpdateBattleUI();
			}
			else
			{
				SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_quest_killed");
				BattleBackButtonPressed();
			}
		}
		else if(Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle || Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
		{
			if (battleWon)
			{
				if(Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle)
				{
					// The piece index is logged one-based, so piece 0 is reported as "Won piece
					// 1".
					SingletonPersistent<AnalyticsManager>.Instance.SendEvent("battle_complete", "Win", "Won piece " + (Singleton<BattleManager>.Instance.currentPVPCreaturePiece + 1));
					eventPointsPanel.SetActive(false);
					PVPWinPanel.SetActive(true);
				}
				else
				{
					if(!SingletonPersistent<GameManager>.Instance.IsTutorialScene)
					{
						SingletonPersistent<AudioManager>.Instance.eventBattleWin.Play();
					}
					PVPWinPanel.SetActive(true);
					scoreIcon.SetActive(false);
					eventPointsInfoButton.SetActive(false);
					eventPointsPanel.SetActive(true);
					PopulateEventPoints();

					SingletonPersistent<AnalyticsManager>.Instance.SendEvent("battle_complete", "Win");
				}

				// Sent on every PVP win, not only in the tutorial scene.
				PlayMakerFSM.BroadcastEvent ("TutorialBattleOver");

				battleStatusText.text = ScriptLocalization.Get ("mVictory", false);
				SingletonPersistent<AudioManager>.Instance.PlayPVPWinSting();
			}
			else
			{
				SingletonPersistent<AudioManager>.Instance.loseBattle.Play();
                if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
                {
					eventPointsInfoButton.SetActive(false);
					PopulateEventPoints();
                    eventPointsPanel.SetActive(true);
                    SingletonPersistent<AnalyticsManager>.Instance.SendEvent("battle_complete", "Lose");
                }
                else
                {
                    scoreIcon.SetActive(false);
					eventPointsPanel.SetActive(false);
                    SingletonPersistent<AnalyticsManager>.Instance.SendEvent("battle_complete", "Lose", "Tried for piece " + (Singleton<BattleManager>.Instance.currentPVPCreaturePiece + 1));
                }
				
				PVPLosePanel.SetActive(true);
				
				battleStatusText.text = ScriptLocalization.Get ("mDefeat", false);
				SingletonPersistent<AudioManager>.Instance.PlayPVPLoseSting();
			}
			
			if (SingletonPersistent<GameManager>.Instance.useEveryPlay)
			{
				// Recording stops one second later. By then tempPointsTotalForEveryPlay holds the
				// event total set by PopulateEventPoints above, or -1 for a creature battle.
				Invoke("ForInvokeEveryPlayStopRecording", 1.0f);

				// Only one share button is shown: the creature share button, or the event win or
				// event lose variant.
				if (SingletonPersistent<EveryPlayManager>.Instance.IsRecordingSupported())
				{
					if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPCreatureBattle)
					{
						everyPlayShareButton.gameObject.SetActive(true);
					}
					else if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle)
					{
						if (battleWon)
							everyPlayEventWinShareButton.gameObject.SetActive(true);
						else
							everyPlayEventShareButton.gameObject.SetActive(true);
					}
				}
			}

            adButtonsPanel.SetActive(true);
            battleStatusText.gameObject.SetActive(true);
			battleResultsText.gameObject.SetActive(false);
			// Set last, after the panels, so UpdateBattleUI sees the lose panel state when it
			// chooses whether to show the HUD.
			currentUIState = BattleUIState.PVPBattleResult;
			UpdateBattleUI();
		}
	}
	
	public void ForInvokeEveryPlayStopRecording ()
	{
		SingletonPersistent<EveryPlayManager>.Instance.StopDuelRecording(tempPointsTotalForEveryPlay);
	}

	public void PVPResultButtonPressed ()
	{
	}

	/// <summary>
	/// starPoints.Length sets how many rarity buckets are read. The kill bonus is the rarity sum
	/// plus stack and creature points, and the total adds survival points to that. For example,
	/// rarity 2, 4 and 6 gives 12; adding stack 3 and creature 5 gives a kill bonus of 20; survival
	/// 7 gives a total of 27.
	/// </summary>
	void PopulateEventPoints()
	{
		int tempPointsTotal = 0;

		for (int i = 0; i < starPoints.Length; i++)
		{
			starPoints[i].text = SingletonPersistent<GameManager>.Instance.pointsEarnedByRarity[i].ToString();
			tempPointsTotal += SingletonPersistent<GameManager>.Instance.pointsEarnedByRarity[i];
		}

		stackBonus.text = SingletonPersistent<GameManager>.Instance.pointsEarnedFromStackCards.ToString();
		creatureBonus.text = SingletonPersistent<GameManager>.Instance.pointsEarnedFromCreatures.ToString();

		tempPointsTotal += (SingletonPersistent<GameManager>.Instance.pointsEarnedFromStackCards + SingletonPersistent<GameManager>.Instance.pointsEarnedFromCreatures);
		killBonus.text = tempPointsTotal.ToString();
		survivalBonus.text = SingletonPersistent<GameManager>.Instance.pointsEarnedFromSurvivingCards.ToString();
		
		pointsTotal.text = (tempPointsTotal + SingletonPersistent<GameManager>.Instance.pointsEarnedFromSurvivingCards).ToString();
		pointsTotalEye.text = (tempPointsTotal + SingletonPersistent<GameManager>.Instance.pointsEarnedFromSurvivingCards).ToString();
		tempPointsTotalForEveryPlay = tempPointsTotal + SingletonPersistent<GameManager>.Instance.pointsEarnedFromSurvivingCards;
		quickPointsTotal.text = tempPointsTotalForEveryPlay.ToString();

		if (SingletonPersistent<GameManager>.Instance.IsTutorialScene)
		{
			// Runs after the real values are written, so the tutorial's fake score replaces them.
			Singleton<TutorialManager>.Instance.SetFakePVPScore(this);
		}
	}
	
	/// <summary>
	/// Toggles the points breakdown pop-up, using its visibility in the hierarchy as the current
	/// state.
	/// </summary>
	public void EventPointsPopUpButtonPressed ()
	{
		if (!eventPointsPopUpPanel.activeInHierarchy)
		{
			eventPointsPopUpPanel.SetActive(true);
		}
		else
		{
			eventPointsPopUpPanel.SetActive(false);
		}
	}
	
	public void EventPointsPopUpBackButtonPressed ()
	{
		ConfirmPressed();
	}

	void QuestAreaCompleted ()
	{
		SingletonPersistent<AudioManager>.Instance.pathCleared.Play();
		battleResultQuestAreaClear.SetActive(true);
		// The area-clear banner hides itself after three seconds through HideAreaClearObject.
		StartCoroutine(HideAreaClearObject(3.0f));
	}

	IEnumerator HideAreaClearObject (float waitSeconds)
	{
		yield return new WaitForSeconds(waitSeconds);
		
		battleResultQuestAreaClear.SetActive(false);
	}
	
	/// <summary>
	/// Picks, in ascending order, the first three key colour indices that no pvpCreatureSlots entry
	/// uses. For example, with six colours and slots {0, 2}, the keys are 1, 3 and 4. If fewer than
	/// three are free, the remaining entries stay 0.
	/// </summary>
	void InitializeQuestKeysPanel ()
	{
		int slot = 0;
		questDropKeys = new int[3];
		
		bool found = false;
		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.creatureKeyColors.Length; i++)
		{
			found = false;
			for (int j = 0; j < SingletonPersistent<GameManager>.Instance.playerStats.pvpCreatureSlots.Length; j++)
			{
				if (SingletonPersistent<GameManager>.Instance.playerStats.pvpCreatureSlots[j] == i)
				{
					found = true;
				}
			}
			
			if (!found)
			{
				questDropKeys[slot] = i;
				slot++;
				if (slot >= questDropKeys.Length)
				{
					break;
				}
			}
		}
		
		// Uses the quest creature ID as the key into the master creature deck.
		creatureName.text = SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID[Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID].cardName;
	}
	
	/// <summary>
	/// Greys all slots, then colours each key for which the player already owns at least one piece
	/// of the quest creature. keyDropImages must not be longer than questDropKeys, which has three
	/// entries.
	/// </summary>
	public void UpdateQuestKeys ()
	{
		keyDropImages[0].color = Color.gray;
		keyDropImages[1].color = Color.gray;
		keyDropImages[2].color = Color.gray;
		
		if (questDropKeys == null)
		{
			InitializeQuestKeysPanel();
		}
		
		for (int i = 0; i < keyDropImages.Length; i++)
		{
			int questKeyIndex = questDropKeys[i];
			int numOfPieces = SingletonPersistent<GameManager>.Instance.GetPlayerCreaturePieceCount(questKeyIndex, Singleton<BattleManager>.Instance.myCurrentQuest.QuestCreatureID);
			if (numOfPieces == 0)
			{
				keyDropImages[i].color = Color.gray;
			}
			else
			{
				keyDropImages[i].color = SingletonPersistent<GameManager>.Instance.creatureKeyColors[questKeyIndex];
			}
		}
	}
	
	/// <summary>
	/// Lights only the first slot whose key matches keyIndex. A key that is not among the three
	/// shown changes nothing.
	/// </summary>
	public void ActivateQuestKey (int keyIndex)
	{
		if (questDropKeys == null)
		{
			InitializeQuestKeysPanel();
		}
		
		for (int i = 0; i < keyDropImages.Length; i++)
		{
			int questKeyIndex = questDropKeys[i];
			if (questKeyIndex == keyIndex)
			{
				keyDropImages[i].color = SingletonPersistent<GameManager>.Instance.creatureKeyColors[keyIndex];
				break;
			}
		}
	}

	public void PVPOpponentStartBattle ()
	{
		StartCoroutine(PVPOppenentStartBattleAnim());
	}

	/// <summary>
	/// Event battles whose background zoom starts first wait for its configured delay. The battle
	/// is then prepared, music starts, and StartPvpBattle presses start once the cards have
	/// finished appearing.
	/// </summary>
	IEnumerator PVPOppenentStartBattleAnim ()
	{
		if (Singleton<BattleManager>.Instance.currentBattleType == BattleType.PVPEventBattle && Singleton<HomeScreenBackgroundManager>.Instance.ZoomIntoBattle())
		{
			yield return new WaitForSeconds(Singleton<HomeScreenBackgroundManager>.Instance.delayBeforeBattleStart);
		}

		PrepareBattle();
		
		Singleton<Battle3DUIManager>.Instance.PrepareBattle();
		Singleton<Battle3DUIManager>.Instance.Show3DBattleUI(true);
		SingletonPersistent<AudioManager>.Instance.BeginBattleMusic();
		StartCoroutine(StartPvpBattle());
	}

	/// <summary>
	/// Tutorial version: it runs the tutorial card animation and waits for it, then shows the
	/// InBatte layout and drops the loading screen. Starting the battle itself is left to the
	/// caller.
	/// </summary>
	public IEnumerator PVPOpponentStartBattleTutorial ()
	{
		PrepareBattle();
		
		Singleton<Battle3DUIManager>.Instance.PrepareBattle();
		Singleton<Battle3DUIManager>.Instance.Show3DBattleUI(true);
		SingletonPersistent<AudioManager>.Instance.BeginBattleMusic();
		Singleton<Battle3DUIManager>.Instance.TutorialAnimateCardAppearances();
		
		while (Singleton<Battle3DUIManager>.Instance.CardsAppearing)
			yield return null;
			
		currentUIState = BattleUIState.InBatte;
		UpdateBattleUI();
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		
		yield return null;
	}

	/// <summary>
	/// Points are ignored unless the score icon is active, which PrepareBattle allows only for
	/// event battles, so scoreValue grows only there.
	/// </summary>
	public void AddPointsToScore(int amount, float delay)
	{
		if (scoreIcon.activeSelf)
		{
			StartCoroutine(AddPointsAnimation(amount, delay));
		}
	}
	
	/// <summary>
	/// Counts the delay down frame by frame, then lerps the shown value over 0.5 seconds and
	/// finally writes the exact target. For example, going from 10 to 30, at t = 0.25 the text
	/// shows 20.
	/// </summary>
	IEnumerator AddPointsAnimation(int amount, float delay)
	{
		int from = scoreValue;
		int to = scoreValue + amount;
		scoreValue += amount;
		
		while (delay > 0)
		{
			delay -= Time.deltaTime;
			yield return null;
		}
		
		int value = from;
		for (float t = 0; t < 0.5f; t += Time.deltaTime)
		{
			value = (int)Mathf.Lerp(from, to, t / 0.5f);
			scoreText.text = value.ToString();

			yield return null;
		}

		scoreText.text = to.ToString();
	}

	/// <summary>
	/// Waits for the card entrance to finish, because BattleStartButtonPressed ignores presses
	/// while cards are appearing.
	/// </summary>
	IEnumerator StartPvpBattle ()
	{
		while (Singleton<Battle3DUIManager>.Instance.CardsAppearing)
			yield return null;
		
		BattleStartButtonPressed();
	}

	/// <summary>
	/// Checks the tips in priority order and shows the first match with its button; the shop tip is
	/// the fallback. The order is: enhance a character of rarity 3 or higher below max level while
	/// holding at least 3000 coins; move a medium-range card out of the front row; move a
	/// short-range card with no ability forward while a front slot is empty; add cards when
	/// capacity is unused.
	/// </summary>
	public void GetBattleTip ()
	{	
		battleLoseDeckBuilderButton.SetActive(false);
		battleLoseShopButton.SetActive(false);
		battleLoseEnhanceButton.SetActive(false);

		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.playerFormationCards.Length; i++)
		{
			int cardIndex = SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardIndex;
			if (SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardType == CardType.Character) 
			{
				if (SingletonPersistent<GameManager>.Instance.currentCharacterDeck [cardIndex].level < SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(SingletonPersistent<GameManager>.Instance.currentCharacterDeck [cardIndex].rarity) && SingletonPersistent<GameManager>.Instance.currentCharacterDeck [cardIndex].rarity >= 3 && SingletonPersistent<GameManager>.Instance.playerStats.currentCoins >= 3000) 
				{
					battleTipMessageKey = ScriptLocalization.Get ("mTipEnhanceCard", false);
					battleTipText.text = battleTipMessageKey;
					battleLoseEnhanceButton.SetActive (true);
					return;
				}
			}
		}

		// The first formationColumns slots are the front row and the rest are further back. For
		// example, with 3 columns and 6 slots, indices 0–2 are the front row and 3–5 are the back.
		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.formationColumns; i++)
		{
			int cardIndex = SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardIndex;
			if (SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardType == CardType.Character) 
			{
				if (SingletonPersistent<GameManager>.Instance.currentCharacterDeck[cardIndex].range == RangeType.Medium) 
				{
					battleTipMessageKey = ScriptLocalization.Get ("mTipMediumRangeBack", false);
					battleTipText.text = battleTipMessageKey;
					battleLoseDeckBuilderButton.SetActive (true);
					return;
				}
			}
		}

		for (int i = SingletonPersistent<GameManager>.Instance.formationColumns; i < SingletonPersistent<GameManager>.Instance.playerFormationCards.Length; i++)
		{
			int cardIndex = SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardIndex;
			if (SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardType == CardType.Character) 
			{
				if (SingletonPersistent<GameManager>.Instance.currentCharacterDeck [cardIndex].ability == -1 && SingletonPersistent<GameManager>.Instance.currentCharacterDeck [cardIndex].range == RangeType.Short) 
				{
					for (int j = 0; j < SingletonPersistent<GameManager>.Instance.formationColumns; j++) 
					{
						if (SingletonPersistent<GameManager>.Instance.playerFormationCards [j].cardType == CardType.None) 
						{
							battleTipMessageKey = ScriptLocalization.Get ("mTipShortRangeFront", false);
							battleTipText.text = battleTipMessageKey;
							battleLoseDeckBuilderButton.SetActive (true);
							return;
						}
					}
				}
			}
		}
		
		// Adds up the formation's deck cost: stack cards are costed by their quantity, and
		// character and creature cards by their own deckCost.
		int totalPlayerDeckCost = 0;
		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.playerFormationCards.Length; i++)
		{
			if (SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardType == CardType.StackCard) 
			{
				totalPlayerDeckCost += SingletonPersistent<GameManager>.Instance.GetDeckCostOfStack(SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardQuantity);
			} 
			else if (SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardType == CardType.Character) 
			{
				Card playerCard = SingletonPersistent<GameManager>.Instance.currentCharacterDeck [SingletonPersistent<GameManager>.Instance.playerFormationCards [i].cardIndex];
				totalPlayerDeckCost += playerCard.deckCost;
			}
			else if(SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardType == CardType.Creature)
			{
				Card playerCard = SingletonPersistent<GameManager>.Instance.currentCreatureDeck[SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardIndex];
				totalPlayerDeckCost += playerCard.deckCost;
			}
		}
		int deckCostLimit = SingletonPersistent<GameManager>.Instance.GetMaxDeckCapacity(SingletonPersistent<GameManager>.Instance.playerStats.currentLevel);
		// The add-cards tip needs at least 10 unused capacity and an empty slot. For example, a
		// limit of 50 and a cost of 38 leaves 12, which qualifies.
		if (deckCostLimit - totalPlayerDeckCost >= 10)
		{
			for (int i = 0; i < SingletonPersistent<GameManager>.Instance.playerFormationCards.Length; i++)
			{
				if (SingletonPersistent<GameManager>.Instance.playerFormationCards[i].cardType == CardType.None)
				{
					battleTipMessageKey = ScriptLocalization.Get ("mTipPutMoreCards", false);
					battleTipText.text = battleTipMessageKey;
					battleLoseDeckBuilderButton.SetActive (true);
					return;
				}
			}
		}
		
		battleLoseShopButton.SetActive (true);
		battleTipMessageKey = ScriptLocalization.Get ("mTipBuyCards", false);
		battleTipText.text = battleTipMessageKey;
	}

	/// <summary>
	/// Shows the loading overlay for half a second while the share interface opens.
	/// </summary>
	public void EveryPlayShareButtonPressed ()
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		Invoke("TurnOffLoadingForEveryPlayShareButtonPressed",0.5f);
		SingletonPersistent<EveryPlayManager>.Instance.ShowShareInterface();
	}

	public void TurnOffLoadingForEveryPlayShareButtonPressed ()
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
	}
	
	public void TurnOffEveryPlayButtons ()
	{
		everyPlayEventShareButton.gameObject.SetActive(false);
        everyPlayEventWinShareButton.gameObject.SetActive(false);
		everyPlayShareButton.gameObject.SetActive(false);
	}

    /// <summary>
    /// The ad buttons only forward to AdvertisingManager: this one shows a reward ad, and the next
    /// preloads one.
    /// </summary>
    public void AppLovinShowRewardAdButtonPressed()
    {
        SingletonPersistent<AdvertisingManager>.Instance.ShowAdvertisementForReward();
    }

    public void AppLovinLoadRewardAdButtonPressed()
    {
        SingletonPersistent<AdvertisingManager>.Instance.PreloadARewardAdvertisement();
    }

    public BattleUIState GetUIState() {
        return currentUIState;
    }
}
