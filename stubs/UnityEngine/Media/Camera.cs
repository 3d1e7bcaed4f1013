// Stand-in for the Unity engine's Camera: keeps its settings and computes its matrices, WorldToScreenPoint and ScreenPointToRay; it draws nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Color = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        private float mAspect = -1f; // below zero: follows the pixel size
        private RenderTexture mTargetTexture;

        // The first enabled camera tagged "MainCamera" on an active GameObject.
        public static Camera main
        {
            get
            {
                foreach (Object obj in FindObjectsOfType(typeof(Camera)))
                {
                    Camera camera = (Camera)obj;
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                        return camera;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;

        // A texture the camera draws into is created by it.
        public RenderTexture targetTexture
        {
            get { return mTargetTexture; }
            set { mTargetTexture = value; if (value != null) value.Create(); }
        }

        public int pixelWidth { get { return mTargetTexture != null ? mTargetTexture.width : Screen.width; } }
        public int pixelHeight { get { return mTargetTexture != null ? mTargetTexture.height : Screen.height; } }

        public float aspect
        {
            get { return mAspect >= 0f ? mAspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { mAspect = value; }
        }

        // OpenGL-style camera space: x right, y up, looking down -z.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Transform t = transform;
                Vector3 p = t.position, r = t.right, u = t.up, f = -t.forward;
                Matrix4x4 m = Matrix4x4.identity;
                m.m00 = r.x; m.m01 = r.y; m.m02 = r.z; m.m03 = -Vector3.Dot(r, p);
                m.m10 = u.x; m.m11 = u.y; m.m12 = u.z; m.m13 = -Vector3.Dot(u, p);
                m.m20 = f.x; m.m21 = f.y; m.m22 = f.z; m.m23 = -Vector3.Dot(f, p);
                return m;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane;
                Matrix4x4 m = Matrix4x4.identity;
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect);
                    m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (f - n);
                    m.m23 = -(f + n) / (f - n);
                }
                else
                {
                    float cot = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = cot / aspect;
                    m.m11 = cot;
                    m.m22 = (f + n) / (n - f);
                    m.m23 = 2f * f * n / (n - f);
                    m.m32 = -1f;
                    m.m33 = 0f;
                }
                return m;
            }
        }

        // Pixels from the bottom left; z is the distance in front of the camera in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right), y = Vector3.Dot(d, t.up), z = Vector3.Dot(d, t.forward);
            float halfHeight = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = x / (halfHeight * aspect), ny = y / halfHeight;
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, z);
        }

        // The ray starts on the near plane.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Transform t = transform;
            float nx = position.x / pixelWidth * 2f - 1f, ny = position.y / pixelHeight * 2f - 1f;
            if (orthographic)
            {
                Vector3 origin = t.position + t.right * (nx * orthographicSize * aspect) + t.up * (ny * orthographicSize)
                    + t.forward * nearClipPlane;
                return new Ray(origin, t.forward);
            }
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 dir = t.forward + t.right * (nx * tan * aspect) + t.up * (ny * tan);
            return new Ray(t.position + dir * nearClipPlane, dir);
        }

        /// <summary>
        /// Unity's Render draws the view into the target at once and calls the render callbacks of
        /// attached scripts; this body does neither.
        /// </summary>
        public void Render() { }

        // Copies the settings and the transform's position and rotation of another camera.
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            cullingMask = other.cullingMask;
            mAspect = other.mAspect;
            mTargetTexture = other.mTargetTexture;
            // Unity's CopyFrom also sets this camera's layer to the other camera's; here the layer
            // is left as it was.
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }
    }
}
