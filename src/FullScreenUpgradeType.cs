/// <summary>
/// Full-screen upgrade modes: None is -1, Enhance is 0 and Evolve is 1.
/// </summary>
public enum FullScreenUpgradeType : int
{
	None = -1,
	Enhance = 0,
	Evolve = 1,
}
