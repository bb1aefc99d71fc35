/// <summary>
/// Achievement states, with unlocked, revealed and hidden as 0–2, and achievement types, standard
/// (0) and incremental (1).
/// </summary>
public enum GPAchievementState : int
{
	STATE_UNLOCKED = 0,
	STATE_REVEALED = 1,
	STATE_HIDDEN = 2,
}
public enum GPAchievementType : int
{
	TYPE_STANDARD = 0,
	TYPE_INCREMENTAL = 1,
}
