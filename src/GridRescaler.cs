/*
 * When the object wakes, sets the grid's cell size from the reference resolution of the 2DCanvas
 * scaler, giving one third of its width and keeping the reference aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridRescaler : MonoBehaviour
{
	GridLayoutGroup gridLayoutGroup;
	Vector2 originalGridSize;
	Vector2 defaultRefResolution;
	CanvasScaler canvasScaler;

	float heightAdjustment = 2048f / 1334f;
	float widthAdjustment = 1536f / 750f;

	void Awake()
	{
		heightAdjustment = Screen.height / 1334f;
		widthAdjustment = Screen.width / 750f;

		gridLayoutGroup = gameObject.GetComponent<GridLayoutGroup> ();
		originalGridSize = gridLayoutGroup.cellSize;
		canvasScaler = GameObject.Find ("2DCanvas").GetComponent<CanvasScaler> ();
		defaultRefResolution = canvasScaler.referenceResolution;

		AdjustGridDimensions ();
	}

	public void AdjustGridDimensions()
	{
		int newWidth = Mathf.RoundToInt (defaultRefResolution.x/3);
		// For a 750 by 1334 reference, the width is 250 and the height is round(250*1334/750) =
		// round(444.67) = 445.
		int newHeight = Mathf.RoundToInt(newWidth * defaultRefResolution.y/ defaultRefResolution.x);
		gridLayoutGroup.cellSize = new Vector2 (newWidth, newHeight);
	}
}
