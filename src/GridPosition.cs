/*
 * Serializable row and column pair, set together by its constructor.
 */
using UnityEngine;

[System.Serializable]
public struct GridPosition {
	public int row;
	public int column;

	public GridPosition(int _row, int _column) {
		row = _row;
		column = _column;
	}
}
