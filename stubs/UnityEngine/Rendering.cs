// Stand-in for Unity's renderers, materials, shaders, lights and render settings: they keep what is set on them and
// draw nothing (the real engine is not available here). The one thing of a renderer kept is the picture of the "ID"
// layer that picking reads back (IdPicture).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0 }
    public enum ShadowQuality { Disable = 0, All = 2 }
    public enum ShadowProjection { CloseFit = 0, StableFit = 1 }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out var id)) _ids[name] = id = _ids.Count + 1;
                return id;
            }
        }
        public static void SetGlobalFloat(string name, float value) => Globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int id, float value) => Globals[id] = value;
        public static void SetGlobalInt(string name, int value) => Globals[PropertyToID(name)] = value;
        public static void SetGlobalTexture(string name, Texture value) => Globals[PropertyToID(name)] = value;
    }

    // Named properties of a material or property block.
    internal class PropertySheet
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        internal void Set(int id, object value) => _values[id] = value;
        internal T Get<T>(int id) => _values.TryGetValue(id, out var v) && v is T t ? t : default;
        internal void CopyFrom(PropertySheet other) { foreach (var kv in other._values) _values[kv.Key] = kv.Value; }
    }

    public class Material : Object
    {
        internal readonly PropertySheet Properties = new PropertySheet();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; Properties.CopyFrom(source.Properties); }
        internal Material() { }

        public void SetFloat(string name, float value) => Properties.Set(Shader.PropertyToID(name), value);
        public void SetTexture(string name, Texture value) => Properties.Set(Shader.PropertyToID(name), value);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertySheet Properties = new PropertySheet();
        public void SetTexture(int id, Texture value) => Properties.Set(id, value);
        public void SetBuffer(int id, ComputeBuffer value) => Properties.Set(id, value);
        public void SetBuffer(string name, ComputeBuffer value) => Properties.Set(Shader.PropertyToID(name), value);
    }

    public static class Graphics
    {
        private static readonly int _data = Shader.PropertyToID("_Data");

        // Nothing is drawn: the passes' data stays in their buffers. Quads (six indices each) on the "ID" layer are kept
        // for the frame's ID picture.
        public static void DrawProcedural(Material material, Bounds bounds, MeshTopology topology, GraphicsBuffer indexBuffer, int indexCount,
            int instanceCount = 1, Camera camera = null, MaterialPropertyBlock properties = null,
            ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0)
        {
            if (layer == LayerMask.NameToLayer("ID") && properties != null)
                IdPicture.Keep(material, properties.Properties.Get<ComputeBuffer>(_data), indexCount / 6);
        }
    }

    // What a camera rendering the "ID" layer into its target texture shows, for reading it back: the quads drawn on that
    // layer in the last frame, Scale wide and high, each standing up facing the camera from its position (which the game
    // has moved by the sprite's pivot to the lower left corner), or, for a material named "...Horizontal", lying flat on
    // the ground centred on it; a pixel shows the ID colour of the nearest quad over it, else the clear colour. A quad
    // whose ID alpha is 0 is not selectable and writes nothing. The quads are read from the "_Data" buffer in the layout
    // the game's shaders read (position, scale, UV rect, texture index, RGB offset, ID colour...).
    internal static class IdPicture
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct QuadData
        {
            public Vector3 Position;
            public Vector2 Scale;
            public Vector4 UVRect;
            public uint TextureIndex;
            public Color32 RGBOffset;
            public Color32 IDColor;
        }

        private struct Quad
        {
            public QuadData Data;
            public bool Flat;
        }

        private static readonly List<Quad> _quads = new List<Quad>();
        private static int _frame = -1;

        internal static void Keep(Material material, ComputeBuffer buffer, int count)
        {
            if (_frame != Time.frameCount)
            {
                _quads.Clear();
                _frame = Time.frameCount;
            }
            if (buffer?.Data == null)
                return;
            bool flat = material != null && material.name.EndsWith("Horizontal", StringComparison.Ordinal);
            for (int i = 0; i < count && i < buffer.count; i++)
            {
                QuadData quad = MemoryMarshal.Read<QuadData>(buffer.Data.AsSpan(i * buffer.stride));
                if (quad.IDColor.a != 0)
                    _quads.Add(new Quad { Data = quad, Flat = flat });
            }
        }

        // The pixel (x, y) of the render texture, counted from its top left as ReadPixels reads it.
        internal static Color Read(RenderTexture target, float x, float y)
        {
            Camera camera = target.RenderedBy;
            Color result = Color.clear;
            if (camera == null || camera.targetTexture != target || !camera.isActiveAndEnabled || _frame < Time.frameCount - 1)
                return result;
            var point = new Vector2((x + 0.5f) / target.width, 1f - (y + 0.5f) / target.height);
            Matrix4x4 view = camera.worldToCameraMatrix, projection = camera.projectionMatrix;
            Vector3 right = camera.transform.right, up = camera.transform.up;
            Vector3 Viewport(Vector3 p) => Camera.WorldToViewportPoint(view, projection, p);
            float nearest = float.MaxValue;
            foreach (Quad quad in _quads)
            {
                Vector3 across = (quad.Flat ? Vector3.right : right) * (quad.Data.Scale.x * 0.5f);
                Vector3 along = (quad.Flat ? Vector3.forward : up) * (quad.Data.Scale.y * 0.5f);
                Vector3 middle = quad.Flat ? quad.Data.Position : quad.Data.Position + across + along;
                Vector3 centre = Viewport(middle);
                Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
                bool inFront = centre.z > 0f;
                for (int corner = 0; corner < 4; corner++)
                {
                    Vector3 p = Viewport(middle + (corner % 2 == 0 ? across : -across) + (corner < 2 ? along : -along));
                    inFront &= p.z > 0f;
                    min = Vector2.Min(min, p);
                    max = Vector2.Max(max, p);
                }
                if (inFront && centre.z < nearest && point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y)
                {
                    nearest = centre.z;
                    result = quad.Data.IDColor;
                }
            }
            return result;
        }
    }

    public struct LayerMask
    {
        private static readonly string[] _names = new string[32];
        static LayerMask() { _names[0] = "Default"; _names[1] = "TransparentFX"; _names[2] = "Ignore Raycast"; _names[4] = "Water"; _names[5] = "UI"; }

        // Built-in layers keep Unity's numbers; a project layer gets the next free user layer (8..31) when first named.
        public static int NameToLayer(string layerName)
        {
            lock (_names)
            {
                int i = Array.IndexOf(_names, layerName);
                if (i >= 0) return i;
                for (i = 8; i < 32; i++) if (_names[i] == null) { _names[i] = layerName; return i; }
                return -1;
            }
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public class Renderer : Component
    {
        private Material _material;
        public Material sharedMaterial { get; set; }
        // As Unity: the first access gives this renderer its own copy of the shared material.
        public Material material
        {
            get => _material ??= sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
            set { _material = value; sharedMaterial = value; }
        }
    }

    public class LineRenderer : Renderer { }

    public class Light : Behaviour
    {
        [SerializeField] private float m_Intensity = 1f;
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, ShadowsOnly = 3 }
}
