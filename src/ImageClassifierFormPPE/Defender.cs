/*
 * Main window of an image scanner. The constructor loads the settings, styles the controls, starts
 * the log timer and then checks for the Visual C++ runtime. Settings from SettingsHelper go into
 * _settings and are copied into working fields, such as the minimum file size and the selected
 * folder. The file search reads those fields later. Log text from any thread goes through
 * QueueLogMessage into a concurrent queue, and a UI timer drains that queue into the rich text
 * box, so callers never touch the control directly. Status label updates are marshalled back to
 * the UI thread with Invoke. Licence validation runs once per process and sets the model tier, and
 * SetupGui reads that tier to decide whether to hide the subfolder switch.
 */
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Text.Json;
using System.Text.Json.Nodes;
using ImageClassifierFormPPE.Enums;
using ImageClassifierFormPPE.Helpers;
using ImageClassifierFormPPE.WebServerCode;
using Models;
using Models.Configuration;
using Models.DTO;
using Models.Enum;
using ONNXClassifier;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Application = System.Windows.Forms.Application;
using Color = System.Drawing.Color;
using ComboBox = ReaLTaiizor.Controls.ComboBox;
using Directory = System.IO.Directory;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;
using Image = System.Drawing.Image;
using MessageBox = System.Windows.Forms.MessageBox;
using Panel = ReaLTaiizor.Controls.Panel;
using Point = System.Drawing.Point;

namespace ImageClassifierFormPPE;

public partial class Defender : ReaLTaiizor.Forms.LostForm
{
    #region Constants

    private const string APP_NAME = "VelretecSiteSafeScanner";

    #endregion

    #region Private Members

