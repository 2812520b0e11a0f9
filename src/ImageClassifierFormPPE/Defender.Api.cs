/*
 * Runs the form's REST API switch: the server is started or stopped, its log and GPU events are
 * relayed to the form, and the results gallery, results folder, about box and a web link can be
 * opened. StartAPI is the centre: `_serverRunning` picks the branch, and `_server` and `_settings`
 * are shared with the closing handler and the rest of the class. The server's handlers marshal
 * onto the UI thread with Invoke before touching controls or the log.
 */
using ImageClassifierFormPPE.WebServerCode;
using Models.Configuration;
using Models.Enum;
using System.Diagnostics;

namespace ImageClassifierFormPPE
{
public partial class Defender : ReaLTaiizor.Forms.LostForm
{
    /// <summary>
    /// Acts as a toggle: each call either stops the running server or builds and starts a new one.
    /// It returns false only when a start is refused for a non-Enterprise model, and true even
    /// after a failed stop or a failed start.
    /// </summary>
    private async Task<bool> StartAPI()
    {
        if (_serverRunning)
        {
            // Stop the existing server
            if (_server != null)
            {
                try
                {
                    // The flag is cleared before the stop is awaited, so a call made while the
                    // stop is pending takes the start branch.
                    _serverRunning = false;
                    imgAPIRunning.Visible = false;
                    var stoppedServer = _server;
                    await _server.StopAsync();
                    // The stopped server's model is released. A start during the stop may already
                    // have put a new server in _server, so the one kept above is the one disposed.
                    await stoppedServer.DisposeAsync();
                    lblCurrentAPIStatus.Text = "API is currently inactive. Toggle to enable REST service calls";
                }
                catch (Exception ex)
                {
                    QueueLogMessage($"[SERVER] Failed to stop: {ex.Message}", LogType.Error);
                }
            }
        }
        else
        {
            // Start a new server
            if (_modelType != ModelType.Enterprise)
            {
                // The licence is validated before `_modelType` is read again by the two checks
                // below.
                await ValidateLicence();
            }
            // Only a user who had switched the toggle on sees the message. In both non-Enterprise
            // cases the toggle is forced off and disabled, so it cannot be flipped again.
            if (_modelType != ModelType.Enterprise && swtchAPIActivationToggle.Checked)
            {
                MessageBox.Show("🔒 REST API integration is an Enterprise Feature.\n\nUpgrade to enable custom application integration.",
                    "Paid feature",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                swtchAPIActivationToggle.Checked = false;
                swtchAPIActivationToggle.Enabled = false;
                imgAPIRunning.Visible = false;
                return false;
            }
            if (_modelType != ModelType.Enterprise)
            {
                swtchAPIActivationToggle.Checked = false;
                swtchAPIActivationToggle.Enabled = false;
                imgAPIRunning.Visible = false;
                return false;
            }

            // Settings are reloaded on every start, so the port is read fresh each time from the
            // first AdvancedSettings entry.
            _settings = Helpers.SettingsHelper.PopulateApplicationSettings(string.Empty).Settings;
            _server = new WebServer(_settings.AdvancedSettings[0].APIPortNumber);

            // Subscribe to the log message event
            _server.LogImageClassifierMessage += _server_LogImageClassifierMessage;
            // This is a static event: the handler of an earlier start is taken off first, so
            // incoming messages are logged once.
            WebServer.LogIncomingAPIMessage -= _server_LogIncomingAPIMessage;
            WebServer.LogIncomingAPIMessage += _server_LogIncomingAPIMessage;
            _server.LogOnnxGPU += _server_LogOnnxGPU;
            // The flag and the indicator change only on a reported success. On failure `_server`
            // keeps the unstarted instance, and the next call takes the start branch again.
            if (await _server.StartAsync())
            {
                _serverRunning = true;
                imgAPIRunning.Visible = true;
                lblCurrentAPIStatus.Text = "API is currently active. Toggle to stop";
            }
            else
            {
                QueueLogMessage("[SERVER] Failed to start.", LogType.Error);
            }
        }
        return true;
    }

    /// <summary>
    /// The event can be raised off the UI thread. When it is, the method re-enters itself through
    /// Invoke, which blocks the raising thread until the message is queued.
    /// </summary>
    private void _server_LogIncomingAPIMessage(string message, LogType logType = LogType.Info)
    {
        if (InvokeRequired)
        {
            Invoke(() => _server_LogIncomingAPIMessage(message, logType));
            return;
        }
        QueueLogMessage(message, logType);
    }
    /// <summary>
    /// The same marshalling is used here; the checkbox mirrors the reported GPU state, and Refresh
    /// repaints the form at once.
    /// </summary>
    private void _server_LogOnnxGPU(bool isGPUEnabled)
    {
        if (InvokeRequired)
        {
            Invoke(() => _server_LogOnnxGPU(isGPUEnabled));
            return;
        }
        this.chkIsGPUEnabled.Checked = isGPUEnabled;
        this.Refresh();
    }

    /// <summary>
    /// Only switching on prompts. Answering no sets Checked to false, which raises this handler
    /// again, but it then does nothing. `_shouldCopyToFolder` is set only on yes.
    /// </summary>
    private void swtchAutoOpenGallery_CheckedChanged(object sender, EventArgs e)
    {
        if (swtchAutoOpenGallery.Checked)
        {
            var promptResult = MessageBox.Show("Do you want to open the image gallery on scan completion?", "View Images", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (promptResult == DialogResult.Yes)
            {
                swtchAutoOpenGallery.Checked = true;
                _shouldCopyToFolder = true;
            }
            else
            {
                swtchAutoOpenGallery.Checked = false;
            }
        }
    }

    private void btnImageGallery_Click(object sender, EventArgs e)
    {
        // The gallery opens modally on the results subfolder and blocks the form until it is
        // closed.
        var imageViewer = new ImageViewer(baseSaveDirectory + "\\results");
        imageViewer.ShowDialog();
    }

    private void btnResultsFolder_Click(object sender, EventArgs e)
    {
        OpenResultsFolder();
    }

    /// <summary>
    /// The path is quoted so a directory containing spaces reaches Explorer as one argument.
    /// </summary>
    private void OpenResultsFolder()
    {
        string actualDir = baseSaveDirectory + "\\results";
        if (Directory.Exists(actualDir))
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"\"{actualDir}\"",
                UseShellExecute = true
            });
        }
        else
        {
            MessageBox.Show("The folder does not exist.", "Folder Not Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Because the handler is async void, closing goes on as soon as the first await yields.
    /// Stopping and disposing finish afterwards, and any exception they throw is discarded.
    /// </summary>
    private async void Defender_FormClosing(object sender, FormClosingEventArgs e)
    {
        GC.Collect();
        if (_server != null)
        {
            try
            {
                await _server.StopAsync();
                await _server.DisposeAsync();
                Dispose();
            }
            catch { }
        }
    }

    private void btnAbout_Click(object sender, EventArgs e)
    {
        var about = new About();
        about.ShowDialog();
    }

    private void pictureBox4_Click_1(object sender, EventArgs e)
    {
        const string url = "https://www.visionvendor.example";
        // Mono's shell execute opens no web address, so off Windows the desktop's xdg-open is asked.
        var isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        // On Windows the address itself is shell-executed, which opens it in the default browser.
        Process.Start(new ProcessStartInfo
        {
            FileName = isWindows ? url : "xdg-open",
            Arguments = isWindows ? string.Empty : url,
            UseShellExecute = true // Needed on .NET Core/5+/6+
        });
    }

    private void Defender_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Designer components are released only on an explicit dispose, before the base form disposes
    /// itself.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
}
