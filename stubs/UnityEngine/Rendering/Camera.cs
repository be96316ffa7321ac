// Engine stand-in for UnityEngine.Camera: draws nothing, but keeps its state and projects for real
// (pinhole or orthographic, from its transform, its viewport rect and the screen or target size),
// so screen taps map to world rays. Render() clears a target texture to the background colour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        // Enabled cameras on active objects, in the order they were enabled.
        static readonly List<Camera> enabledCameras = new List<Camera>();

        static Camera() { PlayerLoop.OnReset += () => enabledCameras.Clear(); }

        bool isOrthographic;
        float orthoSize = 5f;
        float fov = 60f;
        float near = 0.3f;
        float far = 1000f;
        Rect viewport = new Rect(0f, 0f, 1f, 1f);
        int mask = -1;
        CameraClearFlags flags = CameraClearFlags.Skybox;
        Color background = new Color(0.19f, 0.3f, 0.47f, 0f);
        RenderTexture target;

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera, else null.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in enabledCameras)
                {
                    if (c == null || !c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        void OnEnable() { if (!enabledCameras.Contains(this)) enabledCameras.Add(this); }

        void OnDisable() { enabledCameras.Remove(this); }

        void OnDestroy() { enabledCameras.Remove(this); }

        // The main camera turns pointer presses into OnMouseDown/Drag/Up messages (see MouseEvents).
        void Update() { if (this == main) MouseEvents.Dispatch(this); }

        // State -----------------------------------------------------------------------------------

        public bool orthographic { get { return isOrthographic; } set { isOrthographic = value; } }
        public float orthographicSize { get { return orthoSize; } set { orthoSize = value; } }
        public float fieldOfView { get { return fov; } set { fov = Mathf.Clamp(value, 0.00001f, 179f); } }
        public float nearClipPlane { get { return near; } set { near = value; } }
        public float farClipPlane { get { return far; } set { far = value; } }
        public int cullingMask { get { return mask; } set { mask = value; } }
        public CameraClearFlags clearFlags { get { return flags; } set { flags = value; } }
        public Color backgroundColor { get { return background; } set { background = value; } }
        public RenderTexture targetTexture { get { return target; } set { target = value; } }

        /// <summary>Normalized viewport rectangle (0..1 of the target).</summary>
        public Rect rect
        {
            get { return viewport; }
            set
            {
                float x = Mathf.Clamp01(value.x), y = Mathf.Clamp01(value.y);
                float xMax = Mathf.Clamp01(value.x + value.width), yMax = Mathf.Clamp01(value.y + value.height);
                viewport = Rect.MinMaxRect(x, y, Math.Max(x, xMax), Math.Max(y, yMax));
            }
        }

        int TargetWidth { get { return target != null ? target.width : Screen.width; } }
        int TargetHeight { get { return target != null ? target.height : Screen.height; } }

        /// <summary>The viewport in pixels of the screen (or of the target texture when one is set).</summary>
        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth, h = TargetHeight;
                return new Rect(viewport.x * w, viewport.y * h, viewport.width * w, viewport.height * h);
            }
        }

        public float aspect
        {
            get { var p = pixelRect; return p.height <= 0f ? 1f : p.width / p.height; }
        }

        /// <summary>Draws nothing; a target texture is cleared to the background colour as the clear flags say.</summary>
        public void Render()
        {
            if (target == null) return;
            if (flags == CameraClearFlags.SolidColor || flags == CameraClearFlags.Skybox)
            {
                var p = pixelRect;
                target.Fill(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.width), Mathf.RoundToInt(p.height), background);
            }
        }

        // Projection --------------------------------------------------------------------------------

        Quaternion ViewRotation { get { return transform.rotation; } }

        // Half extents of the view at distance z along the camera's forward axis.
        void HalfExtents(float z, out float halfW, out float halfH)
        {
            if (isOrthographic) halfH = orthoSize;
            else halfH = z * Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
            halfW = halfH * aspect;
        }

        Vector3 WorldToCamera(Vector3 world)
        {
            return Quaternion.Inverse(ViewRotation) * (world - transform.position);
        }

        Vector3 CameraToWorld(Vector3 local)
        {
            return transform.position + ViewRotation * local;
        }

        /// <summary>Screen pixels (x, y) and the distance along the view axis (z).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToCamera(position);
            var p = pixelRect;
            float halfW, halfH;
            HalfExtents(v.z, out halfW, out halfH);
            float nx = halfW == 0f ? 0f : v.x / halfW;
            float ny = halfH == 0f ? 0f : v.y / halfH;
            return new Vector3(p.x + (nx + 1f) * 0.5f * p.width, p.y + (ny + 1f) * 0.5f * p.height, v.z);
        }

        /// <summary>The world point at screen (x, y) and distance z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = pixelRect;
            float nx = p.width == 0f ? 0f : (position.x - p.x) / p.width * 2f - 1f;
            float ny = p.height == 0f ? 0f : (position.y - p.y) / p.height * 2f - 1f;
            float halfW, halfH;
            HalfExtents(position.z, out halfW, out halfH);
            return CameraToWorld(new Vector3(nx * halfW, ny * halfH, position.z));
        }

        /// <summary>The ray from the near plane through the screen point (along the view axis when orthographic).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var onNear = ScreenToWorldPoint(new Vector3(position.x, position.y, near));
            if (isOrthographic) return new Ray(onNear, ViewRotation * Vector3.forward);
            var dir = onNear - transform.position;
            if (dir.sqrMagnitude == 0f) dir = ViewRotation * Vector3.forward;
            return new Ray(onNear, dir);
        }
    }
}
