/// <summary>
/// The screens of UIManager's state machine.
/// </summary>
public enum UIStateType : int
{
	/// <summary>
	/// Splash is 0, so a UIStateType field that was never set reads as Splash.
	/// </summary>
	Splash = 0,
	Home = 1,
	Quest = 2,
	QuestPath = 3,
	DeckBuilder = 4,
	DeckBuilderEnhance = 5,
	Collection = 6,
	Sell = 7,
	StoreCardPacks = 8,
	/// <summary>
	/// Candies and fishheads are the Soft and Hard currencies of InGameCurrency.
	/// </summary>
	StoreCandies = 9,
	StoreFishheads = 10,
	PVPCreature = 11,
	PVPBattle = 12,
	CreatureUnlocked = 13,
	DailyReward = 14,
	CardPackOpen = 15,
	EventResult = 16,
	EventRanking = 17,
	EnergyRefill = 18,
	FactionSelection = 19,
}
