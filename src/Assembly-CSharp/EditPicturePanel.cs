/*
 * Lets the local player replace or delete their profile picture. InitData loads the current
 * picture into an image inside a mask rectangle. PickPicture swaps in a gallery image scaled to
 * cover the mask. Save renders the UI camera into a texture, crops the mask area, uploads it as a
 * JPG, caches it locally and closes the panel. Close hides the panel and runs the callback from
 * InitData, so InitData must be called before Close or Save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EditPicturePanel : MonoBehaviour
{
    public Image pictureImage;
    public RectTransform maskRect;
    public Camera uiCamera;
    /// <summary>
    /// Runs on Close; it is null until InitData sets it.
    /// </summary>
    private UnityAction callback;

    private void Awake()
    {
        uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
    }

    public void InitData(UnityAction _callback)
    {
        callback = _callback;
        // UpdatePicture is passed as the completion action, so the loaded picture is recentred and
        // sized to the mask.
        AssetManager.Instance.GetProfilePicture(UserManager.Instance.PlayerBasicData._id, pictureImage, UpdatePicture);
    }

    public void UpdatePicture()
    {
        Debug.Log("EditPicturePanel UpdatePicture position : " + pictureImage.transform.position);
        pictureImage.transform.localPosition = Vector2.zero;
        Debug.Log("EditPicturePanel UpdatePicture sizeDelta : " + pictureImage.rectTransform.sizeDelta);
        // Matches the image to the mask size, so it fills the crop area that Save reads.
        pictureImage.rectTransform.sizeDelta = maskRect.sizeDelta;
    }

    public void PickPicture()
    {
        NativeGallery.Permission permission = NativeGallery.GetImageFromGallery((path) =>
        {
            Debug.Log("Image path: " + path);
            if (path != null)
            {
                Debug.Log("Start Load Image");
                // Create Texture from selected image
                Texture2D texture = NativeGallery.LoadImageAtPath(path, -1, true, true, false);
                if (texture == null)
                {
                    Debug.Log("Couldn't load texture from " + path);
                    return;
                }

                Vector2 originSize = new Vector2(texture.width, texture.height);
                Vector2 size = pictureImage.rectTransform.sizeDelta;
                // The larger of the two scale factors makes the image cover the whole area. For
                // example, a 200x100 area and a 400x200 texture give max(0.5, 0.5) = 0.5 and a
                // 200x100 result. A 100x100 area and a 400x200 texture give max(0.25, 0.5) = 0.5
                // and a 200x100 result that overflows horizontally.
                float ratio = Mathf.Max(size.x / originSize.x, size.y / originSize.y);

                Debug.Log("Load Success size " + new Vector2(texture.width, texture.height));
                // The sprite uses the whole texture, with its pivot at the bottom-left corner.
                pictureImage.sprite = Sprite.Create(texture, new Rect(Vector2.zero, originSize), Vector2.zero);
                pictureImage.transform.localPosition = Vector2.zero;
                pictureImage.rectTransform.sizeDelta = originSize * ratio;
                Debug.Log("sprite rect : " + pictureImage.sprite.rect);
                Debug.Log("pictureImage pos : " + pictureImage.transform.position + ", size : " + originSize + " / " + texture.texelSize);
            }
        }, string.Empty, "image/*", -1);
        Debug.Log("Permission result: " + permission);
    }

    /// <summary>
    /// Nothing is sent until the player confirms the dialog.
    /// </summary>
    public void DeletePicture()
    {
        UIManager.Instance.PushCommonBox(LanguageManager.GetText("delete_picture"), () =>
        {
            GeneralGetRequest req = new GeneralGetRequest("game/social/deletePicture");
            DNetworkManager.Instance.PushRequest(req).StartSend();
        });
    }

    public void Close()
    {
        UIManager.Instance.TogglePanel("EditPicturePanel", false);
        callback();
    }

    public void Save()
    {
        StartCoroutine(RecordFrameWithCamera());
    }

    /// <summary>
    /// Waits for the end of the frame before rendering. It then renders the UI camera with a solid
    /// white background into a render texture the size of the canvas. It reads back only the mask
    /// region, uploads it, and restores the camera before closing.
    /// </summary>
    IEnumerator RecordFrameWithCamera()
    {
        uiCamera.clearFlags = CameraClearFlags.SolidColor;
        uiCamera.backgroundColor = Color.white;
        Canvas mainCanvas = UIManager.Instance.GetComponent<Canvas>();
        RectTransform mainRect = mainCanvas.GetComponent<RectTransform>();

        Rect originalPixelRect = uiCamera.pixelRect;
        Rect originalRect = uiCamera.rect;
        Rect rect = maskRect.rect;
        Vector2 pos = uiCamera.WorldToScreenPoint(maskRect.position);

        yield return new WaitForEndOfFrame();

        RenderTexture rt = new RenderTexture(Mathf.RoundToInt(mainRect.sizeDelta.x), Mathf.RoundToInt(mainRect.sizeDelta.y), 1);
        uiCamera.targetTexture = rt;
        uiCamera.Render();
        RenderTexture.active = rt;

        // Converts the mask's centre-based local position into the corner of the area to read. For
        // example, a 1080x1920 canvas and a 600x600 mask at local (0, 100) give offsetX =
        // (1080-600)/2 - 0 = 240 and offsetY = (1920-600)/2 + 100 = 760.
        int offsetX = Mathf.RoundToInt((mainRect.sizeDelta.x - rect.width) / 2 - maskRect.localPosition.x);
        int offsetY = Mathf.RoundToInt((mainRect.sizeDelta.y - rect.height) / 2 + maskRect.localPosition.y);
        Debug.Log("Offset : (" + offsetX + "," + offsetY + ")  mainRect : " + mainRect.sizeDelta
            + ", rect : " + rect + ", maskRect.position : " + maskRect.localPosition);
        Rect readRect = new Rect(offsetX, offsetY, rect.width, rect.height);
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        // ReadPixels reads from the active render texture set above, so this must come after
        // RenderTexture.active = rt.
        screenShot.ReadPixels(readRect, 0, 0);
        screenShot.Apply();
        byte[] bytes = screenShot.EncodeToJPG();
        WWWForm wwwForm = new WWWForm();
        Debug.Log("bytes : " + bytes.Length);
        wwwForm.AddBinaryData("picture", bytes);

        UploadPictureRequest req = new UploadPictureRequest();
        req.wwwForm = wwwForm;
        DNetworkManager.Instance.PushRequest(req).StartSend();
        // The cropped texture is also stored locally, so the new picture can be shown without
        // downloading it again.
        AssetManager.Instance.AddProfilePicture(UserManager.Instance.PlayerBasicData._id, screenShot);

        // The target and the active texture are cleared before the render texture is destroyed, so
        // the camera renders to the screen again.
        uiCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);

        uiCamera.rect = originalRect;
        uiCamera.clearFlags = CameraClearFlags.Nothing;

        Close();
    }
}
