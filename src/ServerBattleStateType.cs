/// <summary>
/// Whether BattleManager waits for the next server battle step or is replaying one.
/// </summary>
public enum ServerBattleStateType : int
{
	WaitingToStart = 0,
	Processing = 1,
}
