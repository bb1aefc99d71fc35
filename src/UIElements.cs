/// <summary>
/// Enhance screen controls that the tutorial can show, hide or point at.
/// </summary>
public enum UIElements : int
{
	EnhanceScreen_BackButton = 0,
	EnhanceScreen_SetEnhance_EnhanceButton = 1,
	EnhanceScreen_SetEnhance_MaxButton = 2,
	EnhanceScreen_SetEnhance_MinusButton = 3,
	EnhanceScreen_SetEnhance_PlusButton = 4,
	EnhanceScreen_SetEnhance_BackButton = 5,
}
