/*
 * Shows one image at a time from a list and advances to the next on each CycleImages call,
 * wrapping to the start.
 */
using UnityEngine;

public class CompressionTestManager : MonoBehaviour
{
	public GameObject[] images;
	private int currentImageIndex;

	void Start()
	{
		currentImageIndex = 0;
	}
	
	void Update()
	{

	}

	public void CycleImages()
	{
		currentImageIndex++;
		// With three images, index 2 advances to 3 and wraps to 0; since Start sets 0 without
		// showing anything, the first call shows image 1.
		if(currentImageIndex >= images.Length)
		{
			currentImageIndex = 0;
		}

		for(int i = 0; i < images.Length; i++)
		{
			images[i].SetActive(false);
		}

		images[currentImageIndex].SetActive(true);
	}

}
