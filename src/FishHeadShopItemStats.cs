/*
 * Serializable fish head shop entry with string price, title, description and image name.
 */
using System;

[Serializable]
public class FishHeadShopItemStats
{
	public string price;
	public string title;
	public string description;
	public string imageName;
}
