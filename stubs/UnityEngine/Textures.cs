// A stand-in for the Unity engine (no engine on these machines): textures with real pixels and PNG
// encoding, the screen capture (a blank frame: there is no renderer) and fonts as data.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public sealed class Texture2D : Object
    {
        private readonly Color32[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public int width { get; }
        public int height { get; }

        /// <summary>Row 0 is the bottom row.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height) _pixels[y * width + x] = Color32.From(color);
        }

        /// <summary>Uploads to the GPU in the engine; the stand-in has none, so the pixels are already final.</summary>
        public void Apply() { }

        /// <summary>An 8-bit RGBA PNG, top row first.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var zlib = new ZLibStream(raw, CompressionLevel.Optimal, leaveOpen: true))
            {
                var row = new byte[1 + width * 4];
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color32 p = _pixels[y * width + x];
                        row[1 + x * 4] = p.r;
                        row[2 + x * 4] = p.g;
                        row[3 + x * 4] = p.b;
                        row[4 + x * 4] = p.a;
                    }
                    zlib.Write(row);
                }
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        internal void Fill(Color color)
        {
            Array.Fill(_pixels, Color32.From(color));
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, data.Length);
            png.Write(length);
            byte[] typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            data.CopyTo(typed, 4);
            png.Write(typed);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, (int)Crc32.Compute(typed));
            png.Write(crc);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }

    /// <summary>The CRC-32 of PNG chunks (and of animator state names).</summary>
    internal static class Crc32
    {
        private static readonly uint[] Table = BuildTable();

        internal static uint Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data) crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }

    public static class ScreenCapture
    {
        /// <summary>With no renderer the frame is blank: opaque black at the screen's size; null without a graphics device.</summary>
        public static Texture2D CaptureScreenshotAsTexture()
        {
            if (EngineLoop.NoGraphics) return null;
            var texture = new Texture2D(Screen.width, Screen.height);
            texture.Fill(Color.black);
            return texture;
        }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    /// <summary>A font as data: the stand-in draws no glyphs.</summary>
    public sealed class Font : Object
    {
        internal int size;

        /// <summary>The first of the named system fonts, at the given size.</summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            fontnames.Length == 0 ? null : new Font { name = fontnames[0], size = size };
    }
}
