/// <summary>
/// A card's battle state: None (0), then Alive, Dying and Dead as 1–3.
/// </summary>
public enum CardBattleStateType : int
{
	None = 0,
	Alive = 1,
	Dying = 2,
	Dead = 3,
}
