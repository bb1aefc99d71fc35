/*
 * Drives the in-game HUD: currency and level texts, a flat energy bar and a circular XP fill,
 * feedback bubbles, and a row of PvP energy bar images. Most values come from GameManager's
 * playerStats: RefreshHUD rewrites the texts and PvP bars, and can also animate the fills toward
 * those stats. UpdateCircularBars works instead on the private energy and XP counters, which
 * SetEnergyAndXPValues must fill first. The fill paths share AnimateCircularBars and one stored
 * completion callback, which runs once when an animation ends and is then cleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HUDUIManager : Singleton<HUDUIManager> {

	public GameObject hudPanel;

	public List<Image> battleEnergyDots;
	
	public Slider questEnergyBar;
	public Text gemText;
	public Text coinsText;
	public GameObject coinsImageToSpin;
	public Text questEnergyText;

	public Color activeDotColor;
	public Color inactiveDotColor;

	[Header("Player Avatar Circle")]
	public GameObject hudPlayerAvatarPanel;	
	public Image playerAvatarImage;

	/// <summary>
	/// Counters used only by UpdateCircularBars and set through SetEnergyAndXPValues; they are
	/// separate from playerStats, which SetCircularBarsToPlayerStats reads directly.
	/// </summary>
	private int currentEnergy;
	private int maxEnergy;
	private int currentXP;	
	private int maxXP;
 
	/// <summary>
	/// Maps elapsed seconds to the share of the fill change already shown; the last key's time sets
	/// the animation's length, so the curve needs at least one key.
	/// </summary>
	public AnimationCurve barSpeedCurve;

	public Image flatEnergyBar;
	public Image circularXPFill;
	public Text playerLevelText;

	[Header("Feedback Bubbles")]
	public FeedbackBubble expFeedbackBubble;
	public FeedbackBubble energyFeedbackBubble;

	[Header("Currencies")]
	[Header("Energies")]
	public GameObject pvpEnergyLayer;
	public Image[] pvpBars;
	public Sprite pvpRightSingleBarSprite;
	public Sprite pvpRightBarSprite;
	public Sprite pvpMidYellowBarSprite;
	public Sprite pvpMidOrangeBarSprite;
	public Sprite pvpLeftYellowBarSprite;
	public Sprite pvpLeftOrangeBarSprite;

	/// <summary>
	/// Holds one pending callback at a time; a later non-null callback replaces one that has not
	/// fired yet.
	/// </summary>
	private System.Action onCircularBarsAnimationComplete;

	public float extraSpinTime = 0.2f;
	public float baseSpinDegrees = 600;

	/// <summary>
	/// pvpBars must hold at least this many images, since the PvP methods index up to this count.
	/// </summary>
	private int totalNumberOfPVPBars = 10;

	void Start() {

	}

	public void SpinCandyIcon(int _coinsToAdd, float _coinAnimationSpeed) {
		// Spin time grows with the coin count: 100 coins at speed 50 give 100 / 50 + 0.2 = 2.2
		// seconds.
		float totalSpinTime = ((float)_coinsToAdd / _coinAnimationSpeed) + extraSpinTime;
		// iTween's RotateBy counts its amount in full turns, so degrees are divided by 360: 2.2 s
		// at 600 degrees per second is 1320 degrees, about -3.67 turns, with the sign setting the
		// direction.
		float totalSpinDegrees = (totalSpinTime * -baseSpinDegrees) / 360f;

		iTween.RotateBy( coinsImageToSpin, iTween.Hash("z", totalSpinDegrees, "time", (totalSpinTime), "easetype", iTween.EaseType.easeOutSine ));
	}

	public void RefreshHUD(bool updateCircularBars = false) {
		gemText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentGems.ToString();
		coinsText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentCoins.ToString();
		// Negative quest energy is displayed as 0; whole values such as 5 still print as "5".
		questEnergyText.text = Mathf.Max(0f, (float)SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy).ToString();
		playerLevelText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentLevel.ToString();

		// Animating the fills is optional, while the texts and PvP bars are rewritten on every
		// call.
		if(updateCircularBars) {
			SetCircularBarsToPlayerStats();
		}		

		RefreshPVPEnergy();
		UpdateBattleDots();
	}

	public void TimedEnergyRefill() {
		SetCircularBarsToPlayerStats();
		UpdateBattleDots();
	}

	public void SetPlayerAvatar(Sprite sprite)
	{
		playerAvatarImage.sprite = sprite;
	}

	public void QQQQTestSpendEnergy(int n) {
		// Caps quest energy at 15 before spending, then moves the same n from energy into
		// experience and shows the change through the bars and bubbles.
		SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy = 15;
		if(SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy > SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy) {
			SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy = SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy;
		}
		SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy-=n;		
		SingletonPersistent<GameManager>.Instance.playerStats.currentExperience+=n;
		SetCircularBarsToPlayerStats ();
		DisplayFeedbackBubbles(n, n);
	}

	public void UpdateBattleDots() {
	}

	public void SetEnergyAndXPValues (int _currentEnergy, int _maxEnergy, int _currentXP, int _maxXP)
	{
		this.currentEnergy = _currentEnergy;
		this.maxEnergy = _maxEnergy;
		this.currentXP = _currentXP;
		this.maxXP = _maxXP;
	}

	/// <summary>
	/// A null onComplete keeps any callback already waiting; the bubbles show signed text such as
	/// "+5" and "-3".
	/// </summary>
	public void DisplayFeedbackBubbles(int xpGained, int energySpent, System.Action onComplete = null) {
		if(onComplete != null) {
			this.onCircularBarsAnimationComplete = onComplete;
		}
		
		expFeedbackBubble.StartAnimation("+" + xpGained);
		energyFeedbackBubble.StartAnimation("-" + energySpent);
	}

	/// <summary>
	/// The counters are shifted by the arguments and divided by their maxima, so energy 10 of 15
	/// with 3 spent gives 7 / 15, about 0.47; with a max still 0 the float division gives Infinity
	/// or NaN rather than a fraction.
	/// </summary>
	public void UpdateCircularBars(int energySpent, int xpGained, bool showFeedbackBubbles = false, System.Action onComplete = null) {

		if(showFeedbackBubbles) {
			DisplayFeedbackBubbles(xpGained, energySpent, onComplete);
		}
		else if(onComplete != null) {
			this.onCircularBarsAnimationComplete = onComplete;
		}

		float prevEnergy = this.flatEnergyBar.fillAmount;
		float prevXp = this.circularXPFill.fillAmount;
		bool difference = false;

		float newEnergy = 0f;
		this.currentEnergy -= energySpent;
		this.currentXP += xpGained;
		newEnergy = (float)this.currentEnergy / (float)this.maxEnergy;
		if (newEnergy != prevEnergy) {
			difference = true;
		}

		float newXp = 0f;
		newXp = (float)this.currentXP / (float)this.maxXP;
		if (newXp != prevXp) {
			difference = true;
		}

		if (difference) {
			StartCoroutine(AnimateCircularBars(newEnergy, newXp, prevEnergy, prevXp));
		}
		else {
			// With no change the callback still runs at once, so a caller waiting on it continues.
			CircularBarsAnimationComplete();
		}
	}

	/// <summary>
	/// Animates energy back to full and XP to empty from the current fills, and redraws the PvP
	/// bars immediately without waiting for the animation.
	/// </summary>
	public void ResetCircularBars(System.Action onComplete = null) {
		if(onComplete != null) {
			this.onCircularBarsAnimationComplete = onComplete;
		}
		
		float prevEnergy = this.flatEnergyBar.fillAmount;
		float prevXp = this.circularXPFill.fillAmount;

		StartCoroutine(AnimateCircularBars(1f, 0f, prevEnergy, prevXp));			
		RefreshPVPEnergy();
	}

	public void SetPlayerLevelText () {
		playerLevelText.text = SingletonPersistent<GameManager>.Instance.playerStats.currentLevel.ToString();
	}

	public void SetCircularBarsToPlayerStats() {
		float prevEnergy = this.flatEnergyBar.fillAmount;
		float prevXp = this.circularXPFill.fillAmount;
		bool difference = false;

		float newEnergy = 0f;			
		// Energy fill is current over max quest energy, e.g. 9 of 15 gives 0.6.
		newEnergy = (float)SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy / (float)SingletonPersistent<GameManager>.Instance.playerStats.maxQuestEnergy;
		if (newEnergy != prevEnergy) {
			difference = true;
		}


		float newXp = 0f;			
		// XP fill divides experience by xpToNextLevel of the playerLevels entry at index
		// currentLevel, so that collection needs an entry for the current level.
		newXp = (float)SingletonPersistent<GameManager>.Instance.playerStats.currentExperience / (float)SingletonPersistent<GameManager>.Instance.playerLevels[SingletonPersistent<GameManager>.Instance.playerStats.currentLevel].xpToNextLevel;
		if (newXp != prevXp) {
			difference = true;
		}			

		// Unlike UpdateCircularBars, no change here starts nothing, so a stored callback keeps
		// waiting for a later animation.
		if (difference) {
			StartCoroutine(AnimateCircularBars(newEnergy, newXp, prevEnergy, prevXp));
		}
	}

	private IEnumerator AnimateCircularBars(float newEnergy, float newXp, float prevEnergy, float prevXp) {
		float t = 0f;
		// Fill is prev minus curve(t) times (prev - new): with prev 0.8, new 0.5 and a curve value
		// of 0.5 the bar shows 0.65, and it reaches the new value where the curve reaches 1.
		float differenceEnergy = prevEnergy - newEnergy;
		float differenceXp = prevXp - newXp;

		bool animationComplete = false;
		while(!animationComplete) {
			// Once t passes the last key it is clamped to that key's time, and one last frame is
			// drawn there before the loop ends.
			if(t > barSpeedCurve.keys[barSpeedCurve.keys.Length - 1].time) {
				t = barSpeedCurve.keys[barSpeedCurve.keys.Length - 1].time;
				animationComplete = true;
			}

			float energyReduction = barSpeedCurve.Evaluate(t) * differenceEnergy;
			float xpReduction = barSpeedCurve.Evaluate(t) * differenceXp;
			flatEnergyBar.fillAmount = Mathf.Min(1, prevEnergy - energyReduction);
			circularXPFill.fillAmount = Mathf.Min(1, prevXp - xpReduction);									
			t += Time.deltaTime;

			yield return null;
		}

		// Runs only after that last frame has been drawn, so the callback sees the bars at their
		// end values.
		CircularBarsAnimationComplete();

		yield return null;
	}

	private void CircularBarsAnimationComplete() {
		if(this.onCircularBarsAnimationComplete != null) {
			this.onCircularBarsAnimationComplete();
			// Clearing after the call makes each stored callback fire once.
			this.onCircularBarsAnimationComplete = null;
		}
	}

    public void ShowHUD(bool show) {
        hudPanel.SetActive (show);

        // Only showing refreshes; hiding leaves the texts as they were.
        if (show) {
            RefreshHUD ();
        }
    }

	public void ForceHideBubbles()
	{
		energyFeedbackBubble.ForceStopAnimation();
		expFeedbackBubble.ForceStopAnimation();
	}

	public void ShowPlayerAvatarHUD(bool show)
	{
		hudPlayerAvatarPanel.SetActive(show);
	}

	public void BuyGemsButtonTapped() {
		// Logs the shop entry to analytics before switching the UI to the matching store screen.
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_shop_screen", "From HUD Fishhead button");
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreFishheads, true, false, null);
	}

	public void BuyCoinsButtonTapped() {
		SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_shop_screen", "From HUD Candy button");
		Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreCandies, true, false, null);
	}


	public void PlayerProfilePressed()
	{
		// Opens the profile screen only while the home panel is active; on any other screen the
		// tap does nothing.
		if (Singleton<HomeScreenUIManager>.Instance.homePanel.activeSelf)
		{
			Singleton<CustomizeProfileScreenUIManager>.Instance.ShowCustomizeProfileScreenPanel(true);
			SingletonPersistent<AnalyticsManager>.Instance.SendEvent("enter_profile_screen");
		}
	}

	public void RefreshPVPEnergy()
	{
		// Partial energy is floored, so 3.7 shows 3 bars.
		int currentPvPBars = Mathf.FloorToInt(SingletonPersistent<GameManager>.Instance.playerStats.currentPvPEnergy);
		// A full or empty row takes a short path; a partial row first disables the bars from index
		// n up, then styles and enables bars 0 to n-1.
		if(currentPvPBars == totalNumberOfPVPBars)
		{
			PVPBarsSetSprites(totalNumberOfPVPBars);
			PVPBarsEnableAndSetToNativeSize(totalNumberOfPVPBars);
		}
		else if(currentPvPBars == 0)
		{
			PVPBarsAllDisabled();
		}
		else
		{
			PVPBarsDiabler(currentPvPBars);
			PVPBarsSetSprites(currentPvPBars);
			PVPBarsEnableAndSetToNativeSize(currentPvPBars);
		}
	}

	private void PVPBarsAllDisabled()
	{
		for(int i = 0; i < totalNumberOfPVPBars; i++)
		{
			pvpBars[i].enabled = false;
		}
	}

	private void PVPBarsDiabler(int _numOfBarsToDisable)
	{
		// Starts at the given count, so bars n through 9 are disabled and the lower ones are left
		// for the enable pass.
		for(int i = _numOfBarsToDisable; i < totalNumberOfPVPBars; i++)
		{
			pvpBars[i].enabled = false;
		}
	}

	///// BAR SPRITES /////
	private void PVPBarsSetSprites(int _barsToSetSpritesFor)
	{
		// one bar
		if(_barsToSetSpritesFor == 1)
			pvpBars[0].sprite = pvpRightSingleBarSprite;
		else // more than one bar
		{
			// right bar
			pvpBars[0].sprite = pvpRightBarSprite; 

			// 2 bar
			if(_barsToSetSpritesFor == 2)
				pvpBars[1].sprite = pvpLeftYellowBarSprite;
			
			// 3+ bar
			else 
			{
				// Index 0 is the right end and index n-1 the left end; bars 1 to n-2 alternate
				// yellow on odd and orange on even indices, and the left end takes the colour of
				// its own index. For 4 bars: right, yellow, orange, then left yellow.
				int _middleBars = _barsToSetSpritesFor - 1;
				// middle bars
				for(int i = 1; i < _middleBars; i++)
				{
					if(i % 2 != 0) // odd
						pvpBars[i].sprite = pvpMidYellowBarSprite;
					else // even
						pvpBars[i].sprite = pvpMidOrangeBarSprite;
				}

				// left bar
				if(_middleBars % 2 != 0)
					pvpBars[_middleBars].sprite = pvpLeftYellowBarSprite;
				else 
					pvpBars[_middleBars].sprite = pvpLeftOrangeBarSprite;
			}
		}
	}

	private void PVPBarsEnableAndSetToNativeSize(int _numOfBarsToEnableAndSet)
	{
		// SetNativeSize resizes each image to its sprite, which matters because the end and middle
		// sprites differ.
		for(int i = 0; i < _numOfBarsToEnableAndSet; i++)
		{
			pvpBars[i].enabled = true;
			pvpBars[i].SetNativeSize();
		}
	}

}
