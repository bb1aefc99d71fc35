/*
 * Shows a loading panel with a spinning icon. The panel hides itself after 20 seconds or when
 * GameManager reports the connection is lost.
 */
using UnityEngine;

//Loading screen manager
public class LoadingScreenUIManager : Singleton<LoadingScreenUIManager>
{
	public GameObject loadingPanel;
	public Transform loadingSpinnerTransform;

	public int spinnerSpeed = 150;

	private float loadingPanelTimer = 0f;
	private float loadingPanelTimeoutLimit = 20f;

	
	void OnEnable()
	{
		// Subscription is paired with the removal in OnDisable, so a disabled manager gets no
		// connection events.
		GameManager.onIsConnected += ConnectionStatusChanged;
	}
    
	void OnDisable()
	{
		GameManager.onIsConnected -= ConnectionStatusChanged;
	}
    
	void Update()
	{
		if (loadingPanel.activeSelf)
		{
			loadingPanelTimer += Time.deltaTime;

			// Timer counts only while the panel is active; Loading resets it.
			if (loadingPanelTimer > loadingPanelTimeoutLimit)
			{
				Debug.LogError("Loading Timeout, something went wrong");				
				Loading(false);
			}

			if (loadingSpinnerTransform != null)
				loadingSpinnerTransform.Rotate(0f, 0f, Time.deltaTime * -spinnerSpeed);
		}
	}

	public void Init()
	{

	}

	void ConnectionStatusChanged(bool isConnected)
	{
		if (!isConnected)
			Loading(false);
	}
	

	public void Loading(bool show)
	{
		// Reset on every call, so each show gets the full timeout.
		loadingPanelTimer = 0f;
		loadingPanel.SetActive(show);
	}
}
