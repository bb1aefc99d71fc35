public enum FamilyType : int
{
	None = -1,
	Widower = 0,
	Muerto = 1,
	Zodiaxe = 2,
	Roadies = 3,
	Aristocrats = 4,
	Plaguemen = 5,
	Madhouse = 6,
	Uncannies = 7,
	Burnies = 8,
	Tics = 9,
	Reeps = 10,
	Urban = 11,
	/// <summary>
	/// FamilyTypeCount equals the number of families (12); keep it last.
	/// </summary>
	FamilyTypeCount = 12,
}
