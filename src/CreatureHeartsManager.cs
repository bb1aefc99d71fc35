/*
 * Fills a grid with heart icons for a creature and destroys them on request. Each
 * DisplayCreatureHearts call adds hearts to the tracked list, and ClearCreatureHearts destroys all
 * tracked hearts and empties it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreatureHeartsManager : MonoBehaviour
{
	public GameObject gridParent;
	public GameObject creatureHeartPrefab;
	private List<GameObject> hearts;
	
	/// <summary>
	/// Adds one heart per level. The first `durability` hearts use the sprite at index `level` and
	/// the rest use sprite 0; for example, level 3 with durability 2 gives two level-3 hearts and
	/// one index-0 heart. Hearts from earlier calls stay until ClearCreatureHearts runs.
	/// </summary>
	public void DisplayCreatureHearts(int durability, int level)
	{
		if(hearts == null)
		{
			hearts = new List<GameObject>();
		}
		
		for(int i = 0; i < level; i++)
		{
			GameObject newHeart = (GameObject)Instantiate(creatureHeartPrefab);
			newHeart.transform.SetParent(gridParent.transform, false);

			if(i < durability)
			{
				newHeart.GetComponent<UnityEngine.UI.Image>().sprite = SingletonPersistent<GameManager>.Instance.creatureHeartLevelSprites[level];
			}
			else
			{
				newHeart.GetComponent<UnityEngine.UI.Image>().sprite = SingletonPersistent<GameManager>.Instance.creatureHeartLevelSprites[0];
			}
			hearts.Add(newHeart);
		}

	}

	public void ClearCreatureHearts()
	{
		// The list is created on the first display, so clearing before any display does nothing.
		if(hearts != null)
		{
			for(int i = 0; i < hearts.Count; i++)
			{
				Destroy(hearts[i]);
			}

			hearts.Clear();
		}
	}

}
