/// <summary>
/// Cutscene ids: None is -1 and the ten FTUE cutscenes take 0–9.
/// </summary>
public enum Cutscene : int
{
	None = -1,
	FTUE_Introduction = 0,
	FTUE_FirstBattle = 1,
	FTUE_FirstAreaComplete = 2,
	FTUE_NewCard1 = 3,
	FTUE_NewCard2 = 4,
	FTUE_NewCard3 = 5,
	FTUE_AdamEndArea = 6,
	FTUE_AdamEnhance = 7,
	FTUE_FirstPVP = 8,
	FTUE_WinFirstCreature = 9,
}
