using Microsoft.Win32;

namespace ImageClassifierFormPPE.Helpers;

public static class InstallationHelper
{
    /// <summary>The Visual C++ runtime that ONNX Runtime needs on Windows; other systems don't use it.</summary>
    public static (bool installed, string? version) IsVcRedistInstalled()
    {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            return (true, null);

        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\" + (Environment.Is64BitProcess ? "x64" : "x86"));
        return (Equals(key?.GetValue("Installed"), 1), key?.GetValue("Version") as string);
    }
}
