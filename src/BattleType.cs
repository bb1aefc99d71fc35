/// <summary>
/// Battle kinds: a quest battle (0) and two PVP kinds, creature (1) and event (2).
/// </summary>
public enum BattleType : int
{
	QuestBattle = 0,
	PVPCreatureBattle = 1,
	PVPEventBattle = 2,
}
