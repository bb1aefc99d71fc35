/*
 * Serializable card record holding identity, combat stats with their bonus and max values, range,
 * faction and family, creature fragment data, stack quantity, an enabled flag and a sleep time.
 * The copy constructor copies these fields into a new instance.
 */
using System;

[Serializable]
public class Card
{
	public int deckIndex;

	public CardType cardType;
	public int cardID;
	public string cardName;
	public string fileName;
	public string cardDescription;

	public int attack;
	public int attackBonus;
	public int attackMax;
	public int defense;
	public int defenseBonus;
	public int defenseMax;

	public RangeType range;


	public int rarity;


	public int ability;


	public int health;


	public int deckCost;

	public int evolution;

	public int level;
	public int xp;

	public FactionType faction;
	public FamilyType family;

	//Creature Fragments
	public int[] creaturePieces;
	public int creatureWidth;
	public int creatureHeight;
	public int creatureDurability;
	public CreatureStatus creatureStatus;

	public int stackCardQuantity;
	public float imageAnchor;

	public bool isEnabled;
	public DateTime sleep;

	public Card()
	{
	}

	//Copy Constructor
	public Card(Card oldCard)
	{
		// Strings are immutable and DateTime is a value type, so these copied fields stay
		// independent of the source card.
		deckIndex = oldCard.deckIndex;
		cardType = oldCard.cardType;
		cardID = oldCard.cardID;
		cardName = oldCard.cardName;
		fileName = oldCard.fileName;
		cardDescription = oldCard.cardDescription;
		attack = oldCard.attack;
		attackBonus = oldCard.attackBonus;
		attackMax = oldCard.attackMax;
		defense = oldCard.defense;
		defenseBonus = oldCard.defenseBonus;
		defenseMax = oldCard.defenseMax;
		range = oldCard.range;
		rarity = oldCard.rarity;
		ability = oldCard.ability;
		health = oldCard.health;
		deckCost = oldCard.deckCost;
		evolution = oldCard.evolution;
		level = oldCard.level;
		xp = oldCard.xp;
		faction = oldCard.faction;
		family = oldCard.family;

		// Only the array reference is copied, so both cards share one creaturePieces array, and a
		// change to an element shows in both.
		creaturePieces = oldCard.creaturePieces;
		creatureWidth = oldCard.creatureWidth;
		creatureHeight = oldCard.creatureHeight;
		creatureDurability = oldCard.creatureDurability;
		creatureStatus = oldCard.creatureStatus;

		stackCardQuantity = oldCard.stackCardQuantity;

		isEnabled = oldCard.isEnabled;
		sleep = oldCard.sleep;

	}
}
