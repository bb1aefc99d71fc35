using System;
using UnityEngine;

/// <summary>
/// The path sections that lead to one quest on the map, in the order they light up.
/// </summary>
[Serializable]
public class QuestPath
{
	public int questID;
	public GameObject[] pathSections;
}
