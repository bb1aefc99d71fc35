/*
 * Holds a quest node's assigned quest, region and completion status, and spawns an area or region
 * completion effect at the node's position.
 */
using UnityEngine;

public class QuestNodeController : MonoBehaviour {

	public Renderer myRenderer;

	public int questID;
	/// <summary>
	/// Set only by AssignQuest; the public questID field is a separate value.
	/// </summary>
	private int myQuestID;

	private QuestCompletionStatus myQuestStatus;

	public bool isRegionNode;

	public QuestPathController region {
		get;
		private set;
	}

	public void AssignQuest(int questID, QuestPathController region) {
		myQuestID = questID;
		this.region = region;
	}

	public void SetCompletedStatus(QuestCompletionStatus questStatus) {
		myQuestStatus = questStatus;
	}

	public void QuestNodeTapped() {
		// Logs the ID given to AssignQuest, not the public questID field.
		Debug.Log ("Quest tapped " + myQuestID);
	}

	/// <summary>
	/// The effect only spawns while the stored status is NotCompleted; the argument is not read.
	/// </summary>
	public void QuestCompleted(int _questID) {
		if (myQuestStatus == QuestCompletionStatus.NotCompleted) {
			Vector3 pos = transform.position;
			// Non-region nodes get the area effect and region nodes the region effect, both at the
			// node's world position.
			if (!isRegionNode) {
				Singleton<EffectManager>.Instance.SpawnAreaCompleteEffect (pos);
			} 
			else {
				Singleton<EffectManager>.Instance.SpawnRegionCompleteEffect (pos);
			}
		}
	}

	public void LoadBattleGenerator() {
		// Starts a fake PVP battle through the BattleGenerator singleton.
		Singleton<BattleGenerator>.Instance.InitFakePVPBattle ();
	}
		
}
