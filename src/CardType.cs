/// <summary>
/// Card kinds with None at -1, so Character through CreaturePart take 0–3.
/// </summary>
public enum CardType : int
{
	None = -1,
	Character = 0,
	Creature = 1,
	StackCard = 2,
	CreaturePart = 3,
}
