/*
 * Snaps a ScrollRect to evenly spaced child positions after a drag. While the user drags, OnDrag
 * stops any running snap and recomputes targetIndex from the horizontal normalized position. On
 * release, OnEndDrag either steps one index from the index saved at drag start (a flick) or keeps
 * the current index. It then sets a normalized target for each enabled axis, turns on lerping and
 * calls the release action. Update eases the position toward that target each frame until it is
 * approximately reached.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class ScrollRectSnap : UIBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {
	public float snapSpeed = 10f;
    public int minIndex = -1, maxIndex = -1;
    /// <summary>
    /// Compared with the absolute x delta of the pointer's final drag event, and only when
    /// useFlickSwipe is set.
    /// </summary>
    public float minimumFlickDistance = 2f; // number of pixels to drag to still consider it a flick 

    private ScrollRect scrollRect;
	private RectTransform scrollTransform;

	private int totalObjects;

	private int targetIndex;
	/// <summary>
	/// Saved in OnBeginDrag before OnDrag starts overwriting targetIndex, so a flick steps from the
	/// index the drag began on.
	/// </summary>
	private int previousIndex = 0;
	private bool horizontalScrollIsMoving;
	private bool LerpH;
	private bool LerpV;
	private bool snapInH;
	private bool snapInV;
	private float targetH;
	private float targetV;

    private Action onReleaseDrag;

    public ScrollRect connectedScrollRect;
    public ScrollRectSnap connectedScrollRectSnap;
    public bool useFlickSwipe;

	// Use this for initialization
	void Start () {
		scrollRect = GetComponent<ScrollRect>();
		scrollTransform = GetComponent<RectTransform>();

		horizontalScrollIsMoving = false;

		// Counted once here; OnScrollHorizontal recounts the children on every drag event.
		totalObjects = scrollRect.content.transform.childCount;

		snapInH = scrollRect.horizontal;
		snapInV = scrollRect.vertical;
	}

    public void SetReleaseAction(Action releaseAction) {
        onReleaseDrag = releaseAction;
    }
	
	// Update is called once per frame
	void Update () {
		if (LerpH) {
			// The lerp factor is snapSpeed * deltaTime: with snapSpeed 10 and a 0.016 s frame, the
			// position covers 16% of the remaining gap, so motion slows as it nears the target.
			scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, targetH, snapSpeed * Time.deltaTime);
			if (Mathf.Approximately(scrollRect.horizontalNormalizedPosition, targetH)) LerpH = false;
		}

		if (LerpV) {
			scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, targetV, snapSpeed * Time.deltaTime);
			if (Mathf.Approximately(scrollRect.verticalNormalizedPosition, targetV)) LerpV = false;
		}


	}

	private float GetAlignmentValue() {
		// Maps an index onto totalObjects - 1 gaps: with 5 children, index 2 gives 2 / 4 = 0.5;
		// the result is clamped to 0..1.
		return Mathf.Clamp01( targetIndex /(totalObjects - 1f));
		
	}

    public int TargetIndex {
        get { return targetIndex; }
        set { targetIndex = value; }
    }

	public void Clear() {
		LerpH = LerpV = false;
		targetH = targetV = 0f;
	}

	public void OnBeginDrag (PointerEventData eventData) {
		previousIndex = targetIndex;
	}

    public void OnEndDrag(PointerEventData eventData) {
        Debug.Log("on Drag end");
        int dragDirection = 0;
        if (Mathf.Abs(eventData.delta.x) > minimumFlickDistance && useFlickSwipe) {
            // A pointer moving right (positive x) steps back one index; moving left steps forward.
            if (eventData.delta.x > 0) dragDirection = -1;
            else dragDirection = 1;

            if (scrollRect.horizontal && snapInH) {
                // The stepped index is clamped into minIndex..maxIndex before it is turned into a
                // position.
                targetIndex = Mathf.Clamp(previousIndex + dragDirection, minIndex, maxIndex);
                targetH = GetAlignmentValue();
                LerpH = true;
            }
            if (scrollRect.vertical && snapInV) {
                targetIndex = Mathf.Clamp(previousIndex + dragDirection, minIndex, maxIndex);
                targetV = GetAlignmentValue();
                LerpV = true;
            }

        } else {
            // normal swipe, not flick, still snap but to whatever index current at 
            if (scrollRect.horizontal && snapInH) {

                // Uses the targetIndex last computed by OnScrollHorizontal during the drag; that
                // index comes from the horizontal position even when snapping vertically.
                targetH = GetAlignmentValue();
                LerpH = true;
            }
            if (scrollRect.vertical && snapInV) {

                targetV = GetAlignmentValue();
                LerpV = true;
            }

        }



        CallAppropriateAction();
    }

    public void OnDrag(PointerEventData eventData) {
		
		// Cancels any running snap so it does not pull against the user's finger.
		LerpH = false;
		LerpV = false;

		OnScrollHorizontal();
	}

    public void OnScrollHorizontal() {
		totalObjects = scrollRect.content.transform.childCount;

		float n = scrollRect.horizontalNormalizedPosition;
		targetIndex = Mathf.RoundToInt(n * totalObjects);

		float offset = GetScrollPositioningOffset(totalObjects, targetIndex);

		// Trace: 5 children at position 0.5 give a first guess of RoundToInt(2.5) = 2 and an
		// offset of (1/5/5) * 2 = 0.08. Then (0.5 - 0.08) * 5 = 2.1, which rounds to 2.
		targetIndex = Mathf.RoundToInt((n - offset) * totalObjects);

        // The -1 defaults leave the index unclamped.
        if (maxIndex >= 0) {
            targetIndex = Mathf.Clamp(targetIndex, minIndex, maxIndex);
        }

	}

	private float GetScrollPositioningOffset(int objectsCount, int targetIndex) {
		return ((1f/objectsCount)/objectsCount) * targetIndex;
	}

	private void StopHorizontalScroll(int objectsCount, int targetIndex) {
		// Zeroes the velocity so ScrollRect inertia does not carry the content away from the
		// position set next.
		scrollRect.velocity = Vector2.zero;

		scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(targetIndex / (objectsCount - 1f));
		Debug.Log(scrollRect.horizontalNormalizedPosition);
		horizontalScrollIsMoving = false;
	}

    // check for what action to call
    private void CallAppropriateAction() {
        if (onReleaseDrag != null) {
            onReleaseDrag();
        }
    }


}
