// Stand-in for the Unity engine's rendering side (meshes, renderers, materials, shaders, textures,
// UnityEngine.Rendering and HDRP's HDMaterial): each keeps what it is given; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public static class HDMaterial
    {
        // The stand-in has no shader passes to derive; it checks that the material has a shader.
        public static bool ValidateMaterial(Material material) { return material != null && material.shader != null; }
    }
}

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public class Mesh : Object
    {
        public Rendering.IndexFormat indexFormat;
        public Vector3[] vertices, normals;
        public Vector2[] uv;
        public BoneWeight[] boneWeights;
        public Matrix4x4[] bindposes;
        public Bounds bounds;
        public bool isReadable = true;
        int[][] triangles = new int[1][];
        public int subMeshCount
        {
            get { return triangles.Length; }
            set { Array.Resize(ref triangles, value); }
        }
        public void SetTriangles(int[] t, int submesh) { triangles[submesh] = (int[])t.Clone(); }
        /// <summary>
        /// Returns the stored array itself, so a caller's edits change the mesh; Unity returns a
        /// new copy.
        /// </summary>
        public int[] GetTriangles(int submesh) { return triangles[submesh]; }
        /// <summary>
        /// Empty in this stub; Unity computes tangents from the normals and UVs.
        /// </summary>
        public void RecalculateTangents() { }
        public void RecalculateBounds()
        {
            if (vertices == null || vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 lo = vertices[0], hi = vertices[0];
            foreach (var v in vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }
    }

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones;
        public Transform rootBone;
        public bool updateWhenOffscreen;
        public SkinQuality quality;
        public Bounds localBounds;
    }

    public class Shader : Object
    {
        // the shaders the game's render pipeline ships
        static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();
        static readonly string[] known = { "HDRP/Lit", "HDRP/Unlit" };
        public static Shader Find(string name)
        {
            if (Array.IndexOf(known, name) < 0) return null;
            if (!loaded.TryGetValue(name, out var s) || !s) loaded[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; props = new Dictionary<string, object>(source.props); keywords = new HashSet<string>(source.keywords); }
        /// <summary>
        /// True only for names already set on this material. Unity answers from the properties the
        /// shader declares.
        /// </summary>
        public bool HasProperty(string n) { return props.ContainsKey(n); }
        public void SetTexture(string n, Texture2D t) { props[n] = t; }
        public Texture2D GetTexture(string n) { return props.TryGetValue(n, out var v) ? v as Texture2D : null; }
        public void SetColor(string n, Color c) { props[n] = c; }
        public void SetFloat(string n, float f) { props[n] = f; }
        public void EnableKeyword(string k) { keywords.Add(k); }
        public void DisableKeyword(string k) { keywords.Remove(k); }
        public bool IsKeywordEnabled(string k) { return keywords.Contains(k); }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        public int anisoLevel;
        public bool isReadable = true;
        static Texture2D black;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) { this.width = width; this.height = height; }
        public static Texture2D blackTexture { get { if (!black) black = new Texture2D(4, 4, TextureFormat.RGBA32, false, false) { name = "Black" }; return black; } }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }
    }

    public static class ImageConversion
    {
        // Reads the size from a PNG or JPEG header; the pixels are not decoded.
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored here; Unity makes the texture non-readable when it is
            // true.
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                tex.width = Be(data, 16, 4); tex.height = Be(data, 20, 4);
                return true;
            }
            if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    int marker = data[i + 1], len = Be(data, i + 2, 2);
                    if (marker >= 0xC0 && marker <= 0xC3) { tex.height = Be(data, i + 5, 2); tex.width = Be(data, i + 7, 2); return true; }
                    i += 2 + len;
                }
            return false;
        }
        static int Be(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = v << 8 | d[at + i]; return v; }
    }
}
