/// <summary>
/// Battle actions numbered 0–13; EndOfAllAbilities (13) comes after Reward, not next to
/// EndOfAbilities (6).
/// </summary>
public enum BattleAction : int
{
	None = 0,
	Move = 1,
	Attack = 2,
	Kill = 3,
	FireAbility = 4,
	ReceiveAbility = 5,
	EndOfAbilities = 6,
	EndRound = 7,
	EndBattle = 8,
	EndOfAttacks = 9,
	EndOfMoves = 10,
	Pause = 11,
	Reward = 12,
	EndOfAllAbilities = 13,
}
