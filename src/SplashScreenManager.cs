using UnityEngine;

/// <summary>
/// Shows the splash screen when the scene wakes.
/// </summary>
public class SplashScreenManager : MonoBehaviour {

	// Use this for initialization
	void Awake () {

        Singleton<SplashScreenUIManager>.Instance.ShowSplashScreen(true);

    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
