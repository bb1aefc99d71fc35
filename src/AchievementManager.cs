/*
 * Connects to Google Play Games and unlocks achievements through the plugin singletons. Awake
 * subscribes to connection results. A successful connection clears NoToGooglePlayLogin, starts the
 * ad plugins if AppLovin is enabled, loads the five achievement records and unlocks the ones that
 * owned creatures already earn; a cancelled connection sets the flag to 1. Sign-in, sign-out and
 * unlock calls check the connection state first, and messages to the player go through
 * MessageScreenUIManager.
 */
using UnityEngine;

public class AchievementManager : SingletonPersistent<AchievementManager>
{

	public GPAchievement achievementFreeLivid;
	public GPAchievement achievementFreeLarium;
	public GPAchievement achievementFreeLotus;
	public GPAchievement achievementLocal9;
	public GPAchievement achievementIreneMonkeyFish;

	public void Init()
	{
	}

	void Start()
	{
	}

	void Awake()
	{
		// The handler is subscribed here so it receives connection results; nothing in this class
		// unsubscribes it.
		GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
	}

	public void InitializeAchievementManager()
	{
		// Connects only when the game opts into Google Play and the connection is not yet
		// initialized.
		if(GameManager.Instance.useGooglePlay)
		{
			if(!SA_Singleton<GooglePlayConnection>.instance.isInitialized)
			{
				SA_Singleton<GooglePlayConnection>.instance.connect();
			}
		}
	}

	public void ResetAchievements()
	{
		SA_Singleton<GooglePlayManager>.instance.ResetAllAchievements();
	}

	public void CompleteFirstAchievement()
	{
		// Unlocks the same ID that UpdateAchievement uses for FreeLarium.
		SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("CgkI5p7uxqwTEAIQAQ");
	}

	public void ClearAccount()
	{
		SA_Singleton<GooglePlusAPI>.instance.ClearDefaultAccount();
	}

	public void SignIntoGooglePlay()
	{
		// The enum's default value also counts as disconnected; any other state is reported as
		// already signed in.
		if(GooglePlayConnection.state == GPConnectionState.STATE_DISCONNECTED || GooglePlayConnection.state == default(GPConnectionState))
		{
			SA_Singleton<GooglePlayConnection>.instance.connect();
		}
		else
		{
			MessageScreenUIManager.Instance.ShowMessagePanel(true, "You are already Signed In.", true);
		}
	}

	public void SignOutOfGooglePlay()
	{
		// A connection in progress counts as signed in, so it is cleared as well, and
		// NoToGooglePlayLogin is stored as 1.
		if(GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED || GooglePlayConnection.state == GPConnectionState.STATE_CONNECTING)
		{
			SA_Singleton<GooglePlusAPI>.instance.ClearDefaultAccount();
			PlayerPrefs.SetInt("NoToGooglePlayLogin", 1);
			PlayerPrefs.Save();
			MessageScreenUIManager.Instance.ShowMessagePanel(true, "You have just Signed Out.", true);
		}
		else
		{
			MessageScreenUIManager.Instance.ShowMessagePanel(true, "You are already Signed Out.", true);
		}
	}

	void ActionConnectionResultReceived (GooglePlayConnectionResult result)
	{
		if(result.IsSuccess)
		{
			PlayerPrefs.SetInt("NoToGooglePlayLogin", 0);
			PlayerPrefs.Save();
			Debug.Log ("Connected to Google Play!");
			if(GameManager.Instance.useAppLovin)
			{
				AdvertisingManager.Instance.InitializeAdvertisingPlugins();
			}
			LoadGoogleAchievements();
		}
		else
		{
			Debug.Log("Connection to Google Play failed with code: " + result.code);
			// Only a cancel sets the flag; any other failure leaves it unchanged.
			if(result.IsCanceled)
			{
				PlayerPrefs.SetInt("NoToGooglePlayLogin", 1);
				PlayerPrefs.Save();
			}
		}
	}

	public void TurnOffGooglePlayLogin()
	{
		PlayerPrefs.SetInt("NoToGooglePlayLogin", 1);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Fills the five fields from the plugin by ID, then unlocks any achievements the player
	/// already qualifies for.
	/// </summary>
	public void LoadGoogleAchievements()
	{
		achievementFreeLivid = SA_Singleton<GooglePlayManager>.instance.GetAchievement("CgkI5p7uxqwTEAIQAg");
		achievementFreeLarium = SA_Singleton<GooglePlayManager>.instance.GetAchievement("CgkI5p7uxqwTEAIQAQ");
		achievementFreeLotus = SA_Singleton<GooglePlayManager>.instance.GetAchievement("CgkI5p7uxqwTEAIQAw");
		achievementLocal9 = SA_Singleton<GooglePlayManager>.instance.GetAchievement("CgkI5p7uxqwTEAIQBA");
		achievementIreneMonkeyFish = SA_Singleton<GooglePlayManager>.instance.GetAchievement("CgkI5p7uxqwTEAIQBQ");

		CheckForNotGottenAchievements();
	}
		
	public void UpdateAchievement(AchievementsListed _achievement)
	{
		// Without an initialized connection, nothing is unlocked or logged. Otherwise the log line
		// runs even when no case matches.
		if(!SA_Singleton<GooglePlayConnection>.instance.isInitialized)
			return;

		switch(_achievement)
		{
			case AchievementsListed.FreeLivid:
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("CgkI5p7uxqwTEAIQAg");
				break;
			case AchievementsListed.FreeLarium:
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("CgkI5p7uxqwTEAIQAQ");
				break;
			case AchievementsListed.FreeLotus:
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("CgkI5p7uxqwTEAIQAw");
				break;
			case AchievementsListed.Local9:
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("CgkI5p7uxqwTEAIQBA");
				break;
			case AchievementsListed.IreneMonkeyFish:
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById("CgkI5p7uxqwTEAIQBQ");
				break;
		}
		Debug.Log("Achievement unlocked: " + _achievement);
	}

	public void ShowAchievementUI()
	{
		SA_Singleton<GooglePlayManager>.instance.ShowAchievementsUI();
	}

	public void CheckForNotGottenAchievements()
	{
		// Creature indexes 0, 1 and 2 map to FreeLivid, FreeLarium and FreeLotus; Local9 and
		// IreneMonkeyFish are not checked here.
		if(GameManager.Instance.DoesPlayerHaveCreature(0))
		{
			UpdateAchievement(AchievementsListed.FreeLivid);
		}

		if(GameManager.Instance.DoesPlayerHaveCreature(1))
		{
			UpdateAchievement(AchievementsListed.FreeLarium);
		}

		if(GameManager.Instance.DoesPlayerHaveCreature(2))
		{
			UpdateAchievement(AchievementsListed.FreeLotus);
		}
	}

	public bool AchievementIsComplete(GPAchievement _achievement)
	{
		// An achievement counts as complete only when current steps exactly equal total steps.
		if(_achievement.currentSteps == _achievement.totalSteps)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
}
