/*
 * Collects player details into one shared SuperProperty and fans each game event out to whichever
 * analytics services GameManager's flags turn on: Google Analytics, Amplitude, DeltaDNA and
 * Facebook, plus an insight log on a NetworkController found in the scene. Initialize starts the
 * enabled services. Every SendEvent overload funnels into the six-argument one, which refreshes
 * the property, builds a key/value dictionary and hands it to Amplitude and DeltaDNA. Purchases
 * take a separate path with revenue and transaction events. Unity's focus, pause and quit messages
 * start or end Amplitude sessions and upload queued DeltaDNA events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DeltaDNA;

public class AnalyticsManager : SingletonPersistent<AnalyticsManager>
{
	/// <summary>
	/// Set once in Awake and may stay null; each send checks it before logging an insight event.
	/// </summary>
	private NetworkController currentNetworkController;


	/// <summary>
	/// Shared by every send path; each event copies these fields as they stand at the moment it is
	/// sent.
	/// </summary>
	public SuperProperty playerSuperProperty = new SuperProperty();


	/// <summary>
	/// Fills in the fixed player details; playerSuperProperty exists from construction, so events
	/// sent before Start still find it and details set earlier are kept.
	/// </summary>
	void Start()
	{
		playerSuperProperty.testGroup = GameManager.Instance.currentTestGroup;
		playerSuperProperty.language = Application.systemLanguage.ToString();
		playerSuperProperty.appVersion = GameManager.Instance.gameVersion;
		playerSuperProperty.platform = "ANDROID";
	}

	#region INIT
	/// <summary>
	/// Looks up the NetworkController only here, so one added to the scene after Awake is never
	/// picked up.
	/// </summary>
	void Awake ()
	{
		currentNetworkController = FindObjectOfType(typeof(NetworkController)) as NetworkController;
		DontDestroyOnLoad (this);
	}



	/// <summary>
	/// Initialize all the analytics that's going to be used.
	/// </summary>
	public void Initialize ()
	{
		// Each service starts only when its GameManager flag is set; the send methods read the
		// same flags before sending to a service.
		if (GameManager.Instance.useAnalyticsGoogle)
		{
			SA_Singleton<AndroidGoogleAnalytics>.instance.StartTracking();
			SA_Singleton<AndroidGoogleAnalytics>.instance.EnableAdvertisingIdCollection(true);
		}

		if (GameManager.Instance.useAnalyticsAmplitude)
		{
			Amplitude amplitudeInstance = Amplitude.Instance;
			amplitudeInstance.logging = false;
			amplitudeInstance.init("YOUR_AMPLITUDE_API_KEY");
		}

		if (GameManager.Instance.useAnalyticsDeltaDNA)
		{
			DeltaDNA.Singleton<DDNA>.Instance.Settings.DebugMode = false;
			DeltaDNA.Singleton<DDNA>.Instance.ClientVersion = "1.0.0";
			// Either the current server being Development or the useDevelopmentServer override
			// selects the dev environment key; every other case uses the live key, with the same
			// collect and engage hosts and an SDK-generated user ID.
			if (GameManager.Instance.currentServer == ServerType.Development || GameManager.Instance.useDevelopmentServer)
			{
				DeltaDNA.Singleton<DDNA>.Instance.StartSDK
					("YOUR_DELTADNA_DEV_ENVIRONMENT_KEY", 
						"http://collectXXXXX.deltadna.net/collect/api", 
						"http://engageXXXXX.deltadna.net", 
						DDNA.AUTO_GENERATED_USER_ID);
			}
			else
			{
				DeltaDNA.Singleton<DDNA>.Instance.StartSDK
					("YOUR_DELTADNA_LIVE_ENVIRONMENT_KEY", 
						"http://collectXXXXX.deltadna.net/collect/api", 
						"http://engageXXXXX.deltadna.net", 
						DDNA.AUTO_GENERATED_USER_ID);
			}

		}


	}
	#endregion

	#region EVENT_SENDING
	/// <summary>
	/// Sending events with no value or parameters.
	/// </summary>
	/// <param name="description">Description.</param>
	public void SendEvent(string description)
	{
		// -1 is the "no value" marker: the main overload then leaves out the value key and calls
		// Google and Facebook without a value.
		SendEvent (description, -1);
	}

	/// <summary>
	/// This function allows for sending event with value
	/// </summary>
	/// <param name="description">Description.</param>
	/// <param name="value">Value.</param>
	public void SendEvent(string description, int _value)
	{
		SendEvent (description, _value, string.Empty, string.Empty, string.Empty, string.Empty);
	}

	/// <summary>
	/// This function allows for sending event with string parameters
	/// </summary>
	/// <param name="description">Description.</param>
	/// <param name="parameter">Parameter.</param>
	public void SendEvent(string description, string parameter)
	{
		// The string-parameter overloads pass a value of 1, so their events do carry value=1; e.g.
		// SendEvent("shop_open", "gems") sends value 1 and customString1 "gems".
		SendEvent (description, 1, parameter, string.Empty, string.Empty, string.Empty);
	}

	/// <summary>
	/// This function allows for sending event with 2 string parameters
	/// </summary>
	/// <param name="description">Description.</param>
	/// <param name="parameter1">Parameter1.</param>
	/// <param name="parameter2">Parameter2.</param>
	public void SendEvent(string description, string parameter, string parameter2)
	{
		SendEvent (description, 1, parameter, parameter2, string.Empty, string.Empty);
	}

	/// <summary>
	/// Sends the event with 3 string parameters.
	/// </summary>
	/// <param name="description">Description.</param>
	/// <param name="parameter">Parameter.</param>
	/// <param name="parameter2">Parameter2.</param>
	/// <param name="parameter3">Parameter3.</param>
	public void SendEvent(string description, string parameter, string parameter2, string parameter3)
	{
		SendEvent (description, 1 ,parameter, parameter2, parameter3, string.Empty);
	}

	/// <summary>
	/// Fills all four custom strings; any left empty are dropped by the main overload.
	/// </summary>
	public void SendEvent(string description, string parameter, string parameter2, string parameter3, string parameter4)
	{
		SendEvent (description, 1, parameter, parameter2, parameter3, parameter4);
	}


	/// <summary>
	/// Level, lifetime purchases and Facebook login are refreshed on every send, so each event
	/// reports the player's state at that moment rather than at startup.
	/// </summary>
	public void SendEvent(string description, int value, string parameter, string parameter2, string parameter3, string parameter4)
	{
		playerSuperProperty.playerLevel = GameManager.Instance.playerStats.currentLevel;
		playerSuperProperty.lifetimeSpendValue = GameManager.Instance.playerStats.lifetimeSpendValue;
		playerSuperProperty.lifetimePurchaseNumber = GameManager.Instance.playerStats.lifetimePurchaseNumber;
		playerSuperProperty.connectedToFacebook = SocialManager.Instance.IsFBLoggedIn();

		if (currentNetworkController != null)
		{
			currentNetworkController.LogInsightEvent (description);
		}



		// HasInstance keeps this path from touching the Google singleton before something has
		// created it; the description is passed twice under the fixed "GameEvent" category.
		if (GameManager.Instance.useAnalyticsGoogle && SA_Singleton<AndroidGoogleAnalytics>.HasInstance)
		{
			if (value != -1)
			{
				SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("GameEvent", description, description, value);
			}
			else
			{
				SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("GameEvent", description, description);
			}
		}

		// Eleven player fields are always present; value and the custom strings are appended only
		// when supplied, so SendEvent("level_up") sends 11 keys and SendEvent("x", 5) sends 12.
		Dictionary<string, object> eventValues = new Dictionary<string, object> (1);

		eventValues.Add ("accountID", playerSuperProperty.accountID);
		eventValues.Add ("platform", playerSuperProperty.platform);
		eventValues.Add ("dateStarted", playerSuperProperty.dateStarted);
		eventValues.Add ("lifetimePurchaseNumber", playerSuperProperty.lifetimePurchaseNumber);
		eventValues.Add ("lifetimeSpendValue", playerSuperProperty.lifetimeSpendValue);
		eventValues.Add ("playerLevel", playerSuperProperty.playerLevel);
		eventValues.Add ("campaignID", playerSuperProperty.campaignID);
		// The test group enum goes out as its integer value, not its name.
		eventValues.Add ("testGroup", (int) playerSuperProperty.testGroup);
		eventValues.Add ("connectedToFacebook", playerSuperProperty.connectedToFacebook);
		eventValues.Add ("language", playerSuperProperty.language);
		eventValues.Add ("appVersion", playerSuperProperty.appVersion);

		if (value != -1)
		{
			eventValues.Add ("value", value);
		}

		// Null and empty strings are both omitted, so an empty argument looks the same as an
		// absent one; a non-empty parameter2 still lands in customString2 even when parameter is
		// empty.
		if (!string.IsNullOrEmpty (parameter))
		{
			eventValues.Add ("customString1", parameter);
		}

		if (!string.IsNullOrEmpty (parameter2))
		{
			eventValues.Add ("customString2", parameter2);
		}

		if (!string.IsNullOrEmpty (parameter3))
		{
			eventValues.Add ("customString3", parameter3);
		}

		if (!string.IsNullOrEmpty (parameter4))
		{
			eventValues.Add ("customString4", parameter4);
		}

		if (GameManager.Instance.useAnalyticsAmplitude)
		{
			Amplitude amplitudeInstance = Amplitude.Instance;
			amplitudeInstance.logEvent (description, eventValues);
		}

		if (GameManager.Instance.useAnalyticsDeltaDNA)
		{
			// DeltaDNA takes its parameters through an EventBuilder, so the same dictionary is
			// copied into one entry by entry, with the description as the event name.
			var miEvent = new EventBuilder ();
			foreach (var eventValue in eventValues)
			{
				miEvent.AddParam (eventValue.Key, eventValue.Value);
			}
			
			DeltaDNA.Singleton<DDNA>.Instance.RecordEvent (description, miEvent);
		}

		// Facebook receives only the name and optional value, none of the player fields, and is
		// skipped until its SDK reports itself initialized.
		if (GameManager.Instance.useAnalyticsFB && Facebook.Unity.FB.IsInitialized)
		{
			if (value != -1)
			{
				Facebook.Unity.FB.LogAppEvent (description, value);
			}
			else
			{
				Facebook.Unity.FB.LogAppEvent (description);
			}
		}
	}

	//Overload method for sending download events
	public void SendEventDLDataSets(string description, int value = -1, int completedLoading = -1, int totalToLoadDataSets = -1)
	{
		// Only level and Facebook login are refreshed here; the lifetime purchase fields are
		// neither refreshed nor sent.
		playerSuperProperty.playerLevel = GameManager.Instance.playerStats.currentLevel;
		playerSuperProperty.connectedToFacebook = SocialManager.Instance.IsFBLoggedIn();

		if (currentNetworkController != null)
		{
			currentNetworkController.LogInsightEvent (description);
		}



		if (GameManager.Instance.useAnalyticsGoogle)
		{
			if (value != -1)
			{
				SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("GameEvent", description, description, value);
			}
			else
			{
				SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("GameEvent", description, description);
			}
		}

		// A smaller fixed set than SendEvent: six player fields, with appVersion read straight
		// from GameManager, plus the two loading counters, which are always present and arrive as
		// -1 when not given. value reaches only Google and Facebook, never the dictionary.
		Dictionary<string, object> eventValues = new Dictionary<string, object> (1);

		eventValues.Add ("accountID", playerSuperProperty.accountID);
		eventValues.Add ("platform", playerSuperProperty.platform);
		eventValues.Add ("testGroup", (int) playerSuperProperty.testGroup);
		eventValues.Add ("connectedToFacebook", playerSuperProperty.connectedToFacebook);
		eventValues.Add ("language", playerSuperProperty.language);
		eventValues.Add ("appVersion", GameManager.Instance.gameVersion);

		eventValues.Add ("completedLoadingDataSet", completedLoading);
		eventValues.Add ("totalToLoadDataSets", totalToLoadDataSets);

		if (GameManager.Instance.useAnalyticsAmplitude)
		{
			Amplitude amplitudeInstance = Amplitude.Instance;
			amplitudeInstance.logEvent (description, eventValues);
		}
		
		if (GameManager.Instance.useAnalyticsDeltaDNA)
		{
			var miEvent = new EventBuilder ();
			foreach (var eventValue in eventValues)
			{
				miEvent.AddParam (eventValue.Key, eventValue.Value);
			}
			
			DeltaDNA.Singleton<DDNA>.Instance.RecordEvent (description, miEvent);
		}
		
		if (GameManager.Instance.useAnalyticsFB && Facebook.Unity.FB.IsInitialized)
		{
			if (value != -1)
			{
				Facebook.Unity.FB.LogAppEvent (description, value);
			}
			else
			{
				Facebook.Unity.FB.LogAppEvent (description);
			}
		}
	}

	/// <summary>
	/// Nothing is sent when productID matches no entry in IAPManager's storeProducts, and each
	/// matching entry sends its own set. Amplitude gets a quantity of 1 at the USD price; Facebook
	/// and DeltaDNA get the local price and currency code from the IAP item with the same ID.
	/// </summary>
	public void SendPurchaseEvent(string productID)
	{
		playerSuperProperty.playerLevel = GameManager.Instance.playerStats.currentLevel;
		playerSuperProperty.lifetimeSpendValue = GameManager.Instance.playerStats.lifetimeSpendValue;
		playerSuperProperty.lifetimePurchaseNumber = GameManager.Instance.playerStats.lifetimePurchaseNumber;
		playerSuperProperty.connectedToFacebook = SocialManager.Instance.IsFBLoggedIn();

		foreach (StoreProduct product in IAPManager.Instance.storeProducts)
		{
			if (product.productID == productID)
			{
				if (GameManager.Instance.useAnalyticsAmplitude)
				{
					Amplitude.Instance.logRevenue(productID, 1, (double)product.priceUSD);
				}

				// Facebook gets the local price as a float with the item's isoCurrencySymbol, plus
				// a dictionary of the player fields, the product ID and the USD price.
				if (GameManager.Instance.useAnalyticsFB)
				{
					Dictionary<string, object> eventValues = new Dictionary<string, object> ();

					eventValues.Add ("productID", productID);
					eventValues.Add ("accountID", playerSuperProperty.accountID);
					eventValues.Add ("platform", playerSuperProperty.platform);
					eventValues.Add ("dateStarted", playerSuperProperty.dateStarted);
					eventValues.Add ("lifetimePurchaseNumber", playerSuperProperty.lifetimePurchaseNumber);
					eventValues.Add ("lifetimeSpendValue", playerSuperProperty.lifetimeSpendValue);
					eventValues.Add ("playerLevel", playerSuperProperty.playerLevel);
					eventValues.Add ("campaignID", playerSuperProperty.campaignID);
					eventValues.Add ("testGroup", (int) playerSuperProperty.testGroup);
					eventValues.Add ("connectedToFacebook", playerSuperProperty.connectedToFacebook);
					eventValues.Add ("language", playerSuperProperty.language);
					eventValues.Add ("productPriceUSD", product.priceUSD);

					Facebook.Unity.FB.LogPurchase((float)IAPManager.Instance.GetIAPItemById(productID).priceInLocalCurrency,
					                              IAPManager.Instance.GetIAPItemById(productID).isoCurrencySymbol, eventValues);
				}

				if (GameManager.Instance.useAnalyticsDeltaDNA)
				{
					// The USD price is truncated by the int cast after scaling, while the local
					// price is rounded with decimal.Round, which sends halves to the even
					// neighbour: 12.345 scales to 1234.5 and becomes 1234.
					decimal priceInLocalCurrency = IAPManager.Instance.GetIAPItemById(productID).priceInLocalCurrency;
					// Recorded as a transaction: the player receives product.amount of a virtual
					// currency named after the product, typed PREMIUM for hard currency and GRIND
					// otherwise, and spends the local price; transactionName uses the enum name,
					// e.g. "Purchase Hard".
					var miEvent = new EventBuilder ()
						.AddParam ("accountID", playerSuperProperty.accountID)
						.AddParam ("platform", playerSuperProperty.platform)
						.AddParam ("dateStarted", playerSuperProperty.dateStarted)
						.AddParam ("lifetimePurchaseNumber", playerSuperProperty.lifetimePurchaseNumber)
						.AddParam ("lifetimeSpendValue", playerSuperProperty.lifetimeSpendValue)
						.AddParam ("playerLevel", playerSuperProperty.playerLevel)
						.AddParam ("campaignID", playerSuperProperty.campaignID)
						.AddParam ("testGroup", (int) playerSuperProperty.testGroup)
						.AddParam ("connectedToFacebook", playerSuperProperty.connectedToFacebook)
						.AddParam ("language", playerSuperProperty.language)
						.AddParam ("productID", productID)
						.AddParam ("productPriceUSD", (int) (product.priceUSD * 100)) //*100 convert to whole cents
							.AddParam ("productsReceived", new ProductBuilder ().AddVirtualCurrency (product.displayName, (product.currencyType == InGameCurrency.Hard) ? "PREMIUM" : "GRIND", product.amount))
							.AddParam ("productsSpent", new ProductBuilder ().AddRealCurrency (
								IAPManager.Instance.GetIAPItemById(productID).isoCurrencySymbol, 
								(int)decimal.Round(priceInLocalCurrency * 100))) //*100 convert to whole cents
								.AddParam ("transactionType", "PURCHASE")
								.AddParam ("transactionName", "Purchase " + product.currencyType);
					
					DeltaDNA.Singleton<DDNA>.Instance.RecordEvent ("transaction", miEvent);
				}
			}
		}
	}
	#endregion

	#region USER_CONFIG

	/// <summary>
	/// DateTime.ToString uses the current culture's format, so the dateStarted text depends on the
	/// device locale.
	/// </summary>
	public void UpdateSuperProperty(string _userID, DateTime _dateStarted)
	{
		playerSuperProperty.accountID = _userID;
		playerSuperProperty.dateStarted = _dateStarted.ToString();
		Amplitude.Instance.setUserId (_userID); //This is where we log the user in
	}
	#endregion

	#region FOCUS_AND_PAUSE
	/// <summary>
	/// Unity sends this when the app gains or loses focus; only gaining focus with Amplitude
	/// enabled starts a new Amplitude session.
	/// </summary>
	public void OnApplicationFocus(bool focus)
	{
		if (focus && GameManager.Instance.useAnalyticsAmplitude)
		{
			Amplitude.Instance.startSession();
		}
	}

	public void OnApplicationPause(bool pause)
	{
		// The pause event is sent first, so it is recorded inside the Amplitude session and handed
		// to DeltaDNA before the session ends and Upload runs.
		if (pause)
		{
			SendEvent("on_app_pause");

			if (GameManager.Instance.useAnalyticsAmplitude)
			{
				Amplitude.Instance.endSession();
			}

			if (GameManager.Instance.useAnalyticsDeltaDNA)
			{
				DeltaDNA.Singleton<DDNA>.Instance.Upload ();
			}
		}
	}

	public void OnApplicationQuit()
	{
		// Same order as pause: the quit event is recorded before the DeltaDNA upload. The
		// Amplitude session is not ended here.
		SendEvent("on_app_quit");

		if (GameManager.Instance.useAnalyticsDeltaDNA)
		{
			DeltaDNA.Singleton<DDNA>.Instance.Upload ();
		}
	}
	#endregion

	/// <summary>
	/// The first attribution wins: campaignID is replaced only while it still holds the default
	/// "unidentified", so SetCampaignID("a") followed by SetCampaignID("b") leaves "a".
	/// </summary>
	public void SetCampaignID (string _campaignID)
	{
		if (playerSuperProperty.campaignID == "unidentified")
		{
			playerSuperProperty.campaignID = _campaignID;
		}
	}
}

/// <summary>
/// Player context attached to analytics events; AnalyticsManager holds the shared instance and
/// overwrites the level and purchase fields when it sends.
/// </summary>
public class SuperProperty
{
	public string accountID;
	/// <summary>
	/// "unidentified" is the value SetCampaignID checks for; any other value locks the campaign.
	/// </summary>
	public string campaignID = "unidentified";
	public string platform;
	public string dateStarted;
	public int lifetimeSpendValue;
	public int lifetimePurchaseNumber;
	public int playerLevel;
	public TestGroup testGroup;
	public bool connectedToFacebook;
	public string language;
	public string appVersion;
}
