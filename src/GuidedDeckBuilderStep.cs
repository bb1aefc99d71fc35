/// <summary>
/// The guided deck builder's lessons, in order; a step's int indexes its reward flags.
/// </summary>
public enum GuidedDeckBuilderStep : int
{
	None = -1,
	Basic = 0,
	Range = 1,
	Souls = 2,
	Creatures = 3,
	Abilities = 4,
}
