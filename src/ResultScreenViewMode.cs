/// <summary>
/// What the upgrade results screen is showing.
/// </summary>
public enum ResultScreenViewMode : int
{
	None = -1,
	Enhance = 0,
	Evolve = 1,
	CardPacks = 2,
	DeckBuilder = 3,
	TutorialNewCard = 4,
}
