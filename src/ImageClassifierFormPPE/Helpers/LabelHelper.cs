using Models.Configuration;

namespace ImageClassifierFormPPE.Helpers;

public static class LabelHelper
{
    /// <summary>The labels of the settings' label file, or of Assets/Labels.txt where none is set.</summary>
    public static string[] ClassificationLabels(SettingsRoot settings)
    {
        var labelPath = settings.FilePaths[0].LabelPath;
        if (string.IsNullOrEmpty(labelPath))
            labelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Labels.txt");

        return ONNXClassifier.ImageAnalyzer.ReadLabels(labelPath).ToArray();
    }
}
