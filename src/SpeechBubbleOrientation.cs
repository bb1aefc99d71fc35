/// <summary>
/// The corner that the speech bubble's tail points from.
/// </summary>
public enum SpeechBubbleOrientation : int
{
	topLeft = 0,
	topRight = 1,
	bottomLeft = 2,
	bottomRight = 3,
}
