/*
 * Produces PNG icons for contacts, either by loading an image file and scaling it to fit 192 by
 * 192 pixels or by drawing white letters on a 192-pixel square of colour. GetIconSymbols derives
 * letters from a display name, and GetColor picks a background from a fixed palette. The Edit,
 * Generate and palette methods all end in DrawIcon, which paints with SkiaSharp using a font
 * chosen per operating system. GetIcon tries the file first and falls back to a generated
 * thumbnail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Color = SixLabors.ImageSharp.Color;
using Image = SixLabors.ImageSharp.Image;
using Size = SixLabors.ImageSharp.Size;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Advanced;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Processing;
using SkiaSharp;

namespace Runner.Core.Contacts.Visual
{
    public static class IconHelper
    {
        /// <summary>
        /// Only spaces split a display name into words; tabs and other whitespace stay inside a
        /// word.
        /// </summary>
        private static readonly char[] Separators = {' '};
        private static readonly string UnknownAvatarString = "UA";
        private static readonly string UnknownDisplayName = "Unknown Avatar";
        /// <summary>
        /// Side length in pixels for drawn icons and the bound that loaded images are scaled to
        /// fit.
        /// </summary>
        private static readonly int DefaultIconSide = 192;
        private static readonly int DefaultDisplayNameFontSize = 80;

        /// <summary>
        /// Palette of 18 backgrounds; GetArrayByteColors and GetListOfColors return them in this
        /// order, so their indices line up.
        /// </summary>
        private static readonly Color[] BackgroundColors =
        {
            Color.FromRgb(240, 100, 100),
            Color.FromRgb(240, 117, 100),
            Color.FromRgb(240, 133, 100),
            Color.FromRgb(240, 151, 100),
            Color.FromRgb(240, 157, 68),
            Color.FromRgb(235, 172, 70),
            Color.FromRgb(235, 189, 70),
            Color.FromRgb(140, 208, 134),
            Color.FromRgb(134, 208, 177),
            Color.FromRgb(72, 197, 191),
            Color.FromRgb(116, 184, 222),
            Color.FromRgb(105, 163, 229),
            Color.FromRgb(116, 139, 222),
            Color.FromRgb(116, 120, 222),
            Color.FromRgb(128, 103, 228),
            Color.FromRgb(182, 116, 222),
            Color.FromRgb(203, 106, 219),
            Color.FromRgb(240, 104, 177)
        };

        /// <summary>
        /// Builds icon letters: the first character of the whole name upper-cased, then a second
        /// one chosen from its space-separated words. "John Smith" gives "JS", "Task (2)" drops
        /// "(2)" and gives "Ta", "myTask" gives "MT", and an empty name gives "UA". The name must
        /// not be null.
        /// </summary>
        public static string GetIconSymbols(string contactDisplayName)
        {
            var stringBuilder = new StringBuilder();

            if (contactDisplayName.Length > 0)
            {
                stringBuilder.Append(contactDisplayName.ToUpper()[0]);
            }

            var parts = contactDisplayName.Split(Separators).ToList();
            for (int i = 0; i < parts.Count; i++)
            {
                // Integer words, ignoring surrounding parentheses, are removed only while more
                // than one word remains, so "42" alone survives and gives "42"; i steps back so
                // the word shifted into the gap is checked.
                if (int.TryParse(parts[i].Trim('(', ')'), out int result) && parts.Count > 1)
                {
                    parts.RemoveAt(i);
                    i--;
                }
            }

            // Consecutive spaces produce empty words, which are dropped so they cannot supply the
            // second letter.
            parts = parts.Where(x => x.Length > 0).ToList();

            // A lone one-character word matches none of these branches, so "A" yields just "A".
            if (parts.Count == 0)
            {
                stringBuilder.Append(UnknownAvatarString);
            }
            else if (parts.Count > 1)
            {
                stringBuilder.Append(parts[1].ToUpper()[0]);
            }
            else if (parts[0].Length > 1)
            {
                string firstPartUppered = parts[0].ToUpper();

                // Takes the first character from index 1 on that equals its upper-case form, such
                // as a capital, digit or symbol; in "myTask" that is 'T' at index 2.
                for (int i = 1; i < parts[0].Length; i++)
                {
                    if (parts[0][i] == firstPartUppered[i])
                    {
                        stringBuilder.Append(parts[0][i]);
                        break;
                    }
                }

                // Nothing matched, so the word's second character is used as is, not upper-cased:
                // "Task" gives "Ta".
                if (stringBuilder.Length == 1)
                {
                    stringBuilder.Append(parts[0][1]);
                }
            }

            return stringBuilder.ToString();
        }

        public static string GetColor()
        {
            var random = new Random();
            // The upper bound is exclusive, so indices run 0 to 17.
            var randomColor = BackgroundColors[random.Next(0, BackgroundColors.Length)];

            return randomColor.ToString();
        }

        /// <summary>
        /// The style's background must be a string that Color.Parse accepts.
        /// </summary>
        public static byte[] EditIconSymbols(DisplayStyle displayStyle, string newLetters)
        {
            return DrawIcon(Color.Parse(displayStyle.IconBackground), newLetters);
        }

        public static byte[] EditIconBackground(DisplayStyle displayStyle, Color newBackground)
        {
            return DrawIcon(newBackground, displayStyle.IconLetters);
        }

        public static byte[] GenerateThumbnailIcon(DisplayStyle displayStyle)
        {
            string iconLetters;
            if (string.IsNullOrEmpty(displayStyle?.IconLetters))
            {
                // With no display name the letters become "UA" and the style's DisplayName is set
                // to "Unknown Avatar", so the caller's object changes.
                if (string.IsNullOrEmpty(displayStyle.DisplayName))
                {
                    iconLetters = UnknownAvatarString;
                    displayStyle.DisplayName = UnknownDisplayName;
                }
                else
                {
                    // Simply the first two characters upper-cased, not GetIconSymbols' word-based
                    // choice: "john smith" gives "JO".
                    iconLetters = displayStyle.DisplayName.ToUpper().Substring(0, 1);
                    if (displayStyle.DisplayName.Length > 1)
                        iconLetters = $"{displayStyle.DisplayName[0]}{displayStyle.DisplayName[1]}".ToUpper();
                }
            }
            else
                iconLetters = displayStyle?.IconLetters;

            return DrawIcon(Color.Parse(displayStyle.IconBackground), iconLetters);
        }

        public static byte[] ImageToByteArray(Image image)
        {
            using var stream = new MemoryStream();
            image.SaveAsPng(stream);
            return stream.ToArray();
        }


        /// <summary>
        /// Any exception while loading the file, such as a missing path or unreadable image, is
        /// caught and a generated thumbnail is returned instead.
        /// </summary>
        public static byte[] GetIcon(DisplayStyle style)
        {
            try
            {
                return LoadIconFromFile(style.IconPath);
            }
            catch
            {
                return GenerateThumbnailIcon(style);
            }
        }

        public static byte[] LoadIconFromFile(string iconPath)
        {
            var icon = Image.Load(iconPath);
            icon = ResizeIcon(icon, new Size(DefaultIconSide, DefaultIconSide));

            return ImageToByteArray(icon);
        }

        /// <summary>
        /// One letterless swatch per palette colour, drawn at full icon size, in palette order.
        /// </summary>
        public static List<byte[]> GetArrayByteColors()
        {
            return BackgroundColors.Select(x => DrawIcon(x, string.Empty)).ToList();
        }

        public static List<Color> GetListOfColors()
        {
            return BackgroundColors.ToList();
        }

        /// <summary>
        /// Scales by the smaller ratio so both sides fit, enlarging smaller images too: 384 by 192
        /// gives ratios 0.5 and 1, so it becomes 192 by 96. The image is resized in place.
        /// </summary>
        private static Image ResizeIcon(Image icon, Size size)
        {
            var originalWidth = icon.Width;
            var originalHeight = icon.Height;

            // To preserve the aspect ratio 
            var ratioX = (float) size.Width / originalWidth;
            var ratioY = (float) size.Height / originalHeight;
            var ratio = Math.Min(ratioX, ratioY);

            // New width and height based on aspect ratio
            var destWidth = (int) (originalWidth * ratio);
            var destHeight = (int) (originalHeight * ratio);

            icon.Mutate(x => x.Resize(destWidth, destHeight));
            return icon;
        }

        private static byte[] DrawIcon(Color backgroundColor, string iconCharacters)
        {
            var background = (SixLabors.ImageSharp.PixelFormats.Rgba32)backgroundColor;
            using var image = new SKBitmap(DefaultIconSide, DefaultIconSide);
            image.Erase(new SKColor(background.R, background.G, background.B, background.A));

            try
            {
                // Windows reads Verdana.ttf straight from the system fonts folder. If that file is
                // absent, the whole call fails.
                if (OperatingSystem.IsWindows())
                {
                    string directory = string.Empty;
                    string fileName = string.Empty;
                    directory = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
                    fileName = "Verdana.ttf";
                    using var typeface = SKTypeface.FromFile(Path.Combine(directory, fileName))
                        ?? throw new FileNotFoundException(fileName);
                    DrawLetters(iconCharacters, image, typeface);
                }
                else
                {
                    var collection = SKFontManager.Default;

                    if (OperatingSystem.IsLinux())
                    {
                        // A missing Arimo family is not an error here: the icon comes back as
                        // plain background with no letters, and macOS behaves the same without
                        // Verdana.
                        using var typeface = collection.MatchFamily("Arimo");//Default Linux Font
                        if (typeface != null)
                        {
                            DrawLetters(iconCharacters, image, typeface);
                        }
                    }
                    else
                    if (OperatingSystem.IsMacOS())
                    {
                        using var font = collection.MatchFamily("Verdana");
                        if (font != null)
                        {
                            DrawLetters(iconCharacters, image, font);
                        }
                    }
                    else
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                // Any failure above, including an unsupported operating system, reaches the caller
                // as InvalidOperationException carrying the original message.
                throw new InvalidOperationException(ex.Message);
            }

            var result = new MemoryStream();

            try
            {
                image.Encode(result, SKEncodedImageFormat.Png, 100);

                return result.ToArray();
            }
            finally
            {
                result?.Dispose();
            }
        }

        /// <summary>
        /// Centres the text using its measured bounds: the middle of the letters' box lands on the
        /// middle of the icon.
        /// </summary>
        private static void DrawLetters(string iconCharacters,
            SKBitmap image,
            SKTypeface fontFamily)
        {
            using var font = new SKPaint
            {
                Typeface = fontFamily,
                TextSize = DefaultDisplayNameFontSize,
                Color = SKColors.White,
                IsAntialias = true
            };
            float offsetX = image.Width / 2f;
            float offsetY = image.Height / 2f;

            var textBounds = new SKRect();
            // Bounds are measured relative to the baseline origin, so MidY is usually negative for
            // letters sitting above it.
            font.MeasureText(iconCharacters, ref textBounds);
            float textX = offsetX - textBounds.MidX;
            // Bounds from -58 to 0 give MidY -29, so the baseline is drawn at 96 + 29 = 125.
            float textY = offsetY - textBounds.MidY;

            using var canvas = new SKCanvas(image);
            canvas.DrawText(iconCharacters, textX, textY, font);
        }
    }
}
