/*
 * Snaps the scroll view on this object to item 0 when it starts.
 */
using UnityEngine;

public class JumpOnStart : MonoBehaviour {

	void Start ()
	{
		GetComponent<ScrollRectSnapToTargetJust>().JumpToIndex(0);
	}
}
