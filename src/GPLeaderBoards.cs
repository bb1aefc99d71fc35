/// <summary>
/// Leaderboard time spans are declared with ALL_TIME first but take the values TODAY 0, WEEK 1 and
/// ALL_TIME 2, alongside global and friends collection types.
/// </summary>
public enum GPBoardTimeSpan : int
{
	ALL_TIME = 2,
	WEEK = 1,
	TODAY = 0,
}
public enum GPCollectionType : int
{
	GLOBAL = 0,
	FRIENDS = 1,
}
