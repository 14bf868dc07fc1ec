using System.Drawing;
using System.IO;
using ImageMagick;

namespace InteractiveIfcPhotoProject
{
    /// <summary>
    /// Hands Magick.NET images to System.Drawing, for the formats that GDI+ can't read.
    /// </summary>
    public static class MagickImageExtensions
    {
        public static Bitmap ToBitmap(this MagickImage image)
        {
            using (var stream = new MemoryStream())
            {
                image.Write(stream, MagickFormat.Bmp);
                stream.Position = 0;
                using (var bitmap = new Bitmap(stream))
                {
                    // A copy, so the bitmap doesn't depend on the stream.
                    return new Bitmap(bitmap);
                }
            }
        }
    }
}
