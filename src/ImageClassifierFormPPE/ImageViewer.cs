/*
 * Lists the image files found anywhere under a folder, or under a given file's own folder, matched
 * by extension without regard to case and sorted by full path, and shows the selected one zoomed
 * beside the list. Selecting an entry calls ShowImage, which puts a fresh bitmap in the preview
 * and frees the one it replaces; Dispose frees the last one shown.
 */
namespace ImageClassifierFormPPE;

/// <summary>The gallery: the images of a results folder (or of a results file's folder), listed, with the selected one shown large.</summary>
public class ImageViewer : Form
{
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp"];

    private readonly ListBox _imageList = new() { Dock = DockStyle.Left, Width = 260, IntegralHeight = false };
    private readonly PictureBox _preview = new() { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.FromArgb(19, 28, 49) };
    private readonly List<string> _files;

    public ImageViewer(string path)
    {
        // A path that is neither an existing file nor an existing folder yields an empty list, a
        // title of 0 images and a blank preview.
        var folder = File.Exists(path) ? Path.GetDirectoryName(Path.GetFullPath(path))! : path;
        _files = Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .ToList()
            : [];

        Text = $"Image Gallery - {folder} ({_files.Count} images)";
        ClientSize = new Size(960, 600);
        StartPosition = FormStartPosition.CenterParent;
        // The fill-docked preview is added before the left-docked list so the list claims its
        // 260-pixel strip first and the preview fills what remains.
        Controls.Add(_preview);
        Controls.Add(_imageList);

        _imageList.Items.AddRange(_files.Select(f => (object)Path.GetFileName(f)).ToArray());
        _imageList.SelectedIndexChanged += (_, _) => ShowImage(_imageList.SelectedIndex);
        if (_files.Count > 0)
            _imageList.SelectedIndex = 0;
    }

    private void ShowImage(int index)
    {
        if (index < 0)
            return;

        var previous = _preview.Image;
        // A copy is shown so that the file itself stays free.
        using (var stream = File.OpenRead(_files[index]))
        using (var image = Image.FromStream(stream))
            _preview.Image = new Bitmap(image);
        previous?.Dispose();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            _preview.Image?.Dispose();
        base.Dispose(disposing);
    }
}
