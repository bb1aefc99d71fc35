/*
 * Pages through GameManager's pending event results one at a time. Each result is looked up in
 * eventRewards by its rewardID and shown with the player's name and score. After the last page the
 * results are cleared and the UI returns home.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventResultsScreenUIManager : Singleton<EventResultsScreenUIManager> {

    [Header("Panel Objects")]
    public GameObject eventResultsPanel;
    public Text eventTypeText;
    public EventRewardListItem rewardItem;

    int currentResultShowing;

    public void ShowEventResults(bool show) {
        eventResultsPanel.SetActive(show);

        if (show) {
            // With no results the panel still opens, but nothing is filled in.
            if (GameManager.Instance.currentEventResults != null && GameManager.Instance.currentEventResults.Length > 0) {
                currentResultShowing = 0;
                PopulateResult();
            }
        }


    }

    void PopulateResult() {
        EventReward tempEventReward = GameManager.Instance.eventRewards[GameManager.Instance.currentEventResults[currentResultShowing].rewardID];

        // Event types other than these two leave the label text unchanged.
        if (tempEventReward.eventType == EventTypes.Daily) {
            eventTypeText.text = "Daily";
        } else if (tempEventReward.eventType == EventTypes.Weekly) {
            eventTypeText.text = "Weekly";
        }

        rewardItem.nameText.text = GameManager.Instance.playerStats.playerName;
        rewardItem.pointsTillNextTierText.text = GameManager.Instance.currentEventResults[currentResultShowing].score.ToString();

        EventScreenUIManager.Instance.SetRewardTextAndImage(tempEventReward, tempEventReward.eventType, rewardItem);
    }

    public void NextButtonPressed() {
        if (GameManager.Instance.currentEventResults.Length > currentResultShowing + 1) {
            currentResultShowing++;

            PopulateResult();
        } else {
            // Setting this to null means a later ShowEventResults fills nothing until new results
            // arrive.
            GameManager.Instance.currentEventResults = null;
            UIManager.Instance.ChangeUIState(UIStateType.Home, true);
        }
    }
}
