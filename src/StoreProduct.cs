/*
 * Serializable store product with store and display identifiers, amount, USD price, in-game
 * currency type, and feature and enabled flags.
 */
using System;

[Serializable]
public class StoreProduct
{
	public int id;
	public string referenceName;
	public string productID;
	public string displayName;
	public string description;
	public string imageName;
	public int amount;
	public float priceUSD;
	public InGameCurrency currencyType;
	public bool isFeature;
	public bool isEnabled;
}
