/// <summary>
/// Cutscene animation steps: None is -1 and the ten Introduction steps take 0–9, running from
/// ShowStar to ForceClose.
/// </summary>
public enum CutsceneAnimation : int
{
	None = -1,
	Introduction_ShowStar = 0,
	Introduction_ZoomInStar = 1,
	Introduction_ShowHorus = 2,
	Introduction_HorusHandSequence = 3,
	Introduction_FadeOutHorus = 4,
	Introduction_ShowEnterName = 5,
	Introduction_ShowLeaderCharacter = 6,
	Introduction_ShowLeaderCard = 7,
	Introduction_ShowPlayerProfile = 8,
	Introduction_ForceClose = 9,
}
