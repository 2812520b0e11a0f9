namespace ImageClassifierFormPPE;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new Defender());
    }

    /// <summary>Appends the message and the exception to error.log in the settings' logs folder.</summary>
    public static void LogError(string message, Exception exception)
    {
        try
        {
            var folder = Helpers.SettingsHelper.PopulateApplicationSettings(string.Empty).Settings.FolderPaths[0].LogFilePath;
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");

            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "error.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}{Environment.NewLine}{exception}{Environment.NewLine}");
        }
        catch
        {
            // Nowhere left to report a failed error log.
        }
    }
}
