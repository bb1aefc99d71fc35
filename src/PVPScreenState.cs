/// <summary>
/// Which part of the creature screen is showing: the creature browser or the key duel list.
/// </summary>
public enum PVPScreenState : int
{
	PVPCreatureSelection = 0,
	PVPCreatureKeyDuel = 1,
}
