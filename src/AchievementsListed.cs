/// <summary>
/// Listed achievements take 0–4, and Count (5) equals the number of entries before it.
/// </summary>
public enum AchievementsListed : int
{
	FreeLivid = 0,
	FreeLarium = 1,
	FreeLotus = 2,
	Local9 = 3,
	IreneMonkeyFish = 4,
	Count = 5,
}
