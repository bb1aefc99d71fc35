/*
 * Each pass lerps the Image on this object from originalColor toward targetColor by the curve
 * value over the curve's length. While looping and not stopped, it waits respawnDelay seconds and
 * starts another pass.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Flashes between two colors using an animation curve
/// OriginalColor is restored when the object is disabled
/// </summary>
public class TutorialArrowFader : MonoBehaviour {

    public Image myImage;
    public Color targetColor = Color.white;
    public float respawnDelay = 1f;
    public bool isLooping = true;

    private float reappearCounter;
    private Color originalColor;
    private Color lerpedColor;
    public AnimationCurve curve;
    private bool isTweening;

    public void StartGlow()
    {
        // StartCoroutine cannot run on an inactive GameObject, so this warns and returns instead.
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogWarning("WARNING! You cannot use Coroutine for inactive objects. Please make sure object is SetActive before starting glow");
            return;
        }

        isTweening = true;
        StartCoroutine(CoTween());
    }

    IEnumerator CoTween()
    {
        // The tween writes this object's own Image, while the color helpers write myImage.
        Image sprite = GetComponent<Image>();

        // originalColor is transparent black (all zero) until a color helper sets it, so StartGlow
        // called first starts from transparent black.
        sprite.color = originalColor;
        // A pass lasts as long as the time of the curve's last key, so the curve needs at least
        // one key. A curve ending at 1.5 runs for about 1.5 seconds of frames.
        for (float i = 0; i < curve.keys[curve.keys.Length - 1].time; i += Time.deltaTime)
        {
            var _curveValue = curve.Evaluate(i);
            sprite.color = Color.Lerp(originalColor, targetColor, _curveValue);
            yield return null;
        }

        // StopGlow does not cut a pass short. It only stops the next loop here or after the delay.
        if (isLooping &&
            gameObject.activeInHierarchy &&
            isTweening)
        {
            StartCoroutine(ProcessDelay());
        }
        else
        {
            StopGlow();
        }
    }

    IEnumerator ProcessDelay()
    {
        for (float delayRespawn = 0; delayRespawn < respawnDelay; delayRespawn += Time.deltaTime)
        {
            yield return null;
        }

        // The flag is checked again because StopGlow may be called during the delay.
        if (isTweening)
            StartGlow();
        yield break;
    }

    public void StopGlow()
    {
        isTweening = false;
    }

    #region helper functions
    /// <summary>
    /// Each helper stores the new color as originalColor, so glow passes and OnDisable use it as
    /// the base. The XP color is about (0.992, 1, 0.851).
    /// </summary>
    public void ChangeToXPColor()
    {
        Color xpTargetColor = new Color(253f / 255f, 1f, 217f / 255f);
        myImage.color = xpTargetColor;
        originalColor = myImage.color;
        StartGlow();
    }

    public void ChangeToFactionColor()
    {
        Color _targetColor = SingletonPersistent<GameManager>.Instance.factionColors[(int)SingletonPersistent<GameManager>.Instance.playerStats.playerFaction];
        myImage.color = _targetColor;
        originalColor = myImage.color;
        StartGlow();
    }

    public void ChangeToHealthColor()
    {
        // Unlike the other helpers, this only sets the color and does not start a glow.
        Color healthTargetColor = new Color(255 / 255f, 0f, 0f);
        myImage.color = healthTargetColor;
        originalColor = myImage.color;
    }

    public void ChangeToEnhanceScrollColor()
    {
        Color sc_enhance = new Color(0.7450981f, 0.1529412f, 0.3843137f);
        myImage.color = sc_enhance;
        originalColor = myImage.color;
        StartGlow();
    }
    #endregion

    void OnDisable()
    {
        StopGlow();
        Image sprite = GetComponent<Image>();
        // This restores the base color so a pass stopped part-way does not leave a blended color.
        sprite.color = originalColor;
    }

    void Start()
    {
    }
}
