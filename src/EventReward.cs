/// <summary>
/// Plain reward record with event type, tier, percent, and ticket, candy and fish head values.
/// </summary>
public class EventReward
{
	public int id;
	public string displayName;

	public int percent;
	public int ticketValue;
	public TicketType ticketType;
	public int candyValue;
	public int fishheadValue;
	public EventTypes eventType;
	public int tier;
}
