/*
 * Serializable card pack definition: display text and localization keys, image locations, end
 * date, five weights, a cost with ticket and currency types, buy limit, priority and flags.
 */
using System;

[Serializable]
public class CardPack
{
	public int id;
	public string name;
	public string description;

	public DateTime endDate;
	public string bannerImageLoc;
	public string thumbnailImageLoc;
	public int weight1;
	public int weight2;
	public int weight3;
	public int weight4;
	public int weight5;
	public int cost;

	public int priority;

	public TicketType ticket;
	public InGameCurrency currency;

	public bool isFeatured;

	public int buyLimit;

	public bool isEnabled;

	public int freePackId;

	public int quantity;

	public bool isTutorialPack;

	public string nameKey;
	public string descriptionKey;
}
