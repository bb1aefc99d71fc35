/*
 * Draws one creature's journey map. AssignCreatureIndex gives that creature's quests to the map
 * dots in quest-array order and lays each connecting path as a line between two neighboring dots.
 * It then fills each path's slider from the player's quest progress and marks the current quest's
 * segment with a spawned locator, kept in journeyLocatorBuffer and destroyed in OnDisable. The
 * same call sets the name, level and rescue badge. The rescue buttons pass through to
 * PVPCreatureScreenUIManager only when the creature has at least one quest.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

public class JourneyCreatureMap : MonoBehaviour 
{
	public Text creatureNameText;
	public Text creatureLevelText;

    public GameObject journeyLocatorPrefab;
    private GameObject journeyLocatorBuffer;

    /// <summary>
    /// connectingPaths[i] joins mapDots[i] and mapDots[i + 1], so there must be at least one more
    /// dot than paths.
    /// </summary>
    public List<RectTransform> connectingPaths;
    public List<JourneyMapDot> mapDots;

	private int creatureCardAssigned;
	private int creatureIndex;
	/// <summary>
	/// Set true once AssignCreatureIndex finds any quest for this creature; both rescue buttons
	/// check it.
	/// </summary>
	private bool creatureAvailable;

	public GameObject rescueNotification;
	public Text rescueNotificationText;

	void Start()
	{
	

	}

	void OnDisable()
	{
		// Removing the locator on disable keeps a later AssignCreatureIndex from leaving an old
		// marker behind; clearing the field stops a second destroy.
		if(journeyLocatorBuffer != null)
		{
			Destroy(journeyLocatorBuffer);
			journeyLocatorBuffer = null;
		}
	}

	public void AssignCreatureIndex(int index)
	{
		creatureIndex = index;
		creatureNameText.text = SingletonPersistent<GameManager>.Instance.masterCreatureDeck[index].cardName;

		Card card = SingletonPersistent<GameManager>.Instance.GetCreatureCardFromPlayerDeck(index);

		Quest[] quests = SingletonPersistent<GameManager>.Instance.quests;

        int count = 0;
        int questID = -1;
        creatureAvailable = false;

        // Quests are matched in array order and fill dots from the first one, and the loop stops
        // once every dot has a quest. questID ends as the last matched quest's ID, or -1 when none
        // match.
        for(int i = 0; i < quests.Length; i++)
        {
            if(quests[i].QuestCreatureID == creatureIndex)
            {
                mapDots[count].AssignQuestID(quests[i].QuestID);
                count++;
                creatureAvailable = true;
                questID = quests[i].QuestID;
                if(count >= mapDots.Count)
                {
                    Debug.Log(count);
                    break;
                }
            }
        }

        // animate the dots and lines
        Vector2 resolution = SingletonPersistent<GameManager>.Instance.canvasScaler.referenceResolution;

        for(int i = 0; i < connectingPaths.Count; i++)
		{
            // set the lines
			Vector3 diff = mapDots[i + 1].transform.position - mapDots[i].transform.position;
            // The formula reduces to referenceResolution.y / Screen.height. With a reference
            // height of 1920 on a 960-pixel-high screen it is 2, so a dot gap of 100 gives a path
            // 200 long.
            float scaleMultiplier = 1.0f / ((float)Screen.width / resolution.x) * (((float)Screen.width / (float)Screen.height) / ((float)resolution.x / (float)resolution.y));
            connectingPaths[i].sizeDelta = new Vector2(diff.magnitude * scaleMultiplier, 12);
            // A left-middle pivot makes the path start at dot i, so placing it there and rotating
            // by the atan2 angle points it at the next dot. 12 is its fixed thickness.
            connectingPaths[i].pivot = new Vector2(0, 0.5f);
			connectingPaths[i].transform.position = mapDots[i].transform.position;

			float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
			connectingPaths[i].transform.rotation = Quaternion.Euler(0, 0, angle);

            // set the mapDots
			Slider slider = connectingPaths[i].GetComponent<Slider>();
			int questNumber = mapDots[i].GetComponent<JourneyMapDot>().GetQuestNumber();

			// Paths of finished quests are full and later ones empty. The current quest's path
			// shows the share of area cards killed, with float casts so that 3 of 12 gives 0.25
			// rather than 0, and gets the locator at that point.
			if(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest > questNumber)
			{
				slider.value = 1;	
			}
			else if(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest < questNumber)
			{
				slider.value = 0;	
			}
			else if(SingletonPersistent<GameManager>.Instance.playerStats.currentQuest == questNumber && questNumber != -1)
			{   
				slider.value = (float)SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled / (float)SingletonPersistent<GameManager>.Instance.quests[questNumber].QuestAreaCardTotal;

                // set the moving star thing
                RectTransform startPoint = mapDots[i].GetComponent<RectTransform>();
                RectTransform endPoint = mapDots[i + 1].GetComponent<RectTransform>();

                SpawnJourneyLocatorAt(startPoint, endPoint, slider.value);
			}
		}
        
        // set last map dot
        int playerCurrentQuest = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
		// The last dot is lit only once the player's current quest is past this creature's last
		// matched quest.
		if(playerCurrentQuest > questID)
		{
			mapDots[mapDots.Count - 1].SetDotColor(true);
		}
		else
		{
			mapDots[mapDots.Count - 1].SetDotColor(false);
		}

		// A creature not found in the player's deck is shown as level 1.
		if(card == null)
		{
			creatureLevelText.text = ScriptLocalization.Get("mLevel") + " 1";
		}
		else
		{
            creatureLevelText.text = ScriptLocalization.Get("mLevel") + " " + card.level.ToString();    
		}

		ShowRescueButtonNotification();
	}

    private void SpawnJourneyLocatorAt(RectTransform startPoint, RectTransform endPoint, float progress)
    {
        // calculate position between two points
        Vector2 progressPos  = (endPoint.anchoredPosition - startPoint.anchoredPosition) * progress + startPoint.anchoredPosition;

        // attempt to spawn prefab at position
        journeyLocatorBuffer = Instantiate(journeyLocatorPrefab, progressPos, Quaternion.identity);
        
        // set position and scales to keep everything in sync
        Vector3 scale = journeyLocatorBuffer.transform.localScale;
        // SetParent keeps world scale by default, which would alter localScale under a scaled
        // canvas, so the prefab's scale is saved and put back. The anchored position is then set
        // again in the new parent's space.
        journeyLocatorBuffer.transform.SetParent(transform);
        journeyLocatorBuffer.transform.localScale = scale;
        journeyLocatorBuffer.GetComponent<RectTransform>().anchoredPosition = progressPos;
    }

	public void RescueButtonPressed()
	{
		if(creatureAvailable == false) return;

		Singleton<PVPCreatureScreenUIManager>.Instance.RescueButtonPressed();
	}

    /// <summary>
    /// Works like RescueButtonPressed, but first ends the second star step of the first tutorial
    /// trigger if that step is running.
    /// </summary>
    public void LividRescueButtonPressed()
    {
        if(creatureAvailable == false) return;

        // stop the star animation since they've pressed it
        if(Singleton<PVPCreatureScreenUIManager>.Instance.doStarSecondStepTriggerOne)
        {
            Singleton<PVPCreatureScreenUIManager>.Instance.SetStarPartTwoTriggerOneToFalse();
        }

        Singleton<PVPCreatureScreenUIManager>.Instance.RescueButtonPressed();
    }

	public void LoadQuest(int questID)
	{
		// Only unlocked quests open: with currentQuest 5, quest 5 shows the map on that node, and
		// quest 6 only logs a warning.
		if(questID <= SingletonPersistent<GameManager>.Instance.playerStats.currentQuest)
		{
			Singleton<MapManager>.Instance.ShowMap(true);
	        Singleton<MapManager>.Instance.QuestNodeSelected(questID);
		}
		else
		{
			Debug.LogWarning("This quest hasn't been unlocked yet! Quest ID: " + questID);
		}
	}

	public void ShowRescueButtonNotification()
	{
		// The badge shows this creature's key stealer count and hides at zero.
		int creaturesAvailableToRescue = SingletonPersistent<GameManager>.Instance.GetKeyStealersCountByCreatureID(creatureIndex);

		if(creaturesAvailableToRescue == 0)
		{
			rescueNotification.SetActive(false);
		}
		else
		{
			rescueNotification.SetActive(true);
			rescueNotificationText.text = creaturesAvailableToRescue.ToString();
		}
	}
}
