/// <summary>
/// Size of a help box's text panel: tall for a few words, wide for lines of text.
/// </summary>
public enum HelpBoxTextBoxShape : int
{
	Tall1Word = 0,
	Tall2Word = 1,
	Tall3Word = 2,
	Wide1Line = 3,
	Wide2Line = 4,
	Wide3Line = 5,
	Wide4Line = 6,
}
