/// <summary>
/// Connection states from unconfigured (0) to connected (3), and request types gift (1) and wish
/// (2).
/// </summary>
public enum GPConnectionState : int
{
	STATE_UNCONFIGURED = 0,
	STATE_DISCONNECTED = 1,
	STATE_CONNECTING = 2,
	STATE_CONNECTED = 3,
}
public enum GPGameRequestType : int
{
	TYPE_GIFT = 1,
	TYPE_WISH = 2,
}
