using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;

/// <summary>
/// Boot and download screen of the Main scene. Each downloaded data set names itself on the
/// loading line; if the next one is slow to come, the line changes to its joking alternate.
/// </summary>
public class SplashScreenUIManager : Singleton<SplashScreenUIManager>
{
	public GameObject splashScreenPanel;
	public GameObject betaPanel;
	public Text loadingText;
	public Transform loadingSpinner;

	/// <summary>
	/// Degrees per second; negated below so the spinner turns clockwise.
	/// </summary>
	public float spinnerSpeed = 150f;
	/// <summary>
	/// Seconds a loading line stays before its alternate replaces it.
	/// </summary>
	public float alternateTextDelay = 3f;

	private IEnumerator alternateText;

	void Update()
	{
		if (splashScreenPanel.activeSelf && loadingSpinner != null)
		{
			loadingSpinner.Rotate(0f, 0f, Time.deltaTime * -spinnerSpeed);
		}
	}

	public void ShowSplashScreen(bool show)
	{
		splashScreenPanel.SetActive(show);
	}

	public void ShowBetaPanel(bool show)
	{
		betaPanel.SetActive(show);
	}

	/// <summary>
	/// Both arguments are I2 terms: the plain line shows at once, the alternate after
	/// alternateTextDelay unless another line comes first.
	/// </summary>
	public void ChangeLoadingText(string term, string alternateTerm)
	{
		StopAlternateText();
		loadingText.text = ScriptLocalization.Get(term);
		if (gameObject.activeInHierarchy)
		{
			alternateText = ShowAlternateText(alternateTerm);
			StartCoroutine(alternateText);
		}
	}

	/// <summary>
	/// Called right after LoadLevelAsync, with no AsyncOperation to watch: the splash stays up and
	/// the spinner keeps turning until the loaded scene replaces this one. The loading line is
	/// frozen meanwhile.
	/// </summary>
	public void UpdateWhileAsyncLevelLoad()
	{
		StopAlternateText();
		ShowSplashScreen(true);
	}

	private IEnumerator ShowAlternateText(string alternateTerm)
	{
		yield return new WaitForSeconds(alternateTextDelay);
		loadingText.text = ScriptLocalization.Get(alternateTerm);
		alternateText = null;
	}

	private void StopAlternateText()
	{
		if (alternateText != null)
		{
			StopCoroutine(alternateText);
			alternateText = null;
		}
	}
}
