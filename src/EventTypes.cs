/// <summary>
/// Event kinds numbered from 1, so a zero value names no member.
/// </summary>
public enum EventTypes : int
{
	Daily = 1,
	Weekly = 2,
	Special = 3,
}
