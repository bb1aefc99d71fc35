/*
 * Holds a collections panel and an entry prefab, with back and menu button handlers whose bodies
 * are empty.
 */
using UnityEngine;

public class CollectionsContentScreenUIManager : Singleton<CollectionsContentScreenUIManager> 
{

	public GameObject collectionsContentPanel;

	public GameObject collectionsCardEntryPrefab;


	public void CollectionsContentBackButtonPressed()
	{

	}

    public void CollectionsContentMenuButtonPressed()
    {

    }

}
