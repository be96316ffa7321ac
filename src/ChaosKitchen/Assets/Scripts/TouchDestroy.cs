using UnityEngine;
using UnityEngine.EventSystems;

// On the PopUpPanel prefab: a message toast goes away when it is touched
// (UIManager.ForcePopUpNextMessage shows the next queued one).
// Check and confirm boxes turn this off (SetWiilDestroy(false)); they close by their own buttons.
public class TouchDestroy : MonoBehaviour, IPointerClickHandler
{
    private bool bWillDestroy = true;

    public void SetWiilDestroy(bool willDestroy)
    {
        bWillDestroy = willDestroy;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!bWillDestroy)
            return;

        Debug.Log("TouchDestroy : " + gameObject.name);
        UIManager.Instance.ForcePopUpNextMessage();
    }
}
