/*
 * Checks ImageAnalyzer end to end against the Assets model with generated images. A coloured patch
 * is found with its label, with its box scaled back to the image's pixels and with per-label
 * counts, and a blank image gives nothing. A CUDA request falls back to the CPU and logs the
 * reason, and overlap suppression and the score threshold drop the expected boxes. A licensed
 * folder scan writes the expected CSV rows and annotated copies. TestImages builds the images, Ui
 * writes settings and hosts the main form, and ScanTests runs and reads scans.
 */
using Models.Enum;
using ONNXClassifier;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using Color = SixLabors.ImageSharp.Color;
using Rectangle = SixLabors.ImageSharp.Rectangle;

namespace ImageClassifierFormPPE.Tests;

public class AnalyzerTests
{
    private static readonly string Assets = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets");

    /// <summary>
    /// CPU, batch 1 and CPU fallback, as WebServer loads it.
    /// </summary>
    private static ImageAnalyzer NewAnalyzer() =>
        new(Path.Combine(Assets, "Labels.txt"), Path.Combine(Assets, "640m.onnx"), 1, ExecutionProvider.Cpu, true);

    [Fact]
    public void APatchIsFoundWithItsLabelAndBoxInTheImagesPixels()
    {
        var folder = TestImages.NewFolder();
        // Twice as wide and half again as high as the model's input: the box is scaled back.
        var file = TestImages.Save(Path.Combine(folder, "red.png"), 1280, 960, Color.White, Color.Red, new Rectangle(128, 96, 192, 144));
        using var analyzer = NewAnalyzer();

        var result = analyzer.RunInference(file, false, InternalImageFormat.Bitmap);

        var found = Assert.Single(result.DetectedObjects);
        Assert.Equal("People", found.Label);
        Assert.Equal(1f, found.Confidence, 2);
        // In the 640x640 model input the patch sits at 64, 64 with size 96x96. Scales of 2 across
        // and 1.5 down turn it back into 128, 96, 192 and 144.
        Assert.Equal(new[] { 128f, 96f, 192f, 144f }, new[] { found.Left, found.Top, found.Width, found.Height }.Select(v => (float)Math.Round(v)));
        // Counts in label order: one for the first label and zero for the other three.
        Assert.Equal(new[] { 1, 0, 0, 0 }, analyzer.LabelCounts.OrderBy(c => c.Key).Select(c => c.Value));
        Assert.True(result.MatchFound);
        Assert.Equal("People", result.TopPrediction);
    }

    [Fact]
    public void ABlankImageHasNoDetections()
    {
        var file = TestImages.Save(Path.Combine(TestImages.NewFolder(), "blank.png"), 640, 640, Color.White);
        using var analyzer = NewAnalyzer();

        var result = analyzer.RunInference(file, false, InternalImageFormat.Bitmap);

        Assert.Empty(result.DetectedObjects);
        Assert.False(result.MatchFound);
        // Every label still has an entry, each at zero.
        Assert.All(analyzer.LabelCounts.Values, count => Assert.Equal(0, count));
    }

    [Fact]
    public void WithoutCudaTheCpuRunsAndTheReasonIsTold()
    {
        var file = TestImages.Save(Path.Combine(TestImages.NewFolder(), "red.png"), 640, 640, Color.White, Color.Red, ScanTests.Patch);
        // Expects a machine where adding CUDA fails. With fallback on, the constructor keeps going
        // and stores the reason.
        using var analyzer = new ImageAnalyzer(Path.Combine(Assets, "Labels.txt"), Path.Combine(Assets, "640m.onnx"), 1, ExecutionProvider.Cuda, true);
        var messages = new List<string>();
        bool? onGpu = null;
        analyzer.LogOnnxMessage += (message, _) => messages.Add(message);
        analyzer.LogOnnxGPU += isGpu => onGpu = isGpu;

        // The first RunInference reports the device, so handlers attached after construction still
        // receive the warning and false.
        Assert.Single(analyzer.RunInference(file, false, InternalImageFormat.Bitmap).DetectedObjects);

        Assert.Equal(ExecutionProvider.Cpu, analyzer.ActiveProvider);
        Assert.False(onGpu);
        Assert.Contains(messages, m => m.StartsWith("CUDA is not available, using the CPU"));
    }

