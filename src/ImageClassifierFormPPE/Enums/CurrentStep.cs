/*
 * Names the stages a scan moves through, from folder selection to completion.
 */
namespace ImageClassifierFormPPE.Enums;

public enum CurrentStep
{
    SelectFolder,
    SelectSubfolder,
    StartScan,
    ScanCompleted
}
