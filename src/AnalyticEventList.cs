/// <summary>
/// Analytics event names, sent with ToString().
/// </summary>
public enum AnalyticEventList : int
{
	spend_hard_currency = 0,
}
