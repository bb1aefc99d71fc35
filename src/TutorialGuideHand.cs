/*
 * Moves the hand repeatedly by displacement while fading it out, then snaps it back and starts
 * again. Two iTween tweens share moveTime with easeOutQuad. The alpha tween's callback applies the
 * fade and restarts the cycle once the value reaches 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialGuideHand: MonoBehaviour 
{
    public Vector3 displacement;
    public Image myImage;
    public float moveTime;
    /// <summary>
    /// This starts above 1, and the applied alpha is capped at 0.9. Going from 3 to 0 with
    /// easeOutQuad, the hand stays at 0.9 until about 45% of moveTime and only then fades.
    /// </summary>
    public float myAlphaValue = 3;

    private float startingAlphaValue;
    private Vector3 startPos;
    private Vector3 endPos;
    private Color startColor;
    private GameObject myGameObject;

    void Start()
    {
        // Start records the starting position and alpha so every later cycle restarts from them.
        startPos = transform.position;
        myGameObject = gameObject;
        endPos = (startPos + displacement);
        startColor = myImage.color;
        startingAlphaValue = myAlphaValue;
        TweenMe();
    }

    public void TweenMe()
    {
        iTween.MoveBy(gameObject, iTween.Hash("x", displacement.x, "y", displacement.y, "z", displacement.z, "time", moveTime,
            "easetype", iTween.EaseType.easeOutQuad));
        iTween.ValueTo(gameObject, iTween.Hash("from", myAlphaValue, "to", 0, "time", moveTime,
            "onupdatetarget", myGameObject, "onupdate", "tweenOnUpdateCallBack", "easetype", iTween.EaseType.easeOutQuad));
    }

    void tweenOnUpdateCallBack(float newValue)
    {
        myAlphaValue = newValue;
        // Only alpha changes; the color channels are kept, and alpha never goes above 0.9.
        myImage.color = new Color(myImage.color.r, myImage.color.g, myImage.color.b, Mathf.Min(0.9f, myAlphaValue));

        if (myAlphaValue <= 0)
        {
            // The alpha and position are reset before TweenMe, so the next cycle again moves by
            // displacement from the start point.
            myAlphaValue = startingAlphaValue;
            transform.position = startPos;
            TweenMe();
        }
    }
}
