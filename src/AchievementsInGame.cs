/// <summary>
/// In-game achievements: None is -1, so the five deck builder help steps index from 0.
/// </summary>
public enum AchievementsInGame : int
{
	None = -1,
	DeckBuilderGuidedHelp1 = 0,
	DeckBuilderGuidedHelp2 = 1,
	DeckBuilderGuidedHelp3 = 2,
	DeckBuilderGuidedHelp4 = 3,
	DeckBuilderGuidedHelp5 = 4,
}
