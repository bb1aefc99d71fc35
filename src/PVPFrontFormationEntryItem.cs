/*
 * Shows one formation slot. SetCard chooses a look by card type: a character picture with rarity
 * stars, a stack picture with a count badge, a creature picture, or a faded blank slot for a null
 * or None card. The card shown is kept in myCard, and sprites are looked up in GameManager arrays
 * by cardID.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPFrontFormationEntryItem : MonoBehaviour {

    public GameObject rarityStarsGrid;
    public GameObject rarityStarPrefab;

    public Image myPic;
    public Image stackCardBackground;
    public Text stackCardCount;

    public Card myCard;

    /// <summary>
    /// Empty slots are drawn at 20% opacity so they read as placeholders.
    /// </summary>
    private Color emptySlotColor = new Color(1f, 1f, 1f, 0.2f);
    private Color occupiedSlotColor = new Color(1f, 1f, 1f, 1f);

    public void SetCard(Card c) {
        // An empty slot still activates the object, so the faded placeholder stays visible and
        // myCard is cleared.
        if (c == null || c.cardType == CardType.None) {
            SetBlankCard();
            myCard = null;
            gameObject.SetActive(true);
            return;
        }
        gameObject.SetActive(true);
        // Stars are cleared first so a previous character's stars never remain on a different
        // card.
        HideRarityStars();
        myCard = c;
        if (c.cardType == CardType.Character) {
            SetCharacterImage(c.cardID);
            SetRarityStars(c.rarity);
        } else if (c.cardType == CardType.StackCard) {
			SetStackImage(c.cardID, c.stackCardQuantity);
        } else if (c.cardType == CardType.Creature || c.cardType == CardType.CreaturePart) {
            SetCreatureImage(c.cardID,0);
        }

    }

    public void SetRarityStars(int rarity) {
        rarityStarsGrid.GetComponent<RarityStarsManager>().DisplayRarityStars(rarity);
    }

    public void HideRarityStars() {
        rarityStarsGrid.GetComponent<RarityStarsManager>().ClearRarityStars();
    }

    public void SetCharacterImage(int index) {
        myPic.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[index];
        myPic.color = occupiedSlotColor;
        stackCardBackground.gameObject.SetActive(false);
        stackCardCount.gameObject.SetActive(false);
    }

    public void SetCreatureImage(int creatureIndex, int creaturePart) {
        // Always takes the sprite in column 1 of the creature's row.
        myPic.sprite = SingletonPersistent<GameManager>.Instance.creatureSprites[creatureIndex, 1];
        myPic.color = occupiedSlotColor;
        stackCardBackground.gameObject.SetActive(false);
        stackCardCount.gameObject.SetActive(false);
    }

    public void SetStackImage(int index, int count) {
        myPic.sprite = SingletonPersistent<GameManager>.Instance.stackCardSprites[index];
        stackCardCount.text = count.ToString();
        stackCardBackground.gameObject.SetActive(true);
        stackCardCount.gameObject.SetActive(true);
        HideRarityStars();
    }

    public void SetBlankCard() {
        myPic.sprite = null;
        myPic.color = emptySlotColor;
        stackCardBackground.gameObject.SetActive(false);
        stackCardCount.gameObject.SetActive(false);
        HideRarityStars();
    }

}
