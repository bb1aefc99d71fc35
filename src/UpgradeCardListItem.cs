/*
 * Fills one card entry in an upgrade list from its card field. LoadImage loads the card art from
 * Resources and lays out the rarity stars, faction and range icons and evolution dots, and
 * UnloadImage releases that art. card must be set before any display method runs, since each one
 * reads it directly.
 */
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class UpgradeCardListItem : MonoBehaviour
{
	public Card card;
	
	//components
	public Image imageView;
	public GameObject[] resultRarityStars;
	public Image starBackgroundFill;
	
	public Image resultFactionIcon;
	public Image resultRangeIcon;
	
	public Image cardTopImage;
	
	public EvolutionDotManager evolutionDotManager;
	public GameObject evolutionNoteBox;
	
	public void ShowEvolutionNoteBox(bool show)
	{
		if (evolutionNoteBox == null)
		{
			return;
		}
		
		evolutionNoteBox.SetActive(show);
	}
	
	
	//set display data
	public void LoadImage()
	{
		// The path is CardImages/ plus fileName plus _512; Resources.Load returns null for a
		// missing asset, leaving the image without a sprite.
		imageView.sprite = Resources.Load<Sprite>("CardImages/" + card.fileName + "_512");
		
		int i;
		// Shows the first rarity stars and hides the rest: with rarity 3 and five stars, indices 0
		// to 2 are on and 3 and 4 are off.
		for (i = 0; i < resultRarityStars.Length; i++)
		{
			if (i < card.rarity)
			{
				resultRarityStars[i].SetActive(true);
			}
			else
			{
				resultRarityStars[i].SetActive(false);
			}
		}
		
		resultRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int) card.range];
		
		// Height grows by 62 per star above the first and width is kept: rarity 1 gives 160, and
		// rarity 3 gives 160 + 2 * 62 = 284.
		starBackgroundFill.rectTransform.sizeDelta = new Vector2(starBackgroundFill.rectTransform.sizeDelta.x, 160 + (card.rarity-1) * 62);
		
		resultFactionIcon.sprite = SingletonPersistent<GameManager>.Instance.factionIconSprites[(int) card.faction];
		resultFactionIcon.SetNativeSize();
		resultRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int) card.range];
		
		UpdateEvolutionMarkers();
		
		// Runs after SetNativeSize, so the width is the faction sprite's own; an 80 wide icon
		// moves to x = -40.
		Vector3 pos = resultFactionIcon.transform.localPosition;
		pos.x = - resultFactionIcon.rectTransform.rect.width /2f;
		resultFactionIcon.transform.localPosition = pos;
	}
	
	public void UnloadImage()
	{
		// Frees the sprite loaded by LoadImage, so it belongs after the entry stops showing it.
		if (imageView.sprite)
		{
			Resources.UnloadAsset(imageView.sprite);
		}
	}
	
	public void AdjustImageViewForAnchor()
	{
		// An imageAnchor of zero or less keeps the prefab layout. Otherwise both anchors go to the
		// horizontal centre at that height, and local y is reset to 0.
		if (card.imageAnchor > 0)
		{
			Vector2 anchor = new Vector2(0.5f, card.imageAnchor);
			imageView.GetComponent<RectTransform>().anchorMin = anchor;
			imageView.GetComponent<RectTransform>().anchorMax = anchor;
			imageView.rectTransform.localPosition = new Vector3(imageView.rectTransform.localPosition.x, 0, imageView.rectTransform.localPosition.z);
		}
	}
	
	public void UpdateEvolutionMarkers()
	{
		// The dot manager is optional, so entries without one skip the evolution markers.
		if (evolutionDotManager != null)
		{
			evolutionDotManager.SetColors(card.faction, card.evolution);
		}
	}
}
