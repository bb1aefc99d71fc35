/// <summary>
/// Who stole a creature key. A struct, so a default value can be filled field by field.
/// </summary>
public struct KeyStealer
{
	public string stealerName;
	public string stealerUserID;
}
