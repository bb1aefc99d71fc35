/*
 * Spins the rect about its z axis by zRotationSpeed degrees every frame.
 */
using UnityEngine;

public class PVPSwirlController : MonoBehaviour {

	public RectTransform myRectTransform;
	public float zRotationSpeed = -5.0f;

	void Update() {
		myRectTransform.Rotate (0, 0, zRotationSpeed);
	}
}
