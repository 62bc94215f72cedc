namespace Images.Core;

using System.Drawing;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Rectangle = System.Drawing.Rectangle;

/// <summary>
/// The screen of the X display named by DISPLAY, read with XGetImage from the root window.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed class X11VirtualScreen : IVirtualScreen
{
    public Picture GetScreenshot(Rectangle? rectangle = null)
    {
        using var display = XLib.XOpenDisplay(null);
        if (display.IsInvalid)
            throw new InvalidOperationException("Cannot open the X display.");

        var root = XLib.XDefaultRootWindow(display);
        XLib.XGetWindowAttributes(display, root, out var rootAttributes);
        var screen = new Rectangle(0, 0, rootAttributes.width, rootAttributes.height);
        // XGetImage fails the whole request for a rectangle that leaves the window.
        var area = Rectangle.Intersect(rectangle ?? screen, screen);
        if (area.Width <= 0 || area.Height <= 0)
            return Picture.Empty;

        using var ximage = XLib.XGetImage(display, root, area.X, area.Y, (uint)area.Width, (uint)area.Height, XLib.AllPlanes, ImageFormat.ZPixmap);
        if (ximage.IsInvalid)
            return Picture.Empty;

        var header = Marshal.PtrToStructure<XImageHeader>(ximage.DangerousGetHandle());
        var red = new Channel(header.red_mask.Value);
        var green = new Channel(header.green_mask.Value);
        var blue = new Channel(header.blue_mask.Value);
        var pixels = new Rgb24[area.Width * area.Height];
        for (var y = 0; y < area.Height; y++)
        {
            for (var x = 0; x < area.Width; x++)
            {
                var pixel = (ulong)XLib.XGetPixel(ximage, x, y).Value;
                pixels[y * area.Width + x] = new Rgb24(red.Read(pixel), green.Read(pixel), blue.Read(pixel));
            }
        }

        using var image = SixLabors.ImageSharp.Image.LoadPixelData<Rgb24>(pixels, area.Width, area.Height);
        using var png = new MemoryStream();
        image.SaveAsPng(png);
        return new Picture(png.ToArray());
    }

    /// <summary>
    /// One colour of a TrueColor pixel, scaled to 8 bits.
    /// </summary>
    private readonly struct Channel(ulong mask)
    {
        private readonly int _shift = mask == 0 ? 0 : BitOperations.TrailingZeroCount(mask);
        private readonly ulong _max = mask == 0 ? 1 : mask >> BitOperations.TrailingZeroCount(mask);

        public byte Read(ulong pixel) => (byte)(((pixel & mask) >> _shift) * 255 / _max);
    }

    /// <summary>
    /// The leading fields of Xlib's XImage, up to the colour masks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct XImageHeader
    {
        public int width;
        public int height;
        public int xoffset;
        public int format;
        public nint data;
        public int byte_order;
        public int bitmap_unit;
        public int bitmap_bit_order;
        public int bitmap_pad;
        public int depth;
        public int bytes_per_line;
        public int bits_per_pixel;
        public CULong red_mask;
        public CULong green_mask;
        public CULong blue_mask;
    }
}
