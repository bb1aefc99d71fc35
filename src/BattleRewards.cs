/*
 * Bundles what a battle grants (xp, currencies and item IDs) into one value type, filled by a
 * single constructor.
 */
using UnityEngine;

public struct BattleRewards {
	public int xp;
	public int coins;
	public int gems;
	public int stackCardID;
	public int stackCardQuantity;
	public int creaturePieceID;
	public int characterCardID;
	public int shopItemID;
	public int ticketID;

	/// <summary>
	/// The last four IDs default to -1 when omitted, while the first five values must always be
	/// passed.
	/// </summary>
	public BattleRewards(int _xp, int _coins, int _gems, int _stackCardID, int _stackCardQuantity, int _creaturePiece = -1, int _characterCardID = -1, int _shopItemID = -1, int _ticketID = -1) {
		xp = _xp;
		coins = _coins;
		gems = _gems;
		stackCardID = _stackCardID;
		stackCardQuantity = _stackCardQuantity;
		creaturePieceID = _creaturePiece;
		characterCardID = _characterCardID;
		shopItemID = _shopItemID;
		ticketID = _ticketID;
	}
}
