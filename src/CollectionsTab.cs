/// <summary>
/// Two collections screen tabs: Collection (0) and Sell (1).
/// </summary>
public enum CollectionsTab : int
{
	Collection = 0,
	Sell = 1,
}
