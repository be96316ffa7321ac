using System;
using UnityEngine;

// A panel's open and close hooks.
// The panel sets them in its Awake; UIManager runs the open hook when the panel is created or shown again
// (AddUIDictionary / TogglePanel true) and the close hook when the panel is sent back to the hidden canvas
// (ReturnPanel / ReturnAllPanel, TogglePanel false). Hiding and destroying the panel is UIManager's part.
public class UIAction : MonoBehaviour
{
    private Action openAction;
    private Action closeAction;

    public void SetAction(Action open, Action close = null)
    {
        openAction = open;
        closeAction = close;
    }

    public void OpenAction()
    {
        if (openAction != null)
            openAction();
    }

    public void CloseAction()
    {
        if (closeAction != null)
            closeAction();
    }
}
