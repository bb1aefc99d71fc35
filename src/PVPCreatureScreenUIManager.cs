/*
 * Runs a creature screen in two modes. In the selection view the player scrolls a snapped row of
 * creatures, with page dots and journey and rescue buttons. In the key-duel view the chosen
 * creature's keys are shown along with a list of downloaded opponents. ShowPVPCreatureSelect and
 * ShowPVPCreatureScreen set currentState and panel visibility, then PopulateCreature reads the
 * player's creature deck to set the eyes, the level label and the first uncollected piece. In the
 * duel view that piece goes to SelectedNewCreaturePiece, which requests opponents; its callback
 * PopulatePlayerTargets fills the grid and shows any stolen-key banner. A two-step tutorial is
 * driven by flags that coroutines poll until the matching public setters clear them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class PVPCreatureScreenUIManager : Singleton<PVPCreatureScreenUIManager> {

	public GameObject mainPVPCreaturePanel;
	public GameObject backButton;

	[Header("Journey")]
	public GameObject journeyPanel;
	public List<JourneyCreatureMap> creatureMaps;
	public ScrollRectSnap creaturesMapSnap;

	[Header("Creature Unlocked")]
	public GameObject creatureUnlockedPanel;

	[Header("Current Creature")]
	public UnityEngine.UI.Text currentCreatureNameText;
	public UnityEngine.UI.Text currentCreatureLevelText;
	public UnityEngine.UI.Image[] currentCreatureDurabilityHearts;
	public PVPCreatureKeysGroup currentCreatureKeysGroup;

	public GameObject loadedPlayersGrid;
	public GameObject playersLoadedPrefab;
	public GameObject cardFrontlinePrefab;
	public GameObject creaturePiecePrefab;
	public GameObject creatureBottomPrefab;
	public List<GameObject> targetPlayersList;
	public List<GameObject> frontLineList;
	public List<PVPFrontFormationEntryItem> frontLineListScript;
	public List<GameObject> creatureKeysList;
	public List<GameObject> creaturePlaceholderKeyInfoList;
	public List<GameObject> creatureBottomList;
	public List<PVPCreatureLowerInfo> creatureBottomListScript;
	public List<GameObject> highlightImageLocations;
	public GameObject highlightedKeyCursor;

	public int selectedCreaturePieceId;
	public int selectedCreatureId;
	/// <summary>
	/// Position of the selected creature in currentCreatureDeck. ShowPVPCreatureScreen sets it to
	/// -1 before searching, and PopulateCreature sets it only when the creature is found.
	/// SelectedNewCreaturePiece treats -1 as level 1, and the unlocked-continue handler indexes the
	/// deck with it directly.
	/// </summary>
	int currentCreatureIndex;
	PVPOpponent selectedOpponent;
	PVPPlayerEntryItem selectedEntryItem;
	public bool topIsMoving;
	public bool bottomIsMoving;
	int highestCreatureIdVisible;


	[Header("Selected Key Spinner")]
	public UnityEngine.UI.Image selectedKeySpinner;

	// Tool Tips/Help Boxes
	[Header("Help Boxes")]
	public HelpBoxItemComponents[] helpBoxItems;
	public HelpBoxItemComponents[] pvpKeyHelpBoxItems;

	[Header("Creatures")]
	public ScrollRect creatureScroll;
	/// <summary>
	/// Horizontal distance between neighbouring creatures, used by SetScrollPosition to turn an
	/// index into a content x offset.
	/// </summary>
	public float creatureGridDivisor;
	public GameObject[] creatures;
	public GameObject[] creatureEyes;
	public List<int> creatureIDs;
	public GameObject playersPanel;
	public ScrollRectSnap creatureSnap;
	public ScrollRect creatureImageScroll;

	public PaginationDotView pageDots;

	public GameObject journeyButton;
	public GameObject rescueButton;

	/// <summary>
	/// Creature ID of the current quest, the highest index the scroll, snaps and page dots can
	/// reach; set each time the selection view opens from hidden.
	/// </summary>
	int maxCreatureID;

	[Header("Key Stolen")]
	public GameObject keyStolenBanner;
	public Text keyStealersText;
	public Slider keyStolenTimeBar;

	PVPScreenState currentState;

	[Header("Trigger One")]
	public GameObject starFirstPartTriggerOne;
	public GameObject starSecondPartTriggerOne;
	public GameObject lividRescueButton;
	public GameObject lividRescueGuideArrow;
	public GameObject lividBlockAllButRescuePanel;
	public Image lividConstellationBackgroundImage;
	public GameObject starPartOneSpeechBubbleAnchor;
	public GameObject starPartTwoSpeechBubbleAnchor;

	/// <summary>
	/// Polled every 0.1 s by the tutorial coroutines; the second flag also makes
	/// ShowPVPCreatureSelect open on creature 0.
	/// </summary>
	public bool doStarFirstStepTriggerOne;
	public bool doStarSecondStepTriggerOne;

	private void OnEnable() {
		GameManager.onIsConnected += ConnectionStatusChanged;
		SetDefaultsOnEnable ();
	}

	private void OnDisable() {
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}

	private void SetDefaultsOnEnable() {

		starFirstPartTriggerOne.SetActive(false);
		starSecondPartTriggerOne.SetActive(false);
		lividRescueGuideArrow.SetActive (false);

	}

	/// <summary>
	/// Clamps to 0..maxCreatureID, then sets x = (4 - index) * creatureGridDivisor, so index 4 sits
	/// at x 0. With a divisor of 200, index 6 gives -400 and index 0 gives 800. Both scroll
	/// contents get the same position so the image row stays aligned with the grid.
	/// </summary>
	void SetScrollPosition(int index) {
		index = Mathf.Clamp(index, 0, maxCreatureID);
		index=-index + 4;
		Vector3 thisPosition = creatureScroll.content.localPosition;
		thisPosition.x = (index) * creatureGridDivisor;
		creatureScroll.content.localPosition = thisPosition;
		creatureImageScroll.content.localPosition = thisPosition;
	}

	void Update() {
		// Escape acts as the back button only in the main gameplay scene with UI input enabled.
		if (mainPVPCreaturePanel.activeSelf) {
			if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene) {
				if (Singleton<UIManager>.Instance.IsInputEnabled) {
					if (Input.GetKeyDown(KeyCode.Escape))
					{
						PVPCreatureBackButtonPressed();
					}
				}
			}

			// creatureScroll is enabled only in the selection view, so releasing the mouse there
			// reselects whichever creature the snap settled on, if it changed.
			if (creatureScroll.enabled) {
				if (Input.GetMouseButtonUp (0)) {
					int index = creatureSnap.TargetIndex;
					if (index != selectedCreatureId) {
						ShowPVPCreatureSelect (true, index);
					}
				}
			}
		}
	}

	void ConnectionStatusChanged(bool isConnected) {
		// Losing the connection while this panel is open sends the UI back to Home.
		if (!isConnected && mainPVPCreaturePanel.activeSelf) {
			Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
		}
	}

	public void ShowPVPCreatureSelect(bool show, int creatureID) {
		// Quest, page-dot, snap and map setup runs only when opening from hidden. Reselection from
		// Update while the panel is visible skips it and goes straight to the show branch below.
		if (show && !mainPVPCreaturePanel.activeSelf) {
			// The quest index is clamped to the last quest, so a player past the final quest still
			// gets that quest's creature as the limit.
			maxCreatureID = SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, SingletonPersistent<GameManager>.Instance.quests.Length-1)].QuestCreatureID;
			// One dot per creature ID from 0 to maxCreatureID inclusive, hence the +1.
			pageDots.InitWithDotCount(maxCreatureID + 1);
			pageDots.UpdateWithSelectedIndex(creatureID);
			creatureSnap.minIndex = 0;
			creatureSnap.maxIndex = maxCreatureID;
			journeyPanel.SetActive(show);
			for(int i=0; i<creatureMaps.Count; i++) {
				creatureMaps[i].AssignCreatureIndex(i);
			}
			creaturesMapSnap.minIndex = 0;
			creaturesMapSnap.maxIndex = maxCreatureID;
			if (doStarSecondStepTriggerOne) {
				creatureID = 0;
			}
			SetScrollPosition(creatureID);
			currentState = PVPScreenState.PVPCreatureSelection;
		} else {
			if (!show && currentState == PVPScreenState.PVPCreatureSelection ) {
				journeyPanel.SetActive(false);
			}
		}
		mainPVPCreaturePanel.SetActive(show);
		if (show) {
			selectedCreatureId = creatureID;
			// With no unlock pending, this is the plain selection view; a pending unlock reroutes
			// to the key-duel screen, which shows the unlocked creature instead.
			if (SingletonPersistent<GameManager>.Instance.newCreatureUnlocked == null) {
				creatureScroll.enabled = true;
				backButton.SetActive(true);
				creatureUnlockedPanel.SetActive(false);
				currentCreatureKeysGroup.gameObject.SetActive(false);
				playersPanel.SetActive(false);
				pageDots.gameObject.SetActive(true);
				pageDots.UpdateWithSelectedIndex(selectedCreatureId);
				journeyButton.SetActive(true);
				rescueButton.SetActive(true);
				selectedKeySpinner.gameObject.SetActive(false);
				Singleton<MapManager>.Instance.SetCreatureID(creatureID);
				creatureSnap.TargetIndex = creatureID;
				Singleton<HUDUIManager>.Instance.RefreshPVPEnergy();
				PopulateCreature();
			} else {
				ShowPVPCreatureScreen(true, creatureID);
			}
		} else {
			creatureScroll.enabled = false;
		}
	}

	/// <summary>
	/// Always disables creatureScroll, so Update stops reselecting while the duel view is up.
	/// </summary>
	public void ShowPVPCreatureScreen(bool show, int creatureID = 0) {
		mainPVPCreaturePanel.SetActive(show);
		creatureScroll.enabled = false;
		if (show) {
			currentState = PVPScreenState.PVPCreatureKeyDuel;
			pageDots.gameObject.SetActive(false);
			currentCreatureKeysGroup.gameObject.SetActive(true);
			journeyButton.SetActive(false);
			rescueButton.SetActive(false);
			playersPanel.SetActive(true);
			selectedKeySpinner.gameObject.SetActive(true);
			selectedCreatureId = creatureID;
			currentCreatureIndex = -1;
			if (SingletonPersistent<GameManager>.Instance.newCreatureUnlocked == null) {
				backButton.SetActive(true);
				creatureUnlockedPanel.SetActive(false);
			} else {
				backButton.SetActive(false);
				creatureUnlockedPanel.SetActive(true);
				selectedCreatureId = SingletonPersistent<GameManager>.Instance.newCreatureUnlocked.cardID;
				for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; i++) {
					if (SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].cardID == selectedCreatureId) {
						currentCreatureIndex = i;
						break;
					}
				}
			}
			SetScrollPosition(selectedCreatureId);
			Singleton<HUDUIManager>.Instance.RefreshPVPEnergy();
			PopulateCreature();
		} else {
			// The spinner is moved back under the main panel before the opponent entries in the
			// grid are destroyed.
			selectedKeySpinner.transform.SetParent(mainPVPCreaturePanel.transform);
			ClearAllLists();
		}
	}

	public void JourneyButtonPressed() {
		// If the selected creature belongs to the current quest, its node is selected on the map
		// directly. Otherwise the first quest in array order with that creature is used, and the
		// map is shown first. If no quest matches, nothing happens.
		Quest[] quests = SingletonPersistent<GameManager>.Instance.quests;
		Quest currentQuest = quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, quests.Length-1)];
		if (currentQuest.QuestCreatureID == selectedCreatureId) {
			Singleton<MapManager>.Instance.QuestNodeSelected(currentQuest.QuestID);
		} else {
			for (int i = 0; i < quests.Length; i++) {
				if (quests[i].QuestCreatureID == selectedCreatureId) {
					Singleton<MapManager>.Instance.ShowMap(true);
					Singleton<MapManager>.Instance.QuestNodeSelected(quests[i].QuestID);
					break;
				}
			}
		}
	}

	public void RescueButtonPressed() {

		// Passes selectedCreatureId along with the state change so the key-duel screen opens on
		// the same creature.
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.PVPCreature, true, true, selectedCreatureId);

	}

	public void PVPCreatureUnlockedContinueButtonPressed() {
		backButton.SetActive(true);
		creatureUnlockedPanel.SetActive(false);
		// Indexes the deck with currentCreatureIndex, so the unlocked creature must have been
		// found in the deck; the level is capped at 5.
		int creatureLevel = Mathf.Min(5, SingletonPersistent<GameManager>.Instance.currentCreatureDeck[currentCreatureIndex].level);
		// Level 1 moves the selection to the next creature ID, pulled back to the current quest's
		// creature if it passes it or the master deck length. For example, 3 becomes 4 and returns
		// to 3 when the quest creature is 3. Other levels clear the unlock and open the deck
		// builder.
		if (creatureLevel == 1) {

			selectedCreatureId ++;
			if (selectedCreatureId >= SingletonPersistent<GameManager>.Instance.masterCreatureDeck.Length ||
				selectedCreatureId > SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, SingletonPersistent<GameManager>.Instance.quests.Length-1)].QuestCreatureID) {
				selectedCreatureId = SingletonPersistent<GameManager>.Instance.quests[Mathf.Min(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest, SingletonPersistent<GameManager>.Instance.quests.Length-1)].QuestCreatureID;
			}
			SingletonPersistent<GameManager>.Instance.ShowCreatureUnlocked(null);
		} else {
			SingletonPersistent<GameManager>.Instance.ClearCreatureUnlocked();
			Singleton<UIManager>.Instance.ChangeUIState(UIStateType.DeckBuilder, false, false);

			StartCoroutine(SetDeckBuilderToCreatureTab());
		}
	}

	/// <summary>
	/// Waits for the end of the frame so the deck builder state change has taken effect before its
	/// creatures tab is pressed.
	/// </summary>
	IEnumerator SetDeckBuilderToCreatureTab() {
		yield return new WaitForEndOfFrame();
		Singleton<DeckBuilderUIManager>.Instance.CreaturesTabPressed();
	}

	public void PVPCreatureBackButtonPressed() {
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exit_pvp_creatures_screen");
		// The key-duel view returns to the quest path; the selection view returns to Home.
		if (currentState == PVPScreenState.PVPCreatureKeyDuel) {
			Singleton<UIManager>.Instance.ChangeUIState(UIStateType.QuestPath, true, true);
		} else {
			Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Home, true, true);
		}
	}

	/// <summary>
	/// The item may be null, in which case StartPVPCreatureBattle skips the button flash.
	/// </summary>
	public void PlayerSelected(PVPOpponent p, PVPPlayerEntryItem item = null) {
		selectedOpponent = p;
		selectedEntryItem = item;
	}

	/// <summary>
	/// A creature owned at level 5 shows the max level. Otherwise the label shows nextLevel, which
	/// is the deck level + 1 capped at 5, or 1 if the creature isn't owned. Eyes are shown closed,
	/// as the overlay, when the creature has no durability or isn't in the deck.
	/// </summary>
	public void PopulateCreature() {
		// These defaults stand when the selected creature is not in the deck: level 1, next level
		// 1, and eyes overlay shown.
		int level = 1;
		int nextLevel = 1;
		int creatureDurability = 1;
		bool showDefaultCreatureEyes = false;
		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCreatureDeck.Length; i++) {
			if (SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].cardID == selectedCreatureId) {
				currentCreatureIndex = i;
				level = SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].level;
				nextLevel = Mathf.Min(5, SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].level + 1);
				creatureDurability =SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].creatureDurability;
				if (SingletonPersistent<GameManager>.Instance.currentCreatureDeck[i].creatureDurability>0) {
					showDefaultCreatureEyes = true;
				}
				break;
			}
		}
		creatureEyes[selectedCreatureId].SetActive(!showDefaultCreatureEyes);
		// For a freshly unlocked creature, the eyes start closed, the spinner is made invisible
		// and the eyes open after 2 s. nextLevel is stepped back by one unless it is 1, so a deck
		// level of 2 shows level 2 rather than 3.
		if (SingletonPersistent<GameManager>.Instance.newCreatureUnlocked != null && SingletonPersistent<GameManager>.Instance.newCreatureUnlocked.cardID == selectedCreatureId) {
			if (!creatureEyes[selectedCreatureId].activeSelf) {
				creatureEyes[selectedCreatureId].SetActive(true);
			}
			selectedKeySpinner.color = Color.clear;
			if (nextLevel != 1) {
				nextLevel--;
			}
			StartCoroutine (DelayOpenCreatureEyes (creatureEyes [selectedCreatureId]));
		}
		// Only the key-duel view has the keys group active. The first piece of this creature not
		// yet in the player's collection becomes selectedCreaturePieceId. The loop does not break,
		// but only the first match is taken; if every piece is collected, the previous value is
		// kept.
		if (currentCreatureKeysGroup.gameObject.activeSelf) {
			currentCreatureKeysGroup.AssignCreatureInfo (selectedCreatureId, nextLevel);
			bool foundUnopenedKey = false;
			for (int i = 0; i < SingletonPersistent<GameManager>.Instance.piecesPerCreature; i++) {
				bool pieceCollected = false;
				if (SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces.Contains (SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID [selectedCreatureId].creaturePieces [i])) {
					pieceCollected = true;
				}
				if (!pieceCollected && !foundUnopenedKey) {
					selectedCreaturePieceId = SingletonPersistent<GameManager>.Instance.masterCreatureDeckByCardID [selectedCreatureId].creaturePieces [i];
					foundUnopenedKey = true;
				}
			}
		}

		// Selecting the piece here also downloads opponents, so this happens only in the duel view
		// with no pending unlock.
		if (SingletonPersistent<GameManager>.Instance.newCreatureUnlocked == null) {
			if (playersPanel.activeSelf) {
				SelectedNewCreaturePiece (selectedCreaturePieceId);
			}
		}
		currentCreatureNameText.text = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[selectedCreatureId].cardName.ToString();
		if (level >= 5) {
			currentCreatureLevelText.text = I2.Loc.ScriptLocalization.Get("hMaxLevel") +" " + level;
		} else {
			currentCreatureLevelText.text = I2.Loc.ScriptLocalization.Get("hLevel") +" " + nextLevel;
		}
	}

	/// <summary>
	/// The null check skips the overlay if it was destroyed during the 2 s wait.
	/// </summary>
	IEnumerator DelayOpenCreatureEyes(GameObject creatureEyes) {
		yield return new WaitForSeconds (2f);
		if (creatureEyes != null) {
			creatureEyes.SetActive (false);
		}
	}

	/// <summary>
	/// The loading screen stays up until the download callback, PopulatePlayerTargets, turns it
	/// off.
	/// </summary>
	public void LoadNewPlayers() {
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		SingletonPersistent<GameManager>.Instance.DownloadPVPOpponents (selectedCreaturePieceId, PopulatePlayerTargets);
	}

	public void PopulatePlayerTargets() {
		// If the players panel was hidden before the download returned, no entries are built.
		// Either way the loading screen is hidden and the stolen-key banner is checked.
		if (playersPanel.activeSelf) {
			currentCreatureKeysGroup.HighlightKey (selectedCreaturePieceId);

			if (SingletonPersistent<GameManager>.Instance.currentPVPOpponents == null ||
				SingletonPersistent<GameManager>.Instance.currentPVPOpponents.Length <= 0) {
				Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized (true, "mNoPVPOpponents", true);
				Debug.LogWarning ("No PVP opponents downloaded");
			} else {
				for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentPVPOpponents.Length; i++) {
					GameObject opponentEntry = Instantiate (playersLoadedPrefab) as GameObject;
					opponentEntry.transform.SetParent (loadedPlayersGrid.transform, false);
					PVPPlayerEntryItem pie = opponentEntry.GetComponent<PVPPlayerEntryItem> ();
					pie.AssignPlayer (SingletonPersistent<GameManager>.Instance.currentPVPOpponents [i]);
					pie.SetSelected (false);
					targetPlayersList.Add (opponentEntry);
				}
			}
		}
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		DisplayStolenKeyNotification ();
	}

	public void SelectedNewCreaturePiece(int pieceID) {
		// Counts how many copies of this piece the player already holds.
		int count = 0;
		for(int i=0; i<SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces.Count; i++) {
			if (SingletonPersistent<GameManager>.Instance.playerStats.creaturePieces[i] == pieceID) {
				count++;
			}
		}
		int level = 1;
		if (currentCreatureIndex != -1) {
			level = SingletonPersistent<GameManager>.Instance.currentCreatureDeck[currentCreatureIndex].level;
		}
		// Below unlimitedKeysAtLevel, a piece already held maxKeyCount times cannot be selected.
		// The method returns with no sound, no cursor move and no new opponents.
		if (level < SingletonPersistent<GameManager>.Instance.unlimitedKeysAtLevel && count >= SingletonPersistent<GameManager>.Instance.maxKeyCount) {
			return;
		}
		SingletonPersistent<AudioManager>.Instance.creatureKeySelected.Play();
		selectedCreaturePieceId = pieceID;
		// Keys sit in five slots, so piece 12 puts the cursor over slot 2. The cursor moves only
		// if that slot has a location.
		int highlightLocationIndex = pieceID % 5;
		if (highlightLocationIndex < highlightImageLocations.Count) {
			var rect = highlightedKeyCursor.GetComponent<RectTransform>();
			Vector2 position = rect.anchoredPosition;
			position.x = highlightImageLocations[highlightLocationIndex].GetComponent<RectTransform>().anchoredPosition.x;
			highlightedKeyCursor.GetComponent<RectTransform>().anchoredPosition = position;
		}
		// Old entries and the previous opponent are dropped before the new download so the list
		// never mixes pieces.
		ClearPlayers();
		selectedOpponent = new PVPOpponent();
		LoadNewPlayers();
	}

	public void PVPCreatureBattleButtonPressed() {
		// Checks run in order: an opponent key must be set, then energy must cover the cost
		// (otherwise the energy refill screen opens), then the formation must be valid (otherwise
		// a message is shown).
		if (!string.IsNullOrEmpty(selectedOpponent.key)) {
			Singleton<BattleUIManager>.Instance.GetBattleTip();
			if (SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy >= SingletonPersistent<GameManager>.Instance.pvpCreatureBattleEnergyCost) {
                if (SingletonPersistent<GameManager>.Instance.IsPlayerFormationValid())
                {
					StartCoroutine(StartPVPCreatureBattle());
				}
				else
				{
					Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoDeckFormation",true);
				}
			} else {
				Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EnergyRefill, true, false);
			}
		} else {
			Debug.LogWarning ("No opponent to battle, select another creature piece");
		}
	}

	IEnumerator StartPVPCreatureBattle() {
		// When started from a list entry, that entry flashes for 0.4 s with input disabled so the
		// tap cannot repeat.
		if (selectedEntryItem != null) {
			Singleton<UIManager>.Instance.DisableInput();
			selectedEntryItem.FlashButton();
			yield return new WaitForSeconds(0.4f);
			Singleton<UIManager>.Instance.EnableInput();
		}
		Singleton<LoadingScreenUIManager>.Instance.Loading(true);
		// The battle manager is told which piece is at stake before the opponent details are
		// requested.
		Singleton<BattleManager>.Instance.currentPVPCreaturePiece = selectedCreaturePieceId;
		Debug.Log ("creature piece " + Singleton<BattleManager>.Instance.currentPVPCreaturePiece);
		SingletonPersistent<GameManager>.Instance.RequestPVPDetails(selectedOpponent);
	}

	void ClearPlayers() {
		foreach (GameObject playerEntry in targetPlayersList) {
			Destroy(playerEntry);
		}
		targetPlayersList.Clear();
	}

	void ClearAllLists() {
		ClearPlayers();
	}

	public void DisplayStolenKeyNotification() {
		// Shows the banner if any key of the selected creature has been stolen. Each matching
		// stealer adds one line, and the key's number is pieceID % 5 + 1 in Roman numerals, so
		// piece 12 shows III.
		int keyStealersCount = SingletonPersistent<GameManager>.Instance.GetKeyStealersCountByCreatureID (selectedCreatureId);
		if (keyStealersCount == 0) {
			keyStolenBanner.SetActive (false);
		} else {
			keyStolenBanner.SetActive (true);

			string labelText = "";
			bool firstItem = true;
			List<int> keysToRemove = new List<int>();
			foreach (KeyValuePair<int, KeyStealer> kvp in SingletonPersistent<GameManager>.Instance.keyStealers) {
				KeyStealer thisKeyStealer = kvp.Value;
				string stealerUsername = thisKeyStealer.stealerName;

				int stolenCreaturePieceID = kvp.Key;

				Debug.Log (kvp.Value.stealerUserID + " aka " + stealerUsername + " user stole your key" + stolenCreaturePieceID);
				if (SingletonPersistent<GameManager>.Instance.GetCreatureCardFromPieceID(stolenCreaturePieceID).cardID == selectedCreatureId) {
					if (!firstItem) {
						labelText += "\n";
					}
					labelText += stealerUsername + " " + I2.Loc.ScriptLocalization.Get("mKeyStolen") + " " + SingletonPersistent<GameManager>.Instance.GetCreatureNameFromPieceID(stolenCreaturePieceID) + " " + SingletonPersistent<GameManager>.Instance.ConvertNumberToRomanNumeral (stolenCreaturePieceID % 5 + 1);
					firstItem = false;
					keysToRemove.Add (kvp.Key);
				}
			}
			// Matching entries are removed only after the loop so the collection is not changed
			// while it is being enumerated. Each stealer is therefore reported once.
			for (int i = 0; i < keysToRemove.Count; i++) {
				SingletonPersistent<GameManager>.Instance.keyStealers.Remove(keysToRemove [i]);
			}
			keyStealersText.text = labelText;
			StartCoroutine (AnimatingStolenKeyWindowBar ());
		}
	}

	/// <summary>
	/// Drains the bar from 1 to 0 at a rate of 1/8 per second, about 8 seconds, then hides the
	/// banner.
	/// </summary>
	IEnumerator AnimatingStolenKeyWindowBar() {
		keyStolenTimeBar.value = 1f;
		while (keyStolenTimeBar.value > 0f) {
			keyStolenTimeBar.value -= Time.deltaTime / 8f;
			yield return null;
		}
		HideStolenKeyNotification ();
		yield return null;
	}

	public void HideStolenKeyNotification() {
		keyStolenBanner.SetActive (false);
	}

	public void HelpButtonPressed() {
		if (currentState == PVPScreenState.PVPCreatureKeyDuel) {
			Singleton<HelpBoxUIManager>.Instance.PVPCreatureScreenHelpBoxButtonPressed();
		} else {
			Singleton<HelpBoxUIManager>.Instance.CreatureScreenHelpBoxButtonPressed();
		}
	}

	/// <summary>
	/// Shows the first tutorial star and hides the rescue button until
	/// SetStarPartOneTriggerOneToFalse clears the flag.
	/// </summary>
	public void ContinueTriggerOnePartOne() {
		doStarFirstStepTriggerOne = true;
		ToggleStarFirstPartTriggerOne (true);
		StartCoroutine (WaitForTriggerOnePartOneToFinish());
	}

	public IEnumerator WaitForTriggerOnePartOneToFinish(){
		while (doStarFirstStepTriggerOne) {
			yield return new WaitForSeconds (0.1f);
		}

		//Take Star Off button at home
		Singleton<HomeScreenUIManager>.Instance.SetJourneyTriggerOneNotificationToDisabled ();

		// Raised before part two starts so a selection view opened meanwhile already lands on
		// creature 0. Invoke finds the method by its name string, so a rename must update it.
		doStarSecondStepTriggerOne = true;
		ToggleStarFirstPartTriggerOne (false);
		Invoke ("StartTriggerOnePartTwo", 0.5f);
	}

	public void StartTriggerOnePartTwo() {
		// Part two blocks everything but the rescue button, points the arrow at it, and waits for
		// SetStarPartTwoTriggerOneToFalse.
		doStarSecondStepTriggerOne = true;
		ToggleStarSecondPartTriggerOne (true);

		Singleton<SpeechBubbleManager>.Instance.ShowSpeechBubble(true, "trigOnePartTwo", starPartTwoSpeechBubbleAnchor.transform, SpeechBubbleOrientation.bottomLeft, false);
		StartCoroutine (WaitForTriggerOnePartTwoToFinish ());
	}

	public IEnumerator WaitForTriggerOnePartTwoToFinish(){
		while (doStarSecondStepTriggerOne) {
			yield return new WaitForSeconds (0.1f);
		}
		ToggleStarSecondPartTriggerOne (false);
		// Records the finished tutorial in PlayerPrefs and saves it at once.
		PlayerPrefs.SetInt ("SeenTriggerOneJourney", 1);
		PlayerPrefs.Save ();
	}

	public void ToggleStarFirstPartTriggerOne(bool _show){
		starFirstPartTriggerOne.SetActive (_show);
		// The rescue button is hidden while the first star shows and returns when it closes.
		lividRescueButton.SetActive (!_show);
	}

	public void ToggleStarSecondPartTriggerOne(bool _show){
		starSecondPartTriggerOne.SetActive (_show);
		lividBlockAllButRescuePanel.SetActive (_show);
		lividRescueGuideArrow.SetActive (_show);
	}

	public void SetStarPartOneTriggerOneToFalse(){
		doStarFirstStepTriggerOne = false;
	}

	public void SetStarPartTwoTriggerOneToFalse(){
		doStarSecondStepTriggerOne = false;
	}
}
