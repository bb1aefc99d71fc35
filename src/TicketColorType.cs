/// <summary>
/// Ticket tiers as reward ids; they index UIManager.ticketColors.
/// </summary>
public enum TicketColorType : int
{
	Brass = 0,
	Silver = 1,
	Gold = 2,
}
