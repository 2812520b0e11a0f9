/*
 * Settings tree that is read and saved as a whole. Each of its three lists starts with one default
 * entry, so readers can take index 0 without a check, and the DisplayName captions are what a
 * property grid shows for the folder paths.
 */
using System.ComponentModel;

namespace Models.Configuration;

public class SettingsRoot
{
    public List<FolderPathSettings> FolderPaths { get; set; } = [new()];

    public List<FilePathSettings> FilePaths { get; set; } = [new()];

    public List<AdvancedSettings> AdvancedSettings { get; set; } = [new()];
}

public class FolderPathSettings
{
    [DisplayName("Selected Folder Path")]
    public string SelectedFolderPath { get; set; } = string.Empty;

    [DisplayName("Save File Folder Path")]
    public string SaveFileFolderPath { get; set; } = string.Empty;

    [DisplayName("Log File Path")]
    public string LogFilePath { get; set; } = string.Empty;
}

public class FilePathSettings
{
    public string? LabelPath { get; set; }

    public string? ModelPath { get; set; }
}

public class AdvancedSettings
{
    public bool IsInitialInstall { get; set; }

    public string Environment { get; set; } = "P";

    public int MinimumFileSize { get; set; }

    public bool VerboseLoggingEnabled { get; set; }

    public bool CopyFoundFilesToSaveFilePathFolder { get; set; }

    /// <summary>
    /// Extensions written with their leading dots and separated by '|'.
    /// </summary>
    public string ValidFileExtensions { get; set; } = ".jpg|.jpeg|.png|.webp|.bmp";

    public string MonitoredCustomCompareCategories { get; set; } = string.Empty;

    public bool StartAPIOnStartup { get; set; }

    public int APIPortNumber { get; set; } = 5000;

    public bool EnableGPU { get; set; }

    /// <summary>
    /// Read together with MaximumSessions; nothing here keeps the minimum at or below the maximum.
    /// </summary>
    public int MinimumSessions { get; set; } = 1;

    public int MaximumSessions { get; set; } = 1;
}
