/*
 * Snaps a horizontal ScrollRect to one of its active children, treating them as evenly spaced
 * along the normalized position. Every scroll change recomputes the nearest index and reports
 * changes through onIndexChange. When a drag ends, a target index is chosen from the release
 * velocity. Update then sets the ScrollRect's velocity each frame in proportion to the remaining
 * distance, until a new drag, JumpToIndex or Clear turns that off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectSnapToTarget : MonoBehaviour,
                                      IEventSystemHandler,
                                      IBeginDragHandler,
                                      IEndDragHandler {

    public Action<int> onIndexChange;

	private ScrollRect scrollRect;
	private bool isDragging = false;
	/// <summary>
	/// Release speed in x that counts as a swipe toward the neighbouring item.
	/// </summary>
	public float VelocityThreshold;
	public float SnapSpeed;
    public int maxIndexAllowed;

    /// <summary>
    /// Counts only children active in the hierarchy, walking them again on every read.
    /// </summary>
    public int EnabledContentCount {
        get {
            int count = 0;
            foreach (Transform trans in scrollRect.content) {
                if (trans.gameObject.activeInHierarchy) {
                    count++;
                }
            }
            return count;
        }
    }

	public int Index { 
		get { return index; }
	}

	private int targetIndex;
	private bool autoScrolling = false;

	private int index;

	void Awake() {
		scrollRect = GetComponent<ScrollRect>();
	}

	void OnEnable() {
		scrollRect.onValueChanged.AddListener(OnChange);
	}

	void OnDisable() {
		scrollRect.onValueChanged.RemoveListener(OnChange);
	}

	public void OnBeginDrag(PointerEventData data) {
		autoScrolling = false;
		isDragging = true;
	}

	public void OnEndDrag(PointerEventData data) {
        Debug.Log("on end drag  from  snap to target");
        CalcIndex();
		isDragging = false;
		autoScrolling = true;
		float horizontal = GetElementHorizontalNormalizedCenter(index);

        // Negative x velocity means the content is moving left; the target steps forward only if
        // the position is already past the current item's center. Example: with 5 active children,
        // position 0.55 rounds to index 2 (center 0.5), and velocity -800 with threshold 300 picks
        // index 3.
        if (scrollRect.velocity.x <= -VelocityThreshold &&
            scrollRect.horizontalNormalizedPosition > horizontal) {
			targetIndex = Mathf.Clamp(Index + 1, 0, (EnabledContentCount - 1));
		}
        else if (scrollRect.velocity.x >= VelocityThreshold &&
                 scrollRect.horizontalNormalizedPosition < horizontal) {
			targetIndex = Mathf.Clamp(Index - 1, 0, (EnabledContentCount - 1));
		}
        else {
			targetIndex = Mathf.Clamp(Index, 0, (EnabledContentCount - 1));
		}
        // A value of zero leaves the target uncapped.
        if (maxIndexAllowed != 0) {
            if (targetIndex > maxIndexAllowed) {
                targetIndex = maxIndexAllowed;
            }
        }
	}

	public void ScrollToIndex(int newTargetIndex) {
		if (isDragging) {
            Debug.Log("scroll to index end drag");
			// Ends the ScrollRect's own drag first, so its dragging stops moving the content while
			// the snap runs.
			scrollRect.OnEndDrag(new PointerEventData(EventSystem.current));
		}
		autoScrolling = true;
		isDragging = false;
		targetIndex = newTargetIndex;
	}

	//jump right away to that index without any transitions
	public void JumpToIndex(int newTargetIndex) {
		if (isDragging) {
            Debug.Log("jump to index end drag");
			scrollRect.OnEndDrag(new PointerEventData(EventSystem.current));
		}
		targetIndex = newTargetIndex;
		scrollRect.horizontalNormalizedPosition = GetElementHorizontalNormalizedCenter(targetIndex);
		scrollRect.StopMovement();
		isDragging = false;
		autoScrolling = false;
	}

	public void OnChange(Vector2 unusedPosition) {
		CalcIndex();
	}

	private void CalcIndex() {
        int count = EnabledContentCount - 1;
        // Picks the nearest evenly spaced slot; with one or no active child, the index is 0.
        int newIndex = (count <= 0 ? 0 :
        Mathf.Clamp(Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * count), 0, count));
		if (newIndex != Index) {
			index = newIndex;
			if (onIndexChange != null) onIndexChange(index);
		}
	}

	private void Update() {
		if (autoScrolling) {
			float distance = GetElementHorizontalNormalizedCenter(targetIndex) - scrollRect.horizontalNormalizedPosition;
			// Velocity = distance * content width * -SnapSpeed. For example, distance 0.2, width
			// 1000 and SnapSpeed 5 give -1000, pushing the content left so the normalized position
			// rises toward the target; speed shrinks as the distance does.
			scrollRect.velocity = Vector2.right * (distance * scrollRect.content.rect.width * -SnapSpeed);
		}
	}

	private float GetElementHorizontalNormalizedCenter(int element) {
        int count = EnabledContentCount - 1;
        return count <= 0 ? 0 : ((float)element / (float)count);
    }

    public void Clear() {
        isDragging = false;
        autoScrolling = false;   
    }
}
