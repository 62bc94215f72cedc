/*
 * Shrinks an image for display in a message so it fits within 778 by 311 pixels, keeping its
 * aspect ratio and re-encoding the result as JPEG. An image that already fits is returned as the
 * same byte array, in its original format.
 */
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace Runner.Core.Contacts.Visual
{
    public static class ImageHelper
    {
        private const int MaxWidthMessageImage = 778;
        private const int MaxHeightMessageImage = 311;

        public static byte[] ResizeMessageImage(byte[] imageBytes)
        {
            using Image image = Image.Load(imageBytes);

            int imgTrueWidth = image.Width;
            int imgTrueHeight = image.Height;
            if (imgTrueWidth <= MaxWidthMessageImage && imgTrueHeight <= MaxHeightMessageImage)
            {
                return imageBytes;
            }

            Size destSize = new Size();
            float ratio = (float)imgTrueWidth / (float)imgTrueHeight;

            const float MaxAspectRatio = (float)MaxWidthMessageImage / MaxHeightMessageImage; 
            // A ratio above 778:311 (about 2.5) makes width the limit: 1556 by 311 has ratio 5 and
            // becomes 778 by 155, while 800 by 800 has ratio 1 and becomes 311 by 311.
            if (ratio > MaxAspectRatio)
            {
                destSize.Width = MaxWidthMessageImage;
                destSize.Height = (int)(MaxWidthMessageImage / ratio);
            }
            else
            {
                destSize.Height = MaxHeightMessageImage;
                destSize.Width = (int)(MaxHeightMessageImage * ratio);
            }

            image.Mutate((x) => x.Resize(destSize));

            using (MemoryStream stream = new MemoryStream()) 
            {
                image.SaveAsJpeg(stream);
                return stream.ToArray();
            }
        }
    }
}
