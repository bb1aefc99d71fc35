using System;

/// <summary>
/// A player to battle, as the server lists them. formation holds the grid row by row; an empty
/// slot is a card of type None.
/// </summary>
[Serializable]
public class PVPOpponent
{
	public string key;
	public string username;
	public int level;
	public int xp;
	public int leaderCardID;
	public int score;
	public int rank;

	public Card[] formation;
}
