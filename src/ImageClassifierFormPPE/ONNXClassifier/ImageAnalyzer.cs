/*
 * Runs a YOLOv8-style ONNX detector. RunInference loads an image, and Detect resizes it into a
 * [batch, 3, H, W] tensor of 0-to-1 RGB values and runs one session of a round-robin pool. It
 * keeps boxes whose best class score reaches Threshold, scales them back to the image's pixels and
 * drops weaker same-label boxes that overlap a kept one by more than IoU. RunInference then fills
 * the top prediction, per-label counts kept per async flow, and on request EXIF values and a copy
 * with red boxes. CreateSession picks the device, with an optional CPU fallback, and the device is
 * reported once through the events.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Models;
using Models.Enum;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Color = SixLabors.ImageSharp.Color;
using Pens = SixLabors.ImageSharp.Drawing.Processing.Pens;
using RectangleF = SixLabors.ImageSharp.RectangleF;

namespace ONNXClassifier;

public class ModelSettings
{
    /// <summary>The lowest class score a box needs to be kept.</summary>
    public float Threshold { get; set; } = 0.5f;

    /// <summary>The overlap above which the weaker of two boxes of one label is dropped.</summary>
    public float IoU { get; set; } = 0.45f;

    /// <summary>Keeps one input tensor a thread and fills it again for every image.</summary>
    public bool PreloadTensors { get; set; }
}

/// <summary>Runs a YOLOv8 detection model (output [batch, 4 + classes, boxes]) with ONNX Runtime.</summary>
public class ImageAnalyzer : IDisposable
{
    /// <summary>
    /// Every session loads the same model with the same options; Detect picks one per call in turn.
    /// </summary>
    private readonly InferenceSession[] _sessions;
    private readonly string _inputName;
    private readonly int _batchSize;
    private readonly int _inputWidth;
    private readonly int _inputHeight;
    /// <summary>
    /// Held per async flow, so a caller that reads LabelCounts right after its own RunInference
    /// gets that image's counts even while other flows analyse other images.
    /// </summary>
    private readonly AsyncLocal<Dictionary<int, int>?> _labelCounts = new();
    /// <summary>
    /// One tensor per thread, used only when PreloadTensors is set; the holder is disposed in
    /// Dispose.
    /// </summary>
    private readonly ThreadLocal<DenseTensor<float>?> _preloadedTensor = new();
    /// <summary>
    /// Counter for picking sessions in turn; it is only changed through Interlocked.
    /// </summary>
    private int _nextSession;
    /// <summary>
    /// 0 until the device has been reported, then 1; NotifyCurrentGpuState and the first
    /// RunInference both set it.
    /// </summary>
    private int _gpuStateNotified;
    private string? _cudaFallbackReason;

    public event Action<bool>? LogOnnxGPU;

    public event Action<string, LogType>? LogOnnxMessage;

    public ModelSettings ModelSettings { get; } = new();

    public IReadOnlyList<string> Labels { get; }

    public ExecutionProvider ActiveProvider { get; private set; } = ExecutionProvider.Cpu;

    /// <summary>The count of each label (by its index) in the image that this caller's flow analysed last.</summary>
    public Dictionary<int, int> LabelCounts => _labelCounts.Value ?? [];

    public ImageAnalyzer(string labelPath, string modelPath, int batchSize, ExecutionProvider provider, bool fallBackToCpu)
        : this(modelPath, ReadLabels(labelPath), batchSize, provider, 0, fallBackToCpu, 0, 0, 1)
    {
    }

    /// <summary>
    /// A width or height of 0 means the size is taken from the model's input shape, read as [batch,
    /// channels, height, width].
    /// </summary>
    protected ImageAnalyzer(string modelPath, IEnumerable<string> labels, int batchSize, ExecutionProvider provider, int deviceId, bool fallBackToCpu, int width, int height, int sessionCount)
    {
        Labels = labels.ToList();
        _batchSize = Math.Max(1, batchSize);
        _sessions = new InferenceSession[Math.Max(1, sessionCount)];
        for (var i = 0; i < _sessions.Length; i++)
            _sessions[i] = CreateSession(modelPath, provider, deviceId, fallBackToCpu);

        // The first session's metadata stands for all of them, since every session loads the same
        // file.
        var input = _sessions[0].InputMetadata.First();
        _inputName = input.Key;
        _inputHeight = height > 0 ? height : input.Value.Dimensions[2];
        _inputWidth = width > 0 ? width : input.Value.Dimensions[3];
    }

    /// <summary>The labels of a labels file, one a line.</summary>
    public static IEnumerable<string> ReadLabels(string labelPath) =>
        File.ReadAllLines(labelPath).Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.Trim());

    private InferenceSession CreateSession(string modelPath, ExecutionProvider provider, int deviceId, bool fallBackToCpu)
    {
        var options = new SessionOptions();
        // Reset for every session, so after the loop ActiveProvider reflects the last session
        // created.
        ActiveProvider = ExecutionProvider.Cpu;
        if (provider == ExecutionProvider.Cuda)
        {
            try
            {
                options.AppendExecutionProvider_CUDA(deviceId);
                ActiveProvider = ExecutionProvider.Cuda;
            }
            catch (Exception ex) when (fallBackToCpu)
            {
                options.Dispose();
                options = new SessionOptions();
                // Nobody listens yet while the constructor runs: the reason is told with the provider.
                _cudaFallbackReason = ex.Message;
            }
        }

        // The native runtime opens the file itself, so Windows separators are turned into this system's.
        using (options)
            return new InferenceSession(modelPath.Replace('\\', Path.DirectorySeparatorChar), options);
    }

    public void NotifyCurrentGpuState()
    {
        // Marks the device as reported, so a later RunInference does not report it again.
        Interlocked.Exchange(ref _gpuStateNotified, 1);
        if (_cudaFallbackReason is not null)
            LogOnnxMessage?.Invoke($"CUDA is not available, using the CPU: {_cudaFallbackReason}", LogType.Warning);
        LogOnnxGPU?.Invoke(ActiveProvider == ExecutionProvider.Cuda);
        LogOnnxMessage?.Invoke($"Inference runs on {ActiveProvider}", LogType.Information);
    }

    public ImageAnalysisResult RunInference(string file, bool extractMetaData, InternalImageFormat InternalImageFormat)
    {
        // The first of the parallel workers tells the device, once.
        if (Interlocked.CompareExchange(ref _gpuStateNotified, 1, 0) == 0)
            NotifyCurrentGpuState();

        // Load throws on content that is not an image, and WebServer maps that to a 400 answer.
        // The finally block disposes the image unless it is handed to the result.
        var image = SixLabors.ImageSharp.Image.Load<Rgba32>(file);
        var result = new ImageAnalysisResult { FilePath = file, IsValid = true };
        try
        {
            if (extractMetaData && image.Metadata.ExifProfile is { } exif)
            {
                foreach (var value in exif.Values)
                    result.MetaData[value.Tag.ToString()] = value.GetValue()?.ToString() ?? string.Empty;
            }

            result.DetectedObjects = Detect(image);

            // Every label index gets an entry, counted by exact label text. With four labels and
            // one "People" detection, where "People" is label 0, this gives {0:1, 1:0, 2:0, 3:0}.
            _labelCounts.Value = Enumerable.Range(0, Labels.Count).ToDictionary(i => i, i => result.DetectedObjects.Count(d => d.Label == Labels[i]));

            var top = result.DetectedObjects.OrderByDescending(d => d.Confidence).FirstOrDefault();
            // Here a match means any detection at all; Detector.Process replaces this with its own
            // label test.
            result.MatchFound = top is not null;
            result.TopPrediction = top?.Label ?? string.Empty;
            // A confidence of 0.98765 becomes 98.77; 0 when nothing was found.
            result.Confidence = Math.Round((top?.Confidence ?? 0) * 100, 2);

            if (InternalImageFormat == InternalImageFormat.BitmapWithDrawnBoundingBoxes)
            {
                foreach (var d in result.DetectedObjects)
                    image.Mutate(ctx => ctx.Draw(Pens.Solid(Color.Red, 2), new RectangleF(d.Left, d.Top, d.Width, d.Height)));
                result.Image = image;
                // Ownership passes to the result, and clearing the local keeps the finally block
                // from disposing it.
                image = null;
            }
        }
        finally
        {
            image?.Dispose();
        }

        return result;
    }

    private List<DetectedObject> Detect(Image<Rgba32> image)
    {
        // A preloaded tensor is reused by its thread. Each call rewrites every pixel of batch slot
        // 0, and any other slots stay zero.
        var tensor = ModelSettings.PreloadTensors
            ? _preloadedTensor.Value ??= new DenseTensor<float>([_batchSize, 3, _inputHeight, _inputWidth])
            : new DenseTensor<float>([_batchSize, 3, _inputHeight, _inputWidth]);

        // The resize stretches without keeping the aspect ratio, which is why the boxes are later
        // scaled by separate X and Y factors.
        using (var resized = image.Clone(ctx => ctx.Resize(_inputWidth, _inputHeight)))
        {
            for (var y = 0; y < _inputHeight; y++)
            {
                for (var x = 0; x < _inputWidth; x++)
                {
                    var pixel = resized[x, y];
                    tensor[0, 0, y, x] = pixel.R / 255f;
                    tensor[0, 1, y, x] = pixel.G / 255f;
                    tensor[0, 2, y, x] = pixel.B / 255f;
                }
            }
        }

        // The mask keeps the index non-negative once the counter wraps past int.MaxValue:
        // int.MinValue & int.MaxValue is 0.
        var session = _sessions[(Interlocked.Increment(ref _nextSession) & int.MaxValue) % _sessions.Length];
        using var outputs = session.Run([NamedOnnxValue.CreateFromTensor(_inputName, tensor)]);
        var output = outputs.First().AsTensor<float>();

        // Rows 0 to 3 of each box hold cx, cy, w and h, and the rest hold class scores. Classes
        // beyond the label list are ignored.
        var classCount = Math.Min(output.Dimensions[1] - 4, Labels.Count);
        var boxCount = output.Dimensions[2];
        float scaleX = (float)image.Width / _inputWidth, scaleY = (float)image.Height / _inputHeight;
        var candidates = new List<DetectedObject>();
        for (var i = 0; i < boxCount; i++)
        {
            var best = 0;
            // Picks the highest-scoring class; on a tie the lower index stays.
            for (var c = 1; c < classCount; c++)
            {
                if (output[0, 4 + c, i] > output[0, 4 + best, i])
                    best = c;
            }

            var score = output[0, 4 + best, i];
            // A score equal to the threshold is kept.
            if (score < ModelSettings.Threshold)
                continue;

            // Converts the box from centre and size to corners and scales it. For example, cx 100
            // and w 40 with scaleX 2 give left 160 and right 240, so the width is 80. Both edges
            // are clamped to the image.
            float cx = output[0, 0, i], cy = output[0, 1, i], w = output[0, 2, i], h = output[0, 3, i];
            var left = Math.Max(0, (cx - w / 2) * scaleX);
            var top = Math.Max(0, (cy - h / 2) * scaleY);
            candidates.Add(new DetectedObject
            {
                Label = Labels[best],
                Confidence = score,
                Left = left,
                Top = top,
                Width = Math.Min(image.Width, (cx + w / 2) * scaleX) - left,
                Height = Math.Min(image.Height, (cy + h / 2) * scaleY) - top
            });
        }

        var kept = new List<DetectedObject>();
        // Greedy suppression: candidates are taken strongest first, and each is checked only
        // against already kept boxes of the same label, so boxes with different labels never
        // suppress each other.
        foreach (var candidate in candidates.OrderByDescending(d => d.Confidence))
        {
            if (!kept.Any(k => k.Label == candidate.Label && IntersectionOverUnion(k, candidate) > ModelSettings.IoU))
                kept.Add(candidate);
        }

        return kept;
    }

    /// <summary>
    /// Boxes that only touch or do not meet give 0. Two 10x10 boxes offset by 5 horizontally give
    /// an intersection of 50 and a union of 150, which is one third.
    /// </summary>
    private static float IntersectionOverUnion(DetectedObject a, DetectedObject b)
    {
        var width = Math.Min(a.Left + a.Width, b.Left + b.Width) - Math.Max(a.Left, b.Left);
        var height = Math.Min(a.Top + a.Height, b.Top + b.Height) - Math.Max(a.Top, b.Top);
        if (width <= 0 || height <= 0)
            return 0;

        var intersection = width * height;
        return intersection / (a.Width * a.Height + b.Width * b.Height - intersection);
    }

    /// <summary>
    /// An image handed out in a result is not disposed here, because it belongs to the caller.
    /// </summary>
    public void Dispose()
    {
        foreach (var session in _sessions)
            session.Dispose();
        _preloadedTensor.Dispose();
    }
}

/// <summary>The analyzer as the retail scan and the worker pipeline create it: a pool of sessions on the chosen device.</summary>
public class ImageAnalyzerSolvoTia : ImageAnalyzer
{
    public ImageAnalyzerSolvoTia(string labelPath, string modelPath, int batchSize, ExecutionProvider provider, bool fallBackToCpu)
        : base(labelPath, modelPath, batchSize, provider, fallBackToCpu)
    {
    }

    /// <summary>
    /// Takes the model path first, unlike the other constructor. Given labels win over the file. It
    /// runs with batch 1 and always falls back to the CPU. The session count is the minimum unless
    /// the minimum exceeds the maximum, and it is at least 1: min 2 and max 4 give 2 sessions, min
    /// 3 and max 2 give 2, and 0 and 0 give 1.
    /// </summary>
    public ImageAnalyzerSolvoTia(string modelPath, string labelPath, IEnumerable<string> labels, int width, int height, int deviceId, bool enableGpu, int minimumSessions, int maximumSessions)
        : base(modelPath, labels.Any() ? labels : ReadLabels(labelPath), 1, enableGpu ? ExecutionProvider.Cuda : ExecutionProvider.Cpu, deviceId, true, width, height, Math.Min(Math.Max(1, minimumSessions), Math.Max(1, maximumSessions)))
    {
    }
}
