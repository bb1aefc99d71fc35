/*
 * Sets IsStartup, survives the load of level 1, and clears the flag and destroys itself one frame
 * after the next level load. MapManager.OnLevelWasLoaded reads the flag.
 */
using System.Collections;
using UnityEngine;

public class StartupManager : MonoBehaviour
{
    public static bool IsStartup { get; private set; }

    void Start()
    {
        IsStartup = true;

        DontDestroyOnLoad(gameObject);

        Application.LoadLevel(1);
    } 

    void OnLevelWasLoaded(int level)
    {
        StartCoroutine(DelayDestroy());
    }

    IEnumerator DelayDestroy()
    {
        yield return null;

        IsStartup = false;

        Destroy(gameObject);
    }
}
