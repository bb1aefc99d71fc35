/*
 * Adds one star object per rarity point under a grid and later destroys them.
 */
using UnityEngine;
using System.Collections.Generic;

public class RarityStarsManager : MonoBehaviour {

	public GameObject gridParent;
	public GameObject starPrefab;
	public List<GameObject>stars;

	public void DisplayRarityStars(int rarity) {
		// Stars are appended to the existing ones, so ClearRarityStars must run first to redraw;
		// zero or negative rarity adds none.
		for (int i = 0; i < rarity; i++) {
			GameObject newStar = GameObject.Instantiate (starPrefab);
			// Passing false keeps the prefab's local layout values under the grid.
			newStar.transform.SetParent (gridParent.transform, false);
			stars.Add (newStar);
		}
	}

	public void ClearRarityStars() {
		for (int i = 0; i < stars.Count; i++) {
			Destroy (stars [i]);
		}
		stars.Clear ();
	}
}
