namespace Models.DTO;

/// <summary>What the REST API answers for one analysed image.</summary>
public class AnalyzeResponse
{
    public List<DetectedObject> Detections { get; set; } = [];

    public Dictionary<string, int> LabelCounts { get; set; } = [];
}
