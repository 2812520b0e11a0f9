/*
 * Enum values shared by the program; in ModelType, Professional equals Free, Legacy equals Retail
 * and Standard equals Enterprise, so each pair compares equal.
 */
namespace Models.Enum;

public enum ModelType
{
    Free,
    Professional = Free,
    Retail,
    Enterprise,
    Legacy = Retail,
    Standard = Enterprise
}

public enum LogType
{
    Information,
    Info = Information,
    Error,
    General,
    Success,
    Log,
    Warning
}

public enum SaveFileFormat
{
    Csv
}

public enum ExecutionProvider
{
    Cpu,
    Cuda
}

public enum InternalImageFormat
{
    Bitmap,
    BitmapWithDrawnBoundingBoxes
}
