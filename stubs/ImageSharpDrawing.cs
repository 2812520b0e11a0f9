// Stand-in for SixLabors.ImageSharp.Drawing (not used here): a solid pen and the outline of a
// rectangle, drawn straight onto the pixels with ImageSharp's own row processing.
using System.Numerics;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    public sealed class Pen
    {
        public Pen(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; }

        public float Width { get; }
    }

    public static class Pens
    {
        public static Pen Solid(Color color, float width) => new(color, width);
    }

    public static class DrawRectangleExtensions
    {
        public static IImageProcessingContext Draw(this IImageProcessingContext source, Pen pen, RectangleF shape)
        {
            var bounds = Rectangle.Intersect(Rectangle.Round(shape), new Rectangle(Point.Empty, source.GetCurrentSize()));
            var width = Math.Max(1, (int)pen.Width);
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return source;

            Vector4 colour = pen.Color.ToPixel<RgbaVector>().ToVector4();
            // The stub fills whole pixels of each edge inside the rounded, clipped rectangle,
            // without antialiasing, whereas ImageSharp.Drawing strokes the outline centred on the
            // rectangle's edge and antialiases it.
            Rectangle[] edges =
            [
                new(bounds.X, bounds.Y, bounds.Width, Math.Min(width, bounds.Height)),
                new(bounds.X, Math.Max(bounds.Y, bounds.Bottom - width), bounds.Width, Math.Min(width, bounds.Height)),
                new(bounds.X, bounds.Y, Math.Min(width, bounds.Width), bounds.Height),
                new(Math.Max(bounds.X, bounds.Right - width), bounds.Y, Math.Min(width, bounds.Width), bounds.Height)
            ];

            foreach (var edge in edges)
                source.ProcessPixelRowsAsVector4(row => row.Fill(colour), edge);

            return source;
        }
    }
}
