using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// Beside a ScrollRect: tells the panel that the player started dragging the list (WarRankPanel stops
// its scroll-to animation then).
public class ScrollEvent : MonoBehaviour, IBeginDragHandler
{
    public UnityAction onBeginDrag;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (onBeginDrag != null)
            onBeginDrag();
    }
}
