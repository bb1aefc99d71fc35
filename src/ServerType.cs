/// <summary>
/// Indexes NetworkController's game ids: Development is the test game, Staging the live one.
/// </summary>
public enum ServerType : int
{
	Development = 0,
	Staging = 1,
}
