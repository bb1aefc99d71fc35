/*
 * Controls the locator marker on the journey map. When enabled it shows the guide arrow while the
 * first star step of the first tutorial trigger is active; when pressed it selects the player's
 * current quest node and ends that step.
 */
using UnityEngine;

public class JourneyLocatorController : MonoBehaviour 
{
    public GameObject guideArrowPanel;

	public JourneyLocatorController()
    {

    }

    public void OnEnable()
    {    
        if(Singleton<PVPCreatureScreenUIManager>.Instance.doStarFirstStepTriggerOne)
        {
            guideArrowPanel.SetActive(true);
        }
    }

    public void OnPress()
    {
        int latestQuestID = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
        Debug.Log("Load latest quest " + latestQuestID);
        Singleton<MapManager>.Instance.QuestNodeSelected(latestQuestID);

        // stop the star animation since they've pressed it
        if(Singleton<PVPCreatureScreenUIManager>.Instance.doStarFirstStepTriggerOne)
        {
            Singleton<PVPCreatureScreenUIManager>.Instance.SetStarPartOneTriggerOneToFalse();
        }
    }
}
