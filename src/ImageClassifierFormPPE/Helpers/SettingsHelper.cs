/*
 * Loads and saves one settings file at the path SettingsFilePath builds, writing it as indented
 * JSON. Neither method throws: each catches any exception and returns its message. A failed load
 * still returns a new default SettingsRoot, so callers must check IsSuccessful before trusting the
 * values.
 */
using System.Text.Json;
using Models.Configuration;

namespace ImageClassifierFormPPE.Helpers;

/// <summary>Reads and writes the settings file; an empty folder means Assets/Settings beside the program.</summary>
public static class SettingsHelper
{
    private const string SettingsFileName = "AppSettings.json";

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public static string SettingsFilePath(string folder) =>
        Path.Combine(string.IsNullOrEmpty(folder) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Settings") : folder, SettingsFileName);

    public static (SettingsRoot Settings, bool IsSuccessful, string? Error) PopulateApplicationSettings(string folder)
    {
        try
        {
            var settings = JsonSerializer.Deserialize<SettingsRoot>(File.ReadAllText(SettingsFilePath(folder)), JsonOptions);
            // A file whose JSON is the literal null deserialises to null, and that case is
            // reported as a failure rather than returned.
            return settings is null ? (new SettingsRoot(), false, "The settings file is empty") : (settings, true, null);
        }
        catch (Exception ex)
        {
            return (new SettingsRoot(), false, ex.Message);
        }
    }

    public static (bool IsSuccessful, string? Error) SaveApplicationSettings(string folder, SettingsRoot settings)
    {
        try
        {
            File.WriteAllText(SettingsFilePath(folder), JsonSerializer.Serialize(settings, JsonOptions));
            return (true, null);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }
}
