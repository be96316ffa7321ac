using UnityEngine;

// A wall of the store (prefabs "StoreWall" and "StoreWallCross", put up by StoreLayoutManager.UpdateWallObject).
public class StoreWall : MonoBehaviour
{
    public int rotation;                // the way the wall faces (0, 90, 180, 270)
    public GameObject wallModel;
    public Renderer wallRenderer;

    // A wall that faces the way the camera looks stands between the camera and the store: it hides
    public void Rotate(float angleY)
    {
        wallModel.SetActive(!DStore.Utils.CheckVisible(angleY, rotation));
    }

    // The walls share their material, so the picture changes on every wall of the store
    public void UpdateTexture(string picture)
    {
        wallRenderer.sharedMaterial.mainTexture = AssetManager.Instance.GetImage(picture).texture;
    }
}