    [Fact]
    public void OverlapsAreSuppressedAndWeakScoresDropped()
    {
        // On black, the four windows beside the patch score 2/3 and overlap its box by half.
        var file = TestImages.Save(Path.Combine(TestImages.NewFolder(), "green.png"), 640, 640, Color.Black, Color.Lime, ScanTests.Patch);
        using var analyzer = NewAnalyzer();

        // At the default IoU of 0.45 the four neighbours are suppressed; raising it to 0.9 lets
        // all five boxes through.
        Assert.Single(analyzer.RunInference(file, false, InternalImageFormat.Bitmap).DetectedObjects);

        analyzer.ModelSettings.IoU = 0.9f;
        var overlapping = analyzer.RunInference(file, false, InternalImageFormat.Bitmap).DetectedObjects;
        Assert.Equal(5, overlapping.Count);
        Assert.All(overlapping, d => Assert.Equal("Hardhat", d.Label));

        // A threshold of 0.7 lies above the neighbours' score of two thirds, so only the patch
        // remains.
        analyzer.ModelSettings.Threshold = 0.7f;
        Assert.Single(analyzer.RunInference(file, false, InternalImageFormat.Bitmap).DetectedObjects);
    }

    [Theory]
    [InlineData(ModelType.Enterprise)]
    [InlineData(ModelType.Retail)]
    public void TheLicensedScanWritesTheCountsAndTheAnnotatedCopies(ModelType licence)
    {
        var folder = TestImages.NewFolder();
        TestImages.Save(Path.Combine(folder, "people.png"), 640, 640, Color.White, Color.Red, ScanTests.Patch);
        TestImages.Save(Path.Combine(folder, "vest.png"), 640, 640, Color.White, Color.Blue, new Rectangle(320, 320, 96, 96));
        TestImages.Save(Path.Combine(folder, "empty.png"), 640, 640, Color.White);
        var settings = Ui.WriteSettings(s =>
        {
            s.FolderPaths[0].SelectedFolderPath = folder;
            s.AdvancedSettings[0].CopyFoundFilesToSaveFilePathFolder = true;
        });

        string csv = string.Empty;
        Ui.WithDefender(async form =>
        {
            // Behind the licence gate: the test itself sets the edition the licence would give.
            form.Set("_modelType", licence);
            await ScanTests.ScanAsync(form);
            csv = ScanTests.NewestCsv(settings.FolderPaths[0].SaveFileFolderPath);
            Assert.Equal("Finished processing 3 files...", form.Get<Control>("lblInfoMessage").Text);
        });

        // Skips the header row and sorts by file name, giving empty, people and vest in that
        // order.
        var rows = File.ReadAllLines(csv).Skip(1).Where(l => l.Length > 0).OrderBy(l => l).ToList();
        Assert.Equal(3, rows.Count);
        Assert.StartsWith("empty.png,False,0,0,0,0,3,", rows[0]);
        // The people row carries 1, 0, 0, 0, the same counts as the first test.
        Assert.StartsWith("people.png,False,1,0,0,0,3,", rows[1]);
        Assert.StartsWith("vest.png,False,0,0,1,0,3,", rows[2]);
        // The eighth field takes each of 1, 2 and 3 once across the rows, in whatever order the
        // scan wrote them.
        Assert.Equal(["1", "2", "3"], rows.Select(r => r.Split(',')[7]).OrderBy(n => n));

        var copies = Path.GetDirectoryName(csv)!;
        // The empty image had no detection, so no copy of it was written.
        Assert.False(File.Exists(Path.Combine(copies, "empty.png")));
        using var copy = SixLabors.ImageSharp.Image.Load<Rgba32>(Path.Combine(copies, "vest.png"));
        // Saved as JPEG: the colours come back near, not exact.
        var edge = copy[320, 360];
        Assert.True(edge.R > 200 && edge.G is > 120 and < 210 && edge.B < 80, $"the box's left edge is drawn in the vest's orange, not {edge}");
        var inside = copy[360, 360];
        Assert.True(inside.B > 200 && inside.R < 60, $"the patch inside the box stays blue, not {inside}");
    }
}
