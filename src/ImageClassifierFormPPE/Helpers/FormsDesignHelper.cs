/*
 * Builds a rounded-rectangle outline from four quarter-circle corner arcs and applies it to a
 * control as its clipping region.
 */
using System.Drawing.Drawing2D;

namespace ImageClassifierFormPPE.Helpers;

public static class FormsDesignHelper
{
    /// <summary>Clips the control to a rectangle with rounded corners of the given radius.</summary>
    public static void MakeRoundedPanel(Control panel, int radius)
    {
        var diameter = radius * 2;
        using var path = new GraphicsPath();
        path.AddArc(0, 0, diameter, diameter, 180, 90);
        path.AddArc(panel.Width - diameter, 0, diameter, diameter, 270, 90);
        path.AddArc(panel.Width - diameter, panel.Height - diameter, diameter, diameter, 0, 90);
        path.AddArc(0, panel.Height - diameter, diameter, diameter, 90, 90);
        path.CloseFigure();
        // The region is built from the control's current size and does not follow later resizes,
        // so it must be applied again after a resize.
        panel.Region = new Region(path);
    }
}
