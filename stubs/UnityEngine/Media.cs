// Stand-in for the Unity engine: textures and image loading, sprites, shaders, materials and animators.
// Nothing is drawn, so these keep only what callers read back: pixels and the shader's properties.
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public enum TextureWrapMode { Clamp = 1 }

    public enum FilterMode { Bilinear = 1 }

    public class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Pixels are kept as Color32 with rows bottom-up, as Unity stores them: row 0 is the picture's bottom edge.</summary>
    public sealed class Texture2D : Texture
    {
        private int m_Width, m_Height;
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        // The format holds 8 bits a channel, as Color32 does; mipmaps matter only for drawing.
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) =>
            Replace(width, height, new Color32[width * height]);

        public override int width => m_Width;
        public override int height => m_Height;

        /// <summary>Takes the array as the new contents; rows bottom-up, width × height long.</summary>
        internal void Replace(int width, int height, Color32[] pixels)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = pixels;
        }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        /// <summary>Samples with clamp-to-edge addressing; v = 0 is the bottom edge.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            // Texel i's centre is at (i + 0.5) / size; clamping to the outer centres repeats the edge texels.
            float x = Mathf.Clamp(u * m_Width - 0.5f, 0f, m_Width - 1), y = Mathf.Clamp(v * m_Height - 0.5f, 0f, m_Height - 1);
            int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, m_Width - 1), y1 = Math.Min(y0 + 1, m_Height - 1);
            float tx = x - x0, ty = y - y0;
            Color bottom = Mix(m_Pixels[y0 * m_Width + x0], m_Pixels[y0 * m_Width + x1], tx);
            Color top = Mix(m_Pixels[y1 * m_Width + x0], m_Pixels[y1 * m_Width + x1], tx);
            return Mix(bottom, top, ty);
        }

        private static Color Mix(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    public static class ImageConversion
    {
        /// <summary>Decodes any image StbImageSharp reads (PNG, JPEG, ...) and resizes the texture to it.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (data == null || data.Length == 0) return false;
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // Bad data leaves the texture as it was, as Unity does.
                return false;
            }
            if (image == null || image.Width <= 0 || image.Height <= 0) return false;
            int width = image.Width, height = image.Height;
            var pixels = new Color32[width * height];
            byte[] rgba = image.Data;
            // The decoder gives rows top-down; Unity keeps them bottom-up.
            for (int row = 0; row < height; row++)
            {
                int source = row * width * 4, target = (height - 1 - row) * width;
                for (int x = 0; x < width; x++, source += 4)
                    pixels[target + x] = new Color32(rgba[source], rgba[source + 1], rgba[source + 2], rgba[source + 3]);
            }
            tex.Replace(width, height, pixels);
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        // The texture, area and pivot only matter when the sprite is drawn, which the stand-in never does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public sealed class Shader : Object
    {
        /// <summary>Stand-in only (Unity loads shaders as assets): a shader declaring the given properties.</summary>
        public Shader(string name, params string[] propertyNames)
        {
            this.name = name;
            PropertyNames = new HashSet<string>(propertyNames ?? new string[0]);
        }

        internal HashSet<string> PropertyNames { get; }
    }

    public class Material : Object
    {
        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            shader = source.shader;
        }

        public Shader shader { get; }

        public bool HasProperty(string name) => shader != null && shader.PropertyNames.Contains(name);

        // Values and keywords only matter when something is drawn, and nothing reads them back.
        public void SetColor(string name, Color value) { }
        public void SetFloat(string name, float value) { }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    /// <summary>No state machine runs and nothing reads triggers back, so the animator keeps none.</summary>
    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
        public void ResetTrigger(string name) { }
    }
}
