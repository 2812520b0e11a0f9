/*
 * Scans a folder for images with the configured extensions, classifies each one with an ONNX
 * analyzer, and records the results. For matches it copies the file and appends a row to a results
 * CSV. ProcessFilesAsync builds the analyzer, replaces SupportedExtensions from settings, collects
 * the files and opens the results writer, then passes the list to
 * ProcessFilesWithWorkerPipelineAsync. ProcessSingleFile waits until a file can be read
 * exclusively, classifies it and sends the outcome to SaveMatchedFileAsync, the log queue or
 * deleteFiles. Concurrent workers share _filesProcessedCount, which they update with Interlocked,
 * and _resultsWriter, which they lock for each row.
 */
using System.Diagnostics;
using System.Text;
using ReaLTaiizor.Controls;
using ReaLTaiizor.Forms;
using Models;
using Models.Configuration;
using Models.Enum;
using Microsoft.Win32;
using Models.Helpers;
using static Models.CommonGlobals;

namespace ImageClassifierFormPPE
{
    public partial class Defender : LostForm
    {
        /// <summary>
        /// Default list only; ProcessFilesAsync replaces it with the pipe-separated setting on
        /// every run, and because the field is static the replacement is what ProcessSingleFile
        /// reads afterwards.
        /// </summary>
        private static string[] SupportedExtensions = [".jpg", ".jpeg", ".png", ".webp", ".bmp"];

        private async Task ProcessFilesAsync(FilePathSettings filePath, SearchOption searchOption, string saveFileName, CancellationToken token)
        {
            // A new analyzer is built for each run from the model and label paths, with GPU use
            // and session limits taken from the first AdvancedSettings entry.
            _imageAnalyzer = new ONNXClassifier.ImageAnalyzerSolvoTia(filePath.ModelPath, filePath.LabelPath, Helpers.LabelHelper.ClassificationLabels(_settings), 640, 640, 0, _settings.AdvancedSettings[0].EnableGPU, _settings.AdvancedSettings[0].MinimumSessions, _settings.AdvancedSettings[0].MaximumSessions);

            // Both handlers are attached before NotifyCurrentGpuState, so any event that call
            // raises reaches them.
            _imageAnalyzer.LogOnnxGPU += ImageAnalyzer_LogOnnxGPU;
            _imageAnalyzer.LogOnnxMessage += ImageAnalyzer_LogOnnxMessage;

            _imageAnalyzer.NotifyCurrentGpuState();

            // Fetch all supported images
            SupportedExtensions = _settings.AdvancedSettings[0].ValidFileExtensions.Split('|');

            // Files come from _selectedFolderPath, not from the filePath argument.
            List<string> files = GetFilesByExtensions(_selectedFolderPath, SupportedExtensions, searchOption, token);

            // The total is stored before the empty check, so a run that finds no files reports
            // zero.
            _fileToProcessTotalCount = files.Count;

            // With no files, the method returns before the processing flags are set and before the
            // results file is opened.
            if (files.Count == 0)
                return;

            _isCurrentlyProcessingFiles = true;
            _hasScanButtonTextChangedFromScanningToProcessing = true;

            // append is false, so an existing results file with this name is overwritten.
            _resultsWriter = new StreamWriter(Path.Combine(_saveFileCopyPath, saveFileName), false, Encoding.UTF8);

            // Process images concurrently using worker-pipeline
            await ProcessFilesWithWorkerPipelineAsync(files, _imageAnalyzer, token);
        }

