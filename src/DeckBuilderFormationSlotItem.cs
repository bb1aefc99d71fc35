/*
 * A Unity UI component for one cell of a deck-builder formation grid: it holds the deck card and
 * formation card placed in that cell and sets the cell's images, border, range box, stars, hearts
 * and stack counter to match. ChangeCard is the main entry point; it resets the tile and then
 * branches on card type (empty, creature, creature part, stack card, or any other type). Clicks
 * are passed to the DeckBuilderUIManager or GuidedDeckBuilderUIManager singleton, which decides
 * what to place. The tutorial methods dim the card and later restore it using a buffered border
 * color. Awake has to run before the other calls, because it captures the blank sprite and creates
 * placeholder cards of type None.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DeckBuilderFormationSlotItem : MonoBehaviour 
{

	
	/// <summary>
	/// Size-specific creature outlines. HighlightSlot shows at most one of them, matched to the
	/// creature's height and width, and moves them out from under this slot while it is selected.
	/// </summary>
	public GameObject myCreature2x2SlotOutline;
	public GameObject myCreature1x2SlotOutline;
	public GameObject myCreature2x1SlotOutline;

	/// <summary>
	/// Shown instead of myCardImage for creature cards. The creature branch of ChangeCard uses it
	/// without a null check, so slots that can hold creatures need it assigned.
	/// </summary>
	public Image myCreatureCardImage;
	public Outline mySlotOutline;
	public Image myCardImage;
	public Button myCardButton;

	public Text myStackCardQuantityText;
	public Image myStackCardFill;

	public Image myBorder;
	[HideInInspector]
	public bool isSelected;

	public Image myRangeBox;
	public Text myRangeLevelText;
	public Image myRangeIcon;
	public Image[] myRarityStars;

	public GameObject myRemoveButton;
	public CreatureHeartsManager myCreatureHearts;

	/// <summary>
	/// Awake replaces this with a None-type card, so the quantity setter and ChangeCard can read
	/// cardType before any card is placed.
	/// </summary>
	[HideInInspector]
	public Card myDeckCard;
	[HideInInspector]
	public PlayerFormationCard myFormationCard;
	[HideInInspector]
	public GridPosition myGridPosition;

	
	/// <summary>
	/// The sprite myCardImage has in the prefab. Awake captures it, and ChangeCard restores it when
	/// the slot is emptied.
	/// </summary>
	private Sprite blankCardSprite;

	/// <summary>
	/// White at 20% alpha, so the card image of an empty slot is drawn faint.
	/// </summary>
	private Color emptySlotColor = new Color(1f,1f,1f,0.2f);
	private Color occupiedSlotColor = Color.white;

	private int currentStackCardQuantity;
	
	/// <summary>
	/// The setter changes visuals only when the current deck card is a stack card. It keeps the
	/// card image's RGB and takes the alpha from GameManager.GetStackCardVisibility for the new
	/// quantity. For any other card type it only stores the value.
	/// </summary>
	public int CurrentStackCardQuantity 
	{
		get 
		{
			return currentStackCardQuantity;
		}
		
		set 
		{
			currentStackCardQuantity = value;
			
			if(myDeckCard.cardType == CardType.StackCard)
			{
				myStackCardQuantityText.gameObject.SetActive(true);
				myStackCardFill.gameObject.SetActive(true);
				
				myStackCardQuantityText.text = currentStackCardQuantity.ToString();
				myCardImage.color = new Color(myCardImage.color.r, myCardImage.color.g, myCardImage.color.b, SingletonPersistent<GameManager>.Instance.GetStackCardVisibility(currentStackCardQuantity));
			}
		}
	}
	
	public Sprite highlightSprite;

	
	public GameObject placeCardHereAnimation;
	
	
	void Awake()
	{
		// Must run before anything changes the sprite; otherwise the empty-slot sprite could not
		// be restored later.
		blankCardSprite = myCardImage.sprite;
		
		myDeckCard = new Card();
		myDeckCard.cardType = CardType.None;
		
		myFormationCard = new PlayerFormationCard();
		myFormationCard.cardType = CardType.None;
		
		myStackCardQuantityText.gameObject.SetActive(false);
		myStackCardFill.gameObject.SetActive(false);
		
		ShowRemoveButton(false);
	}
	
	public void OnClick()
	{
		Singleton<DeckBuilderUIManager>.Instance.FormationGridSlotSelected(this);
	}
	
	public void OnClickRemove()
	{
		// The manager handles the removal first, and then the button hides itself.
		Singleton<DeckBuilderUIManager>.Instance.RemoveButtonPressed();
		ShowRemoveButton(false);
	}
	
	public void ShowRemoveButton(bool show)
	{
		myRemoveButton.SetActive(show);
		
	}
	
	public Vector3 GetRemoveButtonPos()
	{
		return myRemoveButton.transform.position;
	}
	
	/// <summary>
	/// Shows the formation card's cardQuantity, not CurrentStackCardQuantity or the deck card's
	/// stackCardQuantity.
	/// </summary>
	public void UpdateStackCardQuantityText()
	{
		myStackCardQuantityText.text = myFormationCard.cardQuantity.ToString();
	}

	
	/// <summary>
	/// For creature slots it hides all three outlines and then shows the one matching the size. A
	/// size outside 2x2, 1x2 (height 1, width 2) and 2x1, such as 1x1, shows none. While selected,
	/// the outlines move under the grandparent and keep their world position; deselecting moves
	/// them back under this slot. For any other slot it only toggles placeCardHereAnimation.
	/// </summary>
	public void HighlightSlot(bool highlighted, bool creatureSlot, int creatureHeight, int creatureWidth)
	{
		isSelected = highlighted;
		
		if(creatureSlot)
		{
			myCreature2x2SlotOutline.SetActive(false);
			myCreature1x2SlotOutline.SetActive(false);
			myCreature2x1SlotOutline.SetActive(false);
			
			if(highlighted)
			{
				if(creatureHeight==2 && creatureWidth==2)
				{
					myCreature2x2SlotOutline.SetActive(true);
				}
				else if(creatureHeight==1 && creatureWidth==2)
				{
					myCreature1x2SlotOutline.SetActive(true);
				}
				else if(creatureHeight==2 && creatureWidth==1)
				{
					myCreature2x1SlotOutline.SetActive(true);
				}
			}
			
			if(isSelected)
			{
				myCreature2x2SlotOutline.transform.SetParent(transform.parent.parent,true);
				myCreature2x1SlotOutline.transform.SetParent(transform.parent.parent,true);
				myCreature1x2SlotOutline.transform.SetParent(transform.parent.parent,true);
			}
			else
			{
				myCreature2x2SlotOutline.transform.SetParent(transform,true);
				myCreature2x1SlotOutline.transform.SetParent(transform,true);
				myCreature1x2SlotOutline.transform.SetParent(transform,true);
			}
		}
		else
		{
			if(highlighted)
			{
				placeCardHereAnimation.SetActive(true);
			}
			else if(!highlighted)
			{
				placeCardHereAnimation.SetActive(false);
			}
		}
    }
	
	public void ChangeGridPosition(GridPosition newPosition)
	{
		myGridPosition = newPosition;
	}
	
	public void ChangeCard(Card newCard)
	{
		// A fresh formation card is created, so the index and quantity of the previous card are
		// dropped before the branches below fill it in again.
		myDeckCard = newCard;
		myFormationCard = new PlayerFormationCard();
		
		// reset tile
		myRangeBox.rectTransform.sizeDelta = rangeBoxOrigSize;
		myRangeLevelText.gameObject.SetActive(false);
		// A non-creature unhighlight only turns off placeCardHereAnimation; the creature outlines
		// are handled in the creature branch.
		HighlightSlot(false, false, myDeckCard.creatureHeight, myDeckCard.creatureWidth);
		if(myCreatureHearts != null)
		{
			myCreatureHearts.ClearCreatureHearts();
		}
		
		// Empty slot: shows the blank sprite faint and clickable, hides every card detail, and
		// moves the creature image back under this slot.
		if(newCard.cardType == CardType.None)
		{
			myCardImage.enabled = true;
			myCardImage.sprite = blankCardSprite;
			
			if(myCreatureCardImage != null)
			{
				myCreatureCardImage.gameObject.SetActive(false);
				myCreatureCardImage.transform.SetParent(transform,true);
			}
			
			myStackCardQuantityText.text = "0";
			myStackCardQuantityText.gameObject.SetActive(false);
			myStackCardFill.gameObject.SetActive(false);
			
			myBorder.enabled = false;
			
			myRangeBox.gameObject.SetActive(false);
			
			myRangeIcon.enabled = false;
			
			myFormationCard.cardType = CardType.None;
			
			myCardImage.color = emptySlotColor;
			if(evolutionDotManager!=null)
			{
				evolutionDotManager.HideEvolutionDots();
			}
			foreach(Image rarityStar in myRarityStars)
			{
				 rarityStar.enabled = false;
			}
			
			if(myCardButton.targetGraphic!=null) myCardButton.targetGraphic.enabled = true;
			myCardButton.enabled = true;
		}
		else
		{
			myCardImage.color = occupiedSlotColor;
			myFormationCard.cardIndex = newCard.deckIndex;
			myFormationCard.cardType = newCard.cardType;
			
			if(newCard.cardType == CardType.Creature)
			{
				myCardButton.targetGraphic.enabled = false;
				
				myCreatureCardImage.gameObject.SetActive(true);

				// Sprites are indexed by cardID and level-1, so level must be at least 1; for
				// example, level 3 reads column 2.
				myCreatureCardImage.sprite = SingletonPersistent<GameManager>.Instance.creatureSprites[newCard.cardID,(newCard.level-1)];
				
				myCardImage.enabled = false;
				myBorder.enabled = false;
				
				myRangeBox.gameObject.SetActive(false);
				
				myCreatureCardImage.SetNativeSize();
				
				// Passing highlighted false hides all outlines and reparents them back under this
				// slot.
				HighlightSlot(false, true, myDeckCard.creatureHeight, myDeckCard.creatureWidth);
				
				myFormationCard.cardIndex = newCard.deckIndex;
				
				if(myCreatureHearts != null)
				{
					myCreatureHearts.DisplayCreatureHearts(newCard.creatureDurability, newCard.level);
				}
				foreach(Image rarityStar in myRarityStars)
				{
					rarityStar.enabled = false;
				}
				
			}
			else if(newCard.cardType == CardType.CreaturePart)
			{
				// This replaces myDeckCard and myFormationCard with fresh CreaturePart cards,
				// which drops newCard and the cardIndex set above, and it disables the button.
				SetCreaturePartStatus(true);
				if(myCreatureHearts != null)
				{
					myCreatureHearts.ClearCreatureHearts();
				}
			}
			else if(newCard.cardType != CardType.Creature && newCard.cardType != CardType.CreaturePart)
			{
				// Every other card type: normal card image with border and range icon, where
				// rangeIconSprites is indexed by the numeric range value.
				if(myCardButton.targetGraphic!=null) myCardButton.targetGraphic.enabled = true;
				
				myBorder.enabled = true;
				myRangeBox.gameObject.SetActive(true);
				myRangeIcon.enabled = true;
				myRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)newCard.range];
				
				myCardImage.enabled = true;
				
				if(myCreatureCardImage != null)
				{
					myCreatureCardImage.gameObject.SetActive(false);
				}
				
				if(newCard.cardType == CardType.StackCard)
				{
					// Stack cards use the fixed stack color and a square range box with no level
					// text, show the quantity counter, and hide all rarity stars.
					myBorder.color = GameManager.stackCardColor;
					myRangeBox.color = GameManager.stackCardColor;
					myRangeBox.rectTransform.sizeDelta = rangeBoxOrigSize;
					myRangeLevelText.gameObject.SetActive(false);
					
					myCardImage.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[newCard.cardID];
					
					myStackCardQuantityText.gameObject.SetActive(true);
					myStackCardQuantityText.text = newCard.stackCardQuantity.ToString();
					myStackCardFill.gameObject.SetActive(true);
					
					foreach(Image rarityStar in myRarityStars)
					{
						rarityStar.enabled = false;
					}
				}
				else
				{
					// Lights the stars below the rarity value; for example, rarity 2 enables
					// indices 0 and 1 and disables the rest.
					for(int i=0; i < myRarityStars.Length; i++)
					{
						if(i<newCard.rarity)
						{
							myRarityStars[i].enabled = true;
						}
						else
						{
							myRarityStars[i].enabled = false;
						}
					}
					if(evolutionDotManager!=null)
					{
						evolutionDotManager.SetColors(newCard.faction, newCard.evolution);
					}
					
					myBorder.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)newCard.faction];
					myRangeBox.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)newCard.faction];
					// The range box widens from 40x40 to 80x40 while the level text is shown.
					myRangeBox.rectTransform.sizeDelta = rangeBoxStretchedSize;
					myRangeLevelText.gameObject.SetActive(true);
					myRangeLevelText.text = newCard.level.ToString();
					
					myCardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[newCard.cardID];
					
					myStackCardQuantityText.gameObject.SetActive(false);
					myStackCardFill.gameObject.SetActive(false);
				}
				
				if(myCreatureHearts != null)
				{
					myCreatureHearts.ClearCreatureHearts();
				}
				
			}
			
			
		}
	}
	
	 /// <summary>
	 /// Waits until the end of the frame, then moves the creature image under the grandparent,
	 /// keeping its world position.
	 /// </summary>
	 IEnumerator DelayReparentingOfCreatureImage()
	{
		yield return new WaitForEndOfFrame();
		myCreatureCardImage.transform.SetParent(transform.parent.parent,true);
	}
	
	/// <summary>
	/// Both card fields are replaced by fresh cards. true hides the image and border and disables
	/// the button. false resets both types to None and re-enables only the card image, leaving the
	/// border and button as they were.
	/// </summary>
	public void SetCreaturePartStatus(bool isCreaturePart)
	{
		myDeckCard = new Card();
		myFormationCard = new PlayerFormationCard();
		
		if(isCreaturePart)
		{
			myDeckCard.cardType = CardType.CreaturePart;
			myFormationCard.cardType = CardType.CreaturePart;
			myCardImage.enabled = false;
			myBorder.enabled = false;
			if(myCardButton.targetGraphic!=null) myCardButton.targetGraphic.enabled = false;
			myCardButton.enabled = false;
		}
		else
		{
			myDeckCard.cardType = CardType.None;
			myFormationCard.cardType = CardType.None;
			myCardImage.enabled = true;
		}
	}
	
	/// <summary>
	/// Puts the creature image and all three outlines back under this slot, keeping their world
	/// positions.
	/// </summary>
	public void ResetCreatureCardAndOutline()
	{
		myCreatureCardImage.transform.SetParent(transform,true);
		myCreature2x2SlotOutline.transform.SetParent(transform,true);
		myCreature1x2SlotOutline.transform.SetParent(transform,true);
		myCreature2x1SlotOutline.transform.SetParent(transform,true);
	}
	
	public void OnTutorialClick()
	{
		Singleton<DeckBuilderUIManager>.Instance.FormationGridSlotSelected(this);

		// Same selection as OnClick, followed by a PlayMaker broadcast that tutorial state
		// machines can listen for.
		PlayMakerFSM.BroadcastEvent("DeckBuilderCardPlaced");
	}

	/// <summary>
	/// The border color saved by TutorialSetAsInactiveCard; it is restored to both the border and
	/// the range box.
	/// </summary>
	Color tutorialBufferedColor;
	Color tutorialInactiveColor = new Color(1f,1f,1f,0.2f);
	Color tutorialInactiveBorderColor = new Color(0f,0f,0f,0.5f);
	/// <summary>
	/// Guards both tutorial methods. A repeated dim call would otherwise overwrite the buffered
	/// color with the dimmed one.
	/// </summary>
	bool tutorialIsActive = true;
	public EvolutionDotManager evolutionDotManager;
	public void TutorialSetAsInactiveCard()
	{
		if (!tutorialIsActive)
			return;

		tutorialBufferedColor = new Color(myBorder.color.r, myBorder.color.g, myBorder.color.b, myBorder.color.a);
		myBorder.color = tutorialInactiveBorderColor;
		// The range box gets the same dark color as the border, and on restore it takes the saved
		// border color rather than its own.
		myRangeBox.color = tutorialInactiveBorderColor;
		myCardImage.color = tutorialInactiveColor;
		// Keeps the icon's RGB and uses only the 0.5 alpha.
		myRangeIcon.color = new Color(myRangeIcon.color.r, myRangeIcon.color.g, myRangeIcon.color.b, tutorialInactiveBorderColor.a);
		tutorialIsActive = false;

	}
	
	public void TutorialSetAsActiveCard()
	{
		if (tutorialIsActive)
		{
			return;
		}

		// The card image and range icon come back as plain white, not their earlier colors; for
		// example, an empty slot's 0.2 alpha becomes fully opaque.
		myCardImage.color = Color.white;
		myBorder.color = tutorialBufferedColor;
		myRangeBox.color = tutorialBufferedColor;
		myRangeIcon.color = Color.white;
		tutorialIsActive = true;
	}
	
	/// <summary>
	/// Field initializers run before Awake, so ChangeCard can use these sizes on its first call.
	/// </summary>
	private Vector2 rangeBoxOrigSize = new Vector2(40f, 40f);
	private Vector2 rangeBoxStretchedSize = new Vector2(80f, 40f);

	public void OnGuidedDeckBuilderClicked()
	{
		// The guided builder's click path: selection goes to the guided manager, followed by its
		// own PlayMaker event.
		Singleton<GuidedDeckBuilderUIManager>.Instance.FormationGridSlotSelected(this);
		
		PlayMakerFSM.BroadcastEvent("FormationCardSelected");
	}
}
