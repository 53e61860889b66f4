// Stand-in für die Unity-Engine (kein Unity-Code): Kamera und Linien behalten ihre Werte; es wird nichts gezeichnet.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public Rect rect = new Rect(0, 0, 1, 1);
        Matrix4x4? _projection;

        public static Camera main =>
            FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);

        public Matrix4x4 projectionMatrix
        {
            get => _projection ?? Matrix4x4.Perspective(fieldOfView, pixelRect.width / pixelRect.height, nearClipPlane, farClipPlane);
            set => _projection = value;
        }

        // Strahl durch Pose, Blickfeld und Viewport der Kamera
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Rect px = pixelRect;
            float nx = (pos.x - px.x) / px.width * 2f - 1f, ny = (pos.y - px.y) / px.height * 2f - 1f;
            float tan = Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2f) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2f);
            var dir = new Vector3(nx * tan * px.width / px.height, ny * tan, 1f);
            // The ray starts at the camera's position, whereas in Unity it starts on the near clip
            // plane; the screen point's z value is ignored here.
            return new Ray(transform.position, transform.rotation * dir);
        }
    }

    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public class Material : Object
    {
        public Vector2 mainTextureScale = Vector2.one;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[2];
        public LineAlignment alignment;
        public LineTextureMode textureMode;
        public int numCornerVertices, numCapVertices;
        public float widthMultiplier = 1f;

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, value);
        }

        public void SetPositions(Vector3[] positions) =>
            System.Array.Copy(positions, _positions, System.Math.Min(positions.Length, _positions.Length));

        public Vector3 GetPosition(int index) => _positions[index];
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public static class OnDemandRendering
    {
        public static int renderFrameInterval { get; set; } = 1;
    }
}
