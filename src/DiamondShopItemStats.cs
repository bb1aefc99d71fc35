/*
 * Serializable diamond shop entry with string price, title, description and icon name.
 */
using System;

[Serializable]
public class DiamondShopItemStats
{
	public string price;
	public string title;
	public string description;
	public string iconName;
}
