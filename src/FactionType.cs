/// <summary>
/// Factions with None at -1, then Misery, Mayhem and Mischief as 0–2.
/// </summary>
public enum FactionType : int
{
	None = -1,
	Misery = 0,
	Mayhem = 1,
	Mischief = 2,
}
