using ONNXClassifier;

namespace Models.Helpers;

public static class StringExtensions
{
    public static bool IsWhiteSpace(this string? value) => string.IsNullOrWhiteSpace(value);
}

/// <summary>Finds the desktop messenger's download folder and tells whether a file lies in it.</summary>
public class TelegramFileScanner
{
    public string FindPath()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "Telegram Desktop");
        return Directory.Exists(path) ? path : string.Empty;
    }

    public bool IsFileCached(string file)
    {
        var path = FindPath();
        return path.Length > 0 && Path.GetFullPath(file).StartsWith(path, StringComparison.OrdinalIgnoreCase);
    }
}

public static class Detector
{
    /// <summary>Analyses the file; a match is a detection of one of the monitored labels ('|' between them), or of any label when none is named.</summary>
    public static async Task<ImageAnalysisResult> Process(ImageAnalyzerSolvoTia analyzer, string file, string monitoredCategories)
    {
        var result = await Task.Run(() => analyzer.RunInference(file, false, Enum.InternalImageFormat.Bitmap));
        var categories = monitoredCategories.Split(['|'], StringSplitOptions.RemoveEmptyEntries);
        result.MatchFound = result.DetectedObjects.Any(d => categories.Length == 0 || categories.Contains(d.Label, StringComparer.OrdinalIgnoreCase));
        return result;
    }

    /// <summary>The extension that the file's first bytes name, or an empty string.</summary>
    public static string GetRealFileExtension(string file)
    {
        var head = new byte[12];
        using (var stream = File.OpenRead(file))
            stream.Read(head, 0, head.Length);

        if (head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF) return ".jpg";
        if (head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G') return ".png";
        if (head[0] == 'B' && head[1] == 'M') return ".bmp";
        if (head[0] == 'G' && head[1] == 'I' && head[2] == 'F') return ".gif";
        if (head[0] == 'R' && head[1] == 'I' && head[2] == 'F' && head[3] == 'F' && head[8] == 'W' && head[9] == 'E' && head[10] == 'B' && head[11] == 'P') return ".webp";
        return string.Empty;
    }
}
