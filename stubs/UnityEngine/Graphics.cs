// Stand-in for Unity's drawing: textures that hold pixels (PNG and JPEG through SkiaSharp), a camera
// whose Render fills its target with the background colour (no renderer is rebuilt), materials and line
// renderers that keep what is set, and GUI, GUILayout and Gizmos that print a line while the host draws.
// Written from the calls the project makes, not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        internal Color32[] pixels;
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; }
        public int mipmapCount { get; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2)) : 1;
            pixels = new Color32[width * height];
        }

        public Color[] GetPixels()
        {
            var colors = new Color[pixels.Length];
            for (int i = 0; i < colors.Length; i++) colors[i] = pixels[i];
            return colors;
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length; i++) pixels[i] = colors[i];
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        /// <summary>
        /// Empty: the pixels live only in the array, so there is nothing to upload, where Unity
        /// sends them to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true) { }

        // Copies from the active render texture; rows count from the bottom, as in Unity.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active ?? throw new InvalidOperationException("ReadPixels needs an active RenderTexture");
            for (int y = 0; y < (int)source.height; y++)
                Array.Copy(from.pixels, ((int)source.y + y) * from.width + (int)source.x, pixels, (destY + y) * width + destX, (int)source.width);
        }

        public byte[] EncodeToPNG() => Encode(SKEncodedImageFormat.Png, 100);
        public byte[] EncodeToJPG(int quality = 75) => Encode(SKEncodedImageFormat.Jpeg, quality);

        byte[] Encode(SKEncodedImageFormat kind, int quality)
        {
            var bytes = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                Color32 p = pixels[(height - 1 - y) * width + x];
                int i = (y * width + x) * 4;
                bytes[i] = p.r;
                bytes[i + 1] = p.g;
                bytes[i + 2] = p.b;
                bytes[i + 3] = p.a;
            }
            using var image = SKImage.FromPixelCopy(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul), bytes);
            using var data = image.Encode(kind, quality);
            return data.ToArray();
        }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 1f);

        public void Render()
        {
            if (targetTexture == null) return;
            Array.Fill(targetTexture.pixels, (Color32)backgroundColor);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// A new shader comes back for any name; Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader { get; }
        public int renderQueue { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// True only for _Color, whatever the shader.
        /// </summary>
        public bool HasProperty(string property) => property == "_Color";
        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetInt(string property, int value) => properties[property] = value;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; } = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys { get; private set; } = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
    }

    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public bool useWorldSpace { get; set; }
        public Gradient colorGradient { get; set; }
        public Material material { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingOrder { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080; Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text)
        {
            if (Host.Drawing) Console.WriteLine($"GUI {position}: {text}");
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical(string style) { }
        public static void EndVertical() { }

        public static void Label(string text)
        {
            if (Host.Drawing) Console.WriteLine($"GUI: {text}");
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        static void Draw(string what)
        {
            if (Host.Drawing) Console.WriteLine($"Gizmos {what} {color}");
        }

        public static void DrawLine(Vector3 from, Vector3 to) => Draw($"line {from} {to}");
        public static void DrawRay(Vector3 from, Vector3 direction) => Draw($"ray {from} {direction}");
        public static void DrawSphere(Vector3 center, float radius) => Draw($"sphere {center} r={radius}");
        public static void DrawWireSphere(Vector3 center, float radius) => Draw($"wire sphere {center} r={radius}");
        /// <summary>
        /// Only the centre of a wire cube passes through matrix; Unity applies Gizmos.matrix to
        /// every gizmo, size and rotation included.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) => Draw($"wire cube {matrix.MultiplyPoint(center)} {size}");
    }
}
