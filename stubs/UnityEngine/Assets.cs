// Stand-in for Unity's media assets (headless): Texture2D keeps its pixels (PNG in and out), Sprite, Material, AudioClip, AnimationClip and the audio mixer keep their values; nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) { Resize(width, height); }

        void Resize(int w, int h)
        {
            if (w <= 0 || h <= 0) throw new ArgumentException("Texture2D: a size of " + w + "x" + h + " is not valid");
            width = w;
            height = h;
            m_Pixels = new Color[w * h];
        }

        // Rows run from the bottom, as in Unity.
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture2D.GetPixels: the block is outside the " + width + "x" + height + " texture");
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(m_Pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < m_Pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels: " + (colors == null ? 0 : colors.Length) + " colours for " + m_Pixels.Length + " pixels");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        // Uploads the pixels to the graphics card in Unity; the pixels here are already what is shown.
        public void Apply() { }

        // 8-bit RGBA, unfiltered rows.
        public byte[] EncodeToPNG()
        {
            // Unity leaves the alpha channel out when the texture's format has none, but this stub
            // keeps no format and writes all four channels, alpha included, for every texture.
            byte[] raw = new byte[height * (1 + width * 4)];
            int k = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                raw[k++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color c = m_Pixels[row * width + x];
                    raw[k++] = ToByte(c.r); raw[k++] = ToByte(c.g); raw[k++] = ToByte(c.b); raw[k++] = ToByte(c.a);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", BigEndian(width), BigEndian(height), new byte[] { 8, 6, 0, 0, 0 });
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            WriteChunk(png, "IDAT", idat.ToArray());
            WriteChunk(png, "IEND");
            return png.ToArray();
        }

        // Decodes 8-bit, non-interlaced PNG (greyscale, RGB, grey+alpha or RGBA) and takes its size;
        // answers false, changing nothing, for any other data.
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also decodes JPG data, but this stub returns false for it.
            if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
            int w = 0, h = 0, channels = 0;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int length = ReadBigEndian(data, p);
                string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                if (type == "IHDR")
                {
                    w = ReadBigEndian(data, p + 8);
                    h = ReadBigEndian(data, p + 12);
                    byte colourType = data[p + 17];
                    channels = colourType == 0 ? 1 : colourType == 2 ? 3 : colourType == 4 ? 2 : colourType == 6 ? 4 : 0;
                    if (data[p + 16] != 8 || data[p + 20] != 0) channels = 0;
                }
                else if (type == "IDAT") idat.Write(data, p + 8, length);
                p += 12 + length;
            }
            if (channels == 0 || w <= 0 || h <= 0) return false;
            int stride = w * channels;
            byte[] raw = new byte[h * (stride + 1)];
            using (var z = new ZLibStream(new MemoryStream(idat.ToArray()), CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return false;
            }
            byte[] prev = new byte[stride], cur = new byte[stride];
            Resize(w, h);
            for (int row = 0; row < h; row++)
            {
                int filter = raw[row * (stride + 1)];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int pred = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(raw[row * (stride + 1) + 1 + i] + pred);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels;
                    float grey = cur[o] / 255f;
                    m_Pixels[(h - 1 - row) * w + x] = channels == 1 ? new Color(grey, grey, grey, 1f)
                        : channels == 2 ? new Color(grey, grey, grey, cur[o + 1] / 255f)
                        : new Color(cur[o] / 255f, cur[o + 1] / 255f, cur[o + 2] / 255f, channels == 4 ? cur[o + 3] / 255f : 1f);
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }
        static byte[] BigEndian(int v) { return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
        static int ReadBigEndian(byte[] d, int p) { return (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3]; }

        static void WriteChunk(Stream s, string type, params byte[][] parts)
        {
            var body = new MemoryStream();
            body.Write(System.Text.Encoding.ASCII.GetBytes(type), 0, 4);
            foreach (byte[] part in parts) body.Write(part, 0, part.Length);
            byte[] b = body.ToArray();
            s.Write(BigEndian(b.Length - 4), 0, 4);
            s.Write(b, 0, b.Length);
            uint crc = 0xFFFFFFFFu;
            foreach (byte x in b)
            {
                crc ^= x;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            s.Write(BigEndian((int)~crc), 0, 4);
        }
    }

    // `new Sprite { name = "..." }` is a blank sprite: a 1x1 rect on a blank texture made when first read.
    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        float m_PixelsPerUnit = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            return new Sprite { m_Texture = texture, m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture
        {
            get
            {
                if (ReferenceEquals(m_Texture, null)) m_Texture = new Texture2D(1, 1) { name = name };
                return m_Texture;
            }
        }

        public Rect rect { get { return m_Rect; } }
        /// <summary>
        /// This always equals rect here, while in Unity it can differ for a sprite packed into an
        /// atlas.
        /// </summary>
        public Rect textureRect { get { return m_Rect; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
    }

    public class Material : Object
    {
        public Material() { }

        /// <summary>
        /// Unity's copy takes the shader and every property of the source, but this stub copies
        /// only name, color and mainTexture.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        // The shaders' default tint is white.
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AnimationClip : Object
    {
    }
}

namespace UnityEngine.Audio
{
    // Exposed parameters keep the value last set; the mixer plays nothing.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        /// <summary>
        /// Unity answers false and stores nothing for a name the mixer does not expose, but this
        /// stub stores any name and always answers true, so GetFloat answers false only for a name
        /// never set.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Parameters.TryGetValue(name, out value); }
    }

    public class AudioMixerSnapshot : Object
    {
        /// <summary>
        /// Unity moves the mixer's parameters toward the snapshot over this time, but this stub
        /// only logs the call and changes no mixer value.
        /// </summary>
        public void TransitionTo(float timeToReach)
        {
            Debug.Log("AudioMixerSnapshot " + name + ": transition over " + timeToReach + " s");
        }
    }
}
