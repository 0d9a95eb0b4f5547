// Stand-in for Unity's rendering, animation and lighting components, plain: nothing is drawn; each
// holds the values the scripts set.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string name, Color value) => _colors[name] = value;

        public Color GetColor(string name) => _colors.TryGetValue(name, out Color c) ? c : Color.white;

        public void SetTexture(string name, Texture value) => _textures[name] = value;

        public void SetTextureOffset(string name, Vector2 value) => _offsets[name] = value;

        public Vector2 GetTextureOffset(string name) => _offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;

        public void SetFloat(string name, float value) => _floats[name] = value;

        internal Material Copy()
        {
            Material copy = new Material { name = name };
            foreach (KeyValuePair<string, Color> pair in _colors) copy._colors[pair.Key] = pair.Value;
            foreach (KeyValuePair<string, Texture> pair in _textures) copy._textures[pair.Key] = pair.Value;
            foreach (KeyValuePair<string, Vector2> pair in _offsets) copy._offsets[pair.Key] = pair.Value;
            foreach (KeyValuePair<string, float> pair in _floats) copy._floats[pair.Key] = pair.Value;
            return copy;
        }
    }

    public class Renderer : Component
    {
        private Material _material;
        private bool _ownMaterial;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => _material;
            set
            {
                _material = value;
                _ownMaterial = false;
            }
        }

        /// <summary>Reading it gives this renderer its own copy of the shared material, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (!_ownMaterial)
                {
                    _material = _material != null ? _material.Copy() : new Material();
                    _ownMaterial = true;
                }
                return _material;
            }
            set
            {
                _material = value;
                _ownMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is dropped, while Unity's RenderTexture keeps it as the bits of its
        /// depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    /// <summary>A texture whose pixels stay blank (white): nothing is rendered to read from.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format and mip-chain arguments are dropped, while in Unity they set the pixel format
        /// and whether mipmaps are made.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>
        /// Copies nothing, so the pixels stay as they were, while Unity copies this rectangle from
        /// the active render target into the texture at destX, destY.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>
        /// Does nothing, while in Unity it uploads pixel changes made on the CPU to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>A PNG of the texture's size (8-bit RGBA, all white).</summary>
        public byte[] EncodeToPNG()
        {
            using (System.IO.MemoryStream png = new System.IO.MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                byte[] header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(png, "IHDR", header);
                using (System.IO.MemoryStream raw = new System.IO.MemoryStream())
                {
                    using (System.IO.Compression.ZLibStream zlib = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
                    {
                        byte[] row = new byte[1 + width * 4];
                        for (int i = 1; i < row.Length; i++) row[i] = 255;
                        for (int y = 0; y < height; y++) zlib.Write(row, 0, row.Length);
                    }
                    WriteChunk(png, "IDAT", raw.ToArray());
                }
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(System.IO.Stream png, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            png.Write(length, 0, 4);
            byte[] typed = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
            data.CopyTo(typed, 4);
            png.Write(typed, 0, typed.Length);
            byte[] crc = new byte[4];
            WriteBigEndian(crc, 0, Crc32(typed));
            png.Write(crc, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }

    public class Skybox : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        private readonly HashSet<string> _triggers = new HashSet<string>();
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public float speed { get; set; } = 1f;

        /// <summary>
        /// Triggers and bools are only stored: no state machine runs, so no transition ever
        /// consumes a trigger as in Unity, and only ResetTrigger clears one.
        /// </summary>
        public void SetTrigger(string name) => _triggers.Add(name);

        public void ResetTrigger(string name) => _triggers.Remove(name);

        public void SetBool(string name, bool value) => _bools[name] = value;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            _colorKeys = colorKeys;
            _alphaKeys = alphaKeys;
        }

        /// <summary>The colour at time t (0..1), blended linearly between the keys.</summary>
        public Color Evaluate(float time)
        {
            Color c = Blend(_colorKeys.Length, i => _colorKeys[i].time, i => _colorKeys[i].color, time);
            Color a = Blend(_alphaKeys.Length, i => _alphaKeys[i].time, i => new Color(0f, 0f, 0f, _alphaKeys[i].alpha), time);
            return new Color(c.r, c.g, c.b, a.a);
        }

        private static Color Blend(int count, System.Func<int, float> keyTime, System.Func<int, Color> keyColor, float t)
        {
            if (t <= keyTime(0)) return keyColor(0);
            for (int i = 1; i < count; i++)
            {
                if (t <= keyTime(i))
                {
                    float f = Mathf.InverseLerp(keyTime(i - 1), keyTime(i), t);
                    Color x = keyColor(i - 1), y = keyColor(i);
                    return new Color(x.r + (y.r - x.r) * f, x.g + (y.g - x.g) * f, x.b + (y.b - x.b) * f, x.a + (y.a - x.a) * f);
                }
            }
            return keyColor(count - 1);
        }
    }
}
