/*
 * Each map dot holds one quest number and shows at full opacity when that quest is at or below the
 * player's current quest. Dots past the current quest are dimmed. A press forwards the quest
 * number to MapManager, but only after a quest has been assigned.
 */
using UnityEngine;

using UnityEngine.UI;

public class JourneyMapDot : MonoBehaviour
{
	public Button myButton;
	public Image myDotImage;

	private bool isClickable;
	/// <summary>
	/// -1 means no quest is assigned, and MapDotPressed ignores presses while it stays -1.
	/// </summary>
	private int dotQuestNumber = -1;

	public void AssignQuestID(int questID)
	{
		dotQuestNumber = questID;
		var currentPlayerQuest = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
		
		// Example: with currentQuest 3, dots 0 to 3 are opaque and dot 4 is dimmed.
		if (dotQuestNumber > currentPlayerQuest)
		{
			// dot is inactive
			SetDotColor(false);
		}
		else if (dotQuestNumber == currentPlayerQuest)
		{
			//this is the global player's next unbeaten quest, make sure its active
			SetDotColor(true);
		}
		else if (dotQuestNumber < currentPlayerQuest)
		{
			//this is a dot that was previously beaten
			SetDotColor(true);
		}
	}

	public void AssignLastDot(bool allComplete)
	{
		if (allComplete)
		{
			SetDotColor(true);
		}
		else
		{
			SetDotColor(false);
		}
	}

	public int GetQuestNumber()
	{
		return dotQuestNumber;
	}

	public void SetDotColor(bool isActiveColor)
	{
		if (isActiveColor)
		{
			myDotImage.color = new Color(1f, 1f, 1f, 1f);
		}
		else
		{
			// Only alpha changes, so the sprite keeps its own colours at about a third of its
			// opacity.
			myDotImage.color = new Color(1f, 1f, 1f, 0.32f);
		}
	}

	public void MapDotPressed()
	{
		Debug.Log("Map ID Pressed : " + dotQuestNumber);

		if (dotQuestNumber == -1)
		{
			return;
		}

		Singleton<MapManager>.Instance.QuestNodeSelected(dotQuestNumber);
	}
}
