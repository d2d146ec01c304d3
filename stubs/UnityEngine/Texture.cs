// Stand-in for the Unity engine: textures as pixel arrays (bottom row first), PNG encoding and decoding, Sprite.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5 }

    public class Texture : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        internal Color[] pixels;

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        // Copies a w x h block between pixel arrays of row lengths sw and dw.
        internal static void Copy(Color[] src, int sw, int sx, int sy, Color[] dst, int dw, int dx, int dy, int w, int h)
        {
            for (int y = 0; y < h; y++)
                Array.Copy(src, (sy + y) * sw + sx, dst, (dy + y) * dw + dx, w);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        /// <summary>
        /// Depth is ignored in this stub. Unity uses it for the depth buffer's bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth) => Resize(width, height);
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) => Resize(width, height);
        /// <summary>
        /// Format and mip chain are ignored, so every texture is a plain Color array. Unity builds
        /// the texture in the given format, with mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active RenderTexture this stub throws, whereas Unity reads from the screen
            // instead.
            var rt = RenderTexture.active;
            Copy(rt.pixels, rt.width, (int)source.x, (int)source.y, pixels, width, destX, destY, (int)source.width, (int)source.height);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            Copy(pixels, width, x, y, block, blockWidth, 0, 0, blockWidth, blockHeight);
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) =>
            Copy(colors, blockWidth, 0, 0, pixels, width, x, y, blockWidth, blockHeight);

        // No GPU copy to update.
        public void Apply() { }

        // 8-bit RGBA, filter 0 on every row, top row first.
        public byte[] EncodeToPNG()
        {
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        var c = pixels[y * width + x];
                        foreach (var f in new[] { c.r, c.g, c.b, c.a })
                            z.WriteByte((byte)MathF.Round(Mathf.Clamp01(f) * 255));
                    }
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var head = new byte[13];
            Int(head, 0, width);
            Int(head, 4, height);
            head[8] = 8;
            head[9] = 6;
            Chunk(png, "IHDR", head);
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Decodes an 8-bit RGB or RGBA, non-interlaced PNG into this texture, taking its size.
        internal void LoadPng(byte[] d)
        {
            var data = new MemoryStream();
            int w = 0, h = 0, bpp = 4;
            for (int p = 8; p < d.Length; p += 12 + Int(d, p))
            {
                string type = Encoding.ASCII.GetString(d, p + 4, 4);
                if (type == "IHDR")
                {
                    w = Int(d, p + 8);
                    h = Int(d, p + 12);
                    bpp = d[p + 17] == 6 ? 4 : 3;
                }
                else if (type == "IDAT") data.Write(d, p + 8, Int(d, p));
            }
            data.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionMode.Decompress)) z.CopyTo(raw);
            var r = raw.ToArray();
            Resize(w, h);
            int stride = w * bpp;
            var prev = new byte[stride];
            for (int y = 0; y < h; y++)
            {
                var line = new byte[stride];
                int row = y * (stride + 1), filter = r[row];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? line[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                    line[i] = (byte)(r[row + 1 + i] + filter switch
                    {
                        1 => a,
                        2 => b,
                        3 => (a + b) / 2,
                        4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c,
                        _ => 0
                    });
                }
                for (int x = 0; x < w; x++)
                    pixels[(h - 1 - y) * w + x] = new Color(line[x * bpp] / 255f, line[x * bpp + 1] / 255f,
                        line[x * bpp + 2] / 255f, bpp == 4 ? line[x * bpp + 3] / 255f : 1);
                prev = line;
            }
        }

        static int Int(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

        static void Int(byte[] b, int i, int v)
        {
            for (int k = 0; k < 4; k++) b[i + k] = (byte)(v >> 24 - 8 * k);
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            Int(len, 0, data.Length);
            s.Write(len);
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            data.CopyTo(body, 4);
            s.Write(body);
            uint crc = ~0u;
            foreach (var x in body)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = crc >> 1 ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            Int(len, 0, (int)~crc);
            s.Write(len);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped, unlike Unity, whose sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
}
