/*
 * Runs the client side of a PlayerIO lobby: it logs in, joins a "MainRoom" room, sends typed
 * request messages, and routes the typed replies into GameManager and the UI managers. Start calls
 * Initiate. Authenticate, Reconnect or ConnectToDatabase then call ConnectLobby, which runs
 * PlayerIO.Authenticate and CreateJoinRoom. Once the room connection exists, ConnectLobby hooks
 * HandleLobbyMessage and HandleLobbyDisconnect and runs an optional follow-up action. Replies
 * carry positional fields and JSON strings, which HandlePlayerObject, SetPlayerDeck and the other
 * Handle methods turn into stats, decks and formations. Static game data is read straight from
 * BigDB tables by the Get methods. LobbyConnection and LobbyClient are the shared state the
 * senders test, and Update counts a timeout while checkForConnection is set and no connection is
 * up.
 */
using UnityEngine;
using System.Linq;
using PlayerIOClient;
using Velnorel.MiniJSON;
using System.Collections.Generic;
using System;
using UnityEngine.CrashLog;

/// <summary>
/// MonoBehaviour that keeps the lobby connection for the whole session. Start marks its GameObject
/// with DontDestroyOnLoad, so one instance outlives scene loads.
/// </summary>
public class NetworkController : MonoBehaviour {

	/// <summary>
	/// Marker some replies put in field 0 on failure. Only GameStartedResult and
	/// ContinueBattleResult compare against it; the other cases test for resultSuccess, so any
	/// other text counts as failure there.
	/// </summary>
	private const string resultFail="ResultFail";
	/// <summary>
	/// Most reply cases compare field 0 of the message with this text and treat everything else as
	/// failure.
	/// </summary>
	private const string resultSuccess="ResultSuccess";
	/// <summary>
	/// Only platformAndroid is ever assigned to platform, in Initiate. GetGlobalVariablesData
	/// appends that value to the game version when it checks the version.
	/// </summary>
	private const string platformIOS="ios";
	private const string platformAndroid="android";
	private const string platformDesktop = "desktop";

	/// <summary>
	/// Set to true when CreateAccountSuccess or LoginSuccess is handled. Nothing in this class sets
	/// it back to false, even after a disconnect.
	/// </summary>
	public bool isAuthenticated;

	/// <summary>
	/// Indexed by (int)GameManager.Instance.currentServer in ConnectLobby, so that value has to be
	/// 0 or 1 to stay inside these two entries.
	/// </summary>
	private string[] serverGameIDs = {
		"YOUR_TEST_GAME_ID",
		"YOUR_LIVE_GAME_ID"
	};
	/// <summary>
	/// Port used with developmentServerIP to build DevServerEndpoint, and only when
	/// useDevelopmentServer is on.
	/// </summary>
	private int ServerEndpointPort = 8184;
	
	/// <summary>
	/// Cache filled lazily by the Instance getter.
	/// </summary>
	private static NetworkController _instance;
	
	/// <summary>
	/// Set in the PlayerIO authenticate callback before the room is joined, and cleared on
	/// disconnect. BigDB loads, push registration and insight events go through it.
	/// </summary>
	private Client LobbyClient;
	/// <summary>
	/// Built once in Initiate. Handed to each new client only while useDevelopmentServer is set.
	/// </summary>
	private ServerEndpoint DevServerEndpoint;

	/// <summary>
	/// Room connection used by every Send. A non-null value that reports Connected is what
	/// isConnected and the "Not connected" guards test.
	/// </summary>
	private Connection LobbyConnection;
	/// <summary>
	/// Starts true so that Update counts toward the timeout from the first frame until a connection
	/// appears. Failures, disconnects in the gameplay scene, LobbyDisconnect and non-ban login
	/// failures set it true again.
	/// </summary>
	private bool checkForConnection = true;
	
	/// <summary>
	/// Sent in the authentication message and appended to the game version when the version is
	/// checked.
	/// </summary>
	private string platform;
	
	
	/// <summary>
	/// Login kind, either "facebook" or "deviceID" when chosen here, paired with token.
	/// RequestAuthentication fills both, and CreateAccountSuccess saves them to PlayerPrefs again.
	/// </summary>
	private string connect;
	private string token;
	/// <summary>
	/// Set by AuthenticateWithFaction and sent as an int in the authentication message. Before that
	/// call it holds the enum's default value.
	/// </summary>
	private FactionType selectedFaction;

	/// <summary>
	/// Seconds spent without a connection, advanced by Update. Example: at 60 frames per second it
	/// takes about 1800 frames to reach the 30-second limit.
	/// </summary>
	private float networkTimeout					=0;
	/// <summary>
	/// The limit in seconds. A LoginFailure that is not a ban sets networkTimeout to 100, which is
	/// already over it, so the message appears on the next disconnected frame.
	/// </summary>
	private float networkTimeoutLimit				=30;

	/// <summary>
	/// Set only by LoginFailure. It is shown as a number in the timeout message, so before any
	/// failure that message reports the enum's value 0.
	/// </summary>
	private ServerErrorCode currentServerError;
	/// <summary>
	/// Once a Banned login failure sets this, HandleLobbyDisconnect returns at once. The ban panel
	/// then stays on screen and the timeout stays off.
	/// </summary>
	private bool banned = false;
	
	/// <summary>
	/// Initiate subscribes a handler that only logs.
	/// </summary>
	private event Action Authenticated;
	/// <summary>
	/// Creature-piece JSON kept from a CreatureCompletedResult until UpdatePlayersCreaturePieces
	/// applies it. An empty string means nothing is pending.
	/// </summary>
	private string lastCreaturePiecesDownloaded=string.Empty;
	
