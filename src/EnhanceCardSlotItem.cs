/*
 * Deck slot in the enhance card list; when enhancing is allowed, selecting it opens the
 * level-selection panel for its card.
 */
using UnityEngine;

public class EnhanceCardSlotItem : UpgradeCardSlotItem {

    public bool canEnhance = false;

    public void SelectCardForEnhancing() {
        if (canEnhance) {
            // display screen with level selection
            EnhanceScreenUIManager.Instance.EnhanceCardEntrySelected(myCard);
        } else {
            Debug.Log("Cannot Enhance. Card already max level");
        }
    }
}
