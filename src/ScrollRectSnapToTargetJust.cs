/*
 * Snaps a horizontal ScrollRect to one of its active children, placing the target tile in the
 * viewport according to justification. All tiles are taken to be equally wide: content width
 * divided by the active child count. When a drag ends, a target index is chosen from the release
 * velocity, and Update steers the ScrollRect's velocity toward it every frame. For tiles wider
 * than the viewport, Update only pushes when the viewport drifts outside the tile's span.
 * CalcIndex reports the nearest index using evenly spaced slots, whatever the justification.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectSnapToTargetJust : MonoBehaviour,
                                      IEventSystemHandler,
                                      IBeginDragHandler,
                                      IEndDragHandler {

    public Action<int> onIndexChange;

	private ScrollRect scrollRect;
	private bool isDragging = false;
	public float VelocityThreshold;
    public float SnapSpeed;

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

	public int Index { get { return index; } }

    private int targetIndex;
	private bool autoScrolling = false;
    public int maxIndexAllowed;
    public bool nearestJustification = false;

    // 0 = top/left, 1 = bottom/right
    [Range(0f, 1f)]
    public float justification = .5f;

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
        CalcIndex();
		isDragging = false;
		autoScrolling = true;
        // The current index's position at the chosen justification; a swipe steps to a neighbour
        // only once the content has passed it in the swipe's direction.
        float horizontal = GetElementHorizontalNormalizedCenter(index, justification);

        if (scrollRect.velocity.x <= -VelocityThreshold &&
            scrollRect.horizontalNormalizedPosition > horizontal) {
            targetIndex = Mathf.Clamp(Index + 1, 0, (EnabledContentCount - 1));
        }
        else if (scrollRect.velocity.x >= VelocityThreshold &&
                 scrollRect.horizontalNormalizedPosition < horizontal) {
            targetIndex = Mathf.Clamp(Index - 1, 0, (EnabledContentCount - 1));
        } else {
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
			scrollRect.OnEndDrag(new PointerEventData(EventSystem.current));
		}
		targetIndex = newTargetIndex;
        scrollRect.horizontalNormalizedPosition = GetElementHorizontalNormalizedCenter(targetIndex, justification);
		scrollRect.StopMovement();
		isDragging = false;
		autoScrolling = false;
	}

	private void OnChange(Vector2 unusedPosition) {
		CalcIndex();
	}

	private void CalcIndex() {
        int count = EnabledContentCount - 1;
        int newIndex = (count <= 0 ? 0 :
            Mathf.Clamp(Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * count), 0, count));
        if (newIndex != Index ) {
			index = newIndex;
			if (onIndexChange != null) onIndexChange(index);
		}
    }
	
	private void Update() {
        if (autoScrolling) {
            var viewport = scrollRect.GetComponent<RectTransform>().rect;
            var viewportWidth = viewport.width;

            var content = scrollRect.content.GetComponent<RectTransform>().rect;
            var contentWidth = content.width;

            // Every active child is assumed to share this width.
            var tileWidth = contentWidth / EnabledContentCount;

            if (tileWidth > viewportWidth) {
                // The bounds put the viewport's left edge on the tile's left edge, or its right
                // edge on the tile's right edge. Example: content 2000, 4 tiles of 500, viewport
                // 300: tile 1 spans 500/1700 ≈ 0.294 to 700/1700 ≈ 0.412. Inside that range, this
                // code leaves the velocity as it is.
                var leftmostPosition = GetElementHorizontalNormalizedCenter(targetIndex, 0.0f);
                var rightmostPosition = GetElementHorizontalNormalizedCenter(targetIndex, 1.0f);
                var pagePosition = scrollRect.horizontalNormalizedPosition;

                if (pagePosition < leftmostPosition) {
                    var distance = leftmostPosition - pagePosition;
                    // Same proportional rule as the narrow-tile branch, aimed at the nearer bound.
                    scrollRect.velocity = Vector2.right * (distance * scrollRect.content.rect.width * -SnapSpeed);
                } else if (pagePosition > rightmostPosition) {
                    var distance = rightmostPosition - pagePosition;
                    scrollRect.velocity = Vector2.right * (distance * scrollRect.content.rect.width * -SnapSpeed);
                }

            } else {
                var distance = GetElementHorizontalNormalizedCenter(targetIndex, justification) - scrollRect.horizontalNormalizedPosition;
                scrollRect.velocity = Vector2.right * (distance * scrollRect.content.rect.width * -SnapSpeed);
            }
		}
	}

    private float GetElementHorizontalNormalizedCenter(int element, float justification) {
        var count = EnabledContentCount;
        // With one or no active child there is nothing to choose between, so the position is 0.
        if (count <= 1) {
            return 0.0f;
        }

        var rootRect = scrollRect.GetComponent<RectTransform>().rect;
        var viewWidth = rootRect.width;

        var contentRect = scrollRect.content.GetComponent<RectTransform>().rect;
        var contentWidth = contentRect.width;

        var singleWidth = contentWidth / count;

        // Example: content 1000, 5 tiles of 200 and viewport 300. Tile 2 at justification 0.5
        // gives 400 + (200 - 300) * 0.5 = 350, and 350 divided by the scrollable 700 gives 0.5.
        var position = (element * singleWidth + (singleWidth - viewWidth) * justification);
        // Content no wider than the viewport has nothing to scroll, so it stays at 0.
        var scrollableWidth = contentWidth - viewWidth;
        if (scrollableWidth <= 0f) {
            return 0.0f;
        }
        return position / scrollableWidth;

    }

    public void Clear() {
        // Animates back to index 0 through the normal snap, rather than stopping motion.
        ScrollToIndex(0);
    }
}
