// Stand-in for UnityEngine.Texture2D and TextureFormat (Unity engine, not available here): RGBA pixels, rows counted from the bottom.
using System;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// Stores every texture as four bytes per pixel in RGBA order, with row 0 at the bottom. The
    /// format and mipChain arguments of the constructor are ignored and no mipmaps exist, whereas
    /// Unity allocates the texture in the requested format.
    /// </summary>
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGBA32 = 4
    }

    public class Texture2D : Texture
    {
        private byte[] m_Pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new byte[width * height * 4];
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0)
            {
                return Color.clear;
            }
            int index = PixelIndex(x, y);
            return new Color(m_Pixels[index] / 255.0f, m_Pixels[index + 1] / 255.0f, m_Pixels[index + 2] / 255.0f, m_Pixels[index + 3] / 255.0f);
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            int rowLength = image.Width * 4;
            byte[] pixels = new byte[rowLength * image.Height];
            for (int row = 0; row < image.Height; row++)
            {
                Buffer.BlockCopy(image.Data, row * rowLength, pixels, (image.Height - 1 - row) * rowLength, rowLength);
            }
            width = image.Width;
            height = image.Height;
            m_Pixels = pixels;
            return true;
        }

        private int PixelIndex(int x, int y)
        {
            return (Wrap(y, height) * width + Wrap(x, width)) * 4;
        }

        private int Wrap(int value, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return Math.Clamp(value, 0, size - 1);
            }
            int wrapped = value % size;
            return wrapped < 0 ? wrapped + size : wrapped;
        }
    }
}
