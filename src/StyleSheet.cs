/*
 * Creates one shared StyleSheet on first access, under a lock, and returns fixed UI colors. Each
 * call builds a new Color struct, so callers can change theirs freely. The grey matches the store
 * screen's text grey.
 */
using UnityEngine;

public class StyleSheet
{
	private static volatile StyleSheet instance;

	private StyleSheet() { }

	private static object syncRoot = new Object();

	public static StyleSheet Instance
	{
		get
		{
			lock (syncRoot)
			{
				if (instance == null)
					instance = new StyleSheet();
			}

			return instance;
		}
	}

	public Color mainTextColor()
	{
		return new Color(0.9451f, 0.92941f, 0.87843f);
	}

	public Color HighlightedOrangeTextColor()
	{
		return new Color(1f, 0.584f, 0f);
	}

    public Color DisabledDarkGreyColor()
    {
        return new Color(0.6f, 0.6f, 0.6f);
    }

    public Color EnabledSubGreenColor()
    {
        return new Color(0.7960784f, 0.972549f, 0.4588235f);
    }
}
