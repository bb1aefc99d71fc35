/// <summary>
/// Where a help box's text sits relative to its marker.
/// </summary>
public enum HelpBoxTextBoxSimplePosition : int
{
	Centered = 0,
	Above = 1,
	Below = 2,
}
