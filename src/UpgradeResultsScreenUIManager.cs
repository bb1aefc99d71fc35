/*
 * Shows a single card on a results panel after a pack opening, an enhancement, an evolution or a
 * tutorial step. ShowResultsScreen branches on the view mode. Evolve mode merges the two cards
 * given to AssignCardsForEvolve through GameManager. Enhance and DeckBuilder modes animate an
 * experience bar from the level stored by PassOldValues up to the card's level. Other modes only
 * print the card's totals. The old and new level, attack and defense fields are shared by
 * PassOldValues, ShowResultsScreen, SimulateTutorialEnhanceAnimation and the
 * CardLevellingAnimation coroutine, so the old values must be passed before an enhance view is
 * shown. LoadPreviousWindow later leaves the panel according to the stored mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UpgradeResultsScreenUIManager : Singleton<UpgradeResultsScreenUIManager>{
	public GameObject resultsPanel;

	public Image resultImage;
	public Text resultCardName;
	public Text resultLevelGain;
	public Text resultAttackGain;
	public Text resultDefenseGain;
	public Text resultTotalLevel;
	public Text resultTotalAttack;
	public Text resultTotalDefense;
	public Image resultFactionIcon;
	public Image resultRangeIcon;
	public GameObject[] resultRarityStars;
	public Image starBackgroundFill;
	public EvolutionDotManager evolutionDotManager;

	public GameObject backButton;
	public GameObject nextButton;

	/// <summary>
	/// Baseline for the "+N" gain labels, set by PassOldValues or the tutorial simulation; attack
	/// and defense already include the card's bonuses.
	/// </summary>
	private int oldLevel;
	private int oldAttack;
	private int oldDefense;

	/// <summary>
	/// Target the levelling animation climbs to; newAttack and newDefense feed only the analytics
	/// event here.
	/// </summary>
	private int newLevel;
	private int newAttack;
	private int newDefense;

	/// <summary>
	/// Kept so that hiding the panel or closing the tutorial can stop an animation still running.
	/// </summary>
	private Coroutine levellingRoutine;

	[HideInInspector]
	public int totalCardEnhanceCost;

	[HideInInspector]
	public Card firstCardEvolved;
	[HideInInspector]
	public Card secondCardEvolved;

	/// <summary>
	/// Assigned only in CardPacks mode and only when backButton is set; the Facebook share button
	/// sends this card.
	/// </summary>
	private Card cardDrawn;

	public ResultScreenViewMode myViewMode = ResultScreenViewMode.None;

	[Header("Results Panel")]
	public Slider expSlider;
	public RectTransform sliderFill;
	/// <summary>
	/// Base of the per-level fill time, max(barMinSpeed, 1 / barAnimationSpeed^(levels left)); with
	/// newLevel 5, level 3 takes 1/1.5^2 ≈ 0.44 s and level 5 takes 1 s, while barMinSpeed floors
	/// early levels at 0.1 s.
	/// </summary>
	public float barAnimationSpeed = 1.5f;
	public float barMinSpeed = 0.1f;

	[Header("For EveryPlay")]
	public Button everyPlayShareCardOpenedButton;
	/// <summary>
	/// Rarity is held here because the delayed call started with Invoke cannot take arguments.
	/// </summary>
	int tempRarityForEveryPlay;

	public GameObject facebookShareButton;

	/// <summary>
	/// Name and total labels take the confirm-button colour, and the share button stays hidden
	/// until a recorded pack opening is displayed.
	/// </summary>
	void Start(){
		resultCardName.color = SingletonPersistent<GameManager>.Instance.confirmButtonTextColor;
		resultTotalLevel.color = SingletonPersistent<GameManager>.Instance.confirmButtonTextColor;
		resultTotalAttack.color = SingletonPersistent<GameManager>.Instance.confirmButtonTextColor;
		resultTotalDefense.color = SingletonPersistent<GameManager>.Instance.confirmButtonTextColor;

		everyPlayShareCardOpenedButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides the HUD while the panel is shown and restores it on hide; the three gain labels are
	/// blanked first so that a mode which shows no gains leaves none from a previous card.
	/// </summary>
	public void ShowResultsScreen(bool show, Card cardToShow, ResultScreenViewMode viewMode){
		resultsPanel.SetActive(show);
		Singleton<HUDUIManager>.Instance.ShowHUD(!show);
		Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(!show);

		myViewMode = viewMode;
		resultLevelGain.gameObject.SetActive(false);
		resultAttackGain.gameObject.SetActive(false);
		resultDefenseGain.gameObject.SetActive(false);
		resultLevelGain.text = string.Empty;
		resultAttackGain.text = string.Empty;
		resultDefenseGain.text = string.Empty;

		// In CardPacks mode only "next" is offered, because LoadPreviousWindow then advances to
		// the next card won.
		if(backButton != null){
			if(viewMode == ResultScreenViewMode.CardPacks){
				backButton.SetActive(false);
				nextButton.SetActive(true);

				cardDrawn = cardToShow;
			}else{
				backButton.SetActive(true);
				nextButton.SetActive(false);
			}
		}

		if(show == true && myViewMode == ResultScreenViewMode.Evolve){
			// The evolved card replaces cardToShow, so the display below shows the result; the
			// gain labels show its attack and defense bonuses rather than a difference, and the
			// source cards are cleared so a later call cannot evolve them again.
			cardToShow = SingletonPersistent<GameManager>.Instance.ProcessEvolution(firstCardEvolved, secondCardEvolved);
			newLevel = cardToShow.level;
			resultTotalLevel.text = I2.Loc.ScriptLocalization.Get("mLevel") + " " + cardToShow.level.ToString();
			resultTotalAttack.text = (SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(cardToShow) + cardToShow.attackBonus).ToString ();
			resultTotalDefense.text = (SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(cardToShow) + cardToShow.defenseBonus).ToString ();
			ShowAttackGain(cardToShow.attackBonus);
			ShowDefenseGain(cardToShow.defenseBonus);
			expSlider.gameObject.SetActive(false);
			Debug.Log("Evolve Success!" + cardToShow.attack + "," + cardToShow.attackBonus);
			firstCardEvolved = null;
			secondCardEvolved = null;
		}
		else if(show == true && myViewMode != ResultScreenViewMode.Enhance && myViewMode != ResultScreenViewMode.DeckBuilder){
			resultTotalLevel.text = I2.Loc.ScriptLocalization.Get("mLevel") + " " + cardToShow.level.ToString();
			resultTotalAttack.text = (SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(cardToShow) + cardToShow.attackBonus).ToString ();
			resultTotalDefense.text = (SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(cardToShow) + cardToShow.defenseBonus).ToString ();
			expSlider.gameObject.SetActive(false);
		}
		else if(show == true &&(myViewMode == ResultScreenViewMode.Enhance || myViewMode == ResultScreenViewMode.DeckBuilder)){
			newLevel = cardToShow.level;

			newAttack = SingletonPersistent<GameManager>.Instance.GetCardAttackByLevel(cardToShow) + cardToShow.attackBonus;
			newDefense = SingletonPersistent<GameManager>.Instance.GetCardDefenseByLevel(cardToShow) + cardToShow.defenseBonus;

			expSlider.gameObject.SetActive(true);
			expSlider.value = 0f;

			SingletonPersistent<AnalyticsManager>.Instance.SendEvent(
				"enhance_card",
				"CardID " + cardToShow.cardID.ToString() + " Name " + cardToShow.cardName,
				"Old Atk " + oldAttack.ToString () + " New " + newAttack.ToString () + " Old Def " + oldDefense.ToString () + " New " + newDefense.ToString (),
				"Old Lvl " + oldLevel.ToString () + " New " + newLevel.ToString (),
				"Cost " + totalCardEnhanceCost.ToString ()
			);

			levellingRoutine = StartCoroutine(CardLevellingAnimation(cardToShow));
		}
		else if(show == false){
			// Hiding stops the animation in place; labels keep whatever the last finished level
			// wrote.
			if(levellingRoutine != null){
				StopCoroutine(levellingRoutine);
				levellingRoutine = null;
			}
		}
		
		// This runs after the mode branches, so in Evolve mode it draws the evolved card, not the
		// first source card.
		if(show == true){
			DisplayCardToEnhance(cardToShow);
			
			if(viewMode == ResultScreenViewMode.CardPacks){
				if(SingletonPersistent<SocialManager>.Instance.IsFBLoggedIn () == true){
					facebookShareButton.SetActive(true);
				}else{
					facebookShareButton.SetActive(false);
				}
			}else{
				facebookShareButton.SetActive(false);
			}
		}
	}
	
	void DisplayCardToEnhance(Card cardToShow){
		// Resets the bar fill position for each card shown.
		sliderFill.anchoredPosition = Vector2.zero;
		
		resultImage.sprite = Resources.Load<Sprite>("CardImages/" + cardToShow.fileName + "_512");
		resultCardName.text = cardToShow.cardName;
		// The faction and range enum values index the sprite arrays directly, so the array order
		// must follow the enum order.
		resultFactionIcon.sprite = SingletonPersistent<GameManager>.Instance.factionIconSprites[(int)cardToShow.faction];
		resultFactionIcon.SetNativeSize();
		resultRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)cardToShow.range];
		
		// Turns on the first "rarity" stars; rarity 3 with five star objects turns on stars 0 to 2
		// and hides 3 and 4.
		for(int m = 0; m < resultRarityStars.Length; m++){
			if(m < cardToShow.rarity){
				resultRarityStars[m].gameObject.SetActive(true);
			}else{
				resultRarityStars[m].gameObject.SetActive(false);
			}
		}
		// Set star background
		starBackgroundFill.rectTransform.sizeDelta = new Vector2(starBackgroundFill.rectTransform.sizeDelta.x, 160 + (cardToShow.rarity-1)*62);
		// Set Evolution Dots
		evolutionDotManager.SetColors(cardToShow.faction, cardToShow.evolution);

		// When GameManager is recording a 4- or 5-star opening, recording stops 3 seconds later
		// via Invoke by method name, so renaming StopEveryPlayRecordingAfterTime would leave the
		// call with no target.
		if(SingletonPersistent<GameManager>.Instance.isRecording4or5StarCardOpening == true){
			tempRarityForEveryPlay = cardToShow.rarity;
			Invoke("StopEveryPlayRecordingAfterTime", 3f);
			SingletonPersistent<GameManager>.Instance.ResetEveryPlayPackOpeningVariables();
			everyPlayShareCardOpenedButton.gameObject.SetActive(true);
		}
	}

	public void StopEveryPlayRecordingAfterTime(){
		SingletonPersistent<EveryPlayManager>.Instance.StopPackOpeningRecording(tempRarityForEveryPlay);
	}

	/// <summary>
	/// Steps through levels oldLevel+1 to newLevel, filling the bar over each level's time; when a
	/// level completes, stats for that level come from ComputeStatByLevel plus bonuses, gains are
	/// shown against the old values and the timer restarts. If newLevel is not above oldLevel the
	/// loop never runs and no gains appear.
	/// </summary>
	IEnumerator CardLevellingAnimation(Card cardEnhanced){
		int i = oldLevel + 1;
		float currTime = 0f;

		while(i <= newLevel){
			// Later levels get more time, so the bar speeds through early levels and slows near
			// the target.
			float timeToFillBar = Mathf.Max(barMinSpeed, 1.0f / Mathf.Pow(barAnimationSpeed, (newLevel - i)));
			currTime += Time.deltaTime;
			// The ratio can pass 1 on the frame a level completes; the slider clamps it to its
			// range.
			expSlider.value = currTime / timeToFillBar;

			if(currTime >= timeToFillBar){
				int currLevel = i;
				int currAtk = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(cardEnhanced.attack, cardEnhanced.attackMax, i, cardEnhanced.rarity) + cardEnhanced.attackBonus;
				int currDef = SingletonPersistent<GameManager>.Instance.ComputeStatByLevel(cardEnhanced.defense, cardEnhanced.defenseMax, i, cardEnhanced.rarity) + cardEnhanced.defenseBonus;

				ShowLevelGain(currLevel - oldLevel);
				ShowAttackGain(currAtk - oldAttack);
				ShowDefenseGain(currDef - oldDefense);

				resultTotalLevel.text = I2.Loc.ScriptLocalization.Get("mLevel") + " " + currLevel.ToString();
				resultTotalAttack.text = currAtk.ToString();
				resultTotalDefense.text = currDef.ToString();

				i++;
				currTime = 0f;
			}else{
				yield return null;
			}
		}

		yield return null;
	}

	/// <summary>
	/// Leaves the results panel in the way the mode that opened it requires.
	/// </summary>
	public void LoadPreviousWindow(){
		if(myViewMode == ResultScreenViewMode.Enhance){
			Singleton<EnhanceScreenUIManager>.Instance.EnhanceScreenBackButtonPressed();
		}
		else if(myViewMode == ResultScreenViewMode.Evolve){
			// Load to Deck Builder
			Singleton<UIManager>.Instance.ChangeUIState (UIStateType.DeckBuilder);
			resultsPanel.SetActive(false);
		}else if(myViewMode == ResultScreenViewMode.CardPacks){
			resultsPanel.SetActive(false);
			Singleton<CardPackOpeningManager>.Instance.ShowNextCardWon();
		}else if(myViewMode == ResultScreenViewMode.DeckBuilder){
			// Load to Deck Builder
			resultsPanel.SetActive(false);
		}else if (myViewMode == ResultScreenViewMode.TutorialNewCard) {
			resultsPanel.SetActive (false);
            // The tutorial continues by requesting details of the player's current quest.
            SingletonPersistent<GameManager>.Instance.RequestQuestDetails(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest);
        }

		// The recording share button is hidden whichever mode closed the panel.
		everyPlayShareCardOpenedButton.gameObject.SetActive(false);
	}	

	/// <summary>
	/// Bonuses are folded in so the baseline matches the new totals, which also include bonuses;
	/// the labels show the old values at once, before the animation starts.
	/// </summary>
	public void PassOldValues(int oldLv, int oldAtk, int oldDef, int oldAttackBonus = 0, int oldDefenseBonus = 0){
		oldLevel = oldLv;
		oldAttack = oldAtk + oldAttackBonus;
		oldDefense = oldDef + oldDefenseBonus;

		resultTotalLevel.text = I2.Loc.ScriptLocalization.Get("mLevel") + " " + oldLevel.ToString();
		resultTotalAttack.text = oldAttack.ToString();
		resultTotalDefense.text = oldDefense.ToString();
	}

	public void ShowLevelGain(int value){
		resultLevelGain.gameObject.SetActive(true);
		resultLevelGain.text = "+" + value.ToString();
	}
	
	public void ShowAttackGain(int value){
		resultAttackGain.gameObject.SetActive(true);
		resultAttackGain.text = "+" + value.ToString();
	}
	
	public void ShowDefenseGain(int value){
		resultDefenseGain.gameObject.SetActive(true);
		resultDefenseGain.text = "+" + value.ToString();
	}

	/// <summary>
	/// Must be called before ShowResultsScreen in Evolve mode, which reads and then clears these
	/// fields.
	/// </summary>
	public void AssignCardsForEvolve(Card card1, Card card2){
		firstCardEvolved = card1;
		secondCardEvolved = card2;
	}

	/// <summary>
	/// Animates from level 1 to the rarity's maximum level, using the card's base attack and
	/// defense as the baseline, without going through ShowResultsScreen or its analytics event.
	/// </summary>
	public void SimulateTutorialEnhanceAnimation(Card card){
		oldLevel = 1;

		oldAttack = card.attack;
		oldDefense = card.defense;

		newLevel = SingletonPersistent<GameManager>.Instance.GetCardMaxLevel(card.rarity);
		newAttack = card.attackMax;
		newDefense = card.defenseMax;

		expSlider.gameObject.SetActive(true);
		expSlider.value = 0f;

		DisplayCardToEnhance(card);
		resultsPanel.SetActive(true);
		Singleton<HUDUIManager>.Instance.ShowHUD(false);
		Singleton<HUDUIManager>.Instance.ShowPlayerAvatarHUD(false);

		levellingRoutine = StartCoroutine(CardLevellingAnimation(card));
	}

	/// <summary>
	/// Stops the animation and clears the gain labels but leaves the panel open.
	/// </summary>
	public void TutorialCloseEnhanceScreen(){
		if(levellingRoutine != null){
			StopCoroutine(levellingRoutine);
			levellingRoutine = null;
		}

		resultLevelGain.gameObject.SetActive(false);
		resultAttackGain.gameObject.SetActive(false);
		resultDefenseGain.gameObject.SetActive(false);
		resultLevelGain.text = string.Empty;
		resultAttackGain.text = string.Empty;
		resultDefenseGain.text = string.Empty;
	}

	/// <summary>
	/// Shows the card's base attack and defense directly, not level-computed totals; gain texts are
	/// cleared but their visibility is left as it was.
	/// </summary>
	public void TutorialShowCardDrawn(Card c){
		resultsPanel.SetActive(true);
		DisplayCardToEnhance(c);
		resultTotalAttack.text = c.attack.ToString();
		resultTotalDefense.text = c.defense.ToString();
		resultTotalLevel.text = I2.Loc.ScriptLocalization.Get("mLevel") + " " + c.level.ToString();
		resultLevelGain.text = string.Empty;
		resultAttackGain.text = string.Empty;
		resultDefenseGain.text = string.Empty;
	}

	/// <summary>
	/// Shares the card last stored in CardPacks mode.
	/// </summary>
	public void ShareCardWonToFacebook(){
		SingletonPersistent<SocialManager>.Instance.ShareCard(cardDrawn);
	}

	public void EveryPlayCardOpeningShareButtonPressed() {
		SingletonPersistent<EveryPlayManager>.Instance.ShowShareInterface();
	}
}
