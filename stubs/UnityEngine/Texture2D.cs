// Stand-in for Unity's Texture and Texture2D (UnityEngine); written for this project, not Unity's code.
// Pixels are kept as Color32 (RGBA bytes), rows from the bottom as in Unity; PNG/JPG go through SkiaSharp.
using System;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] _pixels;

        public Texture2D(int width, int height)
        {
            Allocate(width, height);
        }

        void Allocate(int w, int h)
        {
            width = Math.Max(w, 0);
            height = Math.Max(h, 0);
            _pixels = new Color32[width * height];
        }

        /// <summary>Coordinates outside the texture are clamped to its edge.</summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                _pixels[y * width + x] = color;
            }
        }

        /// <summary>Bilinear sample at normalized coordinates u, v (0..1).</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            var bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx - x0);
            var top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx - x0);
            return Color.Lerp(bottom, top, fy - y0);
        }

        public void SetPixels(Color[] colors) => SetPixels32(Array.ConvertAll(colors, c => (Color32)c));
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));

        /// <summary>Copies a screen area into the texture; nothing is drawn here, so the screen reads as white.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, Color.white);
                }
            }
        }

        public void Apply()
        {
        }

        public byte[] EncodeToPNG() => Encode(SKEncodedImageFormat.Png, 100);
        public byte[] EncodeToJPG(int quality = 75) => Encode(SKEncodedImageFormat.Jpeg, quality);

        byte[] Encode(SKEncodedImageFormat fileFormat, int quality)
        {
            using (var bitmap = new SKBitmap(new SKImageInfo(Math.Max(width, 1), Math.Max(height, 1), SKColorType.Rgba8888, SKAlphaType.Unpremul)))
            {
                var rows = new Color32[_pixels.Length];
                for (int y = 0; y < height; y++)
                {
                    Array.Copy(_pixels, y * width, rows, (height - 1 - y) * width, width);
                }
                Marshal.Copy(MemoryMarshal.AsBytes(rows.AsSpan()).ToArray(), 0, bitmap.GetPixels(), rows.Length * 4);
                using (var data = bitmap.Encode(fileFormat, quality))
                {
                    return data.ToArray();
                }
            }
        }

        /// <summary>Decodes PNG or JPG bytes into this texture, resizing it; false when they are not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            // SKBitmap.Decode throws on bytes no codec knows; Unity's LoadImage returns false.
            using (var codec = data == null || data.Length == 0 ? null : SKCodec.Create(SKData.CreateCopy(data)))
            using (var decoded = codec == null ? null : SKBitmap.Decode(codec))
            using (var bitmap = decoded?.Copy(SKColorType.Rgba8888))
            {
                if (bitmap == null)
                {
                    return false;
                }
                Allocate(bitmap.Width, bitmap.Height);
                var bytes = new byte[width * height * 4];
                Marshal.Copy(bitmap.GetPixels(), bytes, 0, bytes.Length);
                var rows = MemoryMarshal.Cast<byte, Color32>(bytes);
                for (int y = 0; y < height; y++)
                {
                    rows.Slice((height - 1 - y) * width, width).CopyTo(_pixels.AsSpan(y * width, width));
                }
                return true;
            }
        }

        internal static Texture2D Blank(string name) => new Texture2D(2, 2) { name = name };
    }
}
