// Stand-in for Unity's UnityEngine.Camera: holds its settings and computes its matrices and rays from its transform,
// projection and the screen size; it renders nothing (the real engine is not available here).
using System;

namespace UnityEngine
{
    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Camera : Behaviour
    {
        // Serialized so that Instantiate copies them, as Unity does.
        [SerializeField] private float m_FieldOfView = 60f, m_OrthographicSize = 5f, m_NearClipPlane = 0.3f, m_FarClipPlane = 1000f;
        [SerializeField] private bool m_Orthographic;
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public DepthTextureMode depthTextureMode { get; set; }
        public bool clearStencilAfterLightingPass { get; set; }
        private RenderTexture _targetTexture;
        // The texture notes the camera that renders into it, for reading its ID picture back.
        public RenderTexture targetTexture
        {
            get => _targetTexture;
            set { _targetTexture = value; if (value != null) value.RenderedBy = this; }
        }

        private float? _aspect;
        public float aspect { get => _aspect ?? (float)pixelWidth / Math.Max(1, pixelHeight); set => _aspect = value; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // The enabled camera tagged "MainCamera"; else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    first ??= c;
                }
                return first;
            }
        }

        // View space looks down -z, as in Unity (scale of the transform is ignored).
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float h = orthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
            }
        }

        public Ray ViewportPointToRay(Vector3 p)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float nx = p.x * 2f - 1f, ny = p.y * 2f - 1f;
            var near = inv.MultiplyPoint(new Vector3(nx, ny, -1f));
            var far = inv.MultiplyPoint(new Vector3(nx, ny, 1f));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));

        // z of the result: distance in front of the camera in world units.
        public Vector3 WorldToViewportPoint(Vector3 p) => WorldToViewportPoint(worldToCameraMatrix, projectionMatrix, p);

        // The same through matrices taken once, for projecting many points.
        internal static Vector3 WorldToViewportPoint(Matrix4x4 worldToCamera, Matrix4x4 projection, Vector3 p)
        {
            var view = worldToCamera.MultiplyPoint(p);
            var clip = projection * new Vector4(view.x, view.y, view.z, 1f);
            return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));

        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z);
    }
}
