/// <summary>
/// A pack's ticket. The tiers index playerStats.currentTickets; None is no ticket.
/// </summary>
public enum TicketType : int
{
	None = -1,
	Bronze = 0,
	Silver = 1,
	Gold = 2,
}
