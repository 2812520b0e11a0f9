namespace Models;

public static class CommonGlobals
{
    /// <summary>True when the file's extension is not one of the given ones.</summary>
    public static bool IsUnknown(IEnumerable<string> extensions, string file) =>
        !extensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase);

    /// <summary>True when the path holds a null character, which no file system accepts.</summary>
    public static bool CheckForNullByte(string file) => file.IndexOf('\0') >= 0;

    /// <summary>True when the file lies directly in the given folder and that folder is a cache folder.</summary>
    public static bool InCorrectCachePath(string file, string? folder) =>
        folder is not null &&
        string.Equals(Path.GetDirectoryName(file), folder, StringComparison.OrdinalIgnoreCase) &&
        Path.GetFileName(folder).IndexOf("cache", StringComparison.OrdinalIgnoreCase) >= 0;
}
