/// <summary>
/// Sort direction; Ascending is 0, the value of an unset SortOrder field.
/// </summary>
public enum SortOrder : int
{
	Ascending = 0,
	Descending = 1,
}
