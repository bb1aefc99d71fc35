/// <summary>
/// Plain record locating a slot by land, region, area, step, row and column, and storing the card
/// details.
/// </summary>
public class FormationSlot
{
	public int slotID;
	public int slotLand;
	public int slotRegion;
	public int slotArea;
	public int slotStep;
	public int slotRow;
	public int slotColumn;

	public int slotCardID;
	public int slotCardType;
	public int slotCardLevel;
	public int slotCardQuantity;

	public int formationID;
}
