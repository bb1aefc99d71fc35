/// <summary>
/// The player's A/B test group, sent with analytics as its int.
/// </summary>
public enum TestGroup : int
{
	A = 0,
	B = 1,
}
