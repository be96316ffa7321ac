/*
 * Each frame, copies mainCamera's position, rotation and orthographic size onto this object's own
 * Camera, keeping both views aligned.
 */
using UnityEngine;

public class FollowMainCamera : MonoBehaviour
{
    public Camera mainCamera;

    private void Update()
    {
        transform.position = mainCamera.transform.position;
        transform.rotation = mainCamera.transform.rotation;
        GetComponent<Camera>().orthographicSize = mainCamera.orthographicSize;
    }
}
