/*
 * Holds one event result as plain fields: its date, its rank, its score and a reward id.
 */
using System;

public struct EventResult
{
	public System.DateTime date;
	public int rank;
	public int score;
	public int rewardID;
}
