using UnityEngine;

// The part of the screen the UI may use, in pixels from the bottom left.
// UIManager sizes its top and bottom masks from it (the strips outside it are covered).
public static class ScreenFitting
{
    public static Rect GetSafeArea()
    {
        // The whole screen: no notch or rounded corners to keep clear of here.
        return new Rect(0f, 0f, Screen.width, Screen.height);
    }
}
