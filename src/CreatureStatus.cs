/// <summary>
/// Creature statuses with None at -1, then Unseen, SeenLocked, ReadyToBattle and Sleeping as 0–3.
/// </summary>
public enum CreatureStatus : int
{
	None = -1,
	Unseen = 0,
	SeenLocked = 1,
	ReadyToBattle = 2,
	Sleeping = 3,
}
