/// <summary>
/// The creatures' card ids.
/// </summary>
public enum Creatures : int
{
	Livid = 0,
	Larium = 1,
	Lotex = 2,
}
