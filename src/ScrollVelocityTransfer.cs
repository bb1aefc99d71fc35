using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// use this to transfer velocity from one scroll rect to another, used in repeater
// silly but it works!!
public class ScrollVelocityTransfer :UIBehaviour,IDragHandler, IBeginDragHandler, IEndDragHandler {

    private ScrollRect myScrollRect;
    public ScrollRect targetScrollRect;

    // Use this for initialization
    void Start () {
        myScrollRect = GetComponent<ScrollRect>();
	}
	
	// Update is called once per frame
	void Update () {
        
    }

    public void OnBeginDrag(PointerEventData eventData) {
    }

    public void OnEndDrag(PointerEventData eventData) {
        targetScrollRect.velocity = myScrollRect.velocity;
        // On release this rect snaps back to its top-left while the target keeps the velocity.
        myScrollRect.horizontalNormalizedPosition = 0;
        myScrollRect.verticalNormalizedPosition = 1;
    }

    public void OnDrag(PointerEventData eventData) {
        targetScrollRect.velocity = myScrollRect.velocity;
    }
}
