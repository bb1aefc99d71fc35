/// <summary>
/// Ability kinds, with None as 0 and the damage, heal, buff and hex variants as 1–6.
/// </summary>
public enum AbilityType : int
{
	None = 0,
	Damage = 1,
	StartBuff = 2,
	Heal = 3,
	BattleBuff = 4,
	StartHex = 5,
	BattleHex = 6,
}
