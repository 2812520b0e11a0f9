/*
 * Drives the main window's dialog buttons and checks what each dialog shows or leaves behind. Each
 * test writes a settings file, puts a one-shot handler in Ui.OnDialog that inspects and closes the
 * next gallery, settings or About window, then opens a Defender and presses a button with
 * Ui.Press. Ui clears OnDialog as it runs the handler, so a null OnDialog after a press shows that
 * the dialog really opened. Tests that scan reuse ScanTests.ScanAsync and the red-patch image
 * drawn at ScanTests.Patch.
 */
using ImageClassifierFormPPE.Helpers;
using Models.Configuration;
using SixLabors.ImageSharp;
using Xunit;
using Color = SixLabors.ImageSharp.Color;

namespace ImageClassifierFormPPE.Tests;

public class DialogTests
{
    [Fact]
    public void TheGalleryListsTheImagesOfTheResultsFolder()
    {
        // The folder sits under the default results folder that WriteSettings keeps, and it holds
        // a header-only CSV beside the images, so the test can check that the gallery lists image
        // files only.
        var scan = Path.Combine(Ui.AppData, "results", "results_gallery");
        TestImages.Save(Path.Combine(scan, "a.png"), 64, 64, Color.Red);
        TestImages.Save(Path.Combine(scan, "b.jpg"), 64, 64, Color.Blue);
        File.WriteAllText(Path.Combine(scan, "results_gallery.csv"), "Filename\n");
        Ui.WriteSettings();

        var listed = new List<string>();
        // The viewer is closed from inside the handler so that the modal call behind the pressed
        // button returns and WithDefender can finish.
        Ui.OnDialog = viewer =>
        {
            listed.AddRange(viewer.Controls.OfType<ListBox>().Single().Items.Cast<string>());
            viewer.Close();
        };
        Ui.WithDefender(form =>
        {
            form.Press("btnImageGallery");
            return Task.CompletedTask;
        });

        Assert.Contains("a.png", listed);
        Assert.Contains("b.jpg", listed);
        Assert.DoesNotContain("results_gallery.csv", listed);
    }

    /// <summary>
    /// Picks the PropertyGrid that edits FolderPathSettings, changes its save folder and then
    /// clicks the named button; with "OK" the change should reach the settings file, with "Cancel"
    /// it must not.
    /// </summary>
    private static void EditSettings(string saveFolder, string button) => Ui.OnDialog = dialog =>
    {
        var grid = dialog.Controls.OfType<PropertyGrid>().First(g => g.SelectedObject is FolderPathSettings);
        ((FolderPathSettings)grid.SelectedObject).SaveFileFolderPath = saveFolder;
        dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
    };

    [Fact]
    public void SettingsSavedOnOkAreUsedByTheNextScan()
    {
        var photos = TestImages.NewFolder();
        TestImages.Save(Path.Combine(photos, "site.png"), 640, 640, Color.White, Color.Red, ScanTests.Patch);
        var saveFolder = Directory.CreateDirectory(Path.Combine(Ui.Home, "elsewhere")).FullName;
        Ui.WriteSettings(s => s.FolderPaths[0].SelectedFolderPath = photos);

        EditSettings(saveFolder, "OK");
        Ui.WithDefender(async form =>
        {
            form.Press("btnMenuSettings");
            // The handler clears itself when it runs, so null here shows that the settings dialog
            // opened and was answered before Press returned.
            Assert.Null(Ui.OnDialog);
            await ScanTests.ScanAsync(form);
        });

        // Reading the file back from disk, with the same empty argument WriteSettings saves with,
        // shows that OK persisted the new folder; the newest results CSV lying under it shows the
        // scan used it.
        Assert.Equal(saveFolder, SettingsHelper.PopulateApplicationSettings(string.Empty).Settings.FolderPaths[0].SaveFileFolderPath);
        Assert.StartsWith(saveFolder, ScanTests.NewestCsv(saveFolder));
    }

    [Fact]
    public void CancelLeavesTheSettingsAsTheyWere()
    {
        Ui.WriteSettings();
        // The raw file text is compared, so any rewrite of the file would fail the test, even one
        // that only reorders or reformats the values.
        var before = File.ReadAllText(SettingsHelper.SettingsFilePath(string.Empty));

        EditSettings(Path.Combine(Ui.Home, "not-this"), "Cancel");
        Ui.WithDefender(form =>
        {
            form.Press("btnMenuSettings");
            Assert.Null(Ui.OnDialog);
            return Task.CompletedTask;
        });

        Assert.Equal(before, File.ReadAllText(SettingsHelper.SettingsFilePath(string.Empty)));
    }

    [Fact]
    public void AboutShowsTheNameAndVersion()
    {
        Ui.WriteSettings();
        var texts = new List<string>();
        Ui.OnDialog = about =>
        {
            // The label texts are copied before Close is clicked, because the window's controls
            // are gone once it closes.
            texts.AddRange(about.Controls.OfType<Label>().Select(l => l.Text));
            about.Controls.OfType<Button>().Single(b => b.Text == "Close").PerformClick();
        };
        Ui.WithDefender(form =>
        {
            form.Press("btnAbout");
            return Task.CompletedTask;
        });

        Assert.Contains("Velretec SiteSafe v1.2", texts);
    }

    [Fact]
    public void TheLogoOpensTheWebSite()
    {
        Ui.WriteSettings();
        // The logo press should start xdg-open; the argument it recorded must be the expected web
        // address.
        Assert.Equal("https://www.visionvendor.example", Ui.RunCommandStandIn("xdg-open", form => form.Press("pictureBox4")));
    }

    [Fact]
    public void AfterAScanWithMatchesTheGalleryOpensOnItsCopies()
    {
        var photos = TestImages.NewFolder();
        TestImages.Save(Path.Combine(photos, "site.png"), 640, 640, Color.White, Color.Red, ScanTests.Patch);
        TestImages.Save(Path.Combine(photos, "clear.png"), 640, 640, Color.White);
        Ui.WriteSettings(s =>
        {
            s.FolderPaths[0].SelectedFolderPath = photos;
            // Found files are copied into the results folder, so the gallery that opens after the
            // scan has copies to list.
            s.AdvancedSettings[0].CopyFoundFilesToSaveFilePathFolder = true;
        });

        var listed = new List<string>();
        string? title = null;
        // Yes answers every message box here, including the question asked when the auto-open
        // switch is ticked; Answer is static, so the finally block puts back the OK default for
        // later tests.
        Ui.Answer = _ => DialogResult.Yes;
        try
        {
            Ui.WithDefender(async form =>
            {
                // Behind the licence gate: the test itself sets the edition the licence would give.
                form.Set("_modelType", Models.Enum.ModelType.Retail);
                form.Get<CheckBox>("swtchAutoOpenGallery").Checked = true;
                // The handler is set after the switch is ticked, so it catches only the viewer
                // that opens when the scan ends.
                Ui.OnDialog = viewer =>
                {
                    title = viewer.Text;
                    listed.AddRange(viewer.Controls.OfType<ListBox>().Single().Items.Cast<string>());
                    viewer.Close();
                };
                await ScanTests.ScanAsync(form);
            });
        }
        finally
        {
            Ui.Answer = _ => DialogResult.OK;
        }

        // Only site.png carries the patch, so it alone is copied; clear.png has no match and does
        // not appear.
        Assert.Equal(["site.png"], listed);
        // The viewer's title names a folder whose name starts with results_, the same prefix the
        // scan's CSV files use.
        Assert.Contains("results_", title);
    }
}
