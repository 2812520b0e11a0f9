/*
 * Checks the main window's starting state: its title, which step panels show, the first-run path
 * that creates the logs and results folders and rewrites the settings, and where the side-menu
 * highlight moves. Each test writes settings through Ui.WriteSettings and then opens a Defender.
 */
using ImageClassifierFormPPE.Helpers;
using Xunit;

namespace ImageClassifierFormPPE.Tests;

public class StartTests
{
    [Fact]
    public void TheMainWindowOpensWithTheScanStepsHidden()
    {
        Ui.WriteSettings();
        Ui.WithDefender(form =>
        {
            Assert.Equal("Velretec SiteSafe v1.2 - AI-Powered Content Scanner", form.Text);
            Assert.True(form.Get<Control>("panelSelectFolder").Visible);
            Assert.False(form.Get<Control>("pnlScanOptions").Visible);
            Assert.False(form.Get<Control>("btnStartFullScan").Visible);
            Assert.Empty(Ui.Messages);
            return Task.CompletedTask;
        });
    }

    [Fact]
    public void TheFirstRunMakesTheFoldersAndSavesTheSettings()
    {
        // AppData is removed first, so the folder checks below can pass only if the first run
        // created logs and results itself.
        Directory.Delete(Ui.AppData, true);
        Ui.WriteSettings(s => s.AdvancedSettings[0].IsInitialInstall = true);

        Ui.WithDefender(async form =>
        {
            var log = form.Get<RichTextBox>("txtTextBoxLogger");
            // The test waits for the results-folder line; by then the logs-folder line is expected
            // to be in the log already.
            await Ui.Until(() => log.Text.Contains("Default results folder set to"));
            Assert.Contains("Default logs folder set to: " + Path.Combine(Ui.AppData, "logs"), log.Text);
        });

        Assert.True(Directory.Exists(Path.Combine(Ui.AppData, "logs")));
        Assert.True(Directory.Exists(Path.Combine(Ui.AppData, "results")));
        var (settings, success, _) = SettingsHelper.PopulateApplicationSettings(string.Empty);
        Assert.True(success);
        // The first run clears IsInitialInstall and resets both paths: results under AppData, and
        // the selected folder to the user's Pictures folder.
        Assert.False(settings.AdvancedSettings[0].IsInitialInstall);
        Assert.Equal(Path.Combine(Ui.AppData, "results"), settings.FolderPaths[0].SaveFileFolderPath);
        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), settings.FolderPaths[0].SelectedFolderPath);
    }

    [Fact]
    public void TheSideMenuMovesTheHighlight()
    {
        Ui.WriteSettings();
        Ui.WithDefender(form =>
        {
            var highlight = form.Get<Control>("panel1");
            // Each icon press should move panel1 to the given Top; the last press returns it to 3,
            // the top position.
            foreach (var (icon, top) in new[] { ("pictureBox3", 51), ("pictureBox5", 99), ("pictureBox6", 195), ("pictureBox2", 3) })
            {
                form.Press(icon);
                Assert.Equal(top, highlight.Top);
            }

            return Task.CompletedTask;
        });
    }
}
