/// <summary>Members of later frameworks that the code calls and that .NET Framework 4.8 lacks.</summary>
internal static class FrameworkExtensions
{
    /// <summary>
    /// Replaces each match found under the given comparison, scanning left to right without
    /// overlapping; for example, replacing "ab" with "x" case-insensitively in "AbcaB" gives "xcx".
    /// </summary>
    public static string Replace(this string value, string oldValue, string newValue, StringComparison comparison)
    {
        var result = new System.Text.StringBuilder();
        int start = 0, index;
        while ((index = value.IndexOf(oldValue, start, comparison)) >= 0)
        {
            result.Append(value, start, index - start).Append(newValue);
            start = index + oldValue.Length;
        }

        return result.Append(value, start, value.Length - start).ToString();
    }

    /// <summary>
    /// Disposes synchronously and returns an already completed ValueTask.
    /// </summary>
    public static ValueTask DisposeAsync(this StreamWriter writer)
    {
        writer.Dispose();
        return default;
    }
}