        /// <summary>
        /// Any exception from the copy or the row write is logged as a copy error. Because the copy
        /// comes first, a failed copy also means no CSV row and no FOUND log for that file.
        /// </summary>
        private async Task SaveMatchedFileAsync(string file, Models.ImageAnalysisResult result)
        {
            // Copy matching file to disk (safe off UI thread)
            try
            {
                // The destination is computed even when copying to the folder is turned off.
                string saveFilePath = GetUniqueDestinationPath(_saveFileCopyPath, Path.GetFileName(file));

                if (_shouldCopyToFolder)
                {
                    File.Copy(file, saveFilePath, overwrite: false);
                }

                if (_resultsWriter != null)
                {
                    // The lock keeps rows from concurrent workers from interleaving in the results
                    // file.
                    lock (_resultsWriter)
                    {
                        // A prediction such as " MEWP" lowers and trims to "mewp" and is renamed.
                        // The change is made on the result itself, so the FOUND log below shows
                        // the long name too.
                        if (result.TopPrediction.ToLower().Trim() == "mewp")
                        {
                            result.TopPrediction = "Mobile Elevating Work Platform";
                        }
                        // The path and name are quoted where they hold a comma, so the columns
                        // of that row stay in place.
                        _resultsWriter.WriteLine($"{CsvField(file)},{CsvField(new FileInfo(file).Name)},{result.TopPrediction} ({result.Confidence}%)");
                    }
                }

                if (!_imageMatchingThresholdFound)
                {
                    _imageMatchingThresholdFound = true;
                }
                QueueLogMessage($"[FOUND] {file} - {result.TopPrediction} ({result.Confidence}%)", LogType.Success);

                // Set after every successful match, not only the first one.
                readyToRefresh = true;
            }
            catch (Exception saveEx)
            {
                QueueLogMessage($"[COPY ERROR] {file} — {saveEx.Message}", LogType.Error);
            }
        }

        /// <summary>
        /// Before classifying, the file must open with FileShare.None and have a non-zero length.
        /// With 10 attempts and 100 ms between them, the loop waits at most nine delays, about 900
        /// ms, before it skips the file. Cancellation throws from ThrowIfCancellationRequested or
        /// from Task.Delay and reaches the caller.
        /// </summary>
        private async Task ProcessSingleFile(string file, object imageAnalyzer, CancellationToken token, int total)
        {
            int attempt = 0;
            const int maxAttempts = 10;
            const int delayMs = 100;

            while (true)
            {
                token.ThrowIfCancellationRequested();

                try
                {
                    // FileShare.None throws IOException while another handle is open. An empty
                    // file is treated as not ready and retried.
                    using var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);

                    if (fs.Length > 0)
                        break;
                }
                catch (IOException) { /* file still writing */ }
                catch (UnauthorizedAccessException)
                {
                    // A permission failure is not retried.
                    QueueLogMessage($"[ERROR] No permission to read {file}", LogType.Error);
                    return;
                }

                attempt++;
                if (attempt >= maxAttempts)
                {
                    QueueLogMessage($"[SKIP] Timed out waiting for full write: {file}", LogType.Error);
                    return;
                }

                await Task.Delay(delayMs, token);
            }

            if (imageAnalyzer == null)
            {
                QueueLogMessage(file + " - Msg: imageAnalyzer is null", LogType.Error);
                return;
            }

            // Settings are read from a "Settings" folder next to the selected model, once for each
            // file rather than once per run.
            var filePath = Path.GetDirectoryName(_selectedModelPath);
            if (filePath == null)
            {
                MessageBox.Show("GetDirectoryName failed");
                return;
            }

            filePath = Path.Combine(filePath, "Settings");
            var settings = Helpers.SettingsHelper.PopulateApplicationSettings(filePath).Settings;

            Models.ImageAnalysisResult result;
            try
            {
                // The analyzer must be an ImageAnalyzerSolvoTia, or the cast throws. The exception
                // is caught below as a general failure.
                result = await Detector.Process((ONNXClassifier.ImageAnalyzerSolvoTia)imageAnalyzer, file, settings.AdvancedSettings[0].MonitoredCustomCompareCategories);
            }
            catch (OperationCanceledException oce)
            {
                QueueLogMessage($"{file} - Msg: {oce}", LogType.Error);
                return;
            }
            catch (Exception ex)
            {
                // If detection fails, the file is loaded with ImageSharp. When that load also
                // fails, its exception is logged instead of the detection exception.
                try
                {
                    using var img = SixLabors.ImageSharp.Image.Load(file);
                    QueueLogMessage($"{file} - Msg: {ex}", LogType.Error);
                }
                catch (Exception imgEx)
                {
                    QueueLogMessage($"{file} - Msg: {imgEx}", LogType.Error);
                }

                return;
            }

