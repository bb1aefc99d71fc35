/// <summary>
/// Full-screen view modes: DeckBuilder (0) and Collections (1).
/// </summary>
public enum FullScreenViewMode : int
{
	DeckBuilder = 0,
	Collections = 1,
}
