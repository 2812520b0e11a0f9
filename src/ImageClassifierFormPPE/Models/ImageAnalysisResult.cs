using SixLabors.ImageSharp.PixelFormats;

namespace Models;

public class DetectedObject
{
    public string? Label { get; set; }

    public float Confidence { get; set; }

    public float Left { get; set; }

    public float Top { get; set; }

    public float Width { get; set; }

    public float Height { get; set; }
}

public class ImageAnalysisResult
{
    public string FilePath { get; set; } = string.Empty;

    public List<DetectedObject> DetectedObjects { get; set; } = [];

    /// <summary>The label of the most confident detection, and its confidence as a percentage.</summary>
    public string TopPrediction { get; set; } = string.Empty;

    public double Confidence { get; set; }

    public bool IsValid { get; set; }

    public bool QuitProcessing { get; set; }

    public bool MatchFound { get; set; }

    /// <summary>The image's EXIF values, when they were asked for.</summary>
    public Dictionary<string, string> MetaData { get; set; } = [];

    /// <summary>The image with the boxes drawn, when that format was asked for.</summary>
    public SixLabors.ImageSharp.Image<Rgba32>? Image { get; set; }
}
