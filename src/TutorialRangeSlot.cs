/*
 * Shows one range slot in an emphasized, dimmed or hidden state by setting the colors of its
 * background and icon images. Emphasis uses a half-transparent light grey background and a dot at
 * 0.8 alpha. The inactive state uses a half-transparent black background and a dot at 0.5 alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialRangeSlot : MonoBehaviour 
{
    public Image backgroundColor;
    public Image rangeIcon;

    private Color emphasisColor = new Color(0.8f, 0.8f, 0.8f, 0.5f);
    private Color inactiveColor = new Color(0f, 0f, 0f, 0.5f);
    private Color inactiveDotColor = new Color(1f, 1f, 1f, 0.5f);
    private Color activeDotColor = new Color(1f, 1f, 1f, 0.8f);

    public void SetEmphasis(bool emphasize)
    {
        if (emphasize)
        {
            backgroundColor.color = emphasisColor;
            rangeIcon.color = activeDotColor;
        }
        else
        {
            backgroundColor.color = inactiveColor;
            rangeIcon.color = inactiveDotColor;
        }
    }

    /// <summary>
    /// Both images become fully transparent; calling SetEmphasis brings them back.
    /// </summary>
    public void SetHidden()
    {
        rangeIcon.color = Color.clear;
        backgroundColor.color = Color.clear;
    }
}