    /// <summary>
    /// Guards _hasValidatedLicenceThisRun, so when ValidateLicence is called more than once, only
    /// the first call gets past the check.
    /// </summary>
    private readonly object _licenceLock = new();
    private bool _hasValidatedLicenceThisRun;
    /// <summary>
    /// Starts at SelectFolder. While it stays there, SetupGui hides the scan panels and
    /// LoadSettings hides the selected-folder labels.
    /// </summary>
    private CurrentStep currentStep = CurrentStep.SelectFolder;
    /// <summary>
    /// A threshold in bytes: any file whose length is less than or equal to it is skipped.
    /// LoadSettings sets it to 1024 times the configured MinimumFileSize, so a setting of 50 gives
    /// 51200 bytes.
    /// </summary>
    private int _minimumFileSize = 0;
    private string _selectedFolderPath = string.Empty;
    private bool _verboseLoggingEnabled = false;
    private bool _shouldCopyToFolder;
    private string _saveFileCopyPath = string.Empty;
    private string _logFolder = string.Empty;
    /// <summary>
    /// Starts at Free. ValidateLicence raises it according to the licence edition, and SetupGui
    /// hides the subfolder switch while it is still Free.
    /// </summary>
    private ModelType _modelType = ModelType.Free;
    /// <summary>
    /// Marked volatile so that threads other than the writer read the latest value rather than a
    /// cached one.
    /// </summary>
    private volatile int _fileToProcessTotalCount = 0;
    private int _processedCount = 0;
    private bool _isCurrentlyProcessingFiles = false;
    private bool _hasScanButtonTextChangedFromScanningToProcessing;
    private bool _serverRunning;
    private bool _apiTimerSwitched;
    private bool _isShuttingDown = false;
    private WebServer _server;
    private CancellationTokenSource? _cts;
    private Task? _scanTask;
    private ImageAnalyzer? _imageAnalyzer;
    private readonly SemaphoreSlim _scanCleanupLock = new(1, 1);
    private SettingsRoot _settings = new();
    private readonly System.Windows.Forms.Timer _logFlushTimer = new();
    private readonly System.Windows.Forms.Timer _searchButtonEnabledTimer = new();
    /// <summary>
    /// Log lines waiting to be shown, each with its type. QueueLogMessage fills the queue from any
    /// thread, and only FlushPendingLogs, on the UI timer, drains it.
    /// </summary>
    private readonly ConcurrentQueue<(string text, LogType type)> _pendingLogs = new();
    private StreamWriter? _resultsWriter;
    private readonly ToolTip _toolTip = new();
    private bool _imageMatchingThresholdFound;
    private bool isLimitationMessageDisplayed;
    private SaveFileFormat _saveFileFormat = SaveFileFormat.Csv;
    private int _batchSize = 1;
    private ExecutionProvider _yoloExecutionProvider = ExecutionProvider.Cpu;
    private float _iouThreshold = 0.45f;
    private float _modelThreshold = 0.5f;
    private bool _preloadTensors = true;
    private bool _extractMetaData;
    private readonly SemaphoreSlim _fileLock = new(1, 1);
    private readonly Stream _assetsPipeline = Stream.Null;
    /// <summary>
    /// The default model file, resolved against the application base directory rather than the
    /// current working directory.
    /// </summary>
    private string _selectedModelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "640m.onnx");
    private int _filesProcessedCount;
    private bool readyToRefresh;
    private readonly ConcurrentBag<string> deleteFiles = [];

    /// <summary>
    /// Substrings that make QueueLogMessage drop an error message entirely when one of them appears
    /// in it, compared case-insensitively.
    /// </summary>
    private List<string> _ignoreMessages =
    [
        "Object name: 'ONNXClassifier.ImageAnalyzer'",
        "Object name: 'ImageAnalyzer'"
    ];

    /// <summary>
    /// Root folder under the user's roaming application data. First-run setup creates the logs and
    /// results folders beneath it, and SetupGui looks inside its results folder.
    /// </summary>
    private string baseSaveDirectory =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velretec", APP_NAME);

    #endregion

    #region Controls

    private System.ComponentModel.IContainer components;
    private ReaLTaiizor.Controls.LostPanel lostPanel1;
    private ReaLTaiizor.Controls.LostPanel lostPanel2;
    private ReaLTaiizor.Controls.LabelEdit labelEdit1;
    private System.Windows.Forms.PictureBox pictureBox1;
    private ReaLTaiizor.Controls.HopeSwitch switchVerboseLogs;
    private ReaLTaiizor.Controls.HopeSwitch swtchIncludeSubFolders;
    private ReaLTaiizor.Controls.LabelEdit labelEdit6;
    private System.Windows.Forms.PictureBox pictureBox6;
    private System.Windows.Forms.PictureBox pictureBox5;
    private System.Windows.Forms.PictureBox pictureBox3;
    private System.Windows.Forms.PictureBox pictureBox2;
    private Panel panel1;
    private System.Windows.Forms.RichTextBox txtTextBoxLogger;
    private ReaLTaiizor.Controls.CyberButton btnStartFullScan;
    private System.Windows.Forms.Label label1;
    private ReaLTaiizor.Controls.CyberButton btnAbout;
    private ReaLTaiizor.Controls.CyberButton btnMenuSettings;
    private ReaLTaiizor.Controls.CyberButton btnImageGallery;
    private ReaLTaiizor.Controls.LabelEdit labelEdit8;
    private ReaLTaiizor.Controls.LabelEdit labelEdit9;
    private ReaLTaiizor.Controls.LostBorderPanel panelSelectFolder;
    private ReaLTaiizor.Controls.HopePictureBox hopePictureBox1;
    private ReaLTaiizor.Controls.LabelEdit labelEdit10;
    private ReaLTaiizor.Controls.LabelEdit labelEdit11;
    private ReaLTaiizor.Controls.CyberButton btnChooseFolder;
    private ReaLTaiizor.Controls.LostBorderPanel lostBorderPanel1;
    private ReaLTaiizor.Controls.CyberButton btnSelectFolder;
    private ReaLTaiizor.Controls.LabelEdit labelEdit2;
    private ReaLTaiizor.Controls.LabelEdit labelEdit3;
    private ReaLTaiizor.Controls.HopePictureBox hopePictureBox2;
    private ReaLTaiizor.Controls.LostBorderPanel pnlScanOptions;
    private ReaLTaiizor.Controls.LabelEdit labelEdit4;
    private ReaLTaiizor.Controls.LabelEdit labelEdit5;
    private ReaLTaiizor.Controls.LostBorderPanel pnlIncludeSubfolders;
    private ReaLTaiizor.Controls.LabelEdit labelEdit7;
    private ReaLTaiizor.Controls.LabelEdit lblStartFullScan;
    private ReaLTaiizor.Controls.LabelEdit lblBeginScanningSelectedFolder;
    private System.Windows.Forms.ProgressBar progressBar;
    private ReaLTaiizor.Controls.LostBorderPanel pnlLoggingPanelBottom;
    private ReaLTaiizor.Controls.LostBorderPanel pnlLoggingOptions;
    private System.Windows.Forms.PictureBox pictureBox7;
    private ReaLTaiizor.Controls.LabelEdit lblInfoMessage;
    private ReaLTaiizor.Controls.LostBorderPanel pnlAPIActivation;
    private System.Windows.Forms.PictureBox pictureBox8;
    private ReaLTaiizor.Controls.LabelEdit lblActivateAPI;
    private ReaLTaiizor.Controls.HopeSwitch swtchAPIActivationToggle;
    private ReaLTaiizor.Controls.LabelEdit lblCurrentAPIStatus;
    private System.Windows.Forms.PictureBox imgAPIRunning;
    private ReaLTaiizor.Controls.LabelEdit lblSelectedFolderHeader;
    private ReaLTaiizor.Controls.LabelEdit lblSelectedFolder;
    private ReaLTaiizor.Controls.CyberCheckBox chkIsGPUEnabled;
    private ReaLTaiizor.Controls.LabelEdit labelEdit13;
    private ReaLTaiizor.Controls.HopeSwitch swtchAutoOpenGallery;
    private ReaLTaiizor.Controls.CyberButton btnResultsFolder;
    private ReaLTaiizor.Controls.LabelEdit labelEdit12;
    private System.Windows.Forms.PictureBox pictureBox4;
    private ReaLTaiizor.Controls.LabelEdit labelEdit14;

    #endregion

    #region CTOR

    /// <summary>
    /// The order matters here. The controls must exist before LoadSettings and SetupGui touch them.
    /// If initialisation fails or the runtime check fails, a message is shown, the application is
    /// asked to exit and the form disposes itself.
    /// </summary>
    public Defender()
    {
        try
        {
            InitializeComponent();

            LoadSettings(true);
            SetupGui();
            SetupEventHandlers();

            // Only the installed element of the tuple the helper returns is checked.
            if (!InstallationHelper.IsVcRedistInstalled().installed)
            {
                MessageBox.Show(
                    "The required Visual C++ Redistributable is not installed. Please install it from the official Microsoft website and restart the application.",
                    "Dependency Missing", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                Dispose();
            }
        }

        catch (Exception ex)
        {
            MessageBox.Show($"An error occurred during application initialization:\n\n{ex.Message}",
                "Initialization Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            Program.LogError("Initialization Error", ex);
            Application.Exit();
            Dispose();
        }
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Maps the edition in the local licence to a model tier: "retail" gives Legacy, "enterprise"
    /// gives Standard, and "free" or a missing licence leaves the tier unchanged. For retail, a
    /// random number from 0 to 99 is drawn, and values below 50 trigger an online check. A false
    /// result from that check shows an error and drops the tier back to Free, while an exception
    /// from the check leaves Legacy in place.
    /// </summary>
    private async Task ValidateLicence()
    {
        lock (_licenceLock)
        {
            // The flag is set before any other work, so a later call returns here even if this run
            // stops early on a failed settings read.
            if (_hasValidatedLicenceThisRun) 
                return;

            _hasValidatedLicenceThisRun = true;
        }

        var (settings, success, _) = SettingsHelper.PopulateApplicationSettings(string.Empty);
        if (!success)
        {
            MessageBox.Show("An error has occurred retrieving the system settings", "Error", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        // An Environment value of "U" puts the licence client into test mode; any other value does
        // not.
        var isTest = settings.AdvancedSettings[0].Environment == "U";
        var client = new VelretecLicenceClient("SiteSafe", "1.2", isTest);

        var localLicence = client.ReadLocalLicence();
        // Editions are compared in lower case, so "Retail" and "RETAIL" take the same branch.
        if (localLicence is not null && localLicence.licenceResult is not null &&
            localLicence.licenceResult.Edition.ToLower() != "free")
        {
            if (localLicence.licenceResult.Edition.ToLower() == "retail")
            {
                _modelType = ModelType.Legacy;
                // The generator is seeded from the clock ticks truncated to int, so each run draws
                // a fresh value.
                var r = new Random((int)DateTime.Now.Ticks);
                var value = r.Next(0, 100);
                if (value < 50)
                {
                    try
                    {
                        var validateResult = await client.ValidateAsync();
                        if (!validateResult)
                        {
                            MessageBox.Show(
                                "Unable to validate software licence\nPlease check your internet connection",
                                "Invalid licence",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            _modelType = ModelType.Free;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (localLicence.licenceResult.Edition.ToLower() == "enterprise")
            {
                _modelType = ModelType.Standard;
            }
        }
    }

    /// <summary>
    /// Loads the settings into _settings and copies the values this form uses into its fields. On
    /// first install it shows the EULA, creates the logs and results folders, points the settings
    /// at them, picks a default scan folder and saves. A bootstrap call also takes the selected
    /// folder and the verbose flag and may start the API. Later calls refresh only the copy, log
    /// and size values. Any failure shows a message and returns, leaving the fields that were not
    /// yet assigned at their previous values.
    /// </summary>
    private async Task LoadSettings(bool isFromBootstrap)
    {
        // This first read is used only to confirm that the settings can be loaded; the result of
        // the second read is the one kept.
        var (settings, success, _) = SettingsHelper.PopulateApplicationSettings(string.Empty);
        if (!success)
        {
            MessageBox.Show("An error has occurred retrieving the system settings", "Error", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        try
        {
            var (loadedSettings, isSuccess, _) = SettingsHelper.PopulateApplicationSettings(string.Empty);
            if (!isSuccess)
            {
                MessageBox.Show("An error has occurred retrieving the system settings", "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            _settings = loadedSettings;

            if (_settings.AdvancedSettings[0].IsInitialInstall)
            {
                try
                {
                    // ShowDialog blocks until the EULA closes. If the user declines, the handler
                    // ends the process, so no folders are created.
                    var eulaForm = new Eula();
                    eulaForm.EulaAccepted += Eula_EulaAccepted;
                    eulaForm.ShowDialog();

                    var logsFolder = Path.Combine(baseSaveDirectory, "logs");
                    var resultsFolder = Path.Combine(baseSaveDirectory, "results");

                    Directory.CreateDirectory(logsFolder);
                    Directory.CreateDirectory(resultsFolder);

                    QueueLogMessage("Default logs folder set to: " + logsFolder, LogType.Information);
                    QueueLogMessage("Default results folder set to: " + resultsFolder, LogType.Information);

                    // Only the first entry of each settings list is used, here and throughout the
                    // form.
                    _settings.FolderPaths[0].LogFilePath = logsFolder;
                    _settings.FolderPaths[0].SaveFileFolderPath = resultsFolder;

                    //Turn the initial install flag off
                    _settings.AdvancedSettings[0].IsInitialInstall = false;

                    // The default scan folder falls back in order: My Pictures, then the user
                    // profile, then the root of drive C.
                    try
                    {
                        _settings.FolderPaths[0].SelectedFolderPath =
                            Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            _settings.FolderPaths[0].SelectedFolderPath =
                                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                        }
                        catch
                        {
                            _settings.FolderPaths[0].SelectedFolderPath = "c:\\";
                        }
                    }

                    //Save the settings
                    SettingsHelper.SaveApplicationSettings(string.Empty, _settings);
                }
                catch (UnauthorizedAccessException uex)
                {
                    MessageBox.Show("Access denied whilst creating application directories:\n\n" + uex.Message,
                        "Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Program.LogError("Access denied whilst creating application directories", uex);
                    return;
                }
                catch (PathTooLongException plex)
                {
                    MessageBox.Show("The application directory path is too long:\n\n" + plex.Message, "Path Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Program.LogError("The application directory path is too long", plex);
                    return;
                }
                catch (IOException ioex)
                {
                    MessageBox.Show("An I/O error occurred whilst creating application directories:\n\n" + ioex.Message,
                        "I/O Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Program.LogError("I/O error occurred whilst creating application directories", ioex);
                    return;
                }
                catch (Exception e)
                {
                    MessageBox.Show("An unexpected error occurred:\n\n" + e.Message, "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    Program.LogError("Unexpected error occurred whilst creating application directories", e);
                    return;
                }
            }

            var advancedSettings = _settings.AdvancedSettings[0];
            var folderPathsSettings = _settings.FolderPaths[0];

            if (isFromBootstrap)
            {
                // Converts the configured kilobytes to bytes; for example, 20 becomes 20480.
                _minimumFileSize = 1024 * advancedSettings.MinimumFileSize;
                _selectedFolderPath = folderPathsSettings.SelectedFolderPath;
                _verboseLoggingEnabled = advancedSettings.VerboseLoggingEnabled;
                _shouldCopyToFolder = advancedSettings.CopyFoundFilesToSaveFilePathFolder;
                _saveFileCopyPath = folderPathsSettings.SaveFileFolderPath;
                _logFolder = folderPathsSettings.LogFilePath;

                // StartAPI is awaited, so the switch and label updates below run only after it
                // returns.
                if (advancedSettings.StartAPIOnStartup)
                {
                    swtchAPIActivationToggle.Checked = true;
                    swtchAPIActivationToggle.Enabled = true;

                    await StartAPI();
                }
            }
            else
            {
                _shouldCopyToFolder = advancedSettings.CopyFoundFilesToSaveFilePathFolder;
                _saveFileCopyPath = folderPathsSettings.SaveFileFolderPath;
                _logFolder = folderPathsSettings.LogFilePath;
                _minimumFileSize = 1024 * advancedSettings.MinimumFileSize;
            }

            switchVerboseLogs.Checked = _verboseLoggingEnabled;
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times this method runs.
            swtchAPIActivationToggle.CheckedChanged -= swtchAPIActivationToggle_CheckedChanged;
            swtchAPIActivationToggle.CheckedChanged += swtchAPIActivationToggle_CheckedChanged;

            // The selected folder is shown only once a path exists and the step has moved past
            // SelectFolder; otherwise all three labels are hidden.
            if (!string.IsNullOrEmpty(_selectedFolderPath) && currentStep != CurrentStep.SelectFolder)
            {
                lblSelectedFolder.Text = _selectedFolderPath;
                lblSelectedFolderHeader.Visible = true;
                lblStartFullScan.Visible = true;
            }
            else
            {
                lblSelectedFolder.Visible = false;
                lblSelectedFolderHeader.Visible = false;
                lblStartFullScan.Visible = false;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("An error occurred loading the application settings:\n\n" + ex.Message,
                "Settings Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Program.LogError("Settings Load Error", ex);
        }
    }

    private void Eula_EulaAccepted(bool userAccepted)
    {
        // The program is not used without the agreement.
        if (!userAccepted)
            Environment.Exit(0);
    }

    /// <summary>
    /// Sets the initial visibility, colours, rounded corners, cursors and tooltips. Any exception
    /// is logged rather than shown, so if it is thrown at an early step, the later steps are left
    /// undone.
    /// </summary>
    private void SetupGui()
    {
        try
        {
            progressBar.Visible = false;
            lblInfoMessage.Text = string.Empty;
            chkIsGPUEnabled.Enabled = false;

            Text = "Velretec SiteSafe v1.2 - AI-Powered Content Scanner";

            if (currentStep == CurrentStep.SelectFolder)
            {
                // Panels that should remain hidden until a folder is selected
                pnlIncludeSubfolders.Visible = false;
                pnlScanOptions.Visible = false;
                btnStartFullScan.Visible = false;
                lblStartFullScan.Visible = false;
            }

            // All six bordered panels share this background and white text.
            var panelBackColour = Color.FromArgb(19, 28, 49);
            ReaLTaiizor.Controls.LostBorderPanel[] panels =
            {
                panelSelectFolder, pnlScanOptions, pnlIncludeSubfolders, pnlLoggingPanelBottom, pnlLoggingOptions,
                pnlAPIActivation
            };

            foreach (var panel in panels)
            {
                panel.ForeColor = Color.White;
                panel.BackColor = panelBackColour;
            }

            // Make panels rounded
            FormsDesignHelper.MakeRoundedPanel(panelSelectFolder, 8); //select folder
            FormsDesignHelper.MakeRoundedPanel(pnlScanOptions, 8); //other panels
            FormsDesignHelper.MakeRoundedPanel(pnlLoggingPanelBottom, 8);
            FormsDesignHelper.MakeRoundedPanel(pnlLoggingOptions, 8);
            FormsDesignHelper.MakeRoundedPanel(pnlAPIActivation, 8);

            // Set up scan action buttons and hover labels
            lblStartFullScan.Parent = btnStartFullScan;
            // After reparenting, these locations are relative to the scan button rather than to
            // the form.
            lblStartFullScan.Location = new Point(110, 10);
            lblBeginScanningSelectedFolder.Parent = btnStartFullScan;
            lblBeginScanningSelectedFolder.Location = new Point(100, 40);

            ReaLTaiizor.Controls.CyberButton[] buttons =
            {
                btnChooseFolder, btnImageGallery, btnAbout, btnMenuSettings,
                btnStartFullScan, btnSelectFolder, btnResultsFolder
            };

            foreach (var b in buttons)
                b.Cursor = Cursors.Hand;

            // The subfolder switch is hidden when no folder is selected or the model tier is Free.
            if (string.IsNullOrWhiteSpace(_selectedFolderPath) || _modelType == ModelType.Free)
            {
                swtchIncludeSubFolders.Visible = false;
            }

            imgAPIRunning.Visible = false;

            _toolTip.AutoPopDelay = 5000;
            _toolTip.InitialDelay = 400;
            _toolTip.ReshowDelay = 100;
            _toolTip.ShowAlways = true;

            _toolTip.SetToolTip(btnMenuSettings, "Configure application settings");
            _toolTip.SetToolTip(btnImageGallery, "Open the image gallery");
            _toolTip.SetToolTip(btnSelectFolder, "Select a target folder to scan");
            _toolTip.SetToolTip(btnResultsFolder, "Open results folder");
            _toolTip.SetToolTip(swtchIncludeSubFolders, "Include all subfolders in the scan\nRetail and Enterprise versions only");
            _toolTip.SetToolTip(btnStartFullScan, "Initiate a full scan of the selected folder");
            _toolTip.SetToolTip(swtchAPIActivationToggle, "Enable or disable API integration\nEnterprise versions only");
            _toolTip.SetToolTip(switchVerboseLogs, "Enable verbose logging for \ndetailed output");
            _toolTip.SetToolTip(swtchAutoOpenGallery, "Open the image gallery \nupon scan completion");
            _toolTip.SetToolTip(chkIsGPUEnabled, "Indicates whether GPU \nacceleration is active");

            // The gallery and results buttons appear only when the results folder has at least one
            // subfolder. If that folder does not exist, GetDirectories throws, the catch logs the
            // error, and both buttons keep their designer visibility.
            if (Directory.GetDirectories(baseSaveDirectory + "\\results").Length < 1)
            {
                btnImageGallery.Visible = false;
                btnResultsFolder.Visible = false;
            }
            else
            {
                btnImageGallery.Visible = true;
                btnResultsFolder.Visible = true;
            }
        }
        catch (Exception e)
        {
            Program.LogError("Error occurred setting up the Gui", e);
        }
    }

    /// <summary>
    /// Log flushing runs every 125 ms on the UI thread. The search button timer only gets its
    /// 3-second interval here; it is neither started nor given a handler.
    /// </summary>
    private void SetupEventHandlers()
    {
        _logFlushTimer.Interval = 125;
        _logFlushTimer.Tick += (_, _) => FlushPendingLogs();
        _logFlushTimer.Start();

        _searchButtonEnabledTimer.Interval = 3000;
    }

    /// <summary>
    /// Error messages are first checked against _ignoreMessages and dropped on a match; otherwise
    /// they are also sent to Program.LogError. Messages of type Log are dropped unless verbose
    /// logging is on. Everything that remains is timestamped with the local time and queued, which
    /// makes this method usable from worker threads.
    /// </summary>
    private void QueueLogMessage(string message, LogType logType)
    {
        if (logType == LogType.Error)
        {
            foreach (var str in _ignoreMessages)
            {
                if (message.ToLower().Contains(str.ToLower()))
                    return;
            }

            Program.LogError("Critical log message", new Exception(message));
        }

        if (logType == LogType.Log && !_verboseLoggingEnabled)
            return;

        _pendingLogs.Enqueue(($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}", logType));
    }

    /// <summary>
    /// Writes at most 125 entries per tick, so at a 125 ms interval it shows up to about 1000 lines
    /// a second, and any leftover entries wait for the next tick. The clear runs before appending,
    /// so the box can grow past 1000 lines by up to one batch before the next tick clears it.
    /// </summary>
    private void FlushPendingLogs()
    {
        if (_pendingLogs.IsEmpty) return;

        txtTextBoxLogger.SuspendLayout();

        try
        {
            var itemsProcessed = 0;

            if (txtTextBoxLogger.Lines.Length > 1000)
                txtTextBoxLogger.Clear();

            while (itemsProcessed < 125 && _pendingLogs.TryDequeue(out var log))
            {
                // The colour is set before AppendText so the new text takes it. Log-type entries
                // fall through to white.
                txtTextBoxLogger.SelectionColor = log.type switch
                {
                    LogType.Error => Color.FromArgb(217, 67, 75),
                    LogType.Information => Color.FromArgb(95, 122, 227),
                    LogType.General => Color.White,
                    LogType.Success => Color.FromArgb(87, 227, 201),
                    _ => Color.White
                };
                txtTextBoxLogger.AppendText(log.text + Environment.NewLine);
                itemsProcessed++;
            }

            // Scroll to end
            txtTextBoxLogger.SelectionStart = txtTextBoxLogger.Text.Length;
            txtTextBoxLogger.ScrollToCaret();
        }
        finally
        {
            txtTextBoxLogger.ResumeLayout();
        }
    }

    /// <summary>
    /// Invoke blocks the worker until the UI thread has run the update, then returns through the
    /// early exit.
    /// </summary>
    private void UpdateFileCountStatus(int fileCount)
    {
        if (InvokeRequired)
        {
            Invoke(new Action(() => UpdateFileCountStatus(fileCount)));
            return;
        }

        lblInfoMessage.Text = $"Found {fileCount:N0} files to process...";
    }

    /// <summary>
    /// While _isCurrentlyProcessingFiles is set, each call rewrites the scan button labels to the
    /// processing wording and records that the switch has happened.
    /// </summary>
    private void UpdateProcessingCountStatus(int current, int total, bool finished = false)
    {
        if (InvokeRequired)
        {
            Invoke(new Action(() => UpdateProcessingCountStatus(current, total, finished)));
            return;
        }

        lblInfoMessage.Text = finished ? $"Finished processing {total:N0} files..." :
            $"Processing file {current:N0} out of {total:N0} files...";

        if (_isCurrentlyProcessingFiles)
        {
            lblStartFullScan.Text = "Processing files";
            lblBeginScanningSelectedFolder.Text = "Click to stop processing files";
            _hasScanButtonTextChangedFromScanningToProcessing = true;
        }
    }

    /// <summary>
    /// Walks the folders depth-first with an explicit stack instead of recursion, so deep trees
    /// cannot overflow the call stack. The configured save folder is never scanned. Paths are
    /// compared as full paths with trailing separators trimmed and case ignored, so "D:\Results\"
    /// matches "d:\results". Folders or files that cannot be read are skipped silently. A cancelled
    /// token throws OperationCanceledException out of the walk.
    /// </summary>
    private List<string> GetFilesByExtensions(
        string? rootPath,
        string[] extensions,
        SearchOption searchOption,
        CancellationToken token)
    {
        QueueLogMessage($"Begin searching {rootPath} for files...", LogType.General);

        // When rootPath is null, the save-folder check is skipped and null is pushed.
        // EnumerateFiles then throws on it, the catch continues, and an empty list is returned.
        if (rootPath is not null)
        {
            var saveFilesFullPath = Path.GetFullPath(_settings.FolderPaths[0].SaveFileFolderPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var rootFullPath = Path.GetFullPath(rootPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            if (string.Equals(saveFilesFullPath, rootFullPath, StringComparison.OrdinalIgnoreCase))
            {
                QueueLogMessage($"Ignoring file save path {rootPath}", LogType.General);
                return [];
            }
        }

        // Preallocate a decent capacity to avoid re-allocs
        var files = new List<string>(4096);
        // Path.GetExtension keeps the leading dot, so the entries must look like ".jpg". The
        // comparison ignores case, so ".JPG" also matches.
        var extSet = new HashSet<string>(extensions, StringComparer.OrdinalIgnoreCase);

        // Use an explicit stack to walk the directories
        var dirStack = new Stack<string>();
        dirStack.Push(rootPath);

        while (dirStack.Count > 0)
        {
            token.ThrowIfCancellationRequested();
            var current = dirStack.Pop();

            // Files in the current directory
            IEnumerable<string> fileEnumerable;
            try
            {
                fileEnumerable = Directory.EnumerateFiles(current);
            }
            catch
            {
                continue;
            }

            foreach (var file in fileEnumerable)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    var ext = Path.GetExtension(file);
                    if (!extSet.Contains(ext))
                    {
                        QueueLogMessage($"File {file} does not match one of the specified file extensions",
                            LogType.Log);
                        continue;
                    }

                    var fileInfo = new FileInfo(file);
                    // With a limit of 51200, a file of exactly 51200 bytes is skipped and one of
                    // 51201 bytes is kept.
                    if (fileInfo.Length <= _minimumFileSize)
                    {
                        QueueLogMessage($"File {file} is smaller then the minimum file size", LogType.Log);
                        continue;
                    }

                    files.Add(file);

                    // Batch updates every N files
                    if (files.Count % 125 == 0)
                    {
                        UpdateFileCountStatus(files.Count);
                        QueueLogMessage($"Found {files.Count:N0} candidate files...", LogType.General);
                    }
                }
                catch
                {
                    // Skip files we can't access
                }
            }

            // Push subdirectories if required
            if (searchOption == SearchOption.AllDirectories)
            {
                IEnumerable<string> dirs;
                try
                {
                    dirs = Directory.EnumerateDirectories(current);
                }
                catch
                {
                    // This continue skips only the subfolders of the current directory; its files
                    // have already been added.
                    continue;
                }

                foreach (var dir in dirs)
                {
                    if (dir is not null)
                    {
                        // A subfolder equal to the save folder is never pushed, so nothing beneath
                        // it is visited either.
                        var saveFilesFullPath = Path.GetFullPath(_settings.FolderPaths[0].SaveFileFolderPath)
                            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        var rootFullPath = Path.GetFullPath(dir)
                            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                        if (string.Equals(saveFilesFullPath, rootFullPath, StringComparison.OrdinalIgnoreCase))
                        {
                            QueueLogMessage($"Ignoring file save path {dir}", LogType.General);
                        }
                        else
                        {
                            dirStack.Push(dir);
                        }
                    }
                }
            }
        }

        QueueLogMessage($"Finished searching {rootPath} — {files.Count:N0} files found.", LogType.General);
        UpdateFileCountStatus(files.Count);
        return files;
    }

    /// <summary>
    /// Picks the box colour for a detection label. The match is exact and case-sensitive, so any
    /// other label, including "people", gets lime.
    /// </summary>
    private static SixLabors.ImageSharp.Color GetDrawingColor(string label) => label switch
    {
        "People" => SixLabors.ImageSharp.Color.Red,
        "Hardhat" => SixLabors.ImageSharp.Color.Yellow,
        "Vest" => SixLabors.ImageSharp.Color.Orange,
        "MEWP" => SixLabors.ImageSharp.Color.Blue,
        _ => SixLabors.ImageSharp.Color.Lime
    };

    /// <summary>A CSV field, quoted with its quotes doubled when it holds a comma, a quote or a line break.</summary>
    private static string CsvField(string value) =>
        value.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? $"\"{value.Replace("\"", "\"\"")}\"" : value;

    #endregion
}
