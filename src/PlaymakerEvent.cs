/// <summary>
/// Names of PlayMaker global variables that the code sets.
/// </summary>
public static class PlaymakerEvent
{
	public const string NetworkConnected = "NetworkConnected";
}
