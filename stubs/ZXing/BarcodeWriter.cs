// Stand-in for the Unity build of ZXing (BarcodeWriter, Color32Renderer): see README.md. Encoding is ZXing.Net's.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    /// <summary>A barcode writer whose Write gives the pixels of a Unity texture.</summary>
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }
    }
}

namespace ZXing.Rendering
{
    /// <summary>Black and white pixels of the matrix, rows from the bottom as Texture2D.SetPixels32 takes them.</summary>
    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        static readonly Color32 black = new Color32(0, 0, 0, 255);
        static readonly Color32 white = new Color32(255, 255, 255, 255);

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int width = matrix.Width, height = matrix.Height;
            Color32[] pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pixels[(height - 1 - y) * width + x] = matrix[x, y] ? black : white;
                }
            }
            return pixels;
        }
    }
}
