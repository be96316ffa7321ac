/*
 * Once in Awake, sets the CanvasScaler to match height if the screen is relatively wider than the
 * reference resolution, otherwise width.
 */
using UnityEngine;
using UnityEngine.UI;
public class CanvasMatch : MonoBehaviour {
	private CanvasScaler canvasScaler;
	void Awake () {
		canvasScaler=GetComponent<CanvasScaler>();
        float sw = Screen.width / canvasScaler.referenceResolution.x;
        float sh = Screen.height / canvasScaler.referenceResolution.y;
        canvasScaler.matchWidthOrHeight = (sw > sh ? 1 : 0);
    }
}
