/*
 * Holds UI references for one event reward row. EventResultsScreenUIManager sets nameText and
 * pointsTillNextTierText itself and passes the row to EventScreenUIManager.SetRewardTextAndImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventRewardListItem : MonoBehaviour {

    public Image ticketImage;
    public Image pointsIcon;
    public Text tierText;
    public Text percentText;
    public Text pointsTillNextTierText;
    public Shadow pointsTillNextTierShadow;
    public Text reward1Text;
    public Shadow reward1TextShadow;
    public Text reward2Text;
    public Shadow reward2TextShadow;
    public Image reward1Image;
    public Image currentTierImage;
    public Text nameText;

    public Sprite[] ticketSprites;
}
