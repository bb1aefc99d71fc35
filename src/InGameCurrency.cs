/// <summary>
/// Soft is candy (coins), Hard is fishheads (gems). The server sends these ints, and they index
/// UIManager's currency sprites and colours.
/// </summary>
public enum InGameCurrency : int
{
	Soft = 0,
	Hard = 1,
}
