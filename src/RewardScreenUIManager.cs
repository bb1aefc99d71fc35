/*
 * Shows one battle or quest reward at a time and reports when it is done. ShowRewards picks a
 * single branch in fixed priority: a coin shop item in the main scene, then a gem shop item, a
 * ticket, a creature key, a stack card, and otherwise nothing. It fills the shared images and
 * starts one animation coroutine; each coroutine it starts ends in AnimationOver, which invokes
 * the stored callback once and clears it. Coin gains also tick the HUD counter up in a separate
 * coroutine. A queued path runs through RewardConfirmButtonPressed and ProcessNextReward, which
 * handle the front entry of currentRewardsList and fire the callback when the list is empty.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Every reward branch shares rewardWonImage, creatureKeyImage and newCardImage and turns on only
/// its own, so the previous reward's image does not stay visible.
/// </summary>
public class RewardScreenUIManager : Singleton<RewardScreenUIManager> {

	[Header("New Character/Stack Card")]
	public GameObject newCardPanel;
	public GameObject newCardTopPanel;
	public Image newCardImage;
	public Text newCardName;
	public Text newCardQuantity;

	[Header("New Creature Key")]
	public GameObject creatureKeyPanel;
	public GameObject creatureKeyTopPanel;
	public Text creatureKeyName;
	/// <summary>
	/// Indexed by an entry's position within a creature's creaturePieces array in
	/// ShowCreaturePieceReward, so it needs at least as many images as the longest such array.
	/// </summary>
	public Image[] creatureKeyImages;
	public Image creatureKeyImage;
	public Text creatureKeyRomanNumeralText;

	/// <summary>
	/// Cleared at the start of every ShowRewards call and filled only by the ticket branch, because
	/// ProcessSpecialRewardAnimation fades this label in for coin and gem rewards too.
	/// </summary>
	public Text ticketWonText;

	/// <summary>
	/// Kept so ProcessNextReward can read the card and piece IDs of the reward shown last.
	/// </summary>
	private BattleRewards currentRewards;
	/// <summary>
	/// Read front-first by ProcessNextReward; ShowRewards empties it on each call.
	/// </summary>
	private List<RewardType> currentRewardsList;
	/// <summary>
	/// Set only by a non-null onComplete and nulled after it runs, so each assignment is invoked at
	/// most once.
	/// </summary>
	private Action onCompleteAllRewards;

	[Header("Smoke Puff Window")]
	public GameObject rewardsPanel;
	public Image rewardWonImage;
	public SmokeManager bgSmokeManager;

	[Header("Animation Controls")]
	[SerializeField]
	private AnimationCurve creatureKeyFadeCurve;
	[SerializeField]
	private AnimationCurve creatureKeyTopCurve;
	[SerializeField]
	private float creatureKeyTopDelayHide;
	[SerializeField]
	private AnimationCurve stackCardTopCurve;
	[SerializeField]
	private AnimationCurve stackCardTopShowCurve;	
	[SerializeField]
	private float stackCardTopDelayHide;
	private float creatureKeyTopMoveDistance;
	private float stackCardTopMoveDistance;
	private Vector3 stackCardStartPosition;

	/// <summary>
	/// Base count-up rate in coins per second for ProcessCoinsGainAnimation, raised for gains of
	/// 1000 or more.
	/// </summary>
	public float coinAnimationSpeed = 20f;

	private void Awake() {
		// Created in Awake so it exists before any ShowRewards call clears it.
		currentRewardsList = new List<RewardType>();
	}

	private void Start() {
	}

	public void GetRewards() {

	}

	/// <summary>
	/// Shows exactly one reward: the first matching branch wins, so a reward carrying coins, a shop
	/// item and a creature piece in the main scene shows only the coin item. A null onComplete
	/// keeps any callback already stored, so the earlier caller is still notified.
	/// </summary>
	public void ShowRewards(BattleRewards rewards, Action onComplete = null) {
		if (onComplete != null) {
			onCompleteAllRewards = onComplete;
		}
		currentRewards = rewards;
		currentRewardsList.Clear();

		ticketWonText.text = string.Empty;

		// Coins alone are not enough; the reward also needs a shop item and the main gameplay
		// scene. A coin reward with shopItemID -1 and no other reward falls through to the final
		// else.
		if (rewards.coins != 0 && rewards.shopItemID != -1 && SingletonPersistent<GameManager>.Instance.IsMainGameplayScene) {
			rewardsPanel.SetActive (true);

			// Scans every store product; the one with the matching id picks the smoke color by
			// image name and supplies the sprite from Resources under Store/. If none matches, the
			// panel still opens and animates without rewardWonImage being updated.
			for (int i = 0; i < SingletonPersistent<IAPManager>.Instance.storeProducts.Length; i++) {
				if (rewards.shopItemID == SingletonPersistent<IAPManager>.Instance.storeProducts [i].id) {
					// Image names other than the three listed leave the smoke color as the
					// previous reward set it.
					if (SingletonPersistent<IAPManager>.Instance.storeProducts [i].imageName == "Candy1") {
						bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors [0]);
					} else if (SingletonPersistent<IAPManager>.Instance.storeProducts [i].imageName == "Candy2") {
						bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors [1]);
					} else if (SingletonPersistent<IAPManager>.Instance.storeProducts [i].imageName == "Candy3") {
						bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors [2]);
					}
					bgSmokeManager.StartSmokeRotate ();
					rewardWonImage.gameObject.SetActive (true);
					creatureKeyImage.gameObject.SetActive (false);
					newCardImage.gameObject.SetActive (false);
					rewardWonImage.sprite = Resources.Load<Sprite> ("Store/" + SingletonPersistent<IAPManager>.Instance.storeProducts [i].imageName);
					rewardWonImage.color = Color.white;
					rewardWonImage.SetNativeSize ();
					// Starts the HUD counter ticking at once, alongside the smoke animation rather
					// than after it.
					IncrementCoinDisplay (rewards.coins);
				}
			}

			StartCoroutine (ProcessSpecialRewardAnimation ());
		}
		else if (rewards.gems != 0 && rewards.shopItemID != -1) 
		{
			rewardsPanel.SetActive (true);

			// Same product lookup as the coin branch, but with gem image names, cloud colors 3 to
			// 5, and no HUD counter update.
			for (int i = 0; i < SingletonPersistent<IAPManager>.Instance.storeProducts.Length; i++) {
				if (rewards.shopItemID == SingletonPersistent<IAPManager>.Instance.storeProducts [i].id) {
					if (SingletonPersistent<IAPManager>.Instance.storeProducts [i].imageName == "FH_Trout") {
						bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors [3]);
					} else if (SingletonPersistent<IAPManager>.Instance.storeProducts [i].imageName == "FH_Cat") {
						bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors [4]);
					} else if (SingletonPersistent<IAPManager>.Instance.storeProducts [i].imageName == "FH_Pike") {
						bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors [5]);
					}
					bgSmokeManager.StartSmokeRotate ();
					rewardWonImage.gameObject.SetActive (true);
					creatureKeyImage.gameObject.SetActive (false);
					newCardImage.gameObject.SetActive (false);
					rewardWonImage.sprite = Resources.Load<Sprite> ("Store/" + SingletonPersistent<IAPManager>.Instance.storeProducts [i].imageName);
					rewardWonImage.color = Color.white;
					rewardWonImage.SetNativeSize ();
				}
			}

			StartCoroutine (ProcessSpecialRewardAnimation ());
		}
		else if (rewards.ticketID != -1) 
		{
			rewardsPanel.SetActive (true);
			// ticketID is compared with TicketColorType and also used directly as an index into
			// ticketColors below, so it must be a valid index there. An ID matching none of the
			// three types keeps the previous sprite and smoke color and shows an empty label.
			if (rewards.ticketID == (int)TicketColorType.Brass) {
				bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors [6]);
				ticketWonText.text = "Brass";
				rewardWonImage.sprite = Resources.Load<Sprite> ("Store/TicketBlank");
			} else if (rewards.ticketID == (int)TicketColorType.Silver) {
				bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors [7]);
				ticketWonText.text = "Silver";
				rewardWonImage.sprite = Resources.Load<Sprite> ("Store/TicketBlank");
			} else if (rewards.ticketID == (int)TicketColorType.Gold) {
				bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors [8]);
				ticketWonText.text = "Gold";
				rewardWonImage.sprite = Resources.Load<Sprite> ("Store/TicketBlank");
			}
			bgSmokeManager.StartSmokeRotate ();
			rewardWonImage.gameObject.SetActive (true);
			creatureKeyImage.gameObject.SetActive (false);
			newCardImage.gameObject.SetActive (false);
			rewardWonImage.color = UIManager.Instance.ticketColors[rewards.ticketID];
			rewardWonImage.SetNativeSize ();

			StartCoroutine (ProcessSpecialRewardAnimation ());
		}
		// In the tutorial scene neither piece 0, which coin and gem entries carry, nor -1 is a key.
		else if ((rewards.creaturePieceID != -1 && SingletonPersistent<GameManager>.Instance.IsMainGameplayScene) || 
			(rewards.creaturePieceID > 0 && SingletonPersistent<GameManager>.Instance.IsTutorialScene)) {
            bgSmokeManager.StartSmokeRotate();
			rewardWonImage.gameObject.SetActive (false);
			creatureKeyImage.gameObject.SetActive (true);
			newCardImage.gameObject.SetActive (false);
			// Must run before the coroutine, which copies creatureKeyImage.color into the smoke.
			UpdateKeyDisplay (rewards);
			StartCoroutine (ProcessCreatureKeyAnimation(rewards.creaturePieceID));
		}
		else if (rewards.stackCardID != -1 && SingletonPersistent<GameManager>.Instance.IsMainGameplayScene) 
		{
            bgSmokeManager.StartSmokeRotate ();
			rewardWonImage.gameObject.SetActive (false);
			creatureKeyImage.gameObject.SetActive (false);
			newCardImage.gameObject.SetActive (true);
			// stackCardID indexes stackCardSprites directly.
			newCardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[rewards.stackCardID];
			StartCoroutine (ProcessSoulCardAnimation());
		}
		else
		{
			// Nothing to show here: the reward still ends a frame later, after any other reward of
			// the same batch has taken the callback, so it fires once.
			StartCoroutine (ProcessCandyRewardAnimation (rewards.coins));
		}
	}

	/// <summary>
	/// Fills the new-card panel with the stack card's name and sprite, indexing both the master
	/// deck and the sprite list by stackCardID.
	/// </summary>
	private void UpdateSoulCardDisplay(BattleRewards reward) {
		newCardPanel.SetActive (true);
		newCardName.text = SingletonPersistent<GameManager>.Instance.masterStackCardDeck[reward.stackCardID].cardName;
		newCardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites [reward.stackCardID];
	}


	/// <summary>
	/// Sets the key sprite from the creature card's ID, labels it with the numeral for piece index
	/// + 1, and tints sprite and label by the level of the player's copy of that creature. Example:
	/// an index of 2 gives the numeral for 3; a card at level 6 gives color index Mathf.Min(4, 6) =
	/// 4; a creature the player lacks gives index 0.
	/// </summary>
	private void UpdateKeyDisplay(BattleRewards reward) {
		string creature = SingletonPersistent<GameManager>.Instance.GetCreatureNameFromPieceID(reward.creaturePieceID);
		string keyType = (SingletonPersistent<GameManager>.Instance.GetCreaturePieceIndexFromPieceID(reward.creaturePieceID) + 1).ToString ();
		creatureKeyImage.sprite = SingletonPersistent<GameManager>.Instance.creatureKeyImages[SingletonPersistent<GameManager>.Instance.GetCreatureCardFromPieceID(reward.creaturePieceID).cardID];
		int keyColorIndex = SingletonPersistent<GameManager>.Instance.GetCreaturePieceIndexFromPieceID(reward.creaturePieceID) + 1;
		int keyColorIndexForPanel = 0;
		// The player's deck is looked up by piece ID / 5 with integer division, so pieces 10 to 14
		// all look up entry 2.
		Card currentCreatureCard = SingletonPersistent<GameManager>.Instance.GetCreatureCardFromPlayerDeck (reward.creaturePieceID / 5);
		if (currentCreatureCard != null) {
			keyColorIndexForPanel = Mathf.Min (4, currentCreatureCard.level);
		}
		string romanNumeralForKeyType = SingletonPersistent<GameManager>.Instance.ConvertNumberToRomanNumeral (keyColorIndex);
		creatureKeyImage.color = SingletonPersistent<GameManager>.Instance.creatureKeyColors [keyColorIndexForPanel];
		creatureKeyRomanNumeralText.color = SingletonPersistent<GameManager>.Instance.creatureKeyColors [keyColorIndexForPanel];
		creatureKeyRomanNumeralText.text = romanNumeralForKeyType;
	}

	/// <summary>
	/// Runs the count-up as its own coroutine so the caller is not blocked; delayForStart only
	/// postpones the start.
	/// </summary>
	public void IncrementCoinDisplay(int coinsToAdd, float delayForStart = 0f) {
		StartCoroutine (ProcessCoinsGainAnimation (coinsToAdd, delayForStart));
	}

	/// <summary>
	/// Counts the HUD coin text up from the value it currently shows to that value plus coinsToAdd.
	/// </summary>
	private IEnumerator ProcessCoinsGainAnimation(int coinsToAdd, float delay) {
		yield return new WaitForSeconds (delay);
		float coinTickleSpeed = coinAnimationSpeed;
		// Large gains speed up in whole multiples of 200 coins: with the default rate of 20, a
		// gain of 1500 gives 20 * (1500 / 200) = 20 * 7 = 140 per second, while 999 stays at 20.
		if (coinsToAdd >= 1000) {
			coinTickleSpeed *= (coinsToAdd / 200);
		}
		int prevCoinCount = 0;
		// Starts from whatever the HUD text shows, not from a stored total; if that text is not a
		// plain integer, the animation stops and leaves it as is.
		if (!int.TryParse(Singleton<HUDUIManager>.Instance.coinsText.text, out prevCoinCount)) {
			yield break;
		}

		int currentCounter = prevCoinCount;
		int newCoinsCount = prevCoinCount + coinsToAdd;

		Singleton<HUDUIManager>.Instance.SpinCandyIcon(coinsToAdd, coinTickleSpeed);

		// Zero or negative gains skip the loop, so the text is not rewritten.
		while(currentCounter < newCoinsCount) {
			// At least one coin per frame: at 60 fps with rate 20, 0.0167 * 20 floors to 0 and
			// becomes 1, about 60 per second. The clamp below stops on the exact target.
			currentCounter += Mathf.Max(1, Mathf.FloorToInt(Time.deltaTime * coinTickleSpeed));
			if (currentCounter > newCoinsCount) {
				currentCounter = newCoinsCount;
			}
			Singleton<HUDUIManager>.Instance.coinsText.text = currentCounter.ToString();
			yield return null;
		}
	}

	/// <summary>
	/// Slides the creature key top panel down when show is true, waits creatureKeyTopDelayHide,
	/// then restarts itself with show false. That pass slides the panel up along
	/// creatureKeyTopCurve, closes the key and reward panels and hands over to GameManager.
	/// </summary>
	private IEnumerator ProcessKeyTopBar(bool show) {
		if (show) {
			// Offsets are taken from where the panel sits when this pass starts, so the hide pass
			// moves up from wherever the show pass left it.
			Vector3 panelOriginalPosition = creatureKeyTopPanel.transform.position;
			int barDirection = 1;

			if (show) {
				barDirection = -1;
			}
			float t = 0f;
			bool animationComplete = false;

			while (!animationComplete) {
				if (t > stackCardTopShowCurve.keys [creatureKeyTopCurve.keys.Length - 1].time) {
					t = stackCardTopShowCurve.keys [creatureKeyTopCurve.keys.Length - 1].time;
					animationComplete = true;
				}
				// Offset = curve value * direction * move distance * (Screen.height / reference
				// height), converting canvas reference units to screen pixels; a 1920-pixel screen
				// with reference height 960 doubles the distance.
				creatureKeyTopPanel.transform.position = panelOriginalPosition + stackCardTopShowCurve.Evaluate (t) * ((float)barDirection * Vector3.up) * creatureKeyTopMoveDistance * (Screen.height / SingletonPersistent<GameManager>.Instance.canvasScaler.referenceResolution.y);
				// Uses scaled frame time times a shared speed multiplier from GameManager.
				t += Time.deltaTime * SingletonPersistent<GameManager>.Instance.rewardTopCardMoveSpeedMultiplier;
				yield return null;
			}
			if (show) {
				yield return new WaitForSeconds (creatureKeyTopDelayHide);
				StartCoroutine (ProcessKeyTopBar (false));
			} else {
				Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl (false);
				creatureKeyPanel.SetActive (false);
				yield return new WaitForSeconds (0.5f);
				rewardsPanel.SetActive (false);
				yield return null;
			}
		}
		else {
			Vector3 panelOriginalPosition = creatureKeyTopPanel.transform.position;
			int barDirection = 1;

			if (show) {
				barDirection = -1;
			}
			float t = 0f;
			bool animationComplete = false;

			while (!animationComplete) {
				// t is clamped to the last key's time for one final frame, so the panel lands
				// exactly on the curve's end value before the loop exits.
				if (t > creatureKeyTopCurve.keys [creatureKeyTopCurve.keys.Length - 1].time) {
					t = creatureKeyTopCurve.keys [creatureKeyTopCurve.keys.Length - 1].time;
					animationComplete = true;
				}
				creatureKeyTopPanel.transform.position = panelOriginalPosition + creatureKeyTopCurve.Evaluate (t) * ((float)barDirection * Vector3.up) * creatureKeyTopMoveDistance * (Screen.height / SingletonPersistent<GameManager>.Instance.canvasScaler.referenceResolution.y);
				t += Time.deltaTime * SingletonPersistent<GameManager>.Instance.rewardTopCardMoveSpeedMultiplier;
				yield return null;
			}

			if (show) {
				yield return new WaitForSeconds (creatureKeyTopDelayHide);
				StartCoroutine (ProcessKeyTopBar (false));
			} else {
				Singleton<RewardTwirlManager>.Instance.ShowRewardTwirl (false);
				creatureKeyPanel.SetActive (false);
				rewardsPanel.SetActive (false);

				// Called only after both panels are hidden.
				SingletonPersistent<GameManager>.Instance.ShowCreatureUnlocked (null);

				yield return null;
			}
		}
	}

	/// <summary>
	/// Slides the new-card top panel down along stackCardTopShowCurve, holds for
	/// stackCardTopDelayHide, then chains to HideStackCardTopBar.
	/// </summary>
	private IEnumerator ShowStackCardTopBar() {
		Vector3 panelOriginalPosition = newCardTopPanel.transform.position;
		int barDirection = -1;

		float t = 0f;
		bool animationComplete = false;

		while (!animationComplete) {
			if (t > stackCardTopShowCurve.keys [stackCardTopShowCurve.keys.Length - 1].time) {
				t = stackCardTopShowCurve.keys [stackCardTopShowCurve.keys.Length - 1].time;
				animationComplete = true;
			}
			newCardTopPanel.transform.position = panelOriginalPosition + stackCardTopShowCurve.Evaluate (t) * ((float)barDirection * Vector3.up) * stackCardTopMoveDistance * (Screen.height / SingletonPersistent<GameManager>.Instance.canvasScaler.referenceResolution.y);
			t += Time.deltaTime * SingletonPersistent<GameManager>.Instance.rewardTopCardMoveSpeedMultiplier;
			yield return null;
		}

			yield return new WaitForSeconds (stackCardTopDelayHide);
			StartCoroutine (HideStackCardTopBar ());
	}

	/// <summary>
	/// Slides the panel back up from its current spot, waits one more frame and snaps it to
	/// stackCardStartPosition so the next show starts from the same place, then reports completion.
	/// </summary>
	private IEnumerator HideStackCardTopBar() {
		Vector3 panelOriginalPosition = newCardTopPanel.transform.position;
		int barDirection = 1;

		float t = 0f;
		bool animationComplete = false;

		while (!animationComplete) {
			if (t > stackCardTopCurve.keys[stackCardTopCurve.keys.Length-1].time) {
				t = stackCardTopCurve.keys[stackCardTopCurve.keys.Length-1].time;
				animationComplete = true;
			}
			newCardTopPanel.transform.position = panelOriginalPosition + stackCardTopCurve.Evaluate (t) * ((float)barDirection * Vector3.up)  * stackCardTopMoveDistance * (Screen.height / SingletonPersistent<GameManager>.Instance.canvasScaler.referenceResolution.y);
			t += Time.deltaTime * SingletonPersistent<GameManager>.Instance.rewardTopCardMoveSpeedMultiplier;
			yield return null;
		}
		yield return null;
		newCardTopPanel.transform.position = stackCardStartPosition;
		AnimationOver ();
	}

	private IEnumerator ProcessCandyRewardAnimation(int coinsWon) {
		yield return null;
		AnimationOver ();
	}

	/// <summary>
	/// Fades smoke and card in over 0.2 s, holds until 1 s, fades out over 1 s, and completes about
	/// 2 s after starting. The CrossFadeAlpha calls ignore time scale while WaitForSeconds does
	/// not, so a changed Time.timeScale makes fades and waits drift apart.
	/// </summary>
	private IEnumerator ProcessSoulCardAnimation() {
		rewardsPanel.SetActive (true);
		bgSmokeManager.ChangeSmokePuffsColor (UIManager.Instance.questRewardDropCloudColors[9]);
		bgSmokeManager.FadeInSmokePuffs (0.2f);
		newCardImage.CrossFadeAlpha (1f, 0.2f, true);
		yield return new WaitForSeconds (1f);
		bgSmokeManager.FadeOutSmokePuffs (1f);
		newCardImage.CrossFadeAlpha (0f, 1f, true);
		yield return new WaitForSeconds (1f);
		bgSmokeManager.StopSmokeRotate ();
		rewardsPanel.SetActive (false);
		AnimationOver ();
	}

	/// <summary>
	/// Same fade pattern with a 2 s hold, about 3 s in total, also fading the numeral label.
	/// </summary>
	private IEnumerator ProcessCreatureKeyAnimation(int keyID) {
		rewardsPanel.SetActive (true);
		bgSmokeManager.ChangeSmokePuffsColor(creatureKeyImage.color);
		bgSmokeManager.FadeInSmokePuffs (0.2f);
		creatureKeyImage.CrossFadeAlpha (1f, 0.2f, true);
		creatureKeyRomanNumeralText.CrossFadeAlpha (1f, 0.2f, true);
		yield return new WaitForSeconds (2f);
		bgSmokeManager.FadeOutSmokePuffs (1f);
		creatureKeyImage.CrossFadeAlpha (0f, 1f, true);
		creatureKeyRomanNumeralText.CrossFadeAlpha (0f, 1f, true);
		yield return new WaitForSeconds (1f);
		bgSmokeManager.StopSmokeRotate ();
		rewardsPanel.SetActive (false);
		AnimationOver ();
	}

	/// <summary>
	/// Shared by coin, gem and ticket rewards, with the same 0.2 s in, 2 s hold and 1 s out timing
	/// as the key animation.
	/// </summary>
	private IEnumerator ProcessSpecialRewardAnimation() {
		rewardsPanel.SetActive (true);
		bgSmokeManager.FadeInSmokePuffs (0.2f);
		rewardWonImage.CrossFadeAlpha (1f, 0.2f, true);
		ticketWonText.CrossFadeAlpha (1f, 0.2f, true);
		yield return new WaitForSeconds (2f);
		bgSmokeManager.FadeOutSmokePuffs (1f);
		rewardWonImage.CrossFadeAlpha (0f, 1f, true);
		ticketWonText.CrossFadeAlpha (0f, 1f, true);
		yield return new WaitForSeconds (1f);
		bgSmokeManager.StopSmokeRotate ();
		rewardsPanel.SetActive (false);

		AnimationOver ();
	}

	/// <summary>
	/// Handles only the front entry per call and removes it, so each confirm press advances one
	/// reward. The callback fires on the press that finds the queue empty, not on the one that
	/// removes the last entry; unknown entry types are removed without showing anything.
	/// </summary>
	private void ProcessNextReward() {
		if (currentRewardsList.Count > 0) {
			if (currentRewardsList [0] == RewardType.NewStackCard) {
				// Looks up by the IDs in currentRewards, so every queued entry of one type refers
				// to the same card.
				ShowNewCardReward(SingletonPersistent<GameManager>.Instance.masterStackCardDeckByCardID[currentRewards.stackCardID]);
			} else if (currentRewardsList [0] == RewardType.NewCharacterCard) {
				ShowNewCardReward(SingletonPersistent<GameManager>.Instance.masterCharacterDeckByCardID[currentRewards.characterCardID]);
			} else if (currentRewardsList [0] == RewardType.NewCreaturePiece) {
				ShowCreaturePieceReward (currentRewards.creaturePieceID);
			}
			currentRewardsList.RemoveAt (0);
		} else {
			if (onCompleteAllRewards != null) {
				onCompleteAllRewards ();
				onCompleteAllRewards = null;
			}
		}
	}

	/// <summary>
	/// Stack cards get their sprite and owned quantity from currentStackCardDeck by cardID;
	/// character cards get only their name.
	/// </summary>
	private void ShowNewCardReward(Card newCard) {
			newCardPanel.SetActive (true);
		if (newCard.cardType == CardType.StackCard) {
			newCardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites [newCard.cardID];
			newCardQuantity.text = SingletonPersistent<GameManager>.Instance.currentStackCardDeck [newCard.cardID].stackCardQuantity.ToString ();
		} else if (newCard.cardType == CardType.Character) {
			newCardName.text = newCard.cardName;
		}
	}

	/// <summary>
	/// Finds the first creature whose creaturePieces contains the ID and colors key images only for
	/// entries after that first match. A later entry equal to the ID is colored and enlarged to
	/// 1.5, a positive entry is colored, and any other turns gray. It returns after that creature;
	/// with no match nothing is recolored but the panel stays open.
	/// </summary>
	private void ShowCreaturePieceReward(int creaturePieceID) {
		creatureKeyPanel.SetActive (true);
	
		bool foundFirstPiece = false;
		for (int i = 0; i < SingletonPersistent<GameManager>.Instance.masterCreatureDeck.Length; i++) {
			for (int p = 0; p < SingletonPersistent<GameManager>.Instance.masterCreatureDeck[i].creaturePieces.Length; p++) {
				if ((creaturePieceID == SingletonPersistent<GameManager>.Instance.masterCreatureDeck [i].creaturePieces [p]) && 
					foundFirstPiece == false) {
					foundFirstPiece = true;
				} else if (foundFirstPiece == true) {
					if (creaturePieceID == SingletonPersistent<GameManager>.Instance.masterCreatureDeck [i].creaturePieces [p]) {
						creatureKeyImages [p].color = SingletonPersistent<GameManager>.Instance.creatureKeyColors [p];
						creatureKeyImages [p].rectTransform.localScale = new Vector3 (1.5f, 1.5f, 1f);
					} else if (SingletonPersistent<GameManager>.Instance.masterCreatureDeck [i].creaturePieces [p] > 0) {
						Debug.Log("I have " + SingletonPersistent<GameManager>.Instance.masterCreatureDeck [i].creaturePieces [p] + " of keycolor " + p);
						creatureKeyImages [p].color = SingletonPersistent<GameManager>.Instance.creatureKeyColors [p];
					} else {
						creatureKeyImages [p].color = Color.gray;
					}
				}
			}
			if (foundFirstPiece) {
				return;
			}
		}
	}

	/// <summary>
	/// Clearing after the call means a second completion from another coroutine finds null and does
	/// nothing.
	/// </summary>
	private void AnimationOver() {
		if (onCompleteAllRewards != null) {
			onCompleteAllRewards ();
			onCompleteAllRewards = null;
		}
	}

	// BUTTONS

	public void RewardConfirmButtonPressed() {
		// The card sprite asset is released through Resources.UnloadAsset once its panel closes.
		if (newCardPanel.activeInHierarchy) {
			newCardPanel.SetActive (false);
			Resources.UnloadAsset (newCardImage.sprite);
		}
		if (creatureKeyPanel.activeInHierarchy) {
			creatureKeyPanel.SetActive (false);
		}
		// Runs after both panels are hidden, so the next queued reward opens on a cleared screen.
		ProcessNextReward ();
	}

}
