/*
 * Extends the upgrade slot with a locked or unlocked state for the collection grid. An unlocked
 * slot shows the full card sprite and swaps in the player's owned copy of the card. A locked slot
 * shows a greyed collection sprite and ignores clicks. Clicking an unlocked slot opens the
 * full-screen viewer on all owned copies of that card.
 */
using UnityEngine;
using System.Linq;
using I2.Loc;

public class CollectionCardSlotItem : UpgradeCardSlotItem {
    public bool cardUnlocked = false;
    public void UpdateCardStatus(bool unlocked)
    {
        cardUnlocked = unlocked;
        if (cardUnlocked)
        {
            myCardImage.sprite = SingletonPersistent<GameManager>.Instance.cardSprites[myCard.cardID];
            for (int i = 0; i < SingletonPersistent<GameManager>.Instance.currentCharacterDeck.Length; i++)
            {
                // The first owned entry matching both cardID and cardType replaces the master-deck
                // card, so the slot then holds the player's own copy.
                if (myCard.cardID == SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardID
                    && SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i].cardType == myCard.cardType)
                {
                    myCard = SingletonPersistent<GameManager>.Instance.currentCharacterDeck[i];
                    break;
                }
            }
            
        }
        else
        {
            myCardImage.sprite = SingletonPersistent<GameManager>.Instance.collectionSprites[myCard.cardID];
            // Locked slots are tinted to half brightness.
            myCardImage.color = new Color(0.5f, 0.5f, 0.5f);
        }
    }

    public void EnableButton(bool enable) {
        myButton.enabled = enable;
    }

    public void CardClicked() 
    {
        if(!cardUnlocked)
        {
            return;
        }
        // Collects every owned copy with the same ID and type, skipping CardType.None. Ordering by
        // negated level puts the highest level first, so element 0 is the strongest copy shown
        // first.
        var sortedList = 
            (from card in SingletonPersistent<GameManager>.Instance.currentCharacterDeck
             where (card.cardID == myCard.cardID)
             where (card.cardType == myCard.cardType)
             where card.cardType != CardType.None
             orderby -card.level
             select card).ToList();
        Singleton<FullScreenUpgradeableUIManager>.Instance.InitWithCardList(sortedList[0], FullScreenViewMode.Collections, sortedList);
    }


    /// <summary>
    /// Clears the card reference and hides the image, border and rarity stars, so the slot draws as
    /// a blank cell.
    /// </summary>
    public void SetAsEmpty()
    {
        myCard = null;
        base.myCardImage.gameObject.SetActive(false);
        base.myBorder.gameObject.SetActive(false);
        rarityStars.ClearRarityStars();
    }

    public void SetAsShadow()
    {
        return;
    }

}
