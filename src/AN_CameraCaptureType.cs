/// <summary>
/// Selects between capturing a thumbnail (0) and a full-size photo (1).
/// </summary>
public enum AN_CameraCaptureType : int
{
	Thumbnail = 0,
	FullSizePhoto = 1,
}
