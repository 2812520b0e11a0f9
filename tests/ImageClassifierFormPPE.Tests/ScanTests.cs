/*
 * Exercises choosing a folder and scanning it in the Defender window, reading and writing its
 * private fields. MakePhotoFolder builds a folder that mixes valid images, files the scan must
 * reject and an image in a subfolder. ScanAsync resets the step, presses start and polls until
 * currentStep reaches ScanCompleted, and NewestCsv then picks the latest results file by write
 * time. The tests check the status label, the logger text, the message texts that Ui gathers and
 * the CSV rows. Ui.Answer is static, so a test that changes it sets OK back afterwards.
 */
using SixLabors.ImageSharp;
using Xunit;
using Color = SixLabors.ImageSharp.Color;
using Rectangle = SixLabors.ImageSharp.Rectangle;

namespace ImageClassifierFormPPE.Tests;

public class ScanTests
{
    /// <summary>
    /// A 96 by 96 block at (64, 64) inside a 640 by 640 image; the API test expects one People
    /// detection with left 64 and width 96 from an image drawn this way.
    /// </summary>
    internal static readonly Rectangle Patch = new(64, 64, 96, 96);

    /// <summary>Two images in the folder, one too small, a text file, and one image in a subfolder.</summary>
    private static string MakePhotoFolder()
    {
        var folder = TestImages.NewFolder();
        TestImages.Save(Path.Combine(folder, "site1.png"), 640, 640, Color.White, Color.Red, Patch);
        TestImages.Save(Path.Combine(folder, "site2.jpg"), 640, 640, Color.White, Color.Blue, Patch);
        // 100 zero bytes named .png, small enough that the verbose log reports the file as below
        // the minimum file size set by Ui.WriteSettings.
        File.WriteAllBytes(Path.Combine(folder, "tiny.png"), new byte[100]);
        // 4096 bytes, so size alone does not explain why the file is left out; the log must give
        // its extension as the reason.
        File.WriteAllText(Path.Combine(folder, "notes.txt"), new string('x', 4096));
        // This image is found only when subfolders are included, which is why a top-folder scan
        // counts 2 files and a recursive one counts 3.
        TestImages.Save(Path.Combine(folder, "sub", "site3.png"), 640, 640, Color.White, Color.Yellow, Patch);
        return folder;
    }

    internal static async Task ScanAsync(Defender form)
    {
        // Resetting the step matters on a second call: if currentStep still held ScanCompleted
        // from an earlier scan, the wait below would return at once.
        form.Set("currentStep", Enums.CurrentStep.SelectFolder);
        form.Press("btnStartFullScan");
        await Ui.Until(() => form.Get<Enums.CurrentStep>("currentStep") == Enums.CurrentStep.ScanCompleted);
    }

    internal static string NewestCsv(string resultsFolder) =>
        Directory.GetFiles(resultsFolder, "results_*.csv", SearchOption.AllDirectories).OrderBy(File.GetLastWriteTime).Last();

    [Fact]
    public void ChoosingAFolderSavesItAndShowsTheScanSteps()
    {
        var folder = MakePhotoFolder();
        Ui.WriteSettings();
        Ui.FolderToPick = folder;
        Ui.WithDefender(async form =>
        {
            form.Press("btnSelectFolder");
            await Ui.Until(() => form.Get<Control>("lblSelectedFolder").Text == folder);
            Assert.True(form.Get<Control>("pnlScanOptions").Visible);
            // The start button is awaited separately, for up to 10 seconds, because it may become
            // visible after the options panel.
            await Ui.Until(() => form.Get<Control>("btnStartFullScan").Visible, 10);
        });
        Ui.FolderToPick = null;
        // The chosen folder must also be saved to the settings file, not only shown in the label.
        Assert.Equal(folder, Helpers.SettingsHelper.PopulateApplicationSettings(string.Empty).Settings.FolderPaths[0].SelectedFolderPath);
    }

