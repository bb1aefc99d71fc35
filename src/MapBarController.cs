/*
 * Draws a bar between two map nodes by aiming it at the end node and stretching it along z. The
 * inner progress cube's z scale shows the fill.
 */
using UnityEngine;

using UnityStandardAssets.ImageEffects;

public class MapBarController : MonoBehaviour {

	public GameObject progressBarCube;
	public GameObject barBackgroundCube;
	public GameObject startNode;
	public GameObject endNode;
	
	void Start () {
	}

	public void DrawPath(GameObject start, GameObject end)
	{
		startNode = start;
		endNode = end;
		
		transform.LookAt(endNode.transform);
		// The z scale equals the world distance between the nodes; for example, nodes 4 units
		// apart give a z scale of 4.
		transform.localScale = new Vector3(1f,1f, Vector3.Distance(startNode.transform.position, endNode.transform.position) );
	}


	void Update () {
	}

	public void SetProgressBar(float newScale)
	{
		
		// Capped at 1, so 1.3 becomes 1; values below 1 are used as given.
		progressBarCube.transform.localScale = new Vector3 (1f, 1f, Mathf.Min(newScale, 1f));
	}
}
