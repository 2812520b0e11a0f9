/*
 * Settings dialog that loads the settings once and shows the first folder-path entry and the first
 * advanced-settings entry in two property grids, which edit those objects directly. OK writes the
 * whole tree back and closes only when the save succeeds; Cancel closes without saving, so edits
 * are lost.
 */
using ImageClassifierFormPPE.Helpers;
using Models.Configuration;

namespace ImageClassifierFormPPE.ThresholdEditor;

/// <summary>The Settings dialog: the saved folder paths and advanced settings, written back on OK.</summary>
public class ThresholdForm : Form
{
    private readonly SettingsRoot _settings;

    public ThresholdForm()
    {
        Text = "Settings";
        ClientSize = new Size(520, 560);
        StartPosition = FormStartPosition.CenterParent;

        var (settings, success, error) = SettingsHelper.PopulateApplicationSettings(string.Empty);
        _settings = settings;
        // Even after a failed read the dialog opens with whatever settings the helper returned,
        // and OK would save them.
        if (!success)
            MessageBox.Show("The settings could not be read:\n\n" + error, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error);

        var folders = new PropertyGrid { SelectedObject = _settings.FolderPaths[0], Location = new Point(8, 8), Size = new Size(504, 150), ToolbarVisible = false, HelpVisible = false };
        var advanced = new PropertyGrid { SelectedObject = _settings.AdvancedSettings[0], Location = new Point(8, 166), Size = new Size(504, 340), ToolbarVisible = false, HelpVisible = false };
        // OK has no DialogResult of its own, so the dialog stays open when Save fails. Save sets
        // the result only on success, which closes a modal dialog.
        var ok = new Button { Text = "OK", Location = new Point(340, 518), Size = new Size(80, 30) };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(428, 518), Size = new Size(80, 30) };
        ok.Click += (_, _) => Save();
        Controls.AddRange([folders, advanced, ok, cancel]);
        AcceptButton = ok;
        CancelButton = cancel;
    }

    private void Save()
    {
        var (saved, error) = SettingsHelper.SaveApplicationSettings(string.Empty, _settings);
        if (!saved)
        {
            MessageBox.Show("The settings could not be saved:\n\n" + error, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        DialogResult = DialogResult.OK;
    }
}
