/// <summary>
/// Sent by the server with a failed result.
/// </summary>
public enum ServerErrorCode : int
{
	None = 0,
	NotEnoughEnergy = 1,
	NotEnoughCoins = 2,
	NotEnoughGems = 3,
	LockedQuest = 4,
	EmptyFormation = 5,
	CardPackBuyLimitReached = 6,
	UnableToLoadCardPack = 7,
	UnableToLoadCharacterCardDB = 8,
	UnableToLoadQuestOpponentFormation = 9,
	Banned = 10,
}
