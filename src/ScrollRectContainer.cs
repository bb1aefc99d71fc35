/*
 * Lets one drag surface drive two nested scroll views. The first movement of a drag picks the
 * view, and every later event of that drag goes to the same one. Mostly vertical starts scroll the
 * player list; other starts scroll the keys view and its snapping helper.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollRectContainer : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public ScrollRect playerListScrollRect;
    public ScrollRect keysScrollRect;

    private bool isScrollingPlayerList;

    #region IDragHandler implementation

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Decided once per drag from the first delta; equal x and y go to the keys view.
        if (Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y))
        {
            playerListScrollRect.OnBeginDrag(eventData);
            isScrollingPlayerList = true;
        }
        else
        {
            keysScrollRect.OnBeginDrag(eventData);
            keysScrollRect.GetComponent<ScrollRectSnapToTarget>().OnBeginDrag(eventData);
            isScrollingPlayerList = false;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (isScrollingPlayerList)
            playerListScrollRect.OnDrag(eventData);
        else
        {
            keysScrollRect.OnDrag(eventData);
            // Notifies the snap helper on every drag frame of the keys view.
            keysScrollRect.GetComponent<ScrollRectSnapToTarget>().OnChange(Vector3.zero);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (isScrollingPlayerList)
            playerListScrollRect.OnEndDrag(eventData);
        else
        {
            keysScrollRect.OnEndDrag(eventData);
            keysScrollRect.GetComponent<ScrollRectSnapToTarget>().OnEndDrag(eventData);
        }
    }

    #endregion
}