	/// <summary>
	/// Finds the scene's NetworkController the first time it is read and caches it. A later read
	/// calls FindObjectOfType again only if the cache holds null.
	/// </summary>
	private static NetworkController Instance{
		get{
			if(_instance==null){
				_instance = (NetworkController)FindObjectOfType(typeof(NetworkController));
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// DontDestroyOnLoad has to come before any scene change, or the connection and its event
	/// handlers would be lost with the scene.
	/// </summary>
	void Start () {
		Debug.Log ("Network Controller Start");
		DontDestroyOnLoad(gameObject);
		Initiate();
	}
	
	
	/// <summary>
	/// Sets up fixed state: the platform string, the optional development endpoint and a logging
	/// handler on Authenticated. ConnectLobby reads DevServerEndpoint under the same
	/// useDevelopmentServer flag, so the endpoint exists whenever it is used.
	/// </summary>
	private void Initiate(){
		platform = platformAndroid;
		if(GameManager.Instance.useDevelopmentServer){
			DevServerEndpoint = new ServerEndpoint(GameManager.Instance.developmentServerIP,ServerEndpointPort);
		}
		// Each call to Initiate adds another handler. Start calls it once per instance.
		Authenticated+=delegate {
			Debug.Log("Authenticated!");
		};
	}

	/// <summary>
	/// True only for a non-null connection that reports Connected. Update, Authenticate and
	/// ConnectLobby use the same test.
	/// </summary>
	public bool isConnected()
	{
		if(LobbyConnection != null && LobbyConnection.Connected) return true;
		return false;
	}
	
	/// <summary>
	/// Timeout watchdog. While checkForConnection is set, each frame without a connection adds
	/// Time.deltaTime. Reaching networkTimeoutLimit shows one localized cannot-connect panel with
	/// the last server error code, sends an analytics event and stops the watch. A frame with a
	/// live connection also stops the watch and resets the counter.
	/// </summary>
	void Update()
	{
		if (checkForConnection)
		{
			if (!isConnected()) {
				networkTimeout += Time.deltaTime;
				     
				if (networkTimeout >= networkTimeoutLimit)
				{
					// Example: with currentServerError still at its default the panel text ends in
					// " Code: 0". After a LoginFailure it ends in that failure's number.
					string description = I2.Loc.ScriptLocalization.Get("mCannotConnect") + " Code: " + ((int)currentServerError).ToString();
					MessageScreenUIManager.Instance.ShowMessagePanel(true,description,true);
					AnalyticsManager.Instance.SendEvent("not_connect_playerio", "Device Unique ID(next customString)", SystemInfo.deviceUniqueIdentifier);
					// Clearing the flag makes the panel fire only once. It stays off until a
					// failure, disconnect or LoginFailure sets checkForConnection again.
					checkForConnection = false;
					networkTimeout = 0;
				}
			} else {
				networkTimeout = 0;
				checkForConnection = false;
			}
		}

	}
	
	/// <summary>
	/// Connects with no follow-up action. In that case the join callback only stores the connection
	/// and hooks its events, and Update resets the timer once isConnected turns true.
	/// </summary>
	public void Reconnect(){
		Debug.Log ("Reconnect.");
		ConnectLobby();
	}

	/// <summary>
	/// Sends the authentication request at once if the room connection is up. Otherwise it connects
	/// first and passes RequestAuthentication as ConnectLobby's follow-up action, so the request
	/// goes out only after LobbyConnection has been set.
	/// </summary>
	public void Authenticate(){
		Debug.Log ("Authenticate");
		if(isConnected()){
			RequestAuthentication();
		}else{
			ConnectLobby (RequestAuthentication);
		}
	}

	/// <summary>
	/// The faction must be stored before Authenticate, because RequestAuthentication reads
	/// selectedFaction when it builds the message.
	/// </summary>
	public void AuthenticateWithFaction(FactionType faction){
		selectedFaction=faction;
		Authenticate();
	}

	/// <summary>
	/// Builds and sends the Authenticate request. It first makes sure a saved login kind and token
	/// exist; if not, it picks the Facebook user ID when logged in, or else the device's unique
	/// identifier, and saves that choice. The reply comes back as CreateAccountSuccess,
	/// LoginSuccess or LoginFailure in HandleLobbyMessage.
	/// </summary>
	private void RequestAuthentication(){
		
		connect=PlayerPrefs.GetString("connect",string.Empty);
		token=PlayerPrefs.GetString("token",string.Empty);
		
		// Both values must be saved. If either one is empty, both are chosen again and overwrite
		// what was stored.
		if(connect==string.Empty || token==string.Empty){
			if(SocialManager.Instance.IsFBLoggedIn()){
				token=SocialManager.Instance.GetFBUserID();
				connect="facebook";
			}else{
				token= SystemInfo.deviceUniqueIdentifier;
				connect="deviceID";
			}
			PlayerPrefs.SetString("connect",connect);
			PlayerPrefs.SetString("token",token);
			PlayerPrefs.Save();
		}
		
		// The token is passed as the crash-report user ID. This runs on every authentication
		// request, not only the first.
		CrashReporting.Init("YOUR_CRASH_REPORTING_APP_ID",GameManager.Instance.gameVersion, token);

		Debug.Log("Request authentication: "+connect);
		
		// The message type is the enum member's name as text, matching the way HandleLobbyMessage
		// reads reply types back by name.
		Message m = Message.Create(LobbyRequest.Authenticate.ToString());	

		string langCode = I2.Loc.LocalizationManager.CurrentLanguageCode;
		Debug.Log(langCode);
		
		// Fifteen values in a fixed order. They are sent by position, so adding, removing or
		// reordering any of them changes what the receiver reads at each index.
		m.Add(connect,token,GameManager.Instance.playerStats.playerName,platform,
		      SystemInfo.deviceUniqueIdentifier,SystemInfo.deviceModel,
		      SystemInfo.deviceName,SystemInfo.deviceType.ToString(),
		      SystemInfo.operatingSystem,
		      GameManager.Instance.gameVersion, (int)selectedFaction,GameManager.Instance.playerStats.leaderCardID,
		      GameManager.Instance.playerStats.useFBProfileImage,GameManager.Instance.firstLeaderCardID,
		      langCode);
		// Assumes LobbyConnection is set. Both callers reach this only after isConnected was true
		// or after the join callback stored the connection.
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Opens the lobby session in two async steps: PlayerIO.Authenticate gives a Client, and then
	/// CreateJoinRoom gives the room Connection. The optional success action runs at once if
	/// already connected, or after the join when not. If either step fails, checkForConnection is
	/// set again so the watchdog resumes.
	/// </summary>
	private void ConnectLobby(Action success = null){

		if(LobbyConnection != null && LobbyConnection.Connected){
			Debug.Log ("Game already has a server connection and is connected.");
			if (success != null) {
				success();
			}
			return;
		}

		// Old references are dropped before the new attempt. Until the callbacks fill them again,
		// every guarded sender reports "Not connected".
		LobbyConnection = null;
		LobbyClient = null;
		
		// The PlayerIO userId comes from the saved token alone. If none is saved it falls back the
		// same way RequestAuthentication does, but this fallback is not written to PlayerPrefs.
		string authKey = PlayerPrefs.GetString("token",string.Empty);
		if(authKey == string.Empty)
		{
			if(SocialManager.Instance.IsFBLoggedIn()){
				authKey=SocialManager.Instance.GetFBUserID();
			}else{
				authKey= SystemInfo.deviceUniqueIdentifier;
			}
		}
		
		Debug.Log ("Create a new lobby client. " + GameManager.Instance.currentServer);

		// Arguments in order: the game ID chosen by currentServer, the "public" connection ID, an
		// auth dictionary carrying only userId, no player-insight segments, then the success and
		// error callbacks.
		PlayerIO.Authenticate(
			serverGameIDs[(int)GameManager.Instance.currentServer],			//Game id
			"public",			//Connection id.
			new Dictionary<string, string>() {
				{ "userId", authKey },
			},
			null,
			delegate(Client client) {

				// The development server must be set on the client before CreateJoinRoom, so the
				// room is created on that server and not the default one.
				if(GameManager.Instance.useDevelopmentServer){
					client.Multiplayer.DevelopmentServer = DevServerEndpoint;
				}
			
				// LobbyClient is stored before the room join finishes. During that gap, methods
				// that test only LobbyClient, such as LogInsightEvent and RegisterPushEndpoint,
				// already work.
				LobbyClient = client;
				Debug.Log("Making room connection");
				HomeScreenUIManager.Instance.UpdateConnectionStatus("mConnecting");
				LobbyClient.Multiplayer.CreateJoinRoom(
					null,													//Generate a random room id.
					"MainRoom",												//The room type started on the server.
					false,													//Should the room be visible in the lobby?
					null,
					null,
					delegate(Connection connection) {
					
						// The handlers are attached to each new connection object. The previous
						// connection was already dropped, so handlers are not stacked on the same
						// object.
						LobbyConnection = connection;
						LobbyConnection.OnMessage += HandleLobbyMessage;
						LobbyConnection.OnDisconnect += HandleLobbyDisconnect;
						// The timer reset, status update and flag clear below happen only when a
						// follow-up action was given. Without one, Update clears the flag on its
						// next connected frame.
						if(success != null) {
							success();
							Debug.Log ("Server connection Success!!!!!!");
							checkForConnection = false;
							networkTimeout = 0;
							HomeScreenUIManager.Instance.UpdateConnectionStatus("mConnectionSuccess");
						}
					},
					delegate(PlayerIOError error) {
						// A failed room join restarts the watchdog and passes the error text to
						// GameManager.ServerConnectFailure. The success action does not run.
						checkForConnection = true;
						Debug.Log ("Server join failure: " + error.ToString());
						GameManager.Instance.ServerConnectFailure(error.ToString());
					});
			},
			delegate(PlayerIOError err) {
				// A failed PlayerIO authentication only logs and restarts the watchdog. No UI is
				// shown until the 30-second timeout.
				Debug.Log ("Connection Error: " + err.ToString());
				checkForConnection = true;
			}
		);
	}

	
	/// <summary>
	/// Handles the server dropping the room connection. A banned player is ignored entirely.
	/// Otherwise both references are cleared and GameManager.LostConnection gets the reason text.
	/// The watchdog restarts only in the main gameplay scene.
	/// </summary>
	private void HandleLobbyDisconnect(object sender, string error) {

		if(banned) return;

		Debug.Log("Disconnected from lobby: " + error.ToString());
		LobbyConnection = null;
		LobbyClient = null;

		if(GameManager.Instance.IsMainGameplayScene) checkForConnection = true;
		
		GameManager.Instance.LostConnection(error);
	}

	/// <summary>
	/// Closes the connection on request and turns the watchdog back on first. Unless something
	/// reconnects within networkTimeoutLimit seconds, the cannot-connect panel appears. LobbyClient
	/// is kept, so push and insight calls still have a client.
	/// </summary>
	public void LobbyDisconnect() {

		Debug.Log ("Disconnecting from lobby ");

		checkForConnection = true;

		if(LobbyConnection != null) {
			LobbyConnection.Disconnect();
			LobbyConnection = null;
		}

	}
	

	
	/// <summary>
	/// Central dispatcher for server replies. The message type string is turned into a LobbyMessage
	/// value, and types that do not match a member are ignored without a log beyond the first line.
	/// Each case reads fields by position, so the field layout must match the server's. Count
	/// checks guard the optional trailing fields.
	/// </summary>
	private void HandleLobbyMessage(object sender, Message message ) {
		Debug.Log("HandleLobbyMessage: " + message.Type.ToString() );


		LobbyMessage lobbyMessage;
		if(EnumExtension.EnumTryParse(message.Type, out lobbyMessage)){

			switch(lobbyMessage) {

			// New account: the chosen login kind and token are saved again, and then the player
			// object (field 0) and the database key (field 1) are applied before GameManager is
			// told the login finished.
			case LobbyMessage.CreateAccountSuccess:
				PlayerPrefs.SetString("connect",connect);
				PlayerPrefs.SetString("token",token);
				PlayerPrefs.Save();
				HandlePlayerObject(message.GetString(0));
				GameManager.Instance.playerStats.playerDBKey = message.GetString(1);
				GameManager.Instance.PlayerLoggedInAndDownloaded();
				isAuthenticated = true;
				break;
			
			// Existing account: field 0 is the player object, 1 the creature-piece JSON, 4 the
			// database key, and 5 the optional event-result JSON. Fields 2 and 3 are not read
			// here.
			case LobbyMessage.LoginSuccess:

				HandlePlayerObject(message.GetString(0));
				HandlePlayerCreaturePieces(message.GetString(1));
				GameManager.Instance.playerStats.playerDBKey = message.GetString(4);
				// More than five fields means field 5 exists. Older replies with five or fewer
				// simply skip the event results.
				if(message.Count > 5)
				{
					HandleEventRewards(message.GetString(5));
				}

				GameManager.Instance.PlayerLoggedInAndDownloaded();
				isAuthenticated = true;
				break;

			// Field 1 is the server error code. It is stored so the timeout panel can show it.
			case LobbyMessage.LoginFailure:
				currentServerError = (ServerErrorCode)message.GetInt(1);
				Debug.Log ("LobbyMessage.LoginFailure: " + currentServerError);
				// Ban: the connection is dropped, the watchdog is turned off and banned blocks the
				// disconnect handler, so only this panel with the ID from field 2 stays. This
				// panel passes false as its last argument, where every other panel here passes
				// true.
				if(currentServerError == ServerErrorCode.Banned)
				{
					banned = true;
					checkForConnection = false;
					LobbyConnection = null;
					networkTimeout = 0;
					MessageScreenUIManager.Instance.ShowMessagePanel(true, "Cannot connect, please email customer service with this ID: " + message.GetString(2),false);
				}
				else
				{
					// Other failures drop the connection and set the timer to 100, above the
					// 30-second limit. Example: on the very next Update, 100 plus deltaTime is at
					// least 30, so the cannot-connect panel shows at once with this code.
					checkForConnection = true;
					LobbyConnection = null;
					networkTimeout = 100;
				}
				break;

			// Only a failure is acted on here: a localized server-error panel and the splash
			// screen. A success reply does nothing.
			case LobbyMessage.GameStartedResult:
				if(message.GetString(0) == resultFail) {
					MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mServerError",true);
					SplashScreenUIManager.Instance.ShowSplashScreen(true);
				}
				break;

			// On success field 1 is the new name as a string. On failure the same field 1 is read
			// as an int error code, and it is only logged.
			case LobbyMessage.ChangePlayerNameResult:
				if(message.GetString(0) == resultSuccess) {
					GameManager.Instance.PlayerNameChanceReceived(message.GetString(1));
				}else{
					Debug.LogWarning ("Player's name was not set, server error: " + (ServerErrorCode)message.GetInt(1));
				}
				break;

			// A faction result sends back a full player object in field 1. It is applied before
			// PlayerFactionReceived, so GameManager sees the new state.
			case LobbyMessage.PlayerFactionResult:
				if(message.GetString(0) == resultSuccess) {
					HandlePlayerObject(message.GetString(1));
					GameManager.Instance.PlayerFactionReceived();
				}else{
					Debug.LogWarning ("Player's faction was not set, server error: " + (ServerErrorCode)message.GetInt(1));
				}
				break;

			// Field 1 is a JSON array. Each element goes through HandlePVPOpponent in order,
			// giving an array of the same length. On failure GameManager gets null instead of an
			// array, so that callback must handle null.
			case LobbyMessage.FindPVPOpponentsResult:
				if(message.GetString(0) == resultSuccess) {
					string json = message.GetString(1);
					List<object> opponentsObject = Json.Deserialize(json) as List<object>;
					PVPOpponent[] opponents = new PVPOpponent[opponentsObject.Count];
					
					for(int i = 0; i < opponentsObject.Count; i++)
					{
						opponents[i] = HandlePVPOpponent(opponentsObject[i]);
					}
					
					GameManager.Instance.PVPOpponentsRetrieved(opponents);
				}else{
					GameManager.Instance.PVPOpponentsRetrieved(null);
					Debug.Log (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			case LobbyMessage.UpdateFormationResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("UpdateFormationResult resultSuccess");
				}else{
					Debug.Log (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			// Success parses one opponent object. Both failure branches report false with an empty
			// PVPOpponent; the "NECost" branch differs only in skipping the log line.
			case LobbyMessage.PVPDetailsResult:
				if(message.GetString(0) == resultSuccess) {
					string json = message.GetString(1);
					PVPOpponent opponent = HandlePVPOpponent(Json.Deserialize(json));
					GameManager.Instance.PVPDetailsReceived(true,opponent);
				}else{
					if(message.GetString(1) == "NECost"){
						GameManager.Instance.PVPDetailsReceived(false,new PVPOpponent());
					}else{
						GameManager.Instance.PVPDetailsReceived(false,new PVPOpponent());
						Debug.Log (message.GetString(0) + " Description=" + message.GetString(1));
					}
				}
				break;

			// Success applies the returned player object (field 1) before reporting true. On
			// failure only NotEnoughGems shows a panel; other codes just report false.
			case LobbyMessage.PurchaseEnergyResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("Purchase Energy resultSuccess");
					HandlePlayerObject(message.GetString(1));
					GameManager.Instance.EnergyPurchaseResult(true);
				}else{
					GameManager.Instance.EnergyPurchaseResult(false);
					ServerErrorCode code = (ServerErrorCode)message.GetInt(1);
					if(code == ServerErrorCode.NotEnoughGems) {
						MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNotEnoughFishheads",true);
					}
				}
				break;

			// A validated purchase applies the player object in field 1. If a product ID is
			// present in field 2, an analytics purchase event is sent and a success popup is shown
			// using the first store product with that ID. The HUD is refreshed whether the
			// purchase succeeded or failed.
			case LobbyMessage.IAPPurchaseResult:
				if(message.GetString(0) == resultSuccess) {

					Debug.Log("IAP purchase success, receipt validated");
					HandlePlayerObject(message.GetString(1));
					if(message.Count > 2)
					{
						string productID = message.GetString(2);
						AnalyticsManager.Instance.SendPurchaseEvent(productID);
						foreach(StoreProduct s in IAPManager.Instance.storeProducts)
						{
							if(s.productID == productID)
							{
								StoreScreenUIManager.Instance.ShowPurchaseSuccess(s.currencyType, s.amount);
								break;
							}
						}
					}
				}else{
					Debug.Log("IAP purchase failed, receipt not validated");
				}
				
				HUDUIManager.Instance.RefreshHUD();
				break;

			case LobbyMessage.EnhanceCardResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("EnhanceCardResult resultSuccess");
					HandlePlayerObject(message.GetString(1));
					GameManager.Instance.CardEnhanceResponse(true);
				}else{
					GameManager.Instance.CardEnhanceResponse(false);
					Debug.Log (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			case LobbyMessage.SellCardsResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("SellCardResult resultSuccess");
					HandlePlayerObject(message.GetString(1));
					GameManager.Instance.CardSellResponse(true);
				}else{
					GameManager.Instance.CardSellResponse(false);
					Debug.Log (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			// Success with a non-empty card list applies the player object (field 2) and passes
			// the opened card IDs on. When the list string is empty, neither HandlePlayerObject
			// nor OpenCardPackResult runs.
			case LobbyMessage.OpenCardPackResult:

				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("OpenCardPackResult resultSuccess");
					string cards = message.GetString(1);
					
					if(cards != string.Empty){
						List<object> cardsObjects = Json.Deserialize(cards) as List<object>;
						
						int[] cardArray = new int[cardsObjects.Count];
						
						for(int i = 0; i < cardArray.Length; i++){
							// Each list element is turned to text and parsed, so any numeric type
							// the JSON parser returns is accepted, as long as its text is a plain
							// integer.
							int card = int.Parse(cardsObjects[i].ToString());
							cardArray[i] = card;
						}
						HandlePlayerObject(message.GetString(2));
						GameManager.Instance.OpenCardPackResult(true,cardArray);
					}
				}else{
					// Five known error codes each show their own panel. Any other code shows none,
					// but still reports false and logs.
					ServerErrorCode error = (ServerErrorCode)message.GetInt(1);
					if(error == ServerErrorCode.CardPackBuyLimitReached){
						MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNotPurchCardPack",true);
					}else if(error == ServerErrorCode.NotEnoughGems){
						MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNotEnoughRubies",true);
					}else if(error == ServerErrorCode.NotEnoughCoins){
						MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNotCandyForCardPack",true);
					}else if(error == ServerErrorCode.UnableToLoadCardPack){
						MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true,"mCardPackServerError",true);
					}else if(error == ServerErrorCode.UnableToLoadCharacterCardDB){
						MessageScreenUIManager.Instance.ShowMessagePanel(true, "Unable to load characters from server",true);
					}
					GameManager.Instance.OpenCardPackResult(false,null);
					Debug.Log(message.GetString(0) + " Description=" + (ServerErrorCode)message.GetInt(1));
				}
				
				break;

			// This reply carries the player object in field 3, not field 1 as in the other card
			// replies.
			case LobbyMessage.EvolveCardResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("EvolveCardResult resultSuccess");
					HandlePlayerObject(message.GetString(3));
					GameManager.Instance.CardEvolveResponse(true);
				}else{
					GameManager.Instance.CardEvolveResponse(false);
					Debug.Log (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			// Success passes the opponent formation JSON (field 1) and quest ID (field 2) to
			// HandleQuestDetails. Failure first hides the loading screen and returns to the home
			// screen and map, then shows a message chosen by the error code.
			case LobbyMessage.QuestDetailsResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log("Quest details received: " + message.GetInt(2));
					HandleQuestDetails(message.GetString(1), message.GetInt(2));
				}else{
					LoadingScreenUIManager.Instance.Loading(false);
					HomeScreenUIManager.Instance.ShowHomeScreen(true);
					MapManager.Instance.MoveToMapView();
					ServerErrorCode error = (ServerErrorCode)message.GetInt(1);
					Debug.Log (message.GetString(0) + " Description=" + error.ToString());
					if(error == ServerErrorCode.LockedQuest) {
						MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mQuestLocked",true);
					}else if(error == ServerErrorCode.UnableToLoadQuestOpponentFormation) {
						MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mNotFindQuestForm",true);
					}else{
						MessageScreenUIManager.Instance.ShowMessagePanelLocalized(true, "mErrorQuesting",true);
					}
				}
				break;

			// Only a failure is acted on here. NotEnoughEnergy and EmptyFormation go to their own
			// GameManager handlers, and any other code shows a generic panel.
			case LobbyMessage.StartBattleResult:
				if(message.GetString(0) != resultSuccess) {
					ServerErrorCode error = (ServerErrorCode)message.GetInt(1);
					Debug.Log (message.GetString(0) + " Description=" + error.ToString());
					if(error == ServerErrorCode.NotEnoughEnergy) {
						GameManager.Instance.StartBattleResultNoEnergy();
					}else if(error == ServerErrorCode.EmptyFormation){
						GameManager.Instance.StartBattleEmptyFormation();
					}else{
						MessageScreenUIManager.Instance.ShowMessagePanel(true, "Error starting battle, please restart the game and try again",true);
					}
				}
				break;

			// Battle reply layout: field 1 is the battle steps JSON, 2 the player object, and 4 a
			// flag for whether creature pieces must be reloaded. When that flag is false and there
			// are more than five fields, fields 5 to 9 are packed into one array and 10 to 12 are
			// passed on separately.
			case LobbyMessage.BattleResult:
				if(message.GetString(0) == resultSuccess) {

					bool leveledUp = false;
					int currentLevel = GameManager.Instance.playerStats.currentLevel;

					//capture this here before the player data is changed
					GameManager.Instance.preLevelUpPlayerXP = GameManager.Instance.playerStats.currentExperience;
					// playerLevels is indexed by level number, which works because
					// GetPlayerLevelStats puts a dummy entry at index 0. Example: at level 3 this
					// reads playerLevels[3], the third row loaded.
					GameManager.Instance.preLevelUpPlayerMaxXP = GameManager.Instance.playerLevels[currentLevel].xpToNextLevel;
					GameManager.Instance.preLevelUpPlayerQuestEnergy = GameManager.Instance.playerStats.currentQuestEnergy;
					GameManager.Instance.preLevelUpPlayerMaxQuestEnergy = GameManager.Instance.playerStats.maxQuestEnergy;

					// This overwrites playerStats, which is why the values above are saved first.
					HandlePlayerObject(message.GetString(2));
					
					// Example: level 4 before and 6 after gives true. Gaining several levels at
					// once still produces a single true.
					if (GameManager.Instance.playerStats.currentLevel > currentLevel){
						leveledUp = true;
					}
					HandleBattleResult(message.GetString(1),leveledUp);
					// When true, pieces are reloaded from BigDB by GetPlayersCreaturePieces, and
					// the event-point fields are not read.
					if(message.GetBoolean(4)){
						GetPlayersCreaturePieces();
					}else{
						//PVP battle points for event
						if(message.Count > 5)
						{
							int[] gameEffects = {message.GetInt(5),message.GetInt(6),message.GetInt(7),message.GetInt(8),message.GetInt(9)};
							GameManager.Instance.PVPBattlePointsEarnedResponse(gameEffects, message.GetInt(10), message.GetInt(11), message.GetInt(12));
						}
					}
				}else{
					ServerErrorCode error = (ServerErrorCode)message.GetInt(1);
					Debug.Log (message.GetString(0) + " Description=" + error.ToString());
				}
				break;

			// Only a failure is passed on; a success reply does nothing here.
			case LobbyMessage.ContinueBattleResult:
				if(message.GetString(0) == resultFail) {
					GameManager.Instance.ContinueBattleResult(false);
				}
				break;

			case LobbyMessage.ConnectFacebookAccountResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("Facebook connected to account");
					SocialManager.Instance.FacebookConnectResult(true);
				}else{
					Debug.LogWarning (message.GetString(0) + " Description:" + message.GetString(1));
					SocialManager.Instance.FacebookConnectResult(false);
				}
				break;

			// A valid creature ID applies the player object (field 1) at once. The piece JSON
			// (field 2) is only kept in lastCreaturePiecesDownloaded until
			// UpdatePlayersCreaturePieces is called.
			case LobbyMessage.CreatureCompletedResult:
				//check the id of the creature returned
				//return an id of -1 if the playerio db call has an error (need to restart)
				if(message.GetInt(0) != -1) {
					Debug.Log ("Creature completed " + message.GetInt(0));
					HandlePlayerObject(message.GetString(1));
					lastCreaturePiecesDownloaded = message.GetString(2);
					GameManager.Instance.CreatureCardCompleted(message.GetInt(0));
				}
				break;
				

			// Field 1 is a bool and field 2 a float, passed on as they are. A non-success reply is
			// ignored.
			case LobbyMessage.TimedEnergyRefill:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("Energy refill");
					GameManager.Instance.PlayerTimedEnergyRefillReceived(message.GetBoolean(1),message.GetFloat(2));
				}
				break;

			// No success marker here: field 0 is read directly as an int.
			case LobbyMessage.TimedCreatureRecharge:
				Debug.Log ("Creature durability recharge");
				GameManager.Instance.CreatureDurabilityRecharged(message.GetInt(0));
				break;

			// The third field is optional. Without it, CreatureKeyStolen gets an empty string for
			// the time.
			case LobbyMessage.KeyStolen:
				string timeSteal = string.Empty;
				if(message.Count > 2)
				{
					timeSteal = message.GetString(2);
				}
				GameManager.Instance.CreatureKeyStolen(message.GetInt(0),message.GetString(1),timeSteal);
				break;

			case LobbyMessage.FeedbackResult:
				GameManager.Instance.SendFeedbackResult();
				break;

			// A failure shows a panel, and ChangePlayerLeaderCardIDResult is called in both cases.
			case LobbyMessage.ChangeLeaderCardIDResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log("Leadercard changed success");
				}else{
					MessageScreenUIManager.Instance.ShowMessagePanel(true, "Unable to change your profile image to this card",true);
				}
				GameManager.Instance.ChangePlayerLeaderCardIDResult();
				break;

			case LobbyMessage.PVPMatchSaveResult:
				// Field 0 is passed to analytics as the saved match ID; nothing else happens.
				AnalyticsManager.Instance.SendEvent("battle_complete_id",message.GetString(0));
				break;

			case LobbyMessage.OpenDailyRewardResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("Daily reward open success");
				}else{
					Debug.LogWarning ("Daily reward open failed");
				}
				break;

			// Success passes the durability from field 1 and applies the player object in field 2.
			// Failure reports false with durability -1.
			case LobbyMessage.WakeCreatureResult:
				if(message.GetString(0) == resultSuccess) {
					int durability = message.GetInt(1);
					HandlePlayerObject(message.GetString(2));
					GameManager.Instance.CreatureWakeResult(true,durability);
				}else{
					GameManager.Instance.CreatureWakeResult(false, -1);
					ServerErrorCode errorCode = (ServerErrorCode)message.GetInt(1);
					Debug.LogWarning ("Unable to restore creature durability, error " + errorCode);
				}
				break;

			// The callback always runs. It reports true only when the player object in field 1 was
			// applied.
			case LobbyMessage.AdViewRewardResult:
				bool viewSuccess = false;
				if(message.GetString(0) == resultSuccess) {
					HandlePlayerObject(message.GetString(1));
					viewSuccess = true;
				}else{
					ServerErrorCode errorCode = (ServerErrorCode)message.GetInt(1);
					Debug.LogWarning ("Ad view reward failed " + errorCode);
				}
				GameManager.Instance.AdViewResult(viewSuccess);
				break;

			// Success reads the achievement ID and the two reward amounts from fields 2 to 4.
			// Failure reports false with all three set to zero.
			case LobbyMessage.AchievementGetResult:
				bool returnSuccess = false;
				if(message.GetString(0) == resultSuccess) {
					HandlePlayerObject(message.GetString(1));
					int achievementID = message.GetInt(2);
					int candyReward = message.GetInt(3);
					int gemReward = message.GetInt(4);
					returnSuccess = true;
					GameManager.Instance.AchievementResult(returnSuccess,achievementID,candyReward,gemReward);
				}else{
					GameManager.Instance.AchievementResult(returnSuccess,0,0,0);
				}
				break;


			// Debug: replaces all three decks from field 1, then clears the saved formation to
			// rows × columns empty slots. Example: 3 rows and 5 columns give 15 entries of type
			// None. If the global variables were never loaded, rows and columns may be 0 and the
			// formation array is empty.
			case LobbyMessage.DebugGiveAllCardsResult:
				if(message.GetString(0) == resultSuccess) {
					var playerDecks = Json.Deserialize(message.GetString(1)) as Dictionary<string, System.Object>;
					
					List<object> creatureDeck = playerDecks["creatureDeck"] as List<object>;
					List<object> stackDeck = playerDecks["stackDeck"] as List<object>;
					List<object> characterDeck = playerDecks["characterDeck"] as List<object>;
					
					SetPlayerDeck(CardType.Character, characterDeck);
					SetPlayerDeck(CardType.Creature, creatureDeck);
					SetPlayerDeck(CardType.StackCard, stackDeck);
					
					//clear the players saved formation
					PlayerFormationCard[] formation = new PlayerFormationCard[GameManager.Instance.formationRows * GameManager.Instance.formationColumns];
					
					for(int i = 0;i<formation.Length;i++)
					{
						PlayerFormationCard f = new PlayerFormationCard();
						f.cardType = CardType.None;
						formation[i] = f;
					}
					
					GameManager.Instance.PlayerFormationDownloaded(formation);
					
					HomeScreenUIManager.Instance.ShowDebugPanel(false);
					
					Debug.Log("DEBUG MODE: All cards added to player deck");
				}else{
					Debug.LogWarning (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;


			// Debug replies carry the new total, not an increase. It is assigned directly, and PvP
			// energy is set to its maximum on this side.
			case LobbyMessage.DebugRefillEnergyResult:
				if(message.GetString(0) == resultSuccess) {
					int newQuestEnergy = message.GetInt(1);
					GameManager.Instance.playerStats.currentQuestEnergy = newQuestEnergy;
					GameManager.Instance.playerStats.currentPvPEnergy = GameManager.Instance.maxPvPEnergy;
					HUDUIManager.Instance.RefreshHUD();
					HomeScreenUIManager.Instance.ShowDebugPanel(false);
				}else{
					Debug.LogWarning (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			// The new coin total in field 1 replaces the local value before the HUD refresh.
			case LobbyMessage.DebugGive50KCoinsResult:
				if(message.GetString(0) == resultSuccess) {
					int newCoins = message.GetInt(1);
					GameManager.Instance.playerStats.currentCoins = newCoins;
					HUDUIManager.Instance.RefreshHUD();
					HomeScreenUIManager.Instance.ShowDebugPanel(false);
				}else{
					Debug.LogWarning (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			// The new gem total in field 1 replaces the local value before the HUD refresh.
			case LobbyMessage.DebugGive100GemsResult:
				if(message.GetString(0) == resultSuccess) {
					int newGems = message.GetInt(1);
					GameManager.Instance.playerStats.currentGems = newGems;
					HUDUIManager.Instance.RefreshHUD();
					HomeScreenUIManager.Instance.ShowDebugPanel(false);
				}else{
					Debug.LogWarning (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			// Debug reset: applies the fresh player object, redraws quest progress and the HUD,
			// closes the debug and settings panels, and opens faction selection.
			case LobbyMessage.DebugResetAccountResult:
				if(message.GetString(0) == resultSuccess) {
					HandlePlayerObject(message.GetString(1));
					MapManager.Instance.UpdateQuestPathProgress();
					HUDUIManager.Instance.RefreshHUD();
					HomeScreenUIManager.Instance.ShowDebugPanel(false);
					HomeScreenUIManager.Instance.ShowSettingsPanel(false);
					FactionSelectionScreenUIManager.Instance.ShowFactionSelectionPanel(true);
				}else{
					Debug.LogWarning (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			case LobbyMessage.DebugCreateTestAccountsResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log("create test accounts success");
					HomeScreenUIManager.Instance.ShowDebugPanel(false);
				}else{
					Debug.LogWarning (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			// The piece JSON in field 1 is applied at once through HandlePlayerCreaturePieces, not
			// kept for later.
			case LobbyMessage.DebugGive5CreatureKeysResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("creature keys given");
					HandlePlayerCreaturePieces(message.GetString(1));
					HomeScreenUIManager.Instance.ShowDebugPanel(false);
				}else{
					Debug.LogWarning (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			case LobbyMessage.DebugCreateFakeScoresResult:
				if(message.GetString(0) == resultSuccess) {
					Debug.Log ("fake scores added");
				}else{
					Debug.LogWarning (message.GetString(0) + " Description=" + message.GetString(1));
				}
				break;

			default:break;
			}
		}
		
	}
	
	
	/// <summary>
	/// Rebuilds one player deck from its JSON list. For each entry it finds the master card with
	/// the same ID, builds a new Card from it, and overlays the per-player values for that card
	/// type. The finished array goes to the GameManager method for that type. If the master deck
	/// for the type is empty, it logs and returns without any callback, so the player's deck for
	/// that type is not replaced.
	/// </summary>
	private void SetPlayerDeck(CardType deckType, List<object> deckUserData) {

		Card[] masterDeck = new Card[0];

		switch(deckType) {
		case CardType.Character: masterDeck = GameManager.Instance.masterCharacterDeck; break;
		case CardType.Creature:	masterDeck = GameManager.Instance.masterCreatureDeck; break;
		case CardType.StackCard: masterDeck = GameManager.Instance.masterStackCardDeck; break;
		}
		
		if(masterDeck.Length <= 0) {
			Debug.LogError("Cannot get correct master deck for setting the player's deck");
			return;
		}

		Card[] deckCards = new Card[deckUserData.Count];
		
		for(int i = 0; i < deckCards.Length; i++) {

			Dictionary<string, System.Object> playerCard = deckUserData[i] as Dictionary<string, System.Object>;
			Card newCard = new Card();

			object idValue;
			
			// An entry without "id" becomes a None card but keeps its position. The array length
			// always equals the list length.
			if(playerCard.TryGetValue("id", out idValue)) {
				int cardID = int.Parse(idValue.ToString());
				
				// Stops at the first master card with a matching ID. If none matches, newCard
				// stays a plain new Card and only the overlays below are applied.
				foreach(Card masterCard in masterDeck) {
					if(masterCard.cardID == cardID) {
						newCard = new Card(masterCard);
						break;
					}
				}

				if(deckType == CardType.Character) {
					// The four character keys are read without a presence check. If one is
					// missing, idValue is null and ToString throws, so the server must always send
					// all four.
					playerCard.TryGetValue("evolution", out idValue);
					int cardEvolution = int.Parse(idValue.ToString());
					playerCard.TryGetValue("level", out idValue);
					int cardLevel = int.Parse(idValue.ToString());
					playerCard.TryGetValue("attackBonus", out idValue);
					int gainAttack = int.Parse(idValue.ToString());
					playerCard.TryGetValue("defenseBonus", out idValue);
					int gainDefense = int.Parse(idValue.ToString());

					newCard.evolution = cardEvolution;
					newCard.level = cardLevel;
					newCard.attackBonus = gainAttack;
					newCard.defenseBonus = gainDefense;
				}else if(deckType == CardType.Creature) {
					playerCard.TryGetValue("durability", out idValue);
					int cardDurability = int.Parse(idValue.ToString());
					playerCard.TryGetValue("level", out idValue);
					int cardLevel = int.Parse(idValue.ToString());

					// "sleep" is the one optional creature key. It is parsed with DateTime.Parse,
					// which uses the current culture's date format.
					if(playerCard.TryGetValue("sleep", out idValue))
					{
						DateTime cardSleep = DateTime.Parse(idValue.ToString());
						newCard.sleep = cardSleep;
					}

					newCard.creatureDurability = cardDurability;
					newCard.level = cardLevel;

				}else if (deckType == CardType.StackCard) {
					playerCard.TryGetValue("quantity", out idValue);
					int cardQuantity = int.Parse(idValue.ToString());
					
					newCard.stackCardQuantity = cardQuantity;
				}
			}else{
				//the deck index is set to blank so it will be not used in this deck
				newCard.cardType = CardType.None;
			}
			// deckIndex records the card's position in the server list. SellCards later sends it
			// back as "index".
			newCard.deckIndex = i;
			deckCards[i] = newCard;
			
		}
		
		switch(deckType) {
		case CardType.Character: GameManager.Instance.PlayerCharacterCardDeckDownloaded(deckCards); break;
		case CardType.Creature: GameManager.Instance.PlayerCreatureCardDeckDownloaded(deckCards); break;
		case CardType.StackCard: GameManager.Instance.PlayerStackCardDeckDownloaded(deckCards); break;
		}
	}

	/// <summary>
	/// Applies the creature pieces held back from the last CreatureCompletedResult, then clears
	/// them. A second call with nothing new does nothing.
	/// </summary>
	public void UpdatePlayersCreaturePieces(){
		
		if(lastCreaturePiecesDownloaded != string.Empty){
			HandlePlayerCreaturePieces(lastCreaturePiecesDownloaded);
			lastCreaturePiecesDownloaded = string.Empty;
		}
	}

	/// <summary>
	/// Turns a JSON array of piece IDs into ints for GameManager. An empty string is skipped
	/// without any callback.
	/// </summary>
	private void HandlePlayerCreaturePieces(string json){

		if(json != string.Empty) {
			List<object> playerPieces = Json.Deserialize(json) as List<object>;
			
			int[] creaturesPieceDownloaded = new int[playerPieces.Count];
			
			for(int i = 0; i < creaturesPieceDownloaded.Length; i++) {				
				int pieceID = int.Parse(playerPieces[i].ToString());
				creaturesPieceDownloaded[i] = pieceID;
			}
			
			GameManager.Instance.PlayerCreaturePiecesDownloaded(creaturesPieceDownloaded);
		}
	}

	/// <summary>
	/// Each event entry must contain date, rank, score and reward, because the indexer throws on a
	/// missing key. Values that fail to parse become 0, or DateTime.MinValue for the date, instead
	/// of throwing.
	/// </summary>
	private void HandleEventRewards(string json){
		if(json != string.Empty) {
			
			List<object> eventScores = Json.Deserialize(json) as List<object>;
			
			EventResult[] eventScoreArray = new EventResult[eventScores.Count];

			for(int i = 0; i < eventScores.Count; i++) {
				
				Dictionary<string, System.Object> eventEntry = eventScores[i] as Dictionary<string, System.Object>;
				
				EventResult scoreEntry = new EventResult();
				
				DateTime.TryParse(eventEntry["date"].ToString(),out scoreEntry.date);
				int.TryParse(eventEntry["rank"].ToString(),out scoreEntry.rank);
				int.TryParse(eventEntry["score"].ToString(),out scoreEntry.score);
				int.TryParse(eventEntry["reward"].ToString(),out scoreEntry.rewardID);
								
				eventScoreArray[i] = scoreEntry;
			}
			GameManager.Instance.PlayerEventResultsDownloaded(eventScoreArray);
		}
	}

	/// <summary>
	/// Applies a full player object JSON to the game. It reads the stats with defaults for the
	/// optional keys and sends them first. Then it sends opened card packs and tickets, rebuilds
	/// the three decks, builds the quest formation and PvP slots, and finally sends the saved
	/// formation. The keys read through the indexer (currentQuest, coins, username, the decks,
	/// tickets, pvpCreatureSlots, achievementRewards and others) must be present, or a
	/// KeyNotFoundException stops the update partway.
	/// </summary>
	private void HandlePlayerObject(string json) {
		Dictionary<string, System.Object> playerObject = Json.Deserialize(json) as Dictionary<string, System.Object>;
		
		int questSection;
		int questStep;
		int questEnergy;
		int coins;
		int gems;
		int level;
		int xp;
		// -1 is kept only when the key is missing. If the key exists but its text fails to parse,
		// TryParse sets the value to 0.
		int leaderCardID = -1;
		
		if(playerObject.ContainsKey("leaderCardID")){
			int.TryParse(playerObject["leaderCardID"].ToString(), out leaderCardID);
		}
		
		// TryParse writes 0 when parsing fails. A malformed number becomes zero rather than
		// stopping the update.
		int.TryParse(playerObject["currentQuest"].ToString(), out questSection);
		int.TryParse(playerObject["currentAreaCardsKilled"].ToString(), out questStep);
		int.TryParse(playerObject["questEnergy"].ToString(), out questEnergy);
		float pvpEnergy;
		float.TryParse(playerObject["PVPEnergy"].ToString(), out pvpEnergy);
		int.TryParse(playerObject["coins"].ToString(), out coins);
		int.TryParse(playerObject["gems"].ToString(), out gems);
		int.TryParse(playerObject["level"].ToString(), out level);
		int.TryParse(playerObject["XP"].ToString(), out xp);
		string userName = playerObject["username"].ToString();
		
		bool useFBProfile = false;
		if(playerObject.ContainsKey("useFBProfileImage")){
			bool.TryParse(playerObject["useFBProfileImage"].ToString(), out useFBProfile);
		}
		
		
		bool tutorialComplete = false;
		if(playerObject.ContainsKey("tutorialComplete")){
			bool.TryParse(playerObject["tutorialComplete"].ToString(), out tutorialComplete);
		}
		
		// A missing lastLogin counts as now. A present but unparsable one becomes
		// DateTime.MinValue, because TryParse overwrites the value.
		DateTime lastLogin = DateTime.UtcNow;
		if(playerObject.ContainsKey("lastLogin"))
		{
			DateTime.TryParse(playerObject["lastLogin"].ToString(), out lastLogin);
		}

		int spend = 0;
		int purchaseNumber = 0;

		if(playerObject.ContainsKey("lifetimeSpend"))
		{
			int.TryParse(playerObject["lifetimeSpend"].ToString(), out spend);
		}
		if(playerObject.ContainsKey("lifetimePurchaseNumber"))
		{
			int.TryParse(playerObject["lifetimePurchaseNumber"].ToString(), out purchaseNumber);
		}

		
		// With no dateStarted key, the start date is DateTime.MinValue.
		DateTime dateStart = new DateTime();
		if(playerObject.ContainsKey("dateStarted"))
		{
			DateTime.TryParse(playerObject["dateStarted"].ToString(), out dateStart);
		}

		int dailyRewardCount = 0;
		int dailyRewardCountInSet = 0;
		DateTime dailyRewardLastOpened = new DateTime();
		// The key dailyRewardCount alone decides whether the two other daily keys are read. Those
		// are read with the indexer, so the server must send all three together.
		if(playerObject.ContainsKey("dailyRewardCount"))
		{
			int.TryParse(playerObject["dailyRewardCount"].ToString(),out dailyRewardCount);
			int.TryParse(playerObject["dailyRewardCountInSet"].ToString(),out dailyRewardCountInSet);
			DateTime.TryParse(playerObject["dailyRewardLastOpened"].ToString(), out dailyRewardLastOpened);
		}

		string serviceID = string.Empty;

		if(playerObject.ContainsKey("customerServiceID"))
		{
			serviceID = playerObject["customerServiceID"].ToString();
		}

		int dailyEventScore = 0;
		int weeklyEventScore = 0;

		// As with the daily rewards, weeklyEventScore is read without a check whenever
		// dailyEventScore exists.
		if(playerObject.ContainsKey("dailyEventScore"))
		{
			int.TryParse(playerObject["dailyEventScore"].ToString(),out dailyEventScore);
			int.TryParse(playerObject["weeklyEventScore"].ToString(),out weeklyEventScore);
		}

		int adViewsUsedToday = 0;
		if(playerObject.ContainsKey("adViewsToday"))
		{
			int.TryParse(playerObject["adViewsToday"].ToString(),out adViewsUsedToday);
		}


		// Required list. Each element must be integer text, or int.Parse throws.
		List<object> achievementsGotObject = playerObject["achievementRewards"] as List<object>;
		int[] achievementRewards = new int[achievementsGotObject.Count];
		for(int i = 0;i < achievementsGotObject.Count;i++)
		{
			int achievementID = int.Parse(achievementsGotObject[i].ToString());
			achievementRewards[i] = achievementID;
		}



		// Stats are sent before the decks and formation, so GameManager has the level and
		// currencies when the card data arrives.
		GameManager.Instance.PlayerStatsDownloaded(userName, leaderCardID, questSection, questStep, questEnergy, pvpEnergy,
		                                           coins, gems, level, xp, tutorialComplete, useFBProfile, lastLogin,
		                                           spend,purchaseNumber,dateStart,dailyRewardCount,dailyRewardCountInSet,dailyRewardLastOpened,
		                                           serviceID,dailyEventScore,weeklyEventScore,adViewsUsedToday,achievementRewards);
		
		List<object> formationObject = playerObject["formationCards"] as List<object>;
		List<object> creatureDeckObject = playerObject["creatureDeck"] as List<object>;
		List<object> stackDeckObject = playerObject["stackDeck"] as List<object>;
		List<object> characterDeckObject = playerObject["characterDeck"] as List<object>;
		List<object> pvpCreatureSlotsObject = playerObject["pvpCreatureSlots"] as List<object>;
		List<object> playerTicketsObject = playerObject["tickets"] as List<object>;
		// Optional list. When it is missing, an empty array is still sent, which resets the
		// opened-pack list.
		List<object> cardPackIDsObject = new List<object>();
		if(playerObject.ContainsKey("cardPacksOpened")){
			cardPackIDsObject = playerObject["cardPacksOpened"] as List<object>;
		}


		int[] cardPackIDs = new int[cardPackIDsObject.Count];
		for(int i = 0; i<cardPackIDs.Length; i++) {
			int packID = int.Parse(cardPackIDsObject[i].ToString());
			cardPackIDs[i] = packID;			
		}
		GameManager.Instance.PlayerCardPacksOpenedDownloaded(cardPackIDs);

		// Optional list. When it is missing, no quest formation callback is sent at all.
		List<object> playerQuestCardObject = new List<object>();
		if(playerObject.ContainsKey("currentQuestFormation")){
			playerQuestCardObject = playerObject["currentQuestFormation"] as List<object>;
		}


		//tickets
		int[] playerTickets = new int[playerTicketsObject.Count];
		for(int i = 0; i < playerTickets.Length; i++) {
			int ticketID = int.Parse (playerTicketsObject[i].ToString ());
			playerTickets [i] = ticketID;
		}
		GameManager.Instance.PlayerCardPackTicketsDownloaded (playerTickets);


		// The decks are rebuilt before PlayerFormationDownloaded, which is called last in this
		// method.
		SetPlayerDeck(CardType.Character, characterDeckObject);
		SetPlayerDeck(CardType.Creature, creatureDeckObject);
		SetPlayerDeck(CardType.StackCard, stackDeckObject);
		
		PlayerFormationCard[] formation = new PlayerFormationCard[formationObject.Count];
		
		for(int i = 0; i < formation.Length; i++) {
			Dictionary<string, System.Object> formationCard = formationObject[i] as Dictionary<string, System.Object>;
			
			PlayerFormationCard playerCard = new PlayerFormationCard();
			
			// Entries with "cardtype" take their slot index from "index", or else from "id". An
			// entry with neither is skipped by continue, which leaves that array element null.
			// Entries without "cardtype" become empty None slots.
			if(formationCard.ContainsKey("cardtype")) {
				int index = 0;
				object indexObject;
				formationCard.TryGetValue("cardtype", out indexObject);
				CardType type = (CardType)int.Parse(indexObject.ToString());
				
				if(formationCard.TryGetValue("index", out indexObject)) {
					index = int.Parse(indexObject.ToString());
				}else if (formationCard.TryGetValue("id", out indexObject)) {
					index = int.Parse(indexObject.ToString());
				}else{
					continue;
				}

				playerCard.cardIndex = index;
				playerCard.cardType = type;
				
				// Only stack cards carry a quantity. For them the key is required.
				if(type == CardType.StackCard) {
					formationCard.TryGetValue("quantity", out indexObject);
					int quantity = int.Parse(indexObject.ToString());
					playerCard.cardQuantity = quantity;
				}
				
			}else{
				playerCard.cardType = CardType.None;
			}
			
			formation[i] = playerCard;
		}
		
		// Each slot object must contain "slotID".
		int[] pvpCreatureSlots = new int[pvpCreatureSlotsObject.Count];
		for(int i = 0; i < pvpCreatureSlots.Length;i++)
		{
			Dictionary<string, System.Object> creatureSlot = pvpCreatureSlotsObject[i] as Dictionary<string, System.Object>;
			object slotObject;
			creatureSlot.TryGetValue("slotID",out slotObject);
			pvpCreatureSlots[i] = int.Parse(slotObject.ToString());
		}
		
		// If the first entry has "formationid", every quest card becomes an empty placeholder of
		// type None with ID -1. Otherwise each entry is built from the master deck lookups, which
		// are indexed by card ID.
		if(playerQuestCardObject != null && playerQuestCardObject.Count > 0){
			
			Card[] questCards = new Card[playerQuestCardObject.Count];
			
			
			bool newCardFormation = false;
			
			Dictionary<string, System.Object> firstCard = playerQuestCardObject[0] as Dictionary<string, System.Object>;
			
			if(firstCard.ContainsKey("formationid"))
			{
				newCardFormation = true;
			}
			
			for(int j = 0; j < questCards.Length; j++)
			{
				if(newCardFormation)
				{
					questCards[j] = new Card();
					questCards[j].cardType = CardType.None;
					questCards[j].cardID = -1;
					
				}else{
					
					Dictionary<string, System.Object> formationCard = playerQuestCardObject[j] as Dictionary<string, System.Object>;
					object cardObject;
					
					int ID;
					// All four keys are read without checks, so each entry of this form must have
					// id, cardtype, level and quantity.
					formationCard.TryGetValue("id", out cardObject);
					ID = int.Parse(cardObject.ToString());
					
					int cardtype;
					formationCard.TryGetValue("cardtype",out cardObject);
					cardtype = int.Parse(cardObject.ToString());
					
					int questCardLevel;
					formationCard.TryGetValue("level",out cardObject);
					questCardLevel = int.Parse(cardObject.ToString());
					
					int quantity;
					formationCard.TryGetValue("quantity",out cardObject);
					quantity = int.Parse(cardObject.ToString());
					
					
					questCards[j] = new Card();
					
					switch((CardType)cardtype) {
						
					case CardType.Character:
						questCards[j] = new Card(GameManager.Instance.masterCharacterDeckByCardID[ID]);
						break;
					case CardType.Creature:
						questCards[j] = new Card(GameManager.Instance.masterCreatureDeckByCardID[ID]);
						break;
					case CardType.StackCard:
						questCards[j] = new Card(GameManager.Instance.masterStackCardDeckByCardID[ID]);
						break;
					
					case CardType.None:
						questCards[j].cardType = CardType.None;
						break;
						
					// Types not handled above keep their number but get no master data.
					default:
						questCards[j].cardType = (CardType)cardtype;
						break;
						
					}
					
					// Level and quantity are set after the switch, so they replace the master
					// card's values for every type, including None.
					questCards[j].level = questCardLevel;
					questCards[j].stackCardQuantity = quantity;
				}
			}
			
			GameManager.Instance.PlayerCurrentQuestFormationDownloaded(questCards);
		}
		
		GameManager.Instance.PlayerPVPCreatureSlotsDownloaded(pvpCreatureSlots);
		GameManager.Instance.PlayerFormationDownloaded(formation);
	}
	
	/// <summary>
	/// Builds the opponent cards for one quest from a JSON array, then passes them and the quest ID
	/// to GameManager. Missing keys get defaults: id 0, cardtype -1, level 1, quantity 1. Example:
	/// an entry holding only {"id":7} falls to the default branch, so its type is (CardType)(-1),
	/// at level 1 with quantity 1, and no master data. An empty string only logs an error.
	/// </summary>
	private void HandleQuestDetails(string json, int questID) {
		if(json != string.Empty) {
			List<object> opponentFormation = Json.Deserialize(json) as List<object>;
			
			Card[] opponentCards = new Card[opponentFormation.Count];
			
			for(int i = 0; i < opponentCards.Length; i++) {
				
				Dictionary<string, System.Object> formationCard = opponentFormation[i] as Dictionary<string, System.Object>;
				
				object cardObject;
				
				int ID;
				if(formationCard.TryGetValue("id", out cardObject)){
					ID=	int.Parse(cardObject.ToString());
				}else{
					ID= 0;
				}

				int cardtype;
				if(formationCard.TryGetValue("cardtype", out cardObject)){
					cardtype=int.Parse(cardObject.ToString());
				}else{
					cardtype= -1;
				}

				int level;
				if(formationCard.TryGetValue("level",out cardObject)){
					level=int.Parse(cardObject.ToString());
				}else{
					level= 1;
				}

				int quantity;
				if(formationCard.TryGetValue("quantity",out cardObject)){
					quantity=int.Parse(cardObject.ToString());
				}else{
					quantity= 1;
				}
				
				// A plain Card is the starting point. For Character, Creature and StackCard it is
				// replaced by a card built from the master lookup for that ID.
				opponentCards[i] = new Card();
				
				switch((CardType)cardtype) {
					
				case CardType.Character:
					opponentCards[i] = new Card(GameManager.Instance.masterCharacterDeckByCardID[ID]);
					break;
				case CardType.Creature:
					opponentCards[i] = new Card(GameManager.Instance.masterCreatureDeckByCardID[ID]);
					break;
				case CardType.StackCard:
					opponentCards[i] = new Card(GameManager.Instance.masterStackCardDeckByCardID[ID]);
					break;
				
				case CardType.None:
					opponentCards[i].cardType = CardType.None;
					break;
					
				default:
					opponentCards[i].cardType = (CardType)cardtype;
					break;
					
				}
				
				opponentCards[i].level = level;
				opponentCards[i].stackCardQuantity = quantity;
				
			}
			
			GameManager.Instance.QuestDetailsReceived(opponentCards,questID);
		}else{
			Debug.LogError ("Quest details recevied are blank for quest " + questID);
		}
	}
	
	/// <summary>
	/// Turns one opponent object into a PVPOpponent. key, username, level, XP and leaderCardID must
	/// be present; score is optional and otherwise keeps PVPOpponent's default. Formation entries
	/// need both cardtype and id, or they become None cards. The per-type keys follow
	/// SetPlayerDeck's rules, except that a creature's level and durability are optional here.
	/// </summary>
	private PVPOpponent HandlePVPOpponent(object opponentObject) {
		
		Dictionary<string, System.Object> playerObject = opponentObject as Dictionary<string, System.Object>;
		PVPOpponent newOpponent = new PVPOpponent();
		
		newOpponent.key = playerObject["key"].ToString();
		newOpponent.username = playerObject["username"].ToString();
		
		object playerData;
		playerObject.TryGetValue("level", out playerData);
		newOpponent.level = int.Parse(playerData.ToString());
		playerObject.TryGetValue("XP", out playerData);
		newOpponent.xp = int.Parse(playerData.ToString());
		playerObject.TryGetValue("leaderCardID", out playerData);
		newOpponent.leaderCardID = int.Parse(playerData.ToString());
		if(playerObject.TryGetValue("score", out playerData)){
			newOpponent.score = int.Parse(playerData.ToString());
		}
		
		List<object> formationObject = playerObject["formation"] as List<object>;
		newOpponent.formation = new Card[formationObject.Count];
		
		for(int i = 0; i < newOpponent.formation.Length; i++) {
			Dictionary<string, System.Object> formationCard = formationObject[i] as Dictionary<string, System.Object>;
			Card newCard = new Card();
			if(formationCard.ContainsKey("cardtype") && formationCard.ContainsKey("id")) {
				formationCard.TryGetValue("cardtype", out playerData);
				CardType type = (CardType)int.Parse(playerData.ToString());
				
				int id;
				formationCard.TryGetValue("id", out playerData);
				id = int.Parse(playerData.ToString());
				
				
				if(type == CardType.Character) {
					// The loop does not stop at a match, so if two master cards shared an ID the
					// last one would be used. With unique IDs this is the same as a first match.
					foreach(Card c in GameManager.Instance.masterCharacterDeck) {
						if(c.cardID == id) {
							newCard = new Card(c);
						}
					}
					
					int evolution;
					formationCard.TryGetValue("evolution", out playerData);
					evolution = int.Parse(playerData.ToString());
					
					int level;
					formationCard.TryGetValue("level", out playerData);
					level = int.Parse(playerData.ToString());
					
					
					newCard.evolution = evolution;
					newCard.level = level;
					
				}else if(type == CardType.Creature) {
					foreach(Card c in GameManager.Instance.masterCreatureDeck) {
						if(c.cardID == id) {
							newCard = new Card(c);
						}
					}
					
					if(formationCard.TryGetValue("level", out playerData)){
						newCard.level = int.Parse(playerData.ToString());
					}
					
					if(formationCard.TryGetValue("durability", out playerData)){
						newCard.creatureDurability = int.Parse(playerData.ToString());
					}
					
				}else if(type == CardType.StackCard) {
					foreach(Card c in GameManager.Instance.masterStackCardDeck) {
						if(c.cardID == id) {
							newCard = new Card(c);
						}
					}
					
					int quantity;
					// Stack cards must carry "quantity", because it is parsed without a check.
					formationCard.TryGetValue("quantity", out playerData);
					quantity = int.Parse(playerData.ToString());
					
					newCard.stackCardQuantity = quantity;
				}
			}else{
				newCard.cardType = CardType.None;
			}
			
			newOpponent.formation[i] = newCard;
			
		}
		return newOpponent;
	}
	
	/// <summary>
	/// Turns the battle JSON into an ordered list of steps, one per array element in server order,
	/// and passes it with the level-up flag to BattleResultResponse. Each step must have all eleven
	/// keys, from "player" to "rewardid", each holding integer text. Action and reward type are
	/// cast from their numbers. An empty string logs an error and sends nothing.
	/// </summary>
	private void HandleBattleResult(string json, bool leveledUp) {
		if(json != string.Empty) {
			List<object> stepsObject = Json.Deserialize(json) as List<object>;
			List<BattleStepDetails> steps = new List<BattleStepDetails>();
			
			for(int i = 0; i < stepsObject.Count; i++) {
				Dictionary<string, System.Object> battleStep = stepsObject[i] as Dictionary<string, System.Object>;
				
				BattleStepDetails stepDetails = new BattleStepDetails();
				
				object stepData;
				
				battleStep.TryGetValue("player",out stepData);
				stepDetails.playerIndex = int.Parse(stepData.ToString());
				battleStep.TryGetValue("action",out stepData);
				stepDetails.action = (BattleAction)int.Parse (stepData.ToString());
				battleStep.TryGetValue("row",out stepData);
				stepDetails.row = int.Parse (stepData.ToString ());
				battleStep.TryGetValue("column",out stepData);
				stepDetails.column = int.Parse(stepData.ToString());
				battleStep.TryGetValue("healthchange",out stepData);
				stepDetails.healthChange = int.Parse(stepData.ToString());
				battleStep.TryGetValue("targetrow",out stepData);
				stepDetails.targetRow = int.Parse(stepData.ToString());
				battleStep.TryGetValue("targetcolumn",out stepData);
				stepDetails.targetColumn = int.Parse(stepData.ToString());
				battleStep.TryGetValue("ability",out stepData);
				stepDetails.ability = int.Parse(stepData.ToString());
				battleStep.TryGetValue("rewardtype",out stepData);
				stepDetails.reward = (RewardType)int.Parse(stepData.ToString());
				battleStep.TryGetValue("rewardamount",out stepData);
				stepDetails.rewardAmount = int.Parse(stepData.ToString());
				battleStep.TryGetValue("rewardid",out stepData);
				stepDetails.rewardID = int.Parse(stepData.ToString());
				
				steps.Add(stepDetails);
				
			}

			GameManager.Instance.BattleResultResponse(steps,leveledUp);

			
		}else{
			Debug.LogError ("Battle results have no steps downloaded");
		}
	}
	
	
	/// <summary>
	/// Entry point for loading static data: connect, then load the global variables. If already
	/// connected, Connected runs at once.
	/// </summary>
	public void ConnectToDatabase() {
		ConnectLobby(Connected);
	}
	
	/// <summary>
	/// Follow-up action for ConnectLobby. It runs only once LobbyConnection is set, which the guard
	/// in GetGlobalVariablesData needs.
	/// </summary>
	private void Connected() {
		GetGlobalVariablesData();
	}
	
	
	/// <summary>
	/// Registers the push token with PlayerIO notifications under the service name
	/// "google-cloud-messaging". An empty token or the text "(null)" is skipped. If LobbyClient is
	/// not ready yet, it retries itself every 5 seconds through Invoke, with no limit, until a
	/// client exists.
	/// </summary>
	public void RegisterPushEndpoint() {
		if(GameManager.Instance.googlePushNotifyID != string.Empty && GameManager.Instance.googlePushNotifyID != "(null)") {
			if(LobbyClient != null) {
				LobbyClient.Notifications.RegisterEndpoint(
					"google-cloud-messaging", 									//service name
					GameManager.Instance.googlePushNotifyID,					//token
					null,														//tags
					true,														//enabled
					delegate() {
						Debug.Log ("registered push notifications");
						Debug.Log ("push endpoint " + GameManager.Instance.googlePushNotifyID);
					},
					delegate(PlayerIOError err) {
						Debug.Log ("Unable to register push " + err.ToString ());
					}
				);
			}else{
				// Invoke finds the method by its name as text, so renaming RegisterPushEndpoint
				// would silently stop the retry.
				Invoke ("RegisterPushEndpoint",5.0f);
			}
		}
	}
	
	
	/// <summary>
	/// Looks up a stored player by Facebook ID through the "byToken" index of PlayerObjects. A
	/// found object runs successCallback, while no object or a load error runs failCallback. When
	/// not connected, neither callback runs.
	/// </summary>
	public void CheckIfPlayerExistsWithFacebookID(string facebookID, Action successCallback = null, Action failCallback = null) {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadSingle("PlayerObjects", "byToken", new object[]{facebookID},
		                             delegate(DatabaseObject playerObject) {
			if(playerObject != null) {
				Debug.Log ("Facebook player found");
				
				if(successCallback != null) {
					successCallback();
				}
			}else{
				Debug.Log ("Facebook player not found");
				
				if(failCallback != null) {
					failCallback();
				}
			}
		},
		                             delegate(PlayerIOError err) {
			if(failCallback != null) {
				failCallback();
			}
		});
	}
	
	/// <summary>
	/// Asks the server to link the Facebook ID to the current account. The answer arrives as
	/// ConnectFacebookAccountResult.
	/// </summary>
	public void AddFacebookID(string facebookID) {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.ConnectFacebookAccount.ToString());
		m.Add(facebookID);
		LobbyConnection.Send(m);
	}
	
	
	/// <summary>
	/// Reloads the player's creature piece IDs from BigDB by their database key, so playerDBKey
	/// must have been set by a login reply first. At most 1000 records are read. An empty result
	/// sends no callback, so the previous pieces stay, while a load error shows a panel.
	/// </summary>
	public void GetPlayersCreaturePieces() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Debug.Log ("Updating player's creature keys");
		LobbyClient.BigDB.LoadRange("PlayerCreaturePieces", "byUserKey", new object[]{GameManager.Instance.playerStats.playerDBKey},null,null,1000,
		                            delegate(DatabaseObject[] foundObjectsResult) {
			if(foundObjectsResult != null && foundObjectsResult.Length > 0) {
				
				int[] keys = new int[foundObjectsResult.Length];
				for(int i = 0; i < foundObjectsResult.Length; i++)
				{
					keys[i] = foundObjectsResult[i].GetInt("pieceID");
				}
				
				GameManager.Instance.PlayerCreaturePiecesDownloaded(keys);
			}
		},
		                            delegate(PlayerIOError err) {
			Debug.LogWarning ("Error loading player's creature keys " + err.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}


	/// <summary>
	/// Loads two fixed records from GlobalVariables: result 0 holds the game settings and result 1
	/// the "versions" record. The "client" array must contain the game version followed by the
	/// platform. Example: version "1.4" on Android must appear as "1.4android". On a match all the
	/// settings are copied into GameManager and DownloadMasterData runs; otherwise IncorrectVersion
	/// is called.
	/// </summary>
	public void GetGlobalVariablesData() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		string[] keys = new string[]{"0","versions"};
		LobbyClient.BigDB.LoadKeys("GlobalVariables",keys,
		
		                            delegate(DatabaseObject[] foundObjectsResult) {
			// Only the settings record is checked here. The versions record at index 1 is read
			// without a null check.
			if(foundObjectsResult.Length > 0 && foundObjectsResult[0] != null) {

				DatabaseObject verions = foundObjectsResult[1];
				DatabaseArray gameVersions = verions.GetArray("client");
				bool validVersion = false;
				for(int i = 0; i < gameVersions.Count;i++)
				{
					// Contains skips indices with no value, so gaps in the array do not break the
					// search.
					if(gameVersions.Contains(i))
					{
						string storedVersion = gameVersions.GetString(i);
						if(storedVersion == (GameManager.Instance.gameVersion + platform))
						{
							validVersion = true;
							break;
						}
					}

				}



				if(validVersion) {
					Debug.Log ("Game Version Verified");

					DatabaseObject globalVars = foundObjectsResult[0];

					// Required settings are read without a Contains check. Settings that are
					// checked below keep their earlier GameManager values when absent.
					GameManager.Instance.formationRows = globalVars.GetInt("formationRows");
					GameManager.Instance.formationColumns = globalVars.GetInt("formationColumns");
					GameManager.Instance.formationCenterColumn = globalVars.GetInt("formationCenterColumn");

					GameManager.Instance.maxCardEvolution = globalVars.GetInt("maxCardEvolution");
					GameManager.Instance.evolutionStatMultiplier = globalVars.GetFloat("evolutionStatMultiplier");

					GameManager.Instance.questRewardCoinsMultiplierMin = globalVars.GetInt("questRewardCoinsMultiplierMin");
					GameManager.Instance.questRewardCoinsMultiplierMax = globalVars.GetInt("questRewardCoinsMultiplierMax");
					GameManager.Instance.questRewardStackCardChance = globalVars.GetInt("questRewardStackCardChance");
					GameManager.Instance.questRewardCreaturePieceChance = globalVars.GetInt("questRewardCreaturePieceChance");

					GameManager.Instance.pvpCreatureBattleEnergyCost = globalVars.GetInt("pvpBattleEnergyCost");

					GameManager.Instance.startingQuestEnergy = globalVars.GetInt("startingQuestEnergy");
					GameManager.Instance.energyGainPerLevel = globalVars.GetInt("energyGainPerLevel");
					GameManager.Instance.energyGainPerAlly = globalVars.GetInt("energyGainPerAlly");
					GameManager.Instance.maxPvPEnergy = globalVars.GetInt("maxPVPEnergy");

					GameManager.Instance.piecesPerCreature = globalVars.GetInt("piecesPerCreature");
					GameManager.Instance.stackCardHealthPerCard = globalVars.GetInt("stackCardHealthPerCard");

					// Stored as floats and cut down to whole minutes. Example: 2.9 becomes 2.
					GameManager.Instance.questEnergyMinutesToRefill = (int)(globalVars.GetFloat("questEnergyMinutesToRefill"));
					GameManager.Instance.pvpEnergyMinutesToRefill = (int)(globalVars.GetFloat("pvpEnergyMinutesToRefill"));

					GameManager.Instance.creatureDurabilityMinutesToRefill = (int)(globalVars.GetFloat("creatureDurabilityMinutesToRefill"));

					GameManager.Instance.nameMaxLength = globalVars.GetInt("nameMaxLength");

					GameManager.Instance.maxKeyCount = globalVars.GetInt("maxKeyCount");
					GameManager.Instance.unlimitedKeysAtLevel = globalVars.GetInt("unlimitedKeysAtLevel");

					GameManager.Instance.stackCardMaxQuantity = globalVars.GetInt("stackCardMaxQuantity");

					GameManager.Instance.dailyRewardTimeZoneOffset = globalVars.GetInt("dailyRewardTimeZoneOffset");

					GameManager.Instance.eventSortingInterval = globalVars.GetInt("eventScoreSortingInterval");

					// The array length comes from the server, replacing any earlier array.
					DatabaseArray basePointsArr = globalVars.GetArray("basePointsPerRarity");
					GameManager.Instance.basePointsPerRarity  = new int[basePointsArr.Count];
					for(int i = 0; i < basePointsArr.Count;i++)
					{
						GameManager.Instance.basePointsPerRarity[i] = basePointsArr.GetInt(i);
					}

					GameManager.Instance.basePointsPerStackCard = globalVars.GetInt("basePointsPerStackCard");

					if(globalVars.Contains("useAnalyticsGoogle"))
					{
						GameManager.Instance.useAnalyticsGoogle = globalVars.GetBool("useAnalyticsGoogle");
					}

					if(globalVars.Contains("useAnalyticsAmplitude"))
					{
						GameManager.Instance.useAnalyticsAmplitude = globalVars.GetBool("useAnalyticsAmplitude");
					}

					if(globalVars.Contains("useAnalyticsDeltaDNA"))
					{
						GameManager.Instance.useAnalyticsDeltaDNA = globalVars.GetBool("useAnalyticsDeltaDNA");
					}

					if(globalVars.Contains("useAnalyticsFacebook"))
					{
						GameManager.Instance.useAnalyticsFB = globalVars.GetBool("useAnalyticsFacebook");
					}

					if(globalVars.Contains("eventTimeZoneOffset"))
					{
						GameManager.Instance.eventTimeOffset = globalVars.GetInt("eventTimeZoneOffset");
					}


					if(globalVars.Contains("pvpEventBattleEnergyCost"))
					{
						GameManager.Instance.pvpEventBattleEnergyCost = globalVars.GetInt("pvpEventBattleEnergyCost");
					}

					if(globalVars.Contains("creatureWakeCostPerMinute"))
					{
						GameManager.Instance.creatureWakeCostPerMinute = globalVars.GetInt("creatureWakeCostPerMinute");
					}

					if(globalVars.Contains("adViewDailyLimit"))
					{
						GameManager.Instance.adViewDailyLimit = globalVars.GetInt("adViewDailyLimit");
					}
					

					// Runs only after every setting above has been copied.
					GameManager.Instance.DownloadMasterData();

				}else{
					Debug.Log("Incorrect game version");
					GameManager.Instance.IncorrectVersion();
				}
			}else{
				Debug.LogWarning ("Global variables not downloaded");
			}
		},
		                            delegate(PlayerIOError err) {
			Debug.LogWarning (err.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}
	
	/// <summary>
	/// Loads up to 1000 store products in "byProductID" index order. The integer flags become
	/// booleans: 0 means false and any other value true. An empty result or a null first record
	/// only logs, and StoreProductsDownloaded is not called.
	/// </summary>
	public void GetStoreProducts() {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadRange("StoreProducts", "byProductID", null,null,null,1000,
		                            delegate(DatabaseObject[] foundObjectsResult) {
			if(foundObjectsResult.Length > 0 && foundObjectsResult[0] != null) {
				StoreProduct[] products = new StoreProduct[foundObjectsResult.Length];
				for(int i = 0; i < products.Length; i++) {
					DatabaseObject product = foundObjectsResult[i];
					products[i] = new StoreProduct();
					
					products[i].id = product.GetInt("id");
					products[i].productID = product.GetString("productid");
					products[i].displayName = product.GetString("displayname");
					products[i].description = product.GetString("description");
					products[i].imageName = product.GetString("imagename");
					products[i].priceUSD = product.GetFloat("dollars");
					products[i].currencyType = (InGameCurrency)product.GetInt("type");
					products[i].amount = product.GetInt("value");
					
					int featured = product.GetInt("isfeatured");
					if(featured == 0) {
						products[i].isFeature = false;
					}else{
						products[i].isFeature = true;
					}
					
					int enabled = product.GetInt("isenabled");
					if(enabled == 0) {
						products[i].isEnabled = false;
					}else{
						products[i].isEnabled = true;
					}
				}
				
				GameManager.Instance.StoreProductsDownloaded(products);
			}else{
				Debug.LogWarning ("Store products not downloaded");
			}
		},
		                            delegate(PlayerIOError err) {
			Debug.LogWarning (err.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}

	/// <summary>
	/// Loads up to 1000 daily rewards in "byID" index order, so array position follows that index.
	/// An empty result only logs.
	/// </summary>
	public void GetDailyRewards() {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadRange("DailyRewards", "byID", null,null,null,1000,
		                            delegate(DatabaseObject[] foundObjectsResult) {
			if(foundObjectsResult.Length > 0 && foundObjectsResult[0] != null) {
				Reward[] rewards = new Reward[foundObjectsResult.Length];
				for(int i = 0; i < rewards.Length; i++) {
					DatabaseObject reward = foundObjectsResult[i];
					rewards[i] = new Reward();
					
					
					rewards[i].rewardType = (RewardType)reward.GetInt("rewardtype");
					rewards[i].rewardID = reward.GetInt("rewardid");
					rewards[i].amount = reward.GetInt("amount");
					
				}
				GameManager.Instance.DailyRewardsDownloaded(rewards);
			}else{
				Debug.LogWarning ("daily rewards not downloaded");
			}
		},
		                            delegate(PlayerIOError err) {
			Debug.LogWarning (err.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}
	
	/// <summary>
	/// Sends the requested name. The result arrives as ChangePlayerNameResult.
	/// </summary>
	public void ChangePlayerNameRequest(string newName) {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.ChangePlayerName.ToString());
		m.Add(newName);
		LobbyConnection.Send(m);
	}

	/// <summary>
	/// Sends the faction as an int. The result arrives as PlayerFactionResult with a full player
	/// object.
	/// </summary>
	public void SendPlayerFactionRequest(FactionType faction) {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.SetPlayerFaction.ToString());
		m.Add((int)faction);
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Loads up to 1000 character cards from "Cards" into the master character list. Unlike the
	/// store loader there is no empty check, so zero records still send an empty array. Family and
	/// faction are stored as text and parsed into enums, and cards with a missing "isenabled" count
	/// as enabled.
	/// </summary>
	public void GetCharacterCardsData() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadRange("Cards", "byID", null,null,null,1000,
		                            delegate(DatabaseObject[] cardResults) {
			Card[] cards = new Card[cardResults.Length];
			
			for(int j = 0; j < cardResults.Length; j++) {
				cards[j] = new Card();
				cards[j].cardType = CardType.Character;
				cards[j].cardName = cardResults[j].GetString("cardname");
				cards[j].rarity = cardResults[j].GetInt("rarity");
				cards[j].ability = cardResults[j].GetInt("ability");
				cards[j].attack = cardResults[j].GetInt("attack");
				cards[j].cardDescription = cardResults[j].GetString("description");
				cards[j].cardID = cardResults[j].GetInt("id");
				cards[j].deckCost = cardResults[j].GetInt("deckcost");
				cards[j].defense = cardResults[j].GetInt("defense");
				cards[j].evolution 	= cardResults[j].GetInt("evolution");
				cards[j].health = cardResults[j].GetInt("health");
				cards[j].fileName = cardResults[j].GetString("filename");
				cards[j].level = cardResults[j].GetInt("level");
				cards[j].range = (RangeType)cardResults[j].GetInt("range");
				cards[j].xp = cardResults[j].GetInt("xp");
				
				FamilyType family;
				
				try {
					// Enum.Parse accepts a member name or its number as text. Unknown or null text
					// throws, and the catch turns that into None with an error log, so one bad
					// card does not stop the load.
					family = (FamilyType)(int)Enum.Parse(typeof(FamilyType), cardResults[j].GetString("family"));
				}catch(Exception e) {
					family = FamilyType.None;
					Debug.LogError ("Family type is not parsable for card " + cards[j].cardName + " " + e);
				}
				
				cards[j].family = family;
				
				FactionType faction;
				
				try {
					faction = (FactionType)(int)Enum.Parse(typeof(FactionType), cardResults[j].GetString("faction"));
				}catch(Exception e) {
					faction = FactionType.None;
					Debug.LogError ("Faction type is not parsable for card " + cards[j].cardName + " " + e);
				}
				
				cards[j].faction = faction;

				cards[j].stackCardQuantity = 1;

				cards[j].attackMax = cardResults[j].GetInt("maxattack");
				cards[j].defenseMax = cardResults[j].GetInt("maxdefense");
				
				// The second argument is the default used when the key is absent, so a missing
				// flag means enabled.
				int enabled = cardResults[j].GetInt("isenabled", 1);
				if(enabled == 0) {
					cards[j].isEnabled = false;
				}else{
					cards[j].isEnabled = true;
				}			
				
			}
			
			GameManager.Instance.MasterCharacterCardDataDownloaded(cards);
		},
                         delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}
	
	/// <summary>
	/// Loads up to 1000 stack cards from "StackCards". Ability is fixed at -1 and evolution, level
	/// and xp at 1. The default quantity is 10 instead of the 1 used for other card types.
	/// </summary>
	public void GetStackCardsData() {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		LobbyClient.BigDB.LoadRange("StackCards", "byID", null,null,null,1000,
		                delegate(DatabaseObject[] cardResults) {
			Card[] cards = new Card[cardResults.Length];
			
			for(int j = 0; j < cardResults.Length; j++) {
				cards[j] = new Card();
				cards[j].cardType = CardType.StackCard;
				cards[j].cardName = cardResults[j].GetString("cardname");
				cards[j].rarity = cardResults[j].GetInt("rarity");
				cards[j].ability = -1;
				cards[j].attack = cardResults[j].GetInt("attack");
				cards[j].cardDescription = cardResults[j].GetString("description");
				cards[j].cardID = cardResults[j].GetInt("id");
				cards[j].deckCost = cardResults[j].GetInt("deckcost");
				cards[j].defense = cardResults[j].GetInt("defense");
				cards[j].evolution 	= 1;
				cards[j].health = cardResults[j].GetInt("health");
				cards[j].fileName = cardResults[j].GetString("filename");
				cards[j].level = 1;
				cards[j].range = (RangeType)cardResults[j].GetInt("range");
				cards[j].xp = 1;
				
				FamilyType family;
				
				try {
					family = (FamilyType)(int)Enum.Parse(typeof(FamilyType), cardResults[j].GetString("family"));
				}catch(Exception e) {
					family = FamilyType.None;
					Debug.LogError ("Family type is not parsable for card " + cards[j].cardName + " " + e);
				}
				
				cards[j].family = family;
				
				FactionType faction;
				
				try {
					faction = (FactionType)(int)Enum.Parse(typeof(FactionType), cardResults[j].GetString("faction"));
				}catch(Exception e) {
					faction = FactionType.None;
					Debug.LogError ("Faction type is not parsable for card " + cards[j].cardName + " " + e);
				}
				
				cards[j].faction = faction;
				
				cards[j].stackCardQuantity = 10;
				
				int enabled = cardResults[j].GetInt("isenabled", 1);
				if(enabled == 0) {
					cards[j].isEnabled = false;
				}else{
					cards[j].isEnabled = true;
				}			
				
			}
			
			GameManager.Instance.MasterStackCardDataDownloaded(cards);
		},
		                delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
		
	}
	
	/// <summary>
	/// Loads PvE formation slots. With allData true it reads the whole "MetaPVE" table through
	/// "byID". Otherwise it reads only the rows whose "byFormation" key equals idx; for example
	/// GetPVEData(false, 12) loads formation 12's slots. Either way at most 1000 rows are read.
	/// </summary>
	public void GetPVEData(bool allData, int idx) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		string searchIndex;
		object[] searchKey = null;
		
		if(!allData) {
			searchKey = new object[]{idx};
			searchIndex = "byFormation";
		}else{
			searchIndex = "byID";
		}
		
		LobbyClient.BigDB.LoadRange("MetaPVE", searchIndex, searchKey, null,null,1000,
		                            delegate(DatabaseObject[] PVEResults) {
			
			FormationSlot[] slots = new FormationSlot[PVEResults.Length];
			for(int i = 0; i < PVEResults.Length; i++) {
				slots[i] = new FormationSlot();
				slots[i].slotID = PVEResults[i].GetInt("id");
				slots[i].slotRow = PVEResults[i].GetInt("row");
				slots[i].slotColumn = PVEResults[i].GetInt("col");
				slots[i].slotCardID = PVEResults[i].GetInt("cardid");
				slots[i].slotCardType = PVEResults[i].GetInt("cardtype");
				slots[i].slotCardLevel = PVEResults[i].GetInt("cardlevel");
				slots[i].slotCardQuantity = PVEResults[i].GetInt("cardquantity");
				slots[i].formationID = PVEResults[i].GetInt("formationid");
			}
			
			GameManager.Instance.BattleFormationDataDownloaded(slots);
			
		},
		                            delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
		
	}
	
	/// <summary>
	/// Loads up to 1000 quests. The "pvp" integer becomes QuestIsPVP: 0 means false and anything
	/// else true.
	/// </summary>
	public void GetQuestData() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadRange("Quests", "byID", null,null,null,1000,
		                            delegate(DatabaseObject[] LevelsResults) {
			Quest[] levels = new Quest[LevelsResults.Length];
			for(int i = 0; i < LevelsResults.Length; i++) {
				levels[i] = new Quest();
				levels[i].QuestID = LevelsResults[i].GetInt("id");
				levels[i].QuestLand	= LevelsResults[i].GetInt("land");
				levels[i].QuestRegion = LevelsResults[i].GetInt("region");
				levels[i].QuestArea	= LevelsResults[i].GetInt("area");
				levels[i].QuestStep 	= LevelsResults[i].GetInt("step");
				levels[i].QuestEnergyCost 	= LevelsResults[i].GetInt("energy");
				levels[i].QuestStackCard 	= LevelsResults[i].GetInt("stackcard");
				levels[i].QuestCreatureID 	= LevelsResults[i].GetInt("creature");
				levels[i].QuestAreaCardTotal 	= LevelsResults[i].GetInt("areacardtotal");
				
				int pvp = LevelsResults[i].GetInt("pvp");
				
				if(pvp == 0) {
					levels[i].QuestIsPVP = false;
				}else{
					levels[i].QuestIsPVP = true;
				}
				
			}
			
			GameManager.Instance.QuestsDataDownloaded(levels);
		},
		                            delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
		
	}
	
	/// <summary>
	/// Loads level rows in "byLevel" order into an array one longer than the result. Example: 50
	/// rows give 51 entries, with levels[1] holding the first row, which lets BattleResult index
	/// playerLevels by the level number.
	/// </summary>
	public void GetPlayerLevelStats() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadRange("PlayerLevelStats", "byLevel", null,null,null,1000,
		                            delegate(DatabaseObject[] LevelsResults) {
			PlayerLevel[] levels = new PlayerLevel[LevelsResults.Length + 1];
			
			//we have to fill in a dummy first entry here as the players are level 1 to start
			
			levels[0] = new PlayerLevel();
			
			for(int i = 0; i < LevelsResults.Length; i++) {
				levels[i + 1] = new PlayerLevel();
				levels[i + 1].level	= LevelsResults[i].GetInt("level");
				levels[i + 1].xpToNextLevel	= LevelsResults[i].GetInt("xptonextlevel");
				levels[i + 1].maxAllies	= LevelsResults[i].GetInt("maxallies");
				levels[i + 1].baseEnergy	= LevelsResults[i].GetInt("baseenergy");
				levels[i + 1].maxDeckCost	= LevelsResults[i].GetInt("maxdeckcost");
			}
			
			GameManager.Instance.PlayerLevelStatsDownloaded(levels);
		},
		                            delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}
	
	
	/// <summary>
	/// Loads up to 1000 event reward tiers. The numeric ticket and event types are cast to their
	/// enums.
	/// </summary>
	public void GetEventRewardsData() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadRange("EventRewards", "byID", null,null,null,1000,
		                            delegate(DatabaseObject[] eventResults) {
			EventReward[] events = new EventReward[eventResults.Length];
			for(int i = 0; i < eventResults.Length; i++) {
				events[i] = new EventReward();
				events[i].id = eventResults[i].GetInt("id");
				events[i].displayName = eventResults[i].GetString("displayname");
				events[i].percent = eventResults[i].GetInt("percent");
				
				events[i].ticketValue = eventResults[i].GetInt("ticketvalue");
				events[i].ticketType = (TicketType)eventResults[i].GetInt("tickettype");
				
				events[i].candyValue = eventResults[i].GetInt("candyvalue");
				events[i].fishheadValue = eventResults[i].GetInt("fishheadvalue");

				events[i].eventType = (EventTypes)eventResults[i].GetInt("eventtype");
				events[i].tier = eventResults[i].GetInt("tier");
			}
			
			GameManager.Instance.EventRewardsDownloaded(events);
		},
		                            delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}

	/// <summary>
	/// Loads up to 1000 abilities. Target family and faction are stored as ints and cast, and a
	/// cast accepts any int, so the catch blocks only come into play if GetInt itself throws.
	/// </summary>
	public void GetAbilitiesData() {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadRange("MetaAbilities", "byID", null,null,null,1000,
		                            delegate(DatabaseObject[] AbilitiesResults) {
			Ability[] abilities = new Ability[AbilitiesResults.Length];
			for(int i = 0; i < AbilitiesResults.Length; i++) {
				abilities[i] = new Ability();
				abilities[i].abilityID = AbilitiesResults[i].GetInt("id");
				abilities[i].abilityName = AbilitiesResults[i].GetString("name");
				abilities[i].abilityEffectPercentage = AbilitiesResults[i].GetFloat("effectpercentage");
				abilities[i].abilityRange = (RangeType)AbilitiesResults[i].GetInt("range");
				abilities[i].abilityTriggerChance = AbilitiesResults[i].GetInt("triggerchance");
				abilities[i].abilityType = (AbilityType)AbilitiesResults[i].GetInt("abilitytype");
				abilities[i].particleName =	AbilitiesResults[i].GetString("particlename");
				
				FamilyType family;
				
				try {
					family = (FamilyType)AbilitiesResults[i].GetInt("targetfamily");
				}catch(Exception e) {
					family = FamilyType.None;
					Debug.LogError ("Family type is not parsable for ability " + abilities[i].abilityName + " " + e);
				}
				
				abilities[i].targetFamily = family;
				
				FactionType faction;
				
				try {
					faction = (FactionType)AbilitiesResults[i].GetInt("targetfaction");
				}catch(Exception e) {
					faction = FactionType.None;
					Debug.LogError ("Faction type is not parsable for ability " + abilities[i].abilityName + " " + e);
				}
				
				abilities[i].targetFaction = faction;
				
			}
			
			GameManager.Instance.AbilitiesDownloaded(abilities);
		},
		                            delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}
	
	/// <summary>
	/// Loads up to 1000 creature cards. Each record's "CreaturePieces" array holds objects whose
	/// "id" values become the card's piece list.
	/// </summary>
	public void GetCreatureData() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadRange("MetaCreatures", "byID", null,null,null,1000,
		                            delegate(DatabaseObject[] CreatureResults) {
			Card[] cards = new Card[CreatureResults.Length];
			
			for(int j = 0; j < CreatureResults.Length; j++) {
				cards[j] = new Card();
				cards[j].cardType = CardType.Creature;
				cards[j].creatureWidth = CreatureResults[j].GetInt("creaturewidth");
				cards[j].creatureHeight = CreatureResults[j].GetInt("creatureheight");
				cards[j].cardName = CreatureResults[j].GetString("cardname");
				cards[j].ability = CreatureResults[j].GetInt("ability");
				cards[j].attack = CreatureResults[j].GetInt("attack");
				cards[j].cardDescription = CreatureResults[j].GetString("description");
				cards[j].cardID = CreatureResults[j].GetInt("id");
				cards[j].deckCost = CreatureResults[j].GetInt("deckcost");
				cards[j].defense = CreatureResults[j].GetInt("defense");
				cards[j].evolution 	= CreatureResults[j].GetInt("evolution");
				cards[j].health = CreatureResults[j].GetInt("health");
				cards[j].fileName = CreatureResults[j].GetString("filename");
				cards[j].level = CreatureResults[j].GetInt("level");
				cards[j].range = (RangeType)CreatureResults[j].GetInt("range");
				cards[j].xp = CreatureResults[j].GetInt("xp");
				cards[j].stackCardQuantity = 1;
				
				DatabaseArray creaturePieces = CreatureResults[j].GetArray("CreaturePieces");
				int[] creaturePieceArray = new int[creaturePieces.Count];
				
				for(int i = 0; i < creaturePieces.Count; i++)
				{
					DatabaseObject p = creaturePieces.GetObject(i);
					creaturePieceArray[i] = p.GetInt("id");
				}
				
				cards[j].creaturePieces = creaturePieceArray;
			}
			
			GameManager.Instance.MasterCreatureCardDataDownloaded(cards);
		},
		                            delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}
	
	/// <summary>
	/// Loads the three records "0", "1" and "2" from StartingLeaderCards into a 3×2 array: row j
	/// for result j, column i for that record's i-th card. The array has room for two cards per
	/// record.
	/// </summary>
	public void GetLeaderCardIDs() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		string[] keys = new string[]{"0","1","2"};
		
		LobbyClient.BigDB.LoadKeys("StartingLeaderCards",keys,
		                           delegate(DatabaseObject[] leadercardResults) {
			int[,] leaderCards = new int[3,2];
			for(int j = 0; j < leadercardResults.Length; j++) {
				DatabaseArray cardsArray = leadercardResults[j].GetArray("cards");
				for(int i = 0; i < cardsArray.Count; i++) {
					leaderCards[j, i] = cardsArray.GetInt(i);
				}
			}
			
			GameManager.Instance.LeaderCardIDsDownloaded(leaderCards);
		},
		                           delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
			MessageScreenUIManager.Instance.ShowMessagePanel(true,"Server connection error, please try again later",true);
		});
	}
	
	
	/// <summary>
	/// Sends the search value as an int. Results arrive as FindPVPOpponentsResult.
	/// </summary>
	public void FindPVPOpponents(int pieceToSearch) {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.FindPVPOpponents.ToString());
		m.Add(pieceToSearch);
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Asks for one opponent's details by user key. The reply is handled as PVPDetailsResult.
	/// </summary>
	public void RequestPVPDetails(string userKey) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.RequestPVPDetails.ToString());
		m.Add(userKey);
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// The reply is QuestDetailsResult, which echoes the quest ID back in field 2.
	/// </summary>
	public void RequestQuestDetails(int questID) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.RequestQuestDetails.ToString());
		m.Add(questID);
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Sends the battle type as an int and then the quest ID. Only a failed StartBattleResult is
	/// acted on.
	/// </summary>
	public void StartBattle(BattleType battleType, int questID) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.StartBattle.ToString());
		m.Add((int)battleType);
		m.Add(questID);
		LobbyConnection.Send(m);
	}
	
	public void ContinueBattle() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.ContinueBattle.ToString());
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Serializes the formation as {"formationCards":[...]} with one object per slot, so slot
	/// positions are kept. Empty and CreaturePart slots become empty objects. Characters add level
	/// and evolution and creatures add level and durability, both read from the current decks at
	/// cardIndex; stack cards add their quantity.
	/// </summary>
	public void UpdateFormationList(PlayerFormationCard[] formation) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Dictionary<string, System.Object> formationData = new Dictionary<string, System.Object>();
		List<object> formationCardsData = new List<object>();
		
		for(int i = 0; i < formation.Length; i++) {
			Dictionary<string, System.Object> formationSingleCardData = new Dictionary<string, System.Object>();
			
			if(formation[i].cardType != CardType.None && formation[i].cardType != CardType.CreaturePart) {
				formationSingleCardData.Add("index", formation[i].cardIndex);
				formationSingleCardData.Add("cardtype", (int)formation[i].cardType);
			}
			if(formation[i].cardType == CardType.Character) {
				formationSingleCardData.Add("level", GameManager.Instance.currentCharacterDeck[formation[i].cardIndex].level);
				formationSingleCardData.Add("evolution", GameManager.Instance.currentCharacterDeck[formation[i].cardIndex].evolution);
			}else if (formation[i].cardType == CardType.Creature) {
				formationSingleCardData.Add("level", GameManager.Instance.currentCreatureDeck[formation[i].cardIndex].level);
				formationSingleCardData.Add("durability", GameManager.Instance.currentCreatureDeck[formation[i].cardIndex].creatureDurability);
			}else if (formation[i].cardType == CardType.StackCard) {
				formationSingleCardData.Add("quantity", formation[i].cardQuantity);
			}
			formationCardsData.Add(formationSingleCardData);
		}
		
		formationData.Add("formationCards", formationCardsData);
		
		Message m = Message.Create(LobbyRequest.UpdateFormation.ToString());
		m.Add(Json.Serialize(formationData));
		
		LobbyConnection.Send(m);
	}
	
	
	/// <summary>
	/// Loads up to 1000 card packs, including five weights, dates and flags. On error it only logs,
	/// without the panel the other loaders show.
	/// </summary>
	public void GetCardPacksData() {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		LobbyClient.BigDB.LoadRange("CardPacks", "byID", null,null,null,1000,
		                            delegate(DatabaseObject[] CardPacksResult) {
			CardPack[] cardPacks = new CardPack[CardPacksResult.Length];
			for(int i = 0; i < CardPacksResult.Length; i++) {
				cardPacks[i] = new CardPack();
				cardPacks[i].id = CardPacksResult[i].GetInt("id");
				cardPacks[i].name = CardPacksResult[i].GetString("name");
				cardPacks[i].description = CardPacksResult[i].GetString("description");
				cardPacks[i].bannerImageLoc = CardPacksResult[i].GetString("bannerimage");
				cardPacks[i].thumbnailImageLoc = CardPacksResult[i].GetString("thumbnailimage");
				cardPacks[i].weight1 = CardPacksResult[i].GetInt("weight1");
				cardPacks[i].weight2 = CardPacksResult[i].GetInt("weight2");
				cardPacks[i].weight3 = CardPacksResult[i].GetInt("weight3");
				cardPacks[i].weight4 = CardPacksResult[i].GetInt("weight4");
				cardPacks[i].weight5 = CardPacksResult[i].GetInt("weight5");
				cardPacks[i].cost = CardPacksResult[i].GetInt("cost");
				cardPacks[i].priority = CardPacksResult[i].GetInt("priority");
				cardPacks[i].ticket = (TicketType)CardPacksResult[i].GetInt("ticket");
				cardPacks[i].endDate = CardPacksResult[i].GetDateTime("enddate");
				cardPacks[i].currency = (InGameCurrency)CardPacksResult[i].GetInt("currency");
				
				int featured = CardPacksResult[i].GetInt("isfeatured");
				if(featured == 0) {
					cardPacks[i].isFeatured = false;
				}else{
					cardPacks[i].isFeatured = true;
				}
				
				int enabled = CardPacksResult[i].GetInt("isenabled");
				if(enabled == 0) {
					cardPacks[i].isEnabled = false;
				}else{
					cardPacks[i].isEnabled = true;
				}
				
				cardPacks[i].quantity = CardPacksResult[i].GetInt("quantity");
				cardPacks[i].freePackId = CardPacksResult[i].GetInt("freepackid");
				cardPacks[i].buyLimit = CardPacksResult[i].GetInt("buylimit");
				
			}
			
			GameManager.Instance.CardPacksDataDownloaded(cardPacks);
			
		},
		                            delegate(PlayerIOError errorCallback) {
			Debug.Log(errorCallback.ToString());
		});
		
	}
	
	/// <summary>
	/// Sends two flags in order, quest energy first and then PvP energy. The result is
	/// PurchaseEnergyResult.
	/// </summary>
	public void PurchaseEnergy(bool questEnergy, bool pvpEnergy) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.PurchaseEnergy.ToString());
		m.Add(questEnergy);
		m.Add(pvpEnergy);
		LobbyConnection.Send(m);
		
	}
	
	/// <summary>
	/// Sends the deck index, the card type as an int, and the target level, in that order.
	/// </summary>
	public void EnhanceCard(int cardIndex, CardType cardType, int finalLevel) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.EnhanceCard.ToString());
		m.Add(cardIndex);
		m.Add((int)cardType);
		m.Add(finalLevel);
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Sends the two deck indices. The reply, EvolveCardResult, carries the player object in field
	/// 3.
	/// </summary>
	public void EvolveCard(int card1Index, int card2Index) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.EvolveCard.ToString());
		m.Add(card1Index);
		m.Add(card2Index);
		LobbyConnection.Send(m);
	}
	
	
	/// <summary>
	/// Sends the pack ID. OpenCardPackResult returns the new card IDs and player object, or an
	/// error code.
	/// </summary>
	public void OpenCardPack(int packID) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.OpenCardPack.ToString());
		m.Add(packID);
		
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Serializes the cards as {"sellCards":[...]} with one object per card. Sellable cards carry
	/// id, deck index and type; None and CreaturePart entries become empty objects. Only stack
	/// cards add a quantity.
	/// </summary>
	public void SellCards(Card[] cardsToSell) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Dictionary<string, System.Object> cardsData = new Dictionary<string, System.Object>();
		List<object> cardsSoldObjects = new List<object>();
		
		
		for(int i = 0; i < cardsToSell.Length; i++) {
			Dictionary<string, System.Object> cardToSell = new Dictionary<string, System.Object>();
			if(cardsToSell[i].cardType != CardType.None && cardsToSell[i].cardType != CardType.CreaturePart) {
				cardToSell.Add("id", cardsToSell[i].cardID); //don't think we need to send this one through 
				cardToSell.Add("index", cardsToSell[i].deckIndex);
				cardToSell.Add("cardtype", (int)cardsToSell[i].cardType);
			}
			if(cardsToSell[i].cardType == CardType.StackCard) { //stack cards are sold individually and are the only card type that have a quantity
				cardToSell.Add("quantity", cardsToSell[i].stackCardQuantity);
			}
			cardsSoldObjects.Add(cardToSell);
		}
		
		cardsData.Add("sellCards", cardsSoldObjects);
		
		Message m = Message.Create(LobbyRequest.SellCards.ToString());
		m.Add(Json.Serialize(cardsData));
		
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Sends the product ID and store receipt for validation on the server. The outcome comes back
	/// as IAPPurchaseResult.
	/// </summary>
	public void IAPPurchaseRequest(string productID,string receipt) {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.IAPPurchase.ToString());
		m.Add(productID);
		m.Add(receipt);
		LobbyConnection.Send(m);
	}
	
	public void SendFeedback(string email, string message) {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.Feedback.ToString());
		m.Add(email);
		m.Add(message);
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Sends the leader card ID and the Facebook-image flag. ChangeLeaderCardIDResult calls its
	/// GameManager method whatever the result.
	/// </summary>
	public void ChangeLeaderCardID(int newCardID, bool useFBID) {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.ChangeLeaderCardID.ToString());
		m.Add(newCardID);
		m.Add(useFBID);
		LobbyConnection.Send(m);
	}
	
	/// <summary>
	/// Needs only LobbyClient, not the room connection. Each call counts one occurrence of the
	/// named event.
	/// </summary>
	public void LogInsightEvent(string description) {
		if(LobbyClient != null) {
			LobbyClient.PlayerInsight.TrackEvent(description,1,null);
		}
	}


	/// <summary>
	/// Sends a message with no fields. OpenDailyRewardResult only logs the outcome.
	/// </summary>
	public void OpenDailyRewardRequest() {
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}

		Message m = Message.Create(LobbyRequest.OpenDailyReward.ToString());
		LobbyConnection.Send(m);
	}

	/// <summary>
	/// Starts two independent loads: the "EventScores" record for the last sort time, and the rank
	/// records for the chosen event type. Nothing here orders their callbacks, so
	/// LastEventSortResult and PlayerRankResult may arrive either way round. Event types other than
	/// Daily and Weekly load no ranks.
	/// </summary>
	public void RequestPlayerRank(EventTypes typeOfEvent){
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		//refresh the last sorted date for the event
		LobbyClient.BigDB.Load ("GlobalVariables", "EventScores", delegate(DatabaseObject globalResults) {
			if(globalResults != null)
			{
				DateTime lastSorted = globalResults.GetDateTime("lastsort");
				GameManager.Instance.LastEventSortResult(lastSorted);
			}
		});

		// Result 0 is the player's own rank record, looked up by database key, and result 1 is the
		// shared "total" record with the per-tier arrays.
		string[] keys = new string[] {GameManager.Instance.playerStats.playerDBKey,"total"};

		if(typeOfEvent == EventTypes.Daily) {
			LobbyClient.BigDB.LoadKeys("DailyEventRanks", keys, delegate(DatabaseObject[] results) {
				
				// Defaults reported when data is missing: rank 0, total 0, and three 10-element
				// arrays of zeros or nulls. Example: if the totals record lacks
				// "lowestScoresPerTier", all three tier arrays stay at those defaults even when
				// "total" was read.
				int dailyRank = 0;
				int dailyTotal = 0;
				int[] dailyScoresByTier = new int[10];
				int[] dailyRanksByTier = new int[10];
				string[] dailyUsersByTier = new string[10];
				
				if(results != null && results.Length > 0) {
					if(results[0] != null){
						if(results[0].Contains("rank")){
							dailyRank = results[0].GetInt("rank");
						}
					}
					if(results.Length > 1 && results[1] != null) {
						if(results[1].Contains("total")){
							dailyTotal = results[1].GetInt("total");
							// Only the scores array is checked. The ranks and users arrays are
							// read whenever it exists, so all three must be stored together.
							if(results[1].Contains("lowestScoresPerTier")){
								DatabaseArray scoresArray = results[1].GetArray("lowestScoresPerTier");
								dailyScoresByTier = new int[scoresArray.Count];
								for(int i = 0; i < scoresArray.Count;i++)
								{
									dailyScoresByTier[i] = scoresArray.GetInt(i);
								}
								
								DatabaseArray ranksArray = results[1].GetArray("lowestRanksPerTier");
								dailyRanksByTier = new int[ranksArray.Count];
								for(int i = 0; i < ranksArray.Count;i++)
								{
									dailyRanksByTier[i] = ranksArray.GetInt(i);
								}
								DatabaseArray usersArray = results[1].GetArray("lowestUserPerTier");
								dailyUsersByTier = new string[usersArray.Count];
								for(int i = 0; i < usersArray.Count;i++)
								{
									dailyUsersByTier[i] = usersArray.GetString(i);
								}
							}
						}
					
						
					}
				}
				GameManager.Instance.PlayerRankResult(typeOfEvent,dailyRank,dailyTotal,dailyScoresByTier,dailyRanksByTier,dailyUsersByTier);
			});

		}else if(typeOfEvent == EventTypes.Weekly) {
			// Same steps as the daily branch, using WeeklyEventRanks.
			LobbyClient.BigDB.LoadKeys("WeeklyEventRanks", keys, delegate(DatabaseObject[] weeklyResults) {
				
				int weeklyRank = 0;
				int weeklyTotal = 0;
				int[] weeklyScoresByTier = new int[10];
				int[] weeklyRanksByTier = new int[10];
				string[] weeklyUsersByTier = new string[10];
				
				if(weeklyResults != null && weeklyResults.Length > 0) {
					if(weeklyResults[0] != null)
					{
						if(weeklyResults[0].Contains("rank")){
							weeklyRank = weeklyResults[0].GetInt("rank");
						}
					}
					if(weeklyResults.Length > 1 && weeklyResults[1] != null) {
						
						if(weeklyResults[1].Contains("total")){
							weeklyTotal = weeklyResults[1].GetInt("total");
							
							if(weeklyResults[1].Contains("lowestScoresPerTier")){
								DatabaseArray scoresArray = weeklyResults[1].GetArray("lowestScoresPerTier");
								weeklyScoresByTier = new int[scoresArray.Count];
								for(int i = 0; i < scoresArray.Count;i++)
								{
									weeklyScoresByTier[i] = scoresArray.GetInt(i);
								}
								
								DatabaseArray ranksArray = weeklyResults[1].GetArray("lowestRanksPerTier");
								weeklyRanksByTier = new int[ranksArray.Count];
								for(int i = 0; i < ranksArray.Count;i++)
								{
									weeklyRanksByTier[i] = ranksArray.GetInt(i);
								}
								DatabaseArray usersArray = weeklyResults[1].GetArray("lowestUserPerTier");
								weeklyUsersByTier = new string[usersArray.Count];
								for(int i = 0; i < usersArray.Count;i++)
								{
									weeklyUsersByTier[i] = usersArray.GetString(i);
								}
							}
						}

					}
				}

				GameManager.Instance.PlayerRankResult(typeOfEvent,weeklyRank,weeklyTotal,weeklyScoresByTier,weeklyRanksByTier,weeklyUsersByTier);
			});
		}
	}

	/// <summary>
	/// Only the card ID is sent. The reply, WakeCreatureResult, returns the new durability and
	/// player object.
	/// </summary>
	public void RequestCreatureWake(Card creatureToWake){
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.WakeCreature.ToString());
		m.Add(creatureToWake.cardID);
		LobbyConnection.Send(m);
	}

	/// <summary>
	/// Sends a message with no fields. AdViewRewardResult always reports back to GameManager.
	/// </summary>
	public void RequestAdViewReward(){
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.AdViewReward.ToString());
		LobbyConnection.Send(m);
	}

	/// <summary>
	/// Sends the achievement as an int. On success AchievementGetResult returns the player object
	/// and the reward amounts.
	/// </summary>
	public void RequestAchievementReward(AchievementsInGame _achievementID){
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.AchievementGet.ToString());
		m.Add((int)_achievementID);
		LobbyConnection.Send(m);
	}
	
	
	/// <summary>
	/// Sends a debug request named by the enum member. Only DebugCreateFakeScores gets an extra
	/// argument, the integer 200.
	/// </summary>
	public void DebugRequest(LobbyRequest requestType) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(requestType.ToString());

		if(requestType == LobbyRequest.DebugCreateFakeScores)
		{
			m.Add (200);
		}
		
		LobbyConnection.Send(m);
	}
	/// <summary>
	/// Sends a DebugReplaySavedMatch message with no fields.
	/// </summary>
	public void DebugReplaySavedMatch(string matchID) {
		
		if(LobbyConnection == null || !LobbyConnection.Connected) {
			Debug.LogWarning ("Not connected");
			return;
		}
		
		Message m = Message.Create(LobbyRequest.DebugReplaySavedMatch.ToString());
		LobbyConnection.Send(m);
	}
	
	
}
