// Stand-in of the Unity engine (not the engine): renderers, meshes, materials, textures, sprites, lights and the
// post-processing volume. Nothing is drawn: they hold their values. Textures hold their pixels (as Color) on the
// CPU, so copying between textures (Graphics.Blit, ReadPixels) and sampling them work.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Which depth textures a camera renders besides its image.</summary>
    [System.Flags]
    public enum DepthTextureMode
    {
        Depth = 1,
    }

    /// <summary>Pixel layout of a texture. The stand-in holds every texture as Color, whatever the format.</summary>
    public enum TextureFormat
    {
        RGB24 = 3,
    }

    public static class QualitySettings
    {
        /// <summary>Multisample anti-aliasing level: 0 (off), 2, 4 or 8.</summary>
        public static int antiAliasing { get; set; }
    }

    /// <summary>
    /// Base of the textures. Pixels are stored row by row from the bottom left corner, and allocated on the first
    /// write: a texture never written reads as transparent black.
    /// </summary>
    public class Texture : Object
    {
        private Color[] pixels;

        public int width { get; internal set; }
        public int height { get; internal set; }

        internal Color GetPixelAt(int x, int y)
        {
            if (pixels == null || x < 0 || y < 0 || x >= width || y >= height)
            {
                return Color.clear;
            }
            return pixels[y * width + x];
        }

        internal void SetPixelAt(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
            {
                return;
            }
            if (pixels == null)
            {
                pixels = new Color[width * height];
            }
            pixels[y * width + x] = color;
        }

        /// <summary>Sets every pixel to one color.</summary>
        internal void Fill(Color color)
        {
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }
        }

        /// <summary>Changes the size; the pixels are dropped (they read as transparent black again).</summary>
        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = null;
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>The format and mip chain make no difference here: pixels are held as Color.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        private static Texture2D white;

        /// <summary>Unity's built-in 4x4 white texture, which UI graphics draw with when they are given none.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    white.Fill(Color.white);
                }
                return white;
            }
        }

        /// <summary>Uploads the pixels to the graphics card; there is none, the pixels are already in use.</summary>
        public void Apply()
        {
        }

        /// <summary>
        /// The color at normalised coordinates (u, v), blended from the four nearest pixels. Coordinates outside
        /// 0..1 wrap around (the default Repeat wrap mode).
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f;
            float y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            Color bottom = Color.Lerp(WrappedPixel(x0, y0), WrappedPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(WrappedPixel(x0, y0 + 1), WrappedPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        /// <summary>
        /// Copies the block source (in pixels, from the bottom left) of the active render texture into this
        /// texture at (destX, destY). With no active render texture it reads the screen, where nothing is drawn.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            int startX = Mathf.RoundToInt(source.x);
            int startY = Mathf.RoundToInt(source.y);
            int w = Mathf.RoundToInt(source.width);
            int h = Mathf.RoundToInt(source.height);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Color color = from == null ? Color.clear : from.GetPixelAt(startX + x, startY + y);
                    SetPixelAt(destX + x, destY + y, color);
                }
            }
        }

        private Color WrappedPixel(int x, int y)
        {
            if (width == 0 || height == 0)
            {
                return Color.clear;
            }
            int wx = ((x % width) + width) % width;
            int wy = ((y % height) + height) % height;
            return GetPixelAt(wx, wy);
        }
    }

    /// <summary>A texture cameras and Graphics.Blit draw into.</summary>
    public class RenderTexture : Texture
    {
        /// <summary>The render texture that drawing and ReadPixels use; null for the screen.</summary>
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        /// <summary>Bits of the depth buffer (0, 16, 24 or 32).</summary>
        public int depth { get; set; }

        /// <summary>Width in pixels; a new size drops the pixels.</summary>
        public new int width
        {
            get => base.width;
            set => Resize(value, base.height);
        }

        /// <summary>Height in pixels; a new size drops the pixels.</summary>
        public new int height
        {
            get => base.height;
            set => Resize(base.width, value);
        }
    }

    /// <summary>A 2D image (a part of a texture) used by images and sprite renderers.</summary>
    public sealed class Sprite : Object
    {
    }

    /// <summary>
    /// Shader settings by property name (colors, textures, vectors). Copying a material copies its settings.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        /// <summary>An empty material, as the asset loader makes before filling it in.</summary>
        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }

        /// <summary>The color set under the name; transparent black when none is.</summary>
        public Color GetColor(string name)
        {
            Color color;
            return colors.TryGetValue(name, out color) ? color : Color.clear;
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            vectors[name] = value;
        }
    }

    /// <summary>A mesh: vertex positions, texture coordinates and triangles (three vertex indices each).</summary>
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
    }

    /// <summary>Gives a mesh to the renderer on the same object.</summary>
    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    /// <summary>Base of the components that draw something.</summary>
    public class Renderer : Component
    {
        private Material sharedMaterialValue;
        // True once material holds the renderer's own copy (or a material given through material).
        private bool ownsMaterial;

        /// <summary>The material as assigned, shared with the other renderers that use it.</summary>
        public Material sharedMaterial
        {
            get { return sharedMaterialValue; }
            set
            {
                sharedMaterialValue = value;
                ownsMaterial = false;
            }
        }

        /// <summary>
        /// This renderer's own material: the first read replaces the shared material with a copy, so changes
        /// affect only this renderer.
        /// </summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial && sharedMaterialValue != null)
                {
                    sharedMaterialValue = new Material(sharedMaterialValue);
                    ownsMaterial = true;
                }
                return sharedMaterialValue;
            }
            set
            {
                sharedMaterialValue = value;
                ownsMaterial = true;
            }
        }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        /// <summary>Draw order within the sorting layer; higher is drawn later (on top).</summary>
        public int sortingOrder { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>A set of post-processing effects and their settings.</summary>
    public sealed class PostProcessProfile : ScriptableObject
    {
    }

    /// <summary>Applies a post-processing profile to the cameras inside it (or everywhere, when global).</summary>
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile { get; set; }
    }
}
