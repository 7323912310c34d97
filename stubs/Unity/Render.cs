// Stand-in for Unity's rendering types (not the real engine): meshes, renderers, materials, textures, lights, cameras; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox, Trilight, Flat = 3, Custom = 4 }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum LightType { Spot, Directional, Point, Area }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        internal List<int[]> subs = new List<int[]> { new int[0] };
        internal Vector2[][] uvs = new Vector2[8][];
        internal Bounds bounds;
        public Vector3[] vertices { get => verts; set { verts = value ?? new Vector3[0]; RecalculateBounds(); } }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get => uvs[0]; set => uvs[0] = value; }
        public BoneWeight[] boneWeights { get; set; }
        public Matrix4x4[] bindposes { get; set; }
        public IndexFormat indexFormat { get; set; }
        public int subMeshCount
        {
            get => subs.Count;
            set { while (subs.Count < value) subs.Add(new int[0]); if (value >= 0 && subs.Count > value) subs.RemoveRange(value, subs.Count - value); }
        }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => this.uvs[channel] = uvs.ToArray();
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subs[submesh] = (int[])triangles.Clone();
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 mn = verts[0], mx = verts[0];
            foreach (var v in verts) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            bounds = Bounds.MinMax(mn, mx);
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var t in subs)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        internal Material[] mats = new Material[0];
        public bool enabled { get; set; } = true;
        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new[] { value }; else mats[0] = value; }
        }
        public Material[] sharedMaterials => (Material[])mats.Clone();
        public Material[] materials => (Material[])mats.Clone();
        // World box of the mesh's vertices through the transform, or a unit box at the transform.
        public Bounds bounds
        {
            get
            {
                Mesh m = (this as SkinnedMeshRenderer)?.sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh ?? GetComponent<SkinnedMeshRenderer>()?.sharedMesh;
                if (m == null || m.vertices.Length == 0) return new Bounds(transform.position, Vector3.one);
                return Physics.World(transform, m.bounds);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Bounds localBounds { get; set; }
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public bool updateWhenOffscreen { get; set; }
    }

    public class Shader : Object
    {
        internal static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal string[] props = { "_Color", "_MainTex" };
        public static Shader Find(string name)
        {
            if (shaders.TryGetValue(name, out var s) && s != null) return s;
            s = new Shader { name = name, isAsset = true };
            if (name == "Standard") s.props = new[] { "_Color", "_MainTex", "_EmissionColor", "_Glossiness", "_Metallic" };
            else if (name.Contains("Lit")) s.props = new[] { "_BaseColor", "_BaseMap", "_EmissionColor", "_Smoothness", "_Metallic" };
            return shaders[name] = s;
        }
    }

    public class Material : Object
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal Dictionary<string, float> floats = new Dictionary<string, float>();
        internal Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public bool HasProperty(string name) => colors.ContainsKey(name) || floats.ContainsKey(name) || textures.ContainsKey(name) || (shader != null && shader.props.Contains(name));
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        // Stand-in reader (real Unity has it too) so hosts/tests can see what was set.
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
    }

    public class Texture : Object
    {
        internal int w, h;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        internal Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { w = width; h = height; pixels = new Color[Math.Max(0, width * height)]; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void Apply() { } // uploads to the GPU in Unity; nothing to upload here
        public void Apply(bool updateMipmaps) { }
    }

    public sealed class Font : Object
    {
        Material mat;
        public Material material => mat ??= new Material(Shader.Find("GUI/Text Shader"));
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public sealed class Camera : Behaviour
    {
        const float Fov = 60f;
        public int cullingMask { get; set; } = -1;
        // First live enabled camera on an active scene object named "MainCamera", else any live enabled one.
        public static Camera main
        {
            get
            {
                var cams = Object.Scene().OfType<Camera>().Where(c => c.enabled).ToList();
                return cams.FirstOrDefault(c => c.name == "MainCamera") ?? cams.FirstOrDefault();
            }
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = 1f / MathF.Tan(Fov * Mathf.Deg2Rad / 2f), sw = Screen.width, sh = Screen.height;
            if (v.z == 0) return new Vector3(sw / 2, sh / 2, 0);
            return new Vector3((v.x / v.z * f * sh / sw * 0.5f + 0.5f) * sw, (v.y / v.z * f * 0.5f + 0.5f) * sh, v.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() => UI.LayoutUtility.Rebuild();
    }

    public sealed class RenderSettings : Object
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f);
        public static AmbientMode ambientMode { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
    }
}
