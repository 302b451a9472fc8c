// Stand-in for Unity's UnityEngine (the part of the engine API this project calls), written for this build:
// renderers, sprites, meshes, materials, textures and cameras hold what the game sets; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteTileMode { Continuous, Adaptive }
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum ColorSpace { Gamma, Linear }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Returns the shared material itself, whereas Unity gives each renderer its own copy on
        /// first access.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        /// <summary>
        /// Gives a zero-size box at the object's position, whereas Unity measures the drawn
        /// geometry.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteTileMode tileMode { get; set; }

        public override Bounds bounds
        {
            get
            {
                Vector3 p = transform.position, s = transform.lossyScale;
                if (drawMode != SpriteDrawMode.Simple) return new Bounds(p, new Vector3(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y), 0));
                if (sprite == null) return new Bounds(p, Vector3.zero);
                Bounds b = sprite.bounds;
                Vector3 c = b.center, z = b.size;
                // Ignores rotation, so only position and scale move the sprite's box, unlike
                // Unity's world-space bounds.
                return new Bounds(p + new Vector3(c.x * s.x, c.y * s.y, 0), new Vector3(z.x * Math.Abs(s.x), z.y * Math.Abs(s.y), 0));
            }
        }
    }

    public class SpriteMask : Renderer { }

    public class Sprite : Object
    {
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit = 100;

        public Rect rect => m_Rect;
        public Bounds bounds
        {
            get
            {
                Vector2 size = m_Rect.size / m_PixelsPerUnit, center = new Vector2(size.x * (0.5f - m_Pivot.x), size.y * (0.5f - m_Pivot.y));
                return new Bounds(center, size);
            }
        }

        /// <summary>
        /// Drops the texture, extrude and mesh type, so only the rect, pivot and pixels per unit
        /// shape the bounds.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
            => new Sprite { m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Returns the same object as sharedMesh, whereas Unity copies the mesh on first access.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = (int[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])value.Clone(); }

        public void Clear() { m_Vertices = new Vector3[0]; m_Triangles = new int[0]; m_Uv = new Vector2[0]; m_Colors = new Color[0]; }
        /// <summary>
        /// Both recalculations do nothing in this stub.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        public Gradient colorGradient
        {
            get
            {
                var g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey { color = startColor }, new GradientColorKey { color = endColor, time = 1 } },
                          new[] { new GradientAlphaKey(startColor.a, 0), new GradientAlphaKey(endColor.a, 1) });
                return g;
            }
            set
            {
                // Keeps only the first and last keys, so any middle keys the game sets are lost on
                // read-back.
                GradientColorKey[] c = value.colorKeys;
                GradientAlphaKey[] a = value.alphaKeys;
                Color s = c.Length > 0 ? c[0].color : Color.white, e = c.Length > 0 ? c[c.Length - 1].color : Color.white;
                s.a = a.Length > 0 ? a[0].alpha : 1;
                e.a = a.Length > 0 ? a[a.Length - 1].alpha : 1;
                startColor = s;
                endColor = e;
            }
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Texture> globalTextures = new Dictionary<string, Texture>();

        public static void SetGlobalTexture(string name, Texture value) => globalTextures[name] = value;
        public static void WarmupAllShaders() { }
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : default;
        public void SetTexture(string name, Texture value) => textures[name] = value;
    }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        public int width => m_Width;
        public int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width;
            m_Height = height;
            pixels = new Color[width * height];
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1); }
            else { x = ((x % m_Width) + m_Width) % m_Width; y = ((y % m_Height) + m_Height) % m_Height; }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y) => pixels.Length == 0 ? default : pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) pixels[y * m_Width + x] = color; }
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Neither Blit overload copies anything.
        /// </summary>
        public static void Blit(RenderTexture source, RenderTexture dest) { }
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat, int pass) { }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        /// <summary>
        /// Fixed to Linear rather than following the project's setting.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
    }

    public class Camera : Behaviour
    {
        static Camera assigned;

        // The host may name the main camera; otherwise it is the first enabled camera on an active object.
        public static Camera main
        {
            get => assigned != null && assigned.isActiveAndEnabled ? assigned
                : EngineLoop.AllObjects(false).OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);
            set => assigned = value;
        }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }
        public int cullingMask { get; set; } = -1;

        /// <summary>
        /// Always treats the camera as orthographic, whatever orthographic holds, unlike Unity.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = rect;
            float w = Math.Max(1f, r.width * Screen.width), h = Math.Max(1f, r.height * Screen.height);
            float u = (position.x - r.x * Screen.width) / w * 2 - 1, v = (position.y - r.y * Screen.height) / h * 2 - 1;
            Vector3 p = transform.position;
            return new Vector3(p.x + u * orthographicSize * w / h, p.y + v * orthographicSize, p.z + position.z);
        }
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.U2D
{
    public class PixelPerfectCamera : Behaviour
    {
        const int refResolutionX = 640, refResolutionY = 360;

        public bool stretchFill { get; set; }
        /// <summary>
        /// The reference resolution is fixed at 640x360 rather than settable; a 1920x1080 screen
        /// gives min(3, 3) = 3.
        /// </summary>
        public int pixelRatio => Math.Max(1, Math.Min(Screen.width / refResolutionX, Screen.height / refResolutionY));
    }
}
