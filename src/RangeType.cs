/// <summary>
/// Sent by the server; indexes GameManager.rangeIconSprites. The range sorts rely on
/// Short &lt; Medium &lt; Long; RandomOne and All are ability ranges.
/// </summary>
public enum RangeType : int
{
	Short = 0,
	Medium = 1,
	Long = 2,
	RandomOne = 3,
	All = 4,
}
