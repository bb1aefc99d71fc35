using UnityEngine;

/// <summary>
/// Base of the per-scene managers. Instance finds the scene's object on first use, and again once
/// that object is destroyed, so it works from other objects' Awake and needs no Awake of its own
/// (many subclasses declare their own private Awake).
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			// A destroyed object compares equal to null, so the next scene's manager is found
			// afresh.
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			return instance;
		}
	}
}
