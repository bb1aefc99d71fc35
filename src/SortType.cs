/// <summary>
/// Parsed by name from the sort buttons.
/// </summary>
public enum SortType : int
{
	None = -1,
	Level = 0,
	Rarity = 1,
	Attack = 2,
	Defense = 3,
	DeckCost = 4,
	RangeShort = 5,
	RangeMedium = 6,
	Faction = 7,
	Family = 8,
}
