/// <summary>
/// Who speaks a cutscene line; None is the narrator.
/// </summary>
public enum NPCCutsceneSpeaker : int
{
	None = -1,
	Star = 0,
}
