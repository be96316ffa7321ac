// Engine stand-in for Unity's mouse events on colliders (OnMouseDown, OnMouseDrag, OnMouseUp,
// OnMouseUpAsButton): once a frame the main camera casts a ray through the pointer (the mouse, else the
// first touch) and sends the events to the scripts of the collider it hits first, 3D or 2D.
namespace UnityEngine
{
    internal static class MouseEvents
    {
        static int lastFrame = -1;
        static GameObject pressed;

        static MouseEvents() { PlayerLoop.OnReset += () => { lastFrame = -1; pressed = null; }; }

        internal static void Dispatch(Camera camera)
        {
            if (Time.frameCount == lastFrame) return;
            lastFrame = Time.frameCount;

            bool down = Input.GetMouseButtonDown(0), held = Input.GetMouseButton(0), up = Input.GetMouseButtonUp(0);
            Vector3 position = Input.mousePosition;
            if (!down && !up && !held && pressed == null) return;

            if (down)
            {
                pressed = HitObject(camera, position);
                Send(pressed, "OnMouseDown");
            }
            else if (held && !up && pressed != null) Send(pressed, "OnMouseDrag");

            if (up && pressed != null)
            {
                var target = pressed;
                pressed = null;
                Send(target, "OnMouseUp");
                if (HitObject(camera, position) == target) Send(target, "OnMouseUpAsButton");
            }
            else if (!held && !down) pressed = null;
        }

        // The object of the nearest collider under the screen point, or null.
        static GameObject HitObject(Camera camera, Vector3 screenPoint)
        {
            var ray = camera.ScreenPointToRay(screenPoint);
            int mask = camera.cullingMask & Physics.DefaultRaycastLayers;
            RaycastHit hit3;
            bool has3 = Physics.Raycast(ray, out hit3, camera.farClipPlane, mask);
            var hit2 = Physics2D.GetRayIntersection(ray, camera.farClipPlane, mask);
            if (hit2 && (!has3 || hit2.distance < hit3.distance)) return hit2.collider.gameObject;
            return has3 ? hit3.collider.gameObject : null;
        }

        static void Send(GameObject target, string message)
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (var script in target.GetComponents<MonoBehaviour>())
                if (script != null && script.isActiveAndEnabled) PlayerLoop.Message(script, message, null);
        }
    }
}