    [Fact]
    public void AScanFindsTheImagesOfTheTopFolderOrOfAllFolders()
    {
        var folder = MakePhotoFolder();
        var settings = Ui.WriteSettings(s => s.FolderPaths[0].SelectedFolderPath = folder);
        var results = settings.FolderPaths[0].SaveFileFolderPath;
        Ui.WithDefender(async form =>
        {
            var status = form.Get<Control>("lblInfoMessage");
            var subfolders = form.Get<CheckBox>("swtchIncludeSubFolders");
            await ScanAsync(form);
            // Only site1.png and site2.jpg count here: tiny.png and notes.txt are filtered out and
            // sub/site3.png lies outside the top folder.
            Assert.Equal("Finished processing 2 files...", status.Text);
            Assert.DoesNotContain("No results were found", Ui.Messages);
            var rows = File.ReadAllLines(NewestCsv(results));
            Assert.StartsWith("Filename,Processed,Count[People]", rows[0]);
            // Checks the header start and the fixed start of the red-patch image's row, with a
            // People count of 1 after the filename and the Processed column.
            Assert.Contains(rows, r => r.StartsWith("site1.png,False,1,0,0,0,2,"));

            // The free edition keeps to the top folder: a tick of the switch is turned back.
            form.Set("currentStep", Enums.CurrentStep.SelectFolder);
            subfolders.Checked = true;
            // Without the Retail edition the switch unticks itself. WithDefender cleared Messages,
            // so Single also shows that the first scan raised no message box.
            Assert.False(subfolders.Checked);
            Assert.StartsWith("🔒 Recursive Subfolder Scanning is a Retail Feature.", Ui.Messages.Single());

            // Behind the licence gate: the test itself sets the edition the licence would give.
            form.Set("_modelType", Models.Enum.ModelType.Retail);
            subfolders.Checked = true;
            form.Get<CheckBox>("switchVerboseLogs").Checked = true;
            await ScanAsync(form);
            // With the edition set and subfolders ticked, sub/site3.png is added and the count
            // rises to 3; the verbose log then gives the reason each remaining file was skipped.
            Assert.Equal("Finished processing 3 files...", status.Text);
            var log = form.Get<RichTextBox>("txtTextBoxLogger").Text;
            Assert.Contains("notes.txt does not match one of the specified file extensions", log);
            Assert.Contains("tiny.png is smaller then the minimum file size", log);
        });
    }

    [Fact]
    public void AScanWithoutAFolderAsksForOne()
    {
        // The saved folder does not exist, so pressing start must ask for a folder instead of
        // scanning.
        Ui.WriteSettings(s => s.FolderPaths[0].SelectedFolderPath = Path.Combine(Ui.Home, "missing"));
        Ui.WithDefender(form =>
        {
            form.Press("btnStartFullScan");
            // No cancellation source was made, which shows that no scan started.
            Assert.Null(form.Get<CancellationTokenSource?>("_cts"));
            return Ui.Until(() => Ui.Messages.Contains("Please select a valid folder first."));
        });
    }

    [Fact]
    public void AScanWhoseImagesAllFailToLoadEndsWithTheError()
    {
        // More unreadable images than the workers and their queue hold: every worker stops on one.
        var folder = TestImages.NewFolder();
        // The files are 4096 zero bytes each: large enough to pass the size filter, but they
        // cannot be decoded as images.
        for (var i = 0; i < 20; i++)
            File.WriteAllBytes(Path.Combine(folder, $"broken{i}.png"), new byte[4096]);
        Ui.WriteSettings(s => s.FolderPaths[0].SelectedFolderPath = folder);
        Ui.WithDefender(async form =>
        {
            await ScanAsync(form);
            Assert.Contains("[ERROR] Image cannot be loaded", form.Get<RichTextBox>("txtTextBoxLogger").Text);
        });
    }

    [Fact]
    public void ASecondClickStopsTheScan()
    {
        // Enough files that the search is still running at the second click.
        var folder = MakePhotoFolder();
        // Thousands of empty .png files keep the file search busy, so the second press below lands
        // while the scan is still running.
        for (var i = 0; i < 3000; i++)
            File.WriteAllBytes(Path.Combine(folder, $"empty{i}.png"), []);
        Ui.WriteSettings(s => s.FolderPaths[0].SelectedFolderPath = folder);
        Ui.WithDefender(async form =>
        {
            form.Press("btnStartFullScan");
            form.Press("btnStartFullScan");
            await Ui.Until(() => form.Get<Enums.CurrentStep>("currentStep") == Enums.CurrentStep.ScanCompleted);
            Assert.Contains("[CANCELLED] Processing was stopped.", form.Get<RichTextBox>("txtTextBoxLogger").Text);
            // After cancelling, the step label shows its start text again and the cancellation
            // source is cleared, so a new scan can begin.
            Assert.Equal("Step 3 - Start Full Scan", form.Get<Control>("lblStartFullScan").Text);
            Assert.Null(form.Get<CancellationTokenSource?>("_cts"));
        });
    }

    [Fact]
    public void TheGallerySwitchAsksFirst()
    {
        Ui.WriteSettings();
        // Answering No to the question must leave the switch unticked.
        Ui.Answer = _ => DialogResult.No;
        Ui.WithDefender(form =>
        {
            var autoOpen = form.Get<CheckBox>("swtchAutoOpenGallery");
            autoOpen.Checked = true;
            Assert.Equal("Do you want to open the image gallery on scan completion?", Ui.Messages.Single());
            Assert.False(autoOpen.Checked);
            return Task.CompletedTask;
        });
        Ui.Answer = _ => DialogResult.OK;
    }

    [Fact]
    public void TheResultsFolderOpensInTheFileManager()
    {
        Ui.WriteSettings();
        var folder = Ui.RunCommandStandIn("explorer.exe", form => form.Press("btnResultsFolder"));
        // Backslashes become slashes before the comparison, so the path matches whichever
        // separator the program handed to the command.
        Assert.Equal(Path.Combine(Ui.AppData, "results"), folder.Replace('\\', '/'));
    }
}
