/*
 * Shows an image in a Form2 preview and sizes the window to fit it. LoadImage picks a loader by
 * file extension, hands the image to the form, and only then resizes the form. Both the Magick.NET
 * path and the sizing step read GlobalVariables.previewMaxSize.
 */
using System;
using System.Drawing;
using Image = System.Drawing.Image;
using System.IO;
using ImageMagick;
using InteractiveIfcPhotoProject;
using static InteractiveIfcPhotoProject.IfcModification;
using BIMVision;

namespace ifc_photo
{
    class ImageLoader
    {
        private readonly Form2 form;

        public ImageLoader(Form2 form)
        {
            this.form = form;
        }

        /// <summary>
        /// System.Drawing opens these directly, and any other extension goes to Magick.NET.
        /// </summary>
        private static readonly string[] supportedFormats = { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tiff" };

        public void LoadImage(string imagePath)
        {
            Image image;

            if (IsSupportedFormat(imagePath))
            {
                // Loaded at full size, so only the form is scaled, not the bitmap.
                image = Image.FromFile(imagePath);
            }
            else
            {
                image = LoadWithMagickNET(imagePath);
            }

            form.SetImage(image);
            AdjustFormSize(image);
        }

        private bool IsSupportedFormat(string imagePath)
        {
            // Lowercasing lets names such as photo.JPG match the list.
            string extension = Path.GetExtension(imagePath).ToLowerInvariant();
            return Array.Exists(supportedFormats, format => format.Equals(extension));
        }

        private Image LoadWithMagickNET(string imagePath)
        {
            using (var magickImage = new MagickImage(imagePath))
            {
                int maxSize = (int)GlobalVariables.previewMaxSize;
                if (magickImage.Width > maxSize || magickImage.Height > maxSize)
                {
                    // Magick.NET keeps the aspect ratio and fits the larger side, so 4000x2000 at
                    // 800 becomes 800x400.
                    magickImage.Resize((uint)maxSize, (uint)maxSize);
                }
                return MagickImageExtensions.ToBitmap(magickImage);
            }
        }

        private void AdjustFormSize(Image image)
        {
            int maxSize = (int)GlobalVariables.previewMaxSize;
            if (image.Width > image.Height)
            {
                // Landscape case: the width fills maxSize, the height scales by integer division
                // and then gains 30, so 4000x3000 at 800 gives 800 wide by 630 high. Square images
                // take the other branch.
                form.Width = maxSize;
                form.Height = (form.Width * image.Height) / image.Width;
                form.Height += 30;
            }
            else
            {
                form.Height = maxSize + 30;
                // Width follows the height without the padding, so a 3000x4000 image at 800 gives
                // 830 high and 600 wide.
                form.Width = (image.Width * (form.Height - 30)) / image.Height;
            }
        }
    }
}
