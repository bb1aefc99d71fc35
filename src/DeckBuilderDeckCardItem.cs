/*
 * Renders one card entry in the deck builder and passes its clicks on to the deck builder UI
 * managers or PlayMaker. ChangeCard fills the view from a Card, picking either a creature layout
 * (shape, hearts, sleeping timer, wake cost) or a regular layout (sprite, range icon, faction or
 * stack colours). ChangeCard has to run before the placeable or stack quantity setters,
 * SetUsedSprite or Update, because they all read myCard. Each frame, Update hides every child
 * graphic and the button while the item is off screen, restores them when it comes back, and
 * advances the rest countdown of a sleeping creature. The tutorial methods save the current
 * colours before dimming and put them back afterwards, and a flag makes repeated calls do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DeckBuilderDeckCardItem : MonoBehaviour
{
	[HideInInspector]
	public Card myCard;

	//Card Info

	public Image myCardImage;
	public GameObject myCreatureCardImageMask;
	public GameObject alignCreatureCardPanel;
	public Image myCreatureCardImage;
	public Image myCreatureEyesImage;
	public Image myBorder;
	public Image myRangeBox;
	public Image myRangeIcon;
	public Text myRangeLevelText;
	public Button myButton;
	public RarityStarsManager myRarityStars;
	public RectTransform myRectTransform;

	public CreatureHeartsManager myCreatureHearts;

	public Text myStackCardQuantityText;
	public GameObject myStackCardFillImage;

	public Image myUsedImage;
	public GameObject myCreatureInfoBox;
	public Image myCreatureShapeImage;
	public Text myCreatureLevelText;
	public GameObject myWakeningBar;
	public Transform notEnoughCurrencyAnchor;
	public Text myWakeningTimeText;
	public Text myCreatureDurabilityText;
	public Text myCreatureWakeCostText;
	public GameObject myDurabilityObject;

	/// <summary>
	/// Multiplying a Color by a float scales all four channels, so this is (0.5, 0.5, 0.5, 0.5):
	/// half brightness and half opacity.
	/// </summary>
	private Color unplaceableColor = Color.white*0.5f;

	private int currentStackCardQuantity;
	private Color tutorialInactiveColor = new Color(1.0f,1.0f,1.0f,0.2f);
	private Color tutorialInactiveBorderColor = new Color(0f,0f,0f,0.5f);
	/// <summary>
	/// Saved by TutorialSetAsInactiveCard and written back by TutorialSetAsActiveCard.
	/// </summary>
	private Color tutorialBufferedCardColor;
	private Color tutorialBufferedBorderColor;
	private Color tutorialBufferedUsedImageColor;
	/// <summary>
	/// The two tutorial methods check this flag, so saved colours are never overwritten with
	/// already dimmed ones.
	/// </summary>
	private bool tutorialIsActive = true;
	private bool isPlaceable;
	private bool isCreatureWakening;

	/// <summary>
	/// Filled in Awake and again at the end of ChangeCard; CheckOutOfBounds switches these on and
	/// off.
	/// </summary>
	public MaskableGraphic[] uiGraphics;

	public bool isHidden;

	private Vector2 rangeBoxOrigSize = new Vector2(40f,40f);
	/// <summary>
	/// The wider box leaves room for the level text next to the range icon on non-stack,
	/// non-creature cards.
	/// </summary>
	private Vector2 rangeBoxStretchedSize = new Vector2(80f,40f);

	/// <summary>
	/// Translucent tints for the used overlay, picked by SetUsedSprite.
	/// </summary>
	public static Color usedMischiefColor = new Color(0.337f,0.431f,0.278f,0.5f);
	public static Color usedMiseryColor = new Color(0.259f,0.349f,0.557f,0.5f);
	public static Color usedMayhemColor = new Color(0.569f,0.231f,0.22f,0.5f);
	public static Color usedStackCardColor = new Color(0.1f,0.1f,0.1f,0.25f);

	public EvolutionDotManager evolutionDotManager;

	void Update () 
	{
		CheckOutOfBounds();

		if(isCreatureWakening)
		{
			TickAwakeningTimer();
		}
	}

	public int CurrentStackCardQuantity
	{
		get
		{
			return currentStackCardQuantity;
		}
		set
		{
			// Other card types only store the number; stack cards also show the count and set the
			// image alpha from GameManager while keeping its RGB.
			currentStackCardQuantity = value;

			if(myCard.cardType == CardType.StackCard)
			{
				myStackCardQuantityText.gameObject.SetActive(true);
				myStackCardFillImage.SetActive(true);

				myStackCardQuantityText.text = currentStackCardQuantity.ToString();
				myCardImage.color = new Color(myCardImage.color.r,myCardImage.color.g,myCardImage.color.b,SingletonPersistent<GameManager>.Instance.GetStackCardVisibility(currentStackCardQuantity));
			}
		}
	}

	public bool IsPlaceable
	{
		get
		{
			return isPlaceable;
		}
		set
		{
			isPlaceable = value;

			// Creature cards keep myCardImage disabled, so only the overlay changes for them.
			if(isPlaceable)
			{
				myUsedImage.gameObject.SetActive(false);
				
				if(myCard.cardType != CardType.Creature)
				{
					myCardImage.color = Color.white;
				}
			}
			else
			{
				myUsedImage.gameObject.SetActive(true);
				SetUsedSprite();
				
				if(myCard.cardType != CardType.Creature)
				{
					myCardImage.color = unplaceableColor;
				}
			}
		}
	}
	

	void Awake()
	{
		uiGraphics = GetComponentsInChildren<MaskableGraphic>();
		isHidden = false;
		myButton = GetComponent<Button>();
	}

	public void SetUsedSprite()
	{
		// Stack cards are tested first, so they get the grey tint whatever their faction; a
		// faction outside these three leaves the previous colour.
		if(myCard.cardType == CardType.StackCard)
		{
			myUsedImage.color = usedStackCardColor;
		}
		else
			if(myCard.faction == FactionType.Misery)
		{
			myUsedImage.color = usedMiseryColor;
		}
		else
			if(myCard.faction == FactionType.Mayhem)
		{
			myUsedImage.color = usedMayhemColor;
		}
		else 
			if(myCard.faction == FactionType.Mischief)
		{
			myUsedImage.color = usedMischiefColor;
		}
	}

	public void ChangeCard(Card newCard)
	{
		// Range box size and level text are reset first so a reused item does not keep the layout
		// of its previous card.
		myCard = newCard;

		myRangeBox.rectTransform.sizeDelta = rangeBoxOrigSize;
		myRangeLevelText.gameObject.SetActive(false);

		myRarityStars.ClearRarityStars();

		if(myCreatureHearts != null)
		{
			myCreatureHearts.ClearCreatureHearts();
		}

		if(myCard.cardType == CardType.Creature)
		{
			myCreatureCardImage.sprite = Resources.Load<Sprite>("CardImages/PVP_"+newCard.fileName+"_1");
			
			myBorder.enabled = true;
			myBorder.color = GameManager.creatureCardColor;
			
			myRangeBox.enabled = false;
			myRangeIcon.enabled = false;
			myCardImage.enabled = false;
			myCreatureInfoBox.SetActive(true);
			myCreatureCardImageMask.SetActive(true);

			myCreatureInfoBox.GetComponent<Image>().color = GameManager.creatureCardColor;

			myCreatureDurabilityText.text = myCard.level.ToString();	

			TimeSpan restTime = DateTime.UtcNow - myCard.sleep;
			// Total rest is deckCost × minutes-to-refill in seconds; e.g. deckCost 3 and 10
			// minutes give 1800 s, and 600 s since sleep leaves 1200, which shows as "0:20:00".
			int restTimeRemaining = myCard.deckCost*SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill*60 - (int)restTime.TotalSeconds;
			myWakeningTimeText.text = (restTimeRemaining/3600).ToString("D1")+":"+((restTimeRemaining/60)%60).ToString("D2")+":"+(restTimeRemaining%60).ToString("D2");	

			int creatureWakeCost;

			// A creature counts as asleep only when its durability is zero and rest time is left.
			if(restTimeRemaining > 0 && myCard.creatureDurability == 0)
			{
				myDurabilityObject.SetActive(false);
				ShowCreatureRestTime(true);
				isCreatureWakening = true;

				// Whole minutes still to rest, times the per-minute price; e.g. 30 − 10 = 20
				// minutes at 5 each costs 100. The int cast truncates elapsed minutes.
				creatureWakeCost = SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill*myCard.deckCost - (int)restTime.TotalMinutes;
				creatureWakeCost *= SingletonPersistent<GameManager>.Instance.creatureWakeCostPerMinute;
				myCreatureWakeCostText.text = creatureWakeCost.ToString();

				myCreatureEyesImage.gameObject.SetActive(true);
				myCreatureEyesImage.sprite = Resources.Load<Sprite>("CardImages/PVP_Sleeping_Eyes_"+newCard.fileName);
			}
			else
			{
				myCreatureEyesImage.gameObject.SetActive(false);
			}



			// Index 0 is 2×2, 1 is two wide by one high, 2 is one wide by two high; any other size
			// keeps the previous sprite.
			if(myCard.creatureWidth == 2 && myCard.creatureHeight == 2)
			{
				myCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[0];
			}
			else
				if(myCard.creatureWidth == 2 && myCard.creatureHeight == 1)
			{
				myCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[1];
			}
			else
				if(myCard.creatureWidth == 1 && myCard.creatureHeight == 2)
			{
				myCreatureShapeImage.sprite = SingletonPersistent<GameManager>.Instance.creatureShapeSprites[2];
			}

			myCreatureLevelText.text = myCard.level.ToString();

			myCreatureHearts.DisplayCreatureHearts(myCard.creatureDurability,myCard.level);

			// Horizontal offset comes from the UI manager's table, indexed by cardID.
			alignCreatureCardPanel.transform.localPosition = new Vector3(Singleton<DeckBuilderUIManager>.Instance.creatureCardFromCenterOffset[newCard.cardID],0f,0f);
		}
		else
		{
			// Only Character cards show rarity stars and evolution dots; for other types the stars
			// stay cleared from earlier.
			if(myCard.cardType == CardType.Character)
			{
				myRarityStars.DisplayRarityStars(newCard.rarity);

				if(evolutionDotManager != null)
				{
					evolutionDotManager.SetColors(newCard.faction,newCard.evolution);
				}
			}

			myCardImage.enabled = true;
			myCreatureEyesImage.gameObject.SetActive(false);
			myCreatureCardImageMask.SetActive(false);

			myBorder.enabled = true;
			myRangeBox.enabled = true;
			myRangeIcon.enabled = true;
			// The range enum value is used as the index into the icon array.
			myRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)newCard.range];
			myCreatureInfoBox.SetActive(false);

			if(myCard.cardType == CardType.StackCard)
			{
				myBorder.color = GameManager.stackCardColor;
				myRangeBox.color = GameManager.stackCardColor;

				myRangeBox.rectTransform.sizeDelta = rangeBoxOrigSize;
				myRangeLevelText.gameObject.SetActive(false);

				myCardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[myCard.cardID];
			}
			else
			{
				myBorder.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)newCard.faction];
				myRangeBox.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)newCard.faction];

				myRangeBox.rectTransform.sizeDelta = rangeBoxStretchedSize;
				myRangeLevelText.gameObject.SetActive(true);
				myRangeLevelText.text = newCard.level.ToString();

				myCardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[myCard.cardID];
			}
		}

		// GetComponentsInChildren skips inactive objects by default, and this method activates or
		// deactivates children, so the list is rebuilt.
		uiGraphics = GetComponentsInChildren<MaskableGraphic>();
	}

	bool IsOutsideScreen()
	{	
		// With a width of 100 the item counts as outside when x < −155 or x > Screen.width + 100,
		// so it stays visible a little beyond each edge.
		return transform.position.x < -myRectTransform.rect.width*1.55f || transform.position.x - myRectTransform.rect.width > Screen.width;
	}

	public void CheckOutOfBounds()
	{
		// isHidden limits the enable or disable loops to the moment the state changes instead of
		// running every frame.
		if(IsOutsideScreen()&&!isHidden)
		{
			ShowRarity(false);

			foreach(MaskableGraphic graphic in uiGraphics)
			{
				// Null entries are skipped.
				if(graphic!=null)
				{
					graphic.enabled = false;
				}
			}

			isHidden = true;
			myButton.enabled = false;
		}
		else
		if(!IsOutsideScreen()&&isHidden)
		{
			ShowRarity(true);

			foreach(MaskableGraphic graphic in uiGraphics)
			{
				if(graphic!=null)
				{
					graphic.enabled = true;
				}
			}

			isHidden = false;

			// The loop above re-enabled every graphic, including myCardImage, which the creature
			// layout keeps off.
			if(myCard.cardType == CardType.Creature)
			{
				myCardImage.enabled = false;
			}

			myButton.enabled = true;

		}
	}

	public void ShowRarity(bool show)
	{
		myRarityStars.gameObject.SetActive(show);
	}

	public void ShowCreatureRestTime(bool show)
	{
		myWakeningBar.SetActive(show);
		// Also starts or stops the per-frame countdown in Update.
		isCreatureWakening = show;
	}

	private void TickAwakeningTimer()
	{
		// Same remaining-time formula as ChangeCard, recomputed from the current UTC time on every
		// tick.
		int secondsRest = (int)(DateTime.UtcNow - myCard.sleep).TotalSeconds;
		int restTimeRemaining = myCard.deckCost*SingletonPersistent<GameManager>.Instance.creatureDurabilityMinutesToRefill*60 - secondsRest;

		if(restTimeRemaining > 0 && myCard.creatureDurability == 0)
		{
			myWakeningTimeText.text = (restTimeRemaining/3600).ToString("D1")+":"+((restTimeRemaining/60)%60).ToString("D2")+":"+(restTimeRemaining%60).ToString("D2");	
		}
		else
		{
			// The bar is hidden once the time runs out or the creature has durability again.
			myWakeningBar.SetActive(false);
		}
	}

	public void OnClick()
	{
		// Selection handling is left to the deck builder UI manager singleton, which receives this
		// item.
		Singleton<DeckBuilderUIManager>.Instance.DeckCardSelected(this);
	}

	public void CreatureWakeButtonPressed()
	{
		// The anchor is passed along with this item to the manager's wake handler.
		Singleton<DeckBuilderUIManager>.Instance.CreatureWake(this,notEnoughCurrencyAnchor);
	}

	public void OnTutorialClick()
	{
		// Tutorial flow is driven by a global PlayMaker event, not by the UI manager.
		PlayMakerFSM.BroadcastEvent("DeckBuilderCardSelected");
	}

	public void TutorialSetAsInactiveCard()
	{
		if(!tutorialIsActive)
		{
			return;
		}

		// Copies of the current colours, restored later by TutorialSetAsActiveCard.
		tutorialBufferedCardColor = new Color(myCardImage.color.r,myCardImage.color.g,myCardImage.color.b,myCardImage.color.a);
		tutorialBufferedBorderColor = new Color(myBorder.color.r,myBorder.color.g,myBorder.color.b,myBorder.color.a);
		tutorialBufferedUsedImageColor = new Color(myUsedImage.color.r,myUsedImage.color.g,myUsedImage.color.b,myUsedImage.color.a);

		myBorder.color = tutorialInactiveBorderColor;
		myRangeBox.color = tutorialInactiveBorderColor;

		myCardImage.color = tutorialInactiveColor;
		myUsedImage.color = tutorialInactiveColor;
		// Only the alpha changes here; the icon keeps its RGB.
		myRangeIcon.color = new Color(myRangeIcon.color.r,myRangeIcon.color.g,myRangeIcon.color.b,tutorialInactiveBorderColor.a);

		// The overlay is hidden while dimmed and shown again on reactivation.
		myUsedImage.enabled = false;

		tutorialIsActive = false;


	}

	public void TutorialSetAsActiveCard()
	{
		if(tutorialIsActive)
		{
			return;
		}

		myCardImage.color = tutorialBufferedCardColor;
		
		myBorder.color = tutorialBufferedBorderColor;
		myRangeBox.color = tutorialBufferedBorderColor;

		myUsedImage.color = tutorialBufferedUsedImageColor;
		// The range icon goes back to plain white, not to a saved colour.
		myRangeIcon.color = Color.white;
		
		myUsedImage.enabled = true;

		tutorialIsActive = true;


	}

	public void OnGuidedDeckBuilderClicked()
	{
		// Notifies the guided builder manager first, then broadcasts the event to PlayMaker.
		Singleton<GuidedDeckBuilderUIManager>.Instance.DeckCardSelected(this);
		PlayMakerFSM.BroadcastEvent("DeckCardSelected");
	}
}
