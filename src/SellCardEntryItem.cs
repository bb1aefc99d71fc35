/*
 * Shows one card on the sell screen. AssignCard fills the range icon, rarity stars, stack or
 * character styling and the sell price from a Card. The checkbox toggles the card's selection with
 * SellScreenUIManager and shows or hides the selection outline.
 */
using UnityEngine;
using System.Timers;
using UnityEngine.UI;

public class SellCardEntryItem : UpgradeCardSlotItem {

    [HideInInspector]
    public Button checkBoxButton;

    public Text sellPriceText;

    public Image myStackCardBGFill;
    public Text myStackCardQuantityText;

    private bool isStackCard = false;

    public Outline myCardSelectionOutline;
    private bool isSelected = false;

    public Image myRangeBox;

    /// <summary>
    /// Stack cards get the square range box and characters the stretched one.
    /// </summary>
    private Vector2 rangeBoxOrigSize = new Vector2(40f, 40f);
    private Vector2 rangeBoxStretchedSize = new Vector2(80f, 40f);

    public Image myRangeIcon;
    public Text myLevelText;

    // Use this for initialization
    void Awake() {
        // Takes the first Image found on this object or its children.
        myCardImage = GetComponentInChildren<Image>();
        uiGraphics = GetComponentsInChildren<MaskableGraphic>();
        isHidden = false;
        myStackCardBGFill.gameObject.SetActive(false);
        myButton = GetComponent<Button>();
    }

    public override void AssignCard(Card c) {
        myCard = c;
        rarityStars.DisplayRarityStars(myCard.rarity);
        // The card's range enum value indexes GameManager's array of range icon sprites.
        myRangeIcon.sprite = SingletonPersistent<GameManager>.Instance.rangeIconSprites[(int)myCard.range];

        // Card types other than stack and character keep whatever stack fill and range box were set
        // before.
        if (c.cardType == CardType.StackCard) {
            myStackCardBGFill.gameObject.SetActive(true);
            myStackCardQuantityText.text = c.stackCardQuantity.ToString();
            evolutionDotManager.HideEvolutionDots();
            myRangeBox.rectTransform.sizeDelta = rangeBoxOrigSize;
            myRangeBox.color = GameManager.stackCardColor;
        } else if (c.cardType == CardType.Character) {
            myStackCardBGFill.gameObject.SetActive(false);
            SetBorderColor();
            evolutionDotManager.SetColors(myCard.faction, myCard.evolution);
            myRangeBox.rectTransform.sizeDelta = rangeBoxStretchedSize;
            myRangeBox.color = SingletonPersistent<GameManager>.Instance.factionColors[(int)myCard.faction];
            myLevelText.text = myCard.level.ToString();
        }

        // The price comes from GameManager.ComputeSellPrice and is shown as text.
        SetDisplayValue(SingletonPersistent<GameManager>.Instance.ComputeSellPrice(myCard).ToString());
    }

    public void CheckboxPressed() {
        // The tile is marked selected even when the manager only opens its confirmation screen for
        // an enhanced card; a decline clears the mark through CheckboxPressedSelectOff.
        if (isSelected == false) {
            Singleton<SellScreenUIManager>.Instance.AddCardToSell(this);
            isSelected = true;
            ShowSelectionFeedback(isSelected);
        } else {
            Singleton<SellScreenUIManager>.Instance.RemoveCardToSell(this);
            isSelected = false;
            ShowSelectionFeedback(isSelected);
        }
    }

    public void CheckboxPressedSelectOff() {
        // Clears only the flag and the outline; the manager's selection lists are not touched.
        isSelected = false;
        ShowSelectionFeedback(isSelected);
    }

    private void ShowSelectionFeedback(bool show) {
        if (show) {
            myCardSelectionOutline.gameObject.SetActive(true);
        } else {
            myCardSelectionOutline.gameObject.SetActive(false);
        }
    }
}
