// Stand-in for the Unity engine's mouse events on colliders, sent once a frame before Update: the collider under the
// pointer is the nearest one that Camera.main's ray through the mouse position hits. Its GameObject's scripts get
// OnMouseEnter when the pointer comes onto it, OnMouseOver each frame it stays, OnMouseExit when it leaves; a press of
// the left button over it gives OnMouseDown, OnMouseDrag each frame the button stays held, and the release OnMouseUp
// (to the object pressed, wherever the pointer is then) and OnMouseUpAsButton when released over that same object.
namespace UnityEngine
{
    internal static class MouseEvents
    {
        static GameObject s_over, s_down;

        internal static void Send()
        {
            GameObject hit = null;
            Camera camera = Camera.main;
            RaycastHit hitInfo;
            if (camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out hitInfo))
                hit = hitInfo.collider.gameObject;

            if (Input.GetMouseButtonDown(0))
            {
                s_down = hit;
                Message(hit, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0))
                Message(s_down, "OnMouseDrag");
            if (Input.GetMouseButtonUp(0))
            {
                Message(s_down, "OnMouseUp");
                if (s_down != null && s_down == hit)
                    Message(hit, "OnMouseUpAsButton");
                s_down = null;
            }

            if (s_over != hit)
            {
                Message(s_over, "OnMouseExit");
                s_over = hit;
                Message(hit, "OnMouseEnter");
            }
            Message(hit, "OnMouseOver");
        }

        static void Message(GameObject go, string name)
        {
            if (go != null && !go.m_destroyed && go.activeInHierarchy)
                go.SendMessage(name, SendMessageOptions.DontRequireReceiver);
        }
    }
}
