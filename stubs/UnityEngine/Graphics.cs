// Stand-in for the Unity engine: textures, sprites, materials, cameras and canvases. Nothing is drawn: a camera
// clears its target to its background colour, and textures keep plain pixel buffers. Image files are read and
// written through SixLabors.ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderMode { ScreenSpaceCamera }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>Pixels are kept bottom row first, as Unity does.</summary>
    public class Texture2D : Texture
    {
        internal Color32[] _pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipChain argument is ignored and a single level of pixels is kept, unlike Unity,
        /// which allocates a chain of mip levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
            return true;
        }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
        public Color[] GetPixels() => Array.ConvertAll(_pixels, p => (Color)p);
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            _pixels = Array.ConvertAll(colors, c => (Color32)c);
        }
        /// <summary>
        /// Empty here, since the pixels live only in _pixels; in Unity, Apply uploads changes made
        /// with SetPixel or SetPixels to the GPU, and sampling sees them only after it.
        /// </summary>
        public void Apply() { }

        /// <summary>Copies pixels from RenderTexture.active (the screen when none is active, which is blank).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    Color32 c = rt != null && sx < rt.width && sy < rt.height ? rt._pixels[sy * rt.width + sx] : new Color32(0, 0, 0, 255);
                    SetPixel(destX + x, destY + y, c);
                }
        }

        internal void FromImage(Image<Rgba32> image)
        {
            Resize(image.Width, image.Height);
            var rows = new Rgba32[width * height];
            image.CopyPixelDataTo(rows);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Rgba32 p = rows[(height - 1 - y) * width + x];
                    _pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
        }

        internal Image<Rgba32> ToImage()
        {
            var rows = new Rgba32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = _pixels[y * width + x];
                    rows[(height - 1 - y) * width + x] = new Rgba32(c.r, c.g, c.b, format == TextureFormat.RGB24 ? (byte)255 : c.a);
                }
            return Image.LoadPixelData(rows, width, height);
        }
    }

    /// <summary>Reading and writing image files, through SixLabors.ImageSharp.</summary>
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            try
            {
                using (Image<Rgba32> image = Image.Load<Rgba32>(data)) tex.FromImage(image);
                return true;
            }
            catch (Exception e) when (e is UnknownImageFormatException || e is InvalidImageContentException || e is NotSupportedException)
            {
                return false;
            }
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using (Image<Rgba32> image = tex.ToImage())
            using (var ms = new MemoryStream()) { image.SaveAsPng(ms); return ms.ToArray(); }
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using (Image<Rgba32> image = tex.ToImage())
            using (var ms = new MemoryStream()) { image.SaveAsJpeg(ms, new JpegEncoder { Quality = Mathf.Clamp(quality, 1, 100) }); return ms.ToArray(); }
        }
    }

    public class RenderTexture : Texture
    {
        internal Color32[] _pixels;
        public static RenderTexture active { get; set; }
        /// <summary>
        /// The depth argument is ignored and no depth buffer is made, unlike Unity, where it sets
        /// the bits of the depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite (" + rect + ") outside the texture.");
                return null;
            }
            // Only texture and name are kept; the rect and pivot arguments are dropped, whereas a
            // Unity sprite keeps both and exposes them as rect and pivot.
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    public sealed class Shader : Object { }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// The shader is ignored here, unlike Unity, where it decides which properties the material
        /// has.
        /// </summary>
        public Material(Shader shader) { }
    }

    /// <summary>Rendering clears the target texture to the background colour; nothing else is drawn.</summary>
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public bool forceIntoRenderTexture;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public void Render()
        {
            if (targetTexture == null) return;
            Color32 c = backgroundColor;
            for (int i = 0; i < targetTexture._pixels.Length; i++) targetTexture._pixels[i] = c;
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public bool overrideSorting;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour { }

    /// <summary>
    /// The old web loader. Only file:// URLs are served; any other address fails as unreachable, since
    /// the scripts only load local files. As in Unity, the download is done only after the frame that
    /// started it: until then bytes and error are null and a texture is left as it is.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int _frame = Time.frameCount;
        readonly byte[] _bytes;
        readonly string _error;
        public string url { get; }
        public bool isDone => Time.frameCount > _frame;
        public byte[] bytes => isDone ? _bytes : null;
        public string error => isDone ? _error : null;
        public override bool keepWaiting => !isDone;

        public WWW(string url)
        {
            this.url = url;
            string path = Networking.UnityWebRequest.LocalPath(url);
            if (path == null) _error = "Cannot resolve destination host";
            else if (!File.Exists(path)) _error = "Cannot connect to destination host";
            else _bytes = File.ReadAllBytes(path);
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (!isDone)
            {
                Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.");
                return;
            }
            if (bytes == null || !texture.LoadImage(bytes))
                throw new InvalidOperationException("Data at " + url + " could not be decoded as an image.");
        }

        public void Dispose() { }
    }
}
