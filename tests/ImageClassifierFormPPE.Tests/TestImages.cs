/*
 * Builds test images and folders. Save draws a solid image, can fill a rectangle with a second
 * colour, and lets ImageSharp choose the format from the extension. NewFolder makes a uniquely
 * named folder under Ui.Home.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Color = SixLabors.ImageSharp.Color;
using Rectangle = SixLabors.ImageSharp.Rectangle;

namespace ImageClassifierFormPPE.Tests;

internal static class TestImages
{
    /// <summary>Saves an image of the background colour with an optional patch (PNG, or JPEG by the extension).</summary>
    public static string Save(string path, int width, int height, Color background, Color? patch = null, Rectangle area = default)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var image = new Image<Rgba32>(width, height, background);
        // The patch is drawn only when a colour is given. The loops cover Left to Right-1 and Top
        // to Bottom-1, so ScanTests.Patch fills x and y from 64 to 159.
        if (patch is { } colour)
        {
            for (var y = area.Top; y < area.Bottom; y++)
            for (var x = area.Left; x < area.Right; x++)
                image[x, y] = colour;
        }

        image.Save(path);
        return path;
    }

    public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Ui.Home, "photos-" + Guid.NewGuid().ToString("N"))).FullName;
}
