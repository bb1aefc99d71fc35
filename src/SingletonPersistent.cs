using UnityEngine;

/// <summary>
/// Base of the managers that live for the whole run. Instance finds the object like Singleton does
/// and keeps its root across scene loads. OnEnable, which no subclass hides (several declare their
/// own Awake), does the same when the object wakes, and removes a second copy.
/// </summary>
public class SingletonPersistent<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
				if (instance != null)
				{
					DontDestroyOnLoad(instance.transform.root.gameObject);
				}
			}
			return instance;
		}
	}

	protected virtual void OnEnable()
	{
		if (instance == null)
		{
			instance = this as T;
			DontDestroyOnLoad(transform.root.gameObject);
		}
		else if (instance != this)
		{
			// A scene that brings its own copy of a manager already kept from an earlier scene.
			Debug.Log("Destroying duplicate " + typeof(T).Name);
			Destroy(gameObject);
		}
	}
}
