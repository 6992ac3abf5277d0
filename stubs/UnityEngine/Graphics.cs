// Stand-in of the Unity engine (not the engine): Graphics, GL, ImageConversion and ScreenCapture. There is no
// renderer: copies between textures are done on the CPU and shaders are not run. The stand-in has no JPG codec:
// EncodeToJPG writes a binary PPM (P6) image, which LoadImage reads back.
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>
        /// Copies source into dest, stretched to dest's size (nearest pixel), and makes dest the active render
        /// texture. A null dest is the screen, where nothing is kept.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
            if (dest == null)
            {
                return;
            }
            for (int y = 0; y < dest.height; y++)
            {
                int sy = (int)((y + 0.5f) * source.height / dest.height);
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = (int)((x + 0.5f) * source.width / dest.width);
                    dest.SetPixelAt(x, y, source.GetPixelAt(sx, sy));
                }
            }
        }

        /// <summary>Blit through a material's shader; no shader runs here, so the pixels are copied as they are.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            Blit(source, dest);
        }
    }

    public static class GL
    {
        /// <summary>Clears the active render texture: with clearColor, every pixel becomes backgroundColor.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null)
            {
                RenderTexture.active.Fill(backgroundColor);
            }
        }
    }

    public static class ImageConversion
    {
        /// <summary>The texture as image file bytes: a binary PPM here (see the file comment).</summary>
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            byte[] header = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "P6\n{0} {1}\n255\n", tex.width, tex.height));
            byte[] bytes = new byte[header.Length + tex.width * tex.height * 3];
            header.CopyTo(bytes, 0);
            int i = header.Length;
            // PPM rows run from the top; texture rows from the bottom.
            for (int y = tex.height - 1; y >= 0; y--)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    Color32 color = tex.GetPixelAt(x, y);
                    bytes[i++] = color.r;
                    bytes[i++] = color.g;
                    bytes[i++] = color.b;
                }
            }
            return bytes;
        }

        /// <summary>EncodeToJPG at Unity's default quality of 75.</summary>
        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            return EncodeToJPG(tex, 75);
        }

        /// <summary>
        /// Replaces the texture's size and pixels with the image in data (a binary PPM as EncodeToJPG writes).
        /// False, with the texture unchanged, when data is not such an image.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            int pos = 0;
            string magic = ReadToken(data, ref pos);
            int width, height, maxValue;
            if (magic != "P6"
                || !int.TryParse(ReadToken(data, ref pos), NumberStyles.None, CultureInfo.InvariantCulture, out width)
                || !int.TryParse(ReadToken(data, ref pos), NumberStyles.None, CultureInfo.InvariantCulture, out height)
                || !int.TryParse(ReadToken(data, ref pos), NumberStyles.None, CultureInfo.InvariantCulture, out maxValue)
                || maxValue != 255)
            {
                return false;
            }
            // One whitespace byte separates the header from the pixels.
            pos++;
            if (data.Length - pos < width * height * 3)
            {
                return false;
            }
            tex.Resize(width, height);
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    tex.SetPixelAt(x, y, new Color32(data[pos], data[pos + 1], data[pos + 2], 255));
                    pos += 3;
                }
            }
            return true;
        }

        // The next whitespace-separated ASCII token from pos; pos is left on the whitespace after it.
        private static string ReadToken(byte[] data, ref int pos)
        {
            while (pos < data.Length && char.IsWhiteSpace((char)data[pos]))
            {
                pos++;
            }
            int start = pos;
            while (pos < data.Length && !char.IsWhiteSpace((char)data[pos]))
            {
                pos++;
            }
            return Encoding.ASCII.GetString(data, start, pos - start);
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Would save a picture of the screen to filename; nothing is drawn, so no file is written.</summary>
        public static void CaptureScreenshot(string filename)
        {
        }
    }
}
