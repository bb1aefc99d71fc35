/*
 * Builds one dot per page under displayRect and colors the selected dot white and the rest gray.
 * InitWithDotCount must run before UpdateWithSelectedIndex, which reads the list it creates.
 */
using UnityEngine;
using System.Collections.Generic;

public class PaginationDotView : MonoBehaviour {

	public RectTransform displayRect;
	public GameObject dotPrefab;

	public float spacing;

	private List<GameObject> dotImages;

	public void InitWithDotCount(int c) {
		// Reset destroys the old dot objects, and the new list then replaces the old one.
		Reset ();
		dotImages = new List<GameObject>();
		for (int i = 0; i < c; i++) {
			GameObject newDot = Instantiate (dotPrefab);
			newDot.transform.SetParent (displayRect.transform);
			newDot.transform.localScale = Vector3.one;
			dotImages.Add (newDot);
			// After the loop, dot 0 is white; with a count of 0 nothing is colored.
			UpdateWithSelectedIndex (0);
		}
	}

	public void UpdateWithSelectedIndex(int i) {
		// An index outside the list leaves every dot gray.
		for (int x = 0; x < dotImages.Count; x++) {
			if (x == i) {
				dotImages [x].GetComponent<UnityEngine.UI.Image> ().color = Color.white;
			}
			else {
				dotImages [x].GetComponent<UnityEngine.UI.Image> ().color = Color.gray;
			}
		}
	}

	public void Reset() {
		if (dotImages != null) {
			for (int i = 0; i < dotImages.Count; i++) {
				Destroy (dotImages [i]);
			}
		}
	}
}
