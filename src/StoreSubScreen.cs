/*
 * Forwards the store tab buttons to UIManager state changes for candies, card packs and fishheads,
 * and forwards the help button to the store help-box handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreSubScreen : MonoBehaviour
{
    public void CandyButtonPressed()
    {
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreCandies, true, false);
    }

    public void CardsButtonPressed()
    {
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreCardPacks, true, false);
    }

    public void FishHeadButtonPressed()
    {
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.StoreFishheads, true, false);
    }

    public void HelpButtonPressed()
    {
        Singleton<HelpBoxUIManager>.Instance.StoreScreenHelpBoxButtonPressed();
    }
}
