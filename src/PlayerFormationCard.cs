using System;

/// <summary>
/// One slot of the player's formation grid. cardIndex points into the current deck of cardType
/// (character, creature or stack card); None is an empty slot and CreaturePart a slot covered by
/// a creature. cardQuantity is the stack size of a stack card, otherwise 1.
/// </summary>
[Serializable]
public class PlayerFormationCard
{
	public int cardIndex;
	public CardType cardType;
	public int cardQuantity;
}
