/*
 * Pulses this object's Image color from the color captured in Start toward targetColor along the
 * curve, with the optional Outline enabled while it runs. StartGlow runs one pass of the
 * coroutine, which restores the color and then restarts itself while looping, active and still
 * tweening; StopGlow clears that flag so the running pass ends the cycle.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GlowAnimation : MonoBehaviour
{
	Color originalColor;
	public AnimationCurve curve;
	public UnityEngine.UI.Outline outline;
	public Color targetColor = Color.white;
	public bool isLooping = true; //default true

	bool isTweening = false;

	public void StartGlow()
	{
		if (!gameObject.activeInHierarchy)
		{
			Debug.LogWarning("WARNING! You cannot use Coroutine for inactive objects. Please make sure object is SetActive before starting glow");
			return;
		}
		isTweening = true;

		StartCoroutine (CoTween ());
		ShowOutline (true);
	}

	IEnumerator CoTween()
	{
		Image sprite = GetComponent<Image> ();
		// The pass lasts until the curve's last key time, so the curve must have at least one key.
		for (float t=0; t<curve.keys[curve.keys.Length-1].time; t+=Time.deltaTime)
		{
			float value = curve.Evaluate(t);
			sprite.color = Color.Lerp(originalColor, targetColor, value);
			yield return null;
		}
		sprite.color = originalColor;

		if (isLooping && gameObject.activeInHierarchy && isTweening) //repeat glow
		{
			StartGlow();
		}
		else
		{
			StopGlow();
		}
	}

	public void StopGlow()
	{
		isTweening = false;
		ShowOutline (false);
	}
	
	public void ShowOutline( bool show )
	{
		if( outline != null )
		{
			outline.enabled = show;
		}
	}

	void OnDisable()
	{
		StopGlow ();
		Image sprite = GetComponent<Image> ();
		// Puts back the captured color so that disabling the object mid-pulse does not leave the
		// Image tinted.
		sprite.color = originalColor;
	}

	void Start()
	{
		originalColor = GetComponent<Image> ().color;
	}
}
