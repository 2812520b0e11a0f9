namespace ImageClassifierFormPPE.Helpers;

public static class FileFolderAccessHelper
{
    /// <summary>Writes and deletes a probe file in the folder; the reason says why that failed.</summary>
    public static bool CanWriteToFolder(string folder, out string? reason)
    {
        try
        {
            var probe = Path.Combine(folder, Path.GetRandomFileName());
            File.WriteAllText(probe, string.Empty);
            File.Delete(probe);
            reason = null;
            return true;
        }
        catch (Exception ex)
        {
            reason = ex.Message;
            return false;
        }
    }

    /// <summary>True while another handle keeps the existing file from being opened alone.</summary>
    public static bool IsFileLocked(string file)
    {
        try
        {
            using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            return false;
        }
        catch (FileNotFoundException)
        {
            return false;
        }
        catch (DirectoryNotFoundException)
        {
            return false;
        }
        catch (IOException)
        {
            return true;
        }
    }
}
