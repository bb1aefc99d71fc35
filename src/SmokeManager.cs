using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The tinted smoke puffs behind the reward reveal. They share one colour, fade in and out
/// together, and turn slowly about this object while the reward shows.
/// </summary>
public class SmokeManager : MonoBehaviour
{
	public Image[] smokePuffs;

	/// <summary>
	/// Degrees per second.
	/// </summary>
	public float rotateSpeed = 20f;

	private bool rotating;
	private IEnumerator fade;

	void Update()
	{
		if (rotating)
		{
			transform.Rotate(0f, 0f, Time.deltaTime * rotateSpeed);
		}
	}

	/// <summary>
	/// Only the colour is taken; each puff keeps the alpha that the fades drive.
	/// </summary>
	public void ChangeSmokePuffsColor(Color color)
	{
		for (int i = 0; i < smokePuffs.Length; i++)
		{
			color.a = smokePuffs[i].color.a;
			smokePuffs[i].color = color;
		}
	}

	public void StartSmokeRotate()
	{
		rotating = true;
	}

	public void StopSmokeRotate()
	{
		rotating = false;
	}

	public void FadeInSmokePuffs(float seconds)
	{
		FadeSmokePuffs(1f, seconds);
	}

	public void FadeOutSmokePuffs(float seconds)
	{
		FadeSmokePuffs(0f, seconds);
	}

	/// <summary>
	/// A new fade replaces a running one and starts from the alpha it left. While this object is
	/// inactive, no coroutine can run, so the alpha is set at once.
	/// </summary>
	private void FadeSmokePuffs(float alpha, float seconds)
	{
		if (fade != null)
		{
			StopCoroutine(fade);
			fade = null;
		}
		if (!gameObject.activeInHierarchy || seconds <= 0f)
		{
			SetAlpha(alpha);
			return;
		}
		fade = Fade(alpha, seconds);
		StartCoroutine(fade);
	}

	private IEnumerator Fade(float alpha, float seconds)
	{
		float startAlpha = smokePuffs.Length > 0 ? smokePuffs[0].color.a : alpha;
		for (float t = 0f; t < seconds; t += Time.deltaTime)
		{
			SetAlpha(Mathf.Lerp(startAlpha, alpha, t / seconds));
			yield return null;
		}
		SetAlpha(alpha);
		fade = null;
	}

	private void SetAlpha(float alpha)
	{
		for (int i = 0; i < smokePuffs.Length; i++)
		{
			Color c = smokePuffs[i].color;
			c.a = alpha;
			smokePuffs[i].color = c;
		}
	}
}
