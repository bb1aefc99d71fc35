/*
 * Shows a floating text bubble. StartAnimation stops any animation already running, returns the
 * bubble to its start position, sets the text, and starts a fade and a move together. The move
 * slides the bubble up or down along a curve scaled to screen height, then snaps back. The fade
 * drives the alpha of the image and the text together. SetColorByFaction applies faction colours
 * with alpha 0, so the bubble stays invisible until a fade raises it.
 */
using UnityEngine;
using I2.Loc;
using System.Collections;
using UnityEngine.UI;

public class FeedbackBubble : MonoBehaviour {
	
	public Image bubbleImage;
	public Text bubbleText;
	public AnimationCurve movementAnimation;
	public AnimationCurve fadeAnimation;
	
	/// <summary>
	/// Recorded in Start; StartAnimation and ForceStopAnimation reset the bubble to this position.
	/// </summary>
	private Vector3 startPosition;
	
	public float distanceToMove = 100f;
	public bool goesUpward = true;
	
	private Transform myTransform;
	
	void Start(){
		myTransform = transform;
		startPosition = myTransform.position;
	}
	
	IEnumerator MoveBubble(){
		float t = 0;
		
		Vector3 startLocationOne = myTransform.position;
		
		int direction = 1;
		// When goesUpward is off, the same curve moves the bubble downward instead.
		if(!goesUpward){direction = -1;}
		
		bool animationComplete = false;
		while(!animationComplete){
			
			//clamp t so that the animation int doesn't go over it's max time
			if(t > movementAnimation.keys[movementAnimation.keys.Length-1].time){
				t = movementAnimation.keys[movementAnimation.keys.Length-1].time;
				animationComplete = true;
			}
			
			//evaluate and update the position of the bubble
			myTransform.position = startLocationOne + (movementAnimation.Evaluate(t)) *(direction*Vector3.up) *distanceToMove*(Screen.height/SingletonPersistent<GameManager>.Instance.canvasScaler.referenceResolution.y);

			
			//increment the timer
			t += Time.deltaTime;
			
			yield return null;
		}
		
		// After the curve ends, the bubble snaps back to where this run started.
		myTransform.position = startLocationOne;
		
		yield return null;
	}	
	
	IEnumerator FadeBubble(){
		float t = 0;
		
	
		bool fadeComplete = false;
		while(!fadeComplete){
			
			//clamp t so that the animation int doesn't go over it's max time
			if(t > fadeAnimation.keys[fadeAnimation.keys.Length-1].time){
				t = fadeAnimation.keys[fadeAnimation.keys.Length-1].time;
				fadeComplete = true;
			}
			
			//evaluate and update the alpha of the bubble and its text
			Color bubbleColorTemp = bubbleImage.color;
			// The image and text alpha both follow the same curve, so they fade in and out
			// together.
			bubbleColorTemp.a = fadeAnimation.Evaluate(t);
			bubbleImage.color = bubbleColorTemp;
			
			Color bubbleTextTemp = bubbleText.color;
			bubbleTextTemp.a = fadeAnimation.Evaluate(t);
			bubbleText.color = bubbleTextTemp;
			
			//increment the timer
			t += Time.deltaTime;
			
			yield return null;
		}
		
		yield return null;
	}
	
	
	public void StartAnimation(string t){
		
		
		// The coroutines are started and stopped by name because StopCoroutine with a string only
		// stops coroutines that were started with a string.
		StopCoroutine("FadeBubble");
		StopCoroutine("MoveBubble");
		myTransform.position = startPosition;
		
		bubbleText.text = t;
		
		StartCoroutine("FadeBubble");
		StartCoroutine("MoveBubble");
	}
	
	public void ForceStopAnimation(){
		StopCoroutine("FadeBubble");
		StopCoroutine("MoveBubble");
		
		myTransform.position = startPosition;
		
		// Both alphas are zeroed, so the bubble disappears at once, even partway through a fade.
		Color b = bubbleImage.color;
		b.a = 0;
		bubbleImage.color = b;
		
		Color t = bubbleText.color;
		t.a = 0;
		bubbleText.color = t;
	}
	
	public void SetColorByFaction(FactionType faction){
		
		Color color = SingletonPersistent<GameManager>.Instance.factionColors[(int)faction];
		// Alpha is forced to zero so changing the colour does not make the bubble appear;
		// FadeBubble sets the alpha later.
		color.a = 0;
		bubbleImage.color = color;
		
		color = SingletonPersistent<GameManager>.Instance.brighterFactionColors[(int)faction];
		color.a = 0;
		bubbleText.color = color;
	}
}
