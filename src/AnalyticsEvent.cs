/// <summary>
/// Analytics event names; each value is its own name.
/// </summary>
public static class AnalyticsEvent
{
	public const string incorrect_game_version = "incorrect_game_version";
	public const string data_sets_downloaded = "data_sets_downloaded";
	public const string load_time = "load_time";
	public const string new_player_account_created = "new_player_account_created";
	public const string card_pack_opened = "card_pack_opened";
	public const string first_session_step = "first_session_step";
}
