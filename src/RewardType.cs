/// <summary>
/// Sent by the server with battle steps and daily rewards; None (0) is a step without a reward.
/// </summary>
public enum RewardType : int
{
	None = 0,
	NewStackCard = 1,
	NewCharacterCard = 2,
	NewCreatureCard = 3,
	NewCreaturePiece = 4,
	Coins = 5,
	Gems = 6,
	XP = 7,
	CardPack = 8,
	Ticket = 9,
}