            // Only valid results without QuitProcessing advance the progress count.
            if (result.IsValid && !result.QuitProcessing)
            {
                // Interlocked gives each worker a distinct count. A count past total is put back to
                // total only while no other worker has moved it, so no newer count is overwritten
                // and the progress display never exceeds the number of files found.
                int filesProcessed = Interlocked.Increment(ref _filesProcessedCount);
                // Example with total 5: a worker gets 6 and puts the count back to 5, but only if
                // it is still 6.
                if (filesProcessed > total)
                    Interlocked.CompareExchange(ref _filesProcessedCount, total, filesProcessed);

                // When IsUnknown is true, matches are saved or rejected by extension. Otherwise
                // the result is routed by its TopPrediction text.
                if (IsUnknown(SupportedExtensions, file))
                {
                    var ext = Path.GetExtension(file);

                    if (result.MatchFound)
                    {
                        CheckForNullByte(file);

                        // The file is saved only if the extension returned by GetRealFileExtension
                        // is in the configured list. For example, a file named a.xyz for which
                        // ".png" is returned is saved when ".png" is configured.
                        ext = Detector.GetRealFileExtension(file);

                        if (SupportedExtensions.Contains(ext))
                        {
                            await SaveMatchedFileAsync(file, result);
                        }
                        else
                        {
                            QueueLogMessage($"[UNSUPPORTED IMAGE FILE] {file}", LogType.Warning);
                        }
                    }
                    else
                    {
                        QueueLogMessage($"[NOT FOUND] {file} - {result.TopPrediction} ({result.Confidence}%)", LogType.Warning);
                    }
                }
                else
                {
                    // Only the exact label "Non Media" gets special handling.
                    switch (result.TopPrediction)
                    {
                        case "Non Media":
                            if (file.Contains("TelegramDesktop"))
                            {
                                // The replacement ignores case, and the rewritten path is used by
                                // every later step in this case.
                                file = file.Replace(@"Roaming\TelegramDesktop", @"Roaming\Telegram Desktop", StringComparison.OrdinalIgnoreCase);
                            }

                            // A .jpg or .png enters this branch only when the path contains
                            // "Telegram Desktop".
                            if (file.Contains("Telegram Desktop") && (Path.GetExtension(file).ToLower() == ".jpg" || Path.GetExtension(file).ToLower() == ".png"))
                            {
                                // A file the scanner reports as cached is only logged. Otherwise
                                // it is copied beside the path FindPath returns, when
                                // InCorrectCachePath agrees and no file with that name exists
                                // there.
                                TelegramFileScanner telegramFileScanner = new TelegramFileScanner();
                                if (telegramFileScanner.IsFileCached(file))
                                    QueueLogMessage($"[NOT FOUND/NON-MEDIA] {Path.GetFileName(file)} found in telegram directory", LogType.Warning);
                                else
                                {
                                    try
                                    {
                                        string telegramDesktopPath = telegramFileScanner.FindPath();
                                        if (!telegramDesktopPath.IsWhiteSpace())
                                        {
                                            if (InCorrectCachePath(file, Path.GetDirectoryName(file)))
                                            {
                                                var copyPath = Path.Combine(Path.GetDirectoryName(telegramDesktopPath), Path.GetFileName(file));
                                                if (File.Exists(copyPath))
                                                {
                                                    QueueLogMessage($"[NOT FOUND/NON-MEDIA] file already exists in directory by filename {Path.GetFileName(file)}:{copyPath}", LogType.Warning);
                                                }
                                                else
                                                {
                                                    File.Copy(file, copyPath, overwrite: false);
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            else
                            {
                                // Here, non-PNG files that are not cached go to deleteFiles, and
                                // PNGs are only logged. A .webp under Telegram Desktop also
                                // reaches this branch.
                                if (Path.GetExtension(file).ToLower() != ".png")
                                {
                                    TelegramFileScanner telegramFileScanner = new TelegramFileScanner();
                                    if (!telegramFileScanner.IsFileCached(file))
                                        deleteFiles.Add(file);
                                    else
                                        QueueLogMessage($"[NOT FOUND/NON-MEDIA] {Path.GetFileName(file)} was found it in telegram directory", LogType.Warning);
                                }
                                else
                                    QueueLogMessage($"[NOT FOUND/NON-MEDIA] {Path.GetFileName(file)}", LogType.Warning);
                            }
                            break;
                        default:
                            // Any other prediction is only logged.
                            QueueLogMessage($"[NOT FOUND/NON-MEDIA] {Path.GetFileName(file)} - {result.TopPrediction} ({result.Confidence}%)", LogType.Warning);
                            break;
                    }
                }
            }
            else
                QueueLogMessage($"[QUIT PROCESSING] {file}", LogType.Error);
        }
    }
}
