/*
 * Drives one card slot in an upgrade view. AssignCard stores the card and shows its rarity,
 * faction-coloured border, level and evolution dots. CheckOutOfBounds switches the slot's graphics
 * and button off while it sits past the screen edges and back on when it returns. The isHidden
 * field makes these toggles happen only when the visibility actually changes.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class UpgradeCardSlotItem : MonoBehaviour
{
	[HideInInspector]
	public Card myCard;
	public Image myCardImage;
	public Image myBorder;
	public RectTransform myRectTransform;
	public Button myButton;
	public RarityStarsManager rarityStars;
	public Text levelText;
	
	public MaskableGraphic[] uiGraphics;
	public bool isHidden;
	
	public Image myBorderInsetFill;
	
	public Text myActiveValueText;
	
	public EvolutionDotManager evolutionDotManager;		//optional
	
	private void Awake()
	{
		// Collects every MaskableGraphic on this object and its children once, so CheckOutOfBounds
		// can toggle them without searching each time.
		uiGraphics = GetComponentsInChildren<MaskableGraphic>();
		isHidden = false;
		
		// Replaces any button set in the inspector with the one on this object, which may be null.
		myButton = GetComponent<Button>();
	}
	
	public virtual void AssignCard(Card c)
	{
		// A card of type None is ignored, and myCard keeps whatever it held before.
		if (c.cardType == CardType.None)
		{
			//do nothing, but don't error
			return;
		}
		
		myCard = c;
		
		rarityStars.DisplayRarityStars(myCard.rarity);
		
		SetBorderColor();
		// Shows the level as text; SetDisplayValue also resets the inset fill width to 110.
		SetDisplayValue(myCard.level.ToString());
		
		UpdateEvolutionMarkers();
		
	}
	
	public void SetBorderColor()
	{
		if (myBorderInsetFill != null)
		{
			// Both border images take the faction colour indexed by the card's faction value.
			myBorderInsetFill.color = SingletonPersistent<GameManager>.Instance.factionColors[(int) myCard.faction];
		}
		myBorder.color = SingletonPersistent<GameManager>.Instance.factionColors[(int) myCard.faction];
	}
	
	public void SetDisplayValue(string s)
	{
		if (myActiveValueText != null)
		{
			myActiveValueText.text = s;
		}
		
		if (myBorderInsetFill != null)
		{
			myBorderInsetFill.rectTransform.sizeDelta = new Vector2(110,myBorderInsetFill.rectTransform.sizeDelta.y);
		}
	}
	
	private bool IsOutsideScreen()
	{
		var myScreenPosition = transform.position;
		// With a 200 wide rect, the slot counts as outside when its x is below -310 or above
		// Screen.width + 200.
		return (myScreenPosition.x < (-myRectTransform.rect.width*1.55f) ||
				transform.position.x - myRectTransform.rect.width > Screen.width);
		
	}
	
	public void CheckOutOfBounds()
	{
		// Acts only on a change: a visible slot that is off screen is hidden, a hidden slot back
		// on screen is restored, and otherwise nothing happens.
		if ( IsOutsideScreen() && !isHidden)
		{
			ShowRarity(false);
			foreach (MaskableGraphic component in uiGraphics)
			{
				component.enabled = false;
			}
			isHidden = true;
			if (myButton != null)
			{
				myButton.enabled = false;
			}
		}
		else if ( !IsOutsideScreen ( ) && isHidden)
		{
			ShowRarity(true);
			foreach (MaskableGraphic component in uiGraphics)
			{
				component.enabled = true;
			}
			isHidden = false;
			if (myButton != null)
			{
				myButton.enabled = true;
			}
		}
	}
	
	public void ShowRarity(bool show)
	{
		// Hides the whole star object, on top of the graphic toggling in CheckOutOfBounds.
		rarityStars.gameObject.SetActive(show);
	}
	
	public void UpdateEvolutionMarkers()
	{
		// The dot manager is optional, so slots without one skip the evolution markers.
		if (evolutionDotManager != null)
		{
			evolutionDotManager.SetColors(myCard.faction, myCard.evolution);
		}
	}
}
