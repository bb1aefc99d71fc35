/// <summary>
/// Formation figures as plain ints: the deck cost plus the attack and defense totals.
/// </summary>
public struct FormationStats
{
	public int deckCost;
	public int attackTotal;
	public int defenseTotal;
}
