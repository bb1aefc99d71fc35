/// <summary>
/// Build indices of the scenes; 0 is the startup scene.
/// </summary>
public enum GameScenes : int
{
	Main = 1,
	Tutorial = 2,
}
