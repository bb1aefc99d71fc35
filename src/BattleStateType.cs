/// <summary>
/// Twelve battle states numbered 0–11, listed from WaitingToStart through targeting, damage,
/// ability, card-death and formation states to EndOfRound.
/// </summary>
public enum BattleStateType : int
{
	WaitingToStart = 0,
	PreBattleProcessing = 1,
	FindingAttackTargets = 2,
	ProcessingDamage = 3,
	CheckingAbilties = 4,
	ProcessingAbilityEffects = 5,
	WaitingForFormationBumpUpdate = 6,
	WaitingForCardDeaths = 7,
	UpdateFormation = 8,
	WaitingForFormationUpdate = 9,
	CheckingForBattleEnd = 10,
	EndOfRound = 11,
}
