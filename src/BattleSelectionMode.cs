/// <summary>
/// Battle selection stages from FirstBattle (0) through MidArea and LastBattle to AreaComplete (3).
/// </summary>
public enum BattleSelectionMode : int
{
	FirstBattle = 0,
	MidArea = 1,
	LastBattle = 2,
	AreaComplete = 3,
}
