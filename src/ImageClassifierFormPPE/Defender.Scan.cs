/*
 * Runs an image scan of a chosen folder from a form and handles the other buttons and switches on
 * it. The start handler checks the folder and output location and makes a timestamped output
 * folder. It then lists files and builds an ONNX analyzer on a background task, and feeds the file
 * paths through a bounded channel to worker tasks. Each worker classifies one file, writes a CSV
 * row under a lock, and may save a copy with boxes drawn. The fields _cts, _scanTask,
 * _resultsWriter and _imageAnalyzer are shared between the scan, the stop path and the cleanup.
 * CleanupScanResourcesAsync releases them, and its lock lets both the finished scan and a stop
 * request call it.
 */
using Models.Enum;
using ONNXClassifier;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace ImageClassifierFormPPE
{
    public partial class Defender : ReaLTaiizor.Forms.LostForm
    {
        #region Private Methods

        /// <summary>
        /// Acts as a toggle: while a scan's token source exists, a click stops that scan instead of
        /// starting one. Otherwise it runs the whole scan and, in its finally block, restores the
        /// UI and picks what to show from whether any image matched and whether the scan was
        /// cancelled.
        /// </summary>
        private async void btnStartFullScan_Click(object sender, EventArgs e)
        {
            if (_cts is not null)
            {
                // StopCurrentScanAsync cancels and cleans up; the scan already awaited by the
                // first click then resumes into its own catch and finally blocks.
                await StopCurrentScanAsync();
                return;
            }

            LoadSettings(false);
            if (string.IsNullOrWhiteSpace(_selectedFolderPath) || !Directory.Exists(_selectedFolderPath))
            {
                MessageBox.Show(
                    "Please select a valid folder first.",
                    "Folder Required",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            _imageMatchingThresholdFound = false;
            // The step is set before any later check can return, so a failed folder check below
            // still leaves the step at StartScan.
            currentStep = Enums.CurrentStep.StartScan;

            this.txtTextBoxLogger.Clear();
            this.lblInfoMessage.Text = string.Empty;
            // From here until cleanup clears it, a non-null _cts marks a scan as running, which
            // the check above relies on.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            // Counters and flags are reset here because the workers and the status updates read
            // them during the scan.
            _processedCount = 0;
            _fileToProcessTotalCount = 0;
            _isCurrentlyProcessingFiles = false;
            _hasScanButtonTextChangedFromScanningToProcessing = false;

            // Show progress bar
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.ForeColor = Color.Red;
            progressBar.Visible = true;

            lblStartFullScan.Text = "Searching files";
            lblBeginScanningSelectedFolder.Text = "Click to stop searching for files";

            // Only the first configured entry is used, and its label and model paths are replaced
            // with files under the application folder.
            var filePath = _settings.FilePaths[0];

            //Load the corresponding settings
            filePath.LabelPath = $"{AppDomain.CurrentDomain.BaseDirectory}\\Assets\\Labels.txt";
            filePath.ModelPath = $"{AppDomain.CurrentDomain.BaseDirectory}\\Assets\\640m.onnx";
            SearchOption searchOption = swtchIncludeSubFolders.CheckState == CheckState.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            // Professional models always scan only the top folder, whatever the subfolder switch
            // says.
            if (_modelType == Models.Enum.ModelType.Professional)
            {
                searchOption = SearchOption.TopDirectoryOnly;
            }

            // The write check runs before any folder or file is made, so a bad save location stops
            // the scan with nothing created.
            if (!Helpers.FileFolderAccessHelper.CanWriteToFolder(_settings.FolderPaths[0].SaveFileFolderPath, out string? reason))
            {
                MessageBox.Show(
                    $"There was a problem writing to the folder {_settings.FolderPaths[0].SaveFileFolderPath}.\n\n" +
                    "Please check that:\n" +
                    "• The folder exists\n" +
                    "• You have permission to write to the folder\n" +
                    "• The folder is not read-only or in use by another application\n\n" +
                    "The folder location can be updated by changing the\n" +
                    " 'Save File Folder Path' by clicking on 'Settings' button",
                    "Folder Write Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // The local-time stamp in year-month-day_hour-minute-second form names both the
            // subfolder and the CSV, so names sort by time.
            string fileName = $"results_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
            string saveFileName = fileName + ".csv";

            //Adjust the save file copy path to include a timestamped subfolder
            if (_saveFileCopyPath.EndsWith("\\"))
            {
                _saveFileCopyPath += fileName;
            }
            else
            {
                _saveFileCopyPath += $"\\{fileName}";
            }

            try
            {
                //Check that the folder exists, otherwise create it
                if (!Directory.Exists(_saveFileCopyPath))
                {
                    Directory.CreateDirectory(_saveFileCopyPath);
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(
                    $"There was a creating the folder {_saveFileCopyPath}.\n\n" +
                    "Please check that:\n" +
                    "• The folder exists\n" +
                    "• You have permission to write to the folder\n" +
                    "• The folder is not read-only or in use by another application\n\n" +
                    "The folder location can be updated by changing the\n" +
                    " 'Save File Folder Path' by clicking on 'Settings' button",
                    "Folder Write Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                Program.LogError("Error occurred creating the folder", ex);
                return;
            }

            try
            {
                // File listing and inference run on a pool thread so the form stays responsive;
                // the same token cancels the listing, the producer and the workers.
                this._scanTask = Task.Run(async () =>
                {
                    // Only the CSV format opens a results writer; for any other format
                    // _resultsWriter stays null and the workers skip writing rows.
                    switch (_saveFileFormat)
                    {
                        case Models.Enum.SaveFileFormat.Csv:
                            _resultsWriter = new StreamWriter(Path.Combine(_saveFileCopyPath!, saveFileName));
                            _resultsWriter.WriteLine("Filename,Processed,Count[People],Count[Hardhat],Count[Vest],Count[...],...,Path");

                            break;
                    }

                    var allImageFiles = GetFilesByExtensions(_selectedFolderPath, SupportedExtensions, searchOption, token);

                    this._fileToProcessTotalCount = allImageFiles.Count;
                    // With zero files no analyzer is built, and the scan goes straight to the
                    // final 0 of 0 status update.
                    _isCurrentlyProcessingFiles = allImageFiles.Count > 0;

                    if (_isCurrentlyProcessingFiles)
                    {
                        UpdateProcessingCountStatus(_processedCount, this._fileToProcessTotalCount);

                        // The two analyzer classes get the same settings and handlers; each is
                        // disposed by its using block once the pipeline has finished or thrown.
                        switch (_modelType)
                        {
                            case Models.Enum.ModelType.Professional:
                                // Initialize the model
                                using (var imageAnalyzer = new ONNXClassifier.ImageAnalyzer(filePath.LabelPath ?? string.Empty, filePath.ModelPath, this._batchSize, this._yoloExecutionProvider, true))
                                {
                                    // Process the image
                                    imageAnalyzer.ModelSettings.IoU = _iouThreshold;
                                    imageAnalyzer.ModelSettings.Threshold = _modelThreshold;
                                    imageAnalyzer.ModelSettings.PreloadTensors = _preloadTensors;

                                    imageAnalyzer.LogOnnxGPU += ImageAnalyzer_LogOnnxGPU;
                                    imageAnalyzer.LogOnnxMessage += ImageAnalyzer_LogOnnxMessage;

                                    await this.ProcessFilesWithWorkerPipelineAsync(
                                        allImageFiles,
                                        imageAnalyzer,
                                        token);
                                }

                                break;
                            case Models.Enum.ModelType.Retail:
                            case Models.Enum.ModelType.Enterprise:
                                // Initialize the model
                                using (var imageAnalyzer = new ONNXClassifier.ImageAnalyzerSolvoTia(filePath.LabelPath ?? string.Empty, filePath.ModelPath, this._batchSize, this._yoloExecutionProvider, true))
                                {
                                    // Process the image
                                    imageAnalyzer.ModelSettings.IoU = _iouThreshold;
                                    imageAnalyzer.ModelSettings.Threshold = _modelThreshold;
                                    imageAnalyzer.ModelSettings.PreloadTensors = _preloadTensors;

                                    imageAnalyzer.LogOnnxGPU += ImageAnalyzer_LogOnnxGPU;
                                    imageAnalyzer.LogOnnxMessage += ImageAnalyzer_LogOnnxMessage;

                                    await this.ProcessFilesWithWorkerPipelineAsync(
                                    allImageFiles,
                                    imageAnalyzer,
                                    token);
                                }

                                break;
                        }
                    }

                }, token);


                //wait for the task to complete
                await _scanTask;
                // If cancellation came after the last file, the task can end without throwing;
                // this turns that case into the cancelled branch too.
                token.ThrowIfCancellationRequested();

                UpdateProcessingCountStatus(this._fileToProcessTotalCount, this._fileToProcessTotalCount, true); // Final update
                QueueLogMessage("Processing complete.", LogType.Information);
            }

            catch (OperationCanceledException)
            {
                QueueLogMessage("[CANCELLED] Processing was stopped.", LogType.Error);
            }

            catch (Exception ex)
            {
                QueueLogMessage("[ERROR] " + ex.Message, LogType.Error);
                Program.LogError("Error occurred during processing", ex);
            }

            finally
            {
                // Cleanup runs first, so the writer is normally already disposed and set to null
                // when the check below is reached.
                await CleanupScanResourcesAsync();

                if (_resultsWriter != null)
                {
                    await _resultsWriter.FlushAsync();
                    _resultsWriter.Close();
                }

                ResetButton();
                progressBar.Hide();
                FlushPendingLogs(); // Ensure all messages get written

                // Applies to a scan stopped after at least one match with its CSV on disk. The
                // gallery is offered only when copies were being saved, and it is given a full
                // path, which Path.Combine keeps as is because it is rooted.
                if (token.IsCancellationRequested && File.Exists(Path.Combine(_saveFileCopyPath, saveFileName)) && _imageMatchingThresholdFound == true)
                {
                    if (_shouldCopyToFolder)
                    {
                        DialogResult dialogResult = MessageBox.Show(
                            "The scan was cancelled before it finished.\n\n" +
                            "Partial results are available.\n\n" +
                            "Do you want to open the gallery and view the partial results?",
                            "Open Partial Results?",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button2);

                        if (dialogResult == DialogResult.Yes)
                        {
                            DisplayImageGallery(Path.Combine(_saveFileCopyPath, saveFileName));
                        }
                    }
                }
                else if (this.swtchAutoOpenGallery.Checked && _shouldCopyToFolder)
                {
                    //now show the image gallery
                    if (_imageMatchingThresholdFound)
                    {
                        DisplayImageGallery(saveFileName);
                    }
                    else
                    {
                        MessageBox.Show("No results were found", "No results", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }

                else if (_imageMatchingThresholdFound == false)
                {
                    MessageBox.Show("No results were found", "No results", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                else if (_imageMatchingThresholdFound == true)
                {
                    OpenResultsFolder();
                }

                // The buttons that lead to results are shown only once something has matched.
                if (_imageMatchingThresholdFound)
                {
                    btnChooseFolder.Visible = true;
                    btnImageGallery.Visible = true;
                }

                currentStep = Enums.CurrentStep.ScanCompleted;
                lblStartFullScan.Visible = true;
            }
        }

        /// <summary>
        /// Polls up to 10 times, 2 seconds apart, so it waits at most about 20 seconds for the
        /// results file to be released, then opens the viewer modally whether or not the file is
        /// still locked.
        /// </summary>
        private void DisplayImageGallery(string saveFileName)
        {
            // Wait for file to be unlocked (max 10 retries)
            int retryCount = 10;
            while (Helpers.FileFolderAccessHelper.IsFileLocked(Path.Combine(_saveFileCopyPath!, saveFileName)))
            {
                // A forced collection runs before each wait, so unreachable objects still holding
                // the file can be finalized and release it.
                GC.Collect();
                Thread.Sleep(2000);
                retryCount--;
                if (retryCount <= 0)
                    break;
            }

            var imageViewer = new ImageViewer(Path.Combine(_saveFileCopyPath!, saveFileName));
            imageViewer.ShowDialog();
        }

        /// <summary>
        /// Cancels the running scan, waits for its task to settle, then cleans up and restores the
        /// UI. The fields are copied first because cleanup sets them to null while this method
        /// still needs them.
        /// </summary>
        private async Task StopCurrentScanAsync()
        {
            var cts = _cts;
            var scanTask = _scanTask;

            if (cts is null)
                return;

            try
            {
                // Request cancellation without blocking UI thread
                await cts.CancelAsync();

                // Wait for scan to complete
                if (scanTask is not null)
                {
                    try
                    {
                        // Wait for the scan task to complete. If it was canceled while faulted, handle it.
                        await scanTask;
                    }
                    catch (OperationCanceledException)
                    {
                        // Expected when cancellation is requested
                    }
                    catch (Exception ex)
                    {
                        // A fault in the underlying task appeared before cancellation completed; log and continue.
                        QueueLogMessage("[ERROR] " + ex.Message, LogType.Error);
                    }
                }
            }
            finally
            {
                // Cleanup OUTSIDE the task (GUI STA thread only)
                await CleanupScanResourcesAsync();

                // Restore UI
                ResetButton();
                progressBar.Hide();
                FlushPendingLogs();
            }
        }

        /// <summary>
        /// Disposes the results writer and analyzer and clears the scan fields. The lock serializes
        /// calls, so when the stop path and the scan's own finally block both arrive, the second
        /// one finds nulls and does nothing.
        /// </summary>
        private async Task CleanupScanResourcesAsync()
        {
            await _scanCleanupLock.WaitAsync();

            try
            {
                // Dispose results writer
                if (_resultsWriter is not null)
                {
                    try
                    {
                        // Flush and dispose errors are swallowed and the field is cleared
                        // regardless, so one failed disposal cannot block the rest of the cleanup.
                        await _resultsWriter.FlushAsync();
                        await _resultsWriter.DisposeAsync();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        _resultsWriter = null;
                    }
                }

                // Dispose analyzer - IMPORTANT: Unsubscribe first!
                var analyzer = _imageAnalyzer;
                if (analyzer is not null)
                {
                    try
                    {
                        analyzer.LogOnnxGPU -= ImageAnalyzer_LogOnnxGPU;
                        analyzer.LogOnnxMessage -= ImageAnalyzer_LogOnnxMessage;

                        if (analyzer is IAsyncDisposable asyncDisposable)
                        {
                            await asyncDisposable.DisposeAsync();
                        }
                        else
                        {
                            analyzer.Dispose();
                        }
                    }
                    catch
                    {
                        // CRITICAL: Never rethrow during shutdown
                    }
                    finally
                    {
                        // The field is cleared only if it still holds the instance disposed here,
                        // so a newer analyzer stored in the meantime is kept.
                        if (ReferenceEquals(_imageAnalyzer, analyzer))
                        {
                            _imageAnalyzer = null;
                        }
                    }
                }

                // Clearing _cts is what lets the next click on the start button begin a new scan.
                _cts?.Dispose();
                _cts = null;
                _scanTask = null;
            }
            finally
            {
                _scanCleanupLock.Release();
            }
        }

        /// <summary>
        /// Called from analyzer threads. Invoke marshals the call to the UI thread and blocks the
        /// caller until the checkbox is updated.
        /// </summary>
        private void ImageAnalyzer_LogOnnxGPU(bool isGPUEnabled)
        {
            if (InvokeRequired)
            {
                this.Invoke(() => ImageAnalyzer_LogOnnxGPU(isGPUEnabled));
                return;
            }

            this.chkIsGPUEnabled.Checked = isGPUEnabled;
            this.Refresh();
        }

        /// <summary>
        /// Same UI-thread marshalling and checkbox update as the analyzer handler above.
        /// </summary>
        private void LogOnnxGPU(bool isGPUEnabled)
        {
            if (InvokeRequired)
            {
                this.Invoke(() => LogOnnxGPU(isGPUEnabled));
                return;
            }

            this.chkIsGPUEnabled.Checked = isGPUEnabled;
            this.Refresh();
        }

        /// <summary>
        /// Adds a prefix to analyzer messages so they can be told apart in the shared log queue.
        /// </summary>
        private void ImageAnalyzer_LogOnnxMessage(string message, Models.Enum.LogType logType = Models.Enum.LogType.Information)
        {
            this.QueueLogMessage($"[ANALYZER] {message}", logType);
        }

        /// <summary>
        /// Has one producer writing paths into a bounded channel and several workers reading them.
        /// It finishes after the producer has completed the channel and all workers have drained
        /// it; cancellation or a worker fault surfaces through the awaits at the end.
        /// </summary>
        private async Task ProcessFilesWithWorkerPipelineAsync(
            List<string> files,
            ImageAnalyzer imageAnalyzer,
            CancellationToken token)
        {
            int workerCount = GetRecommendedWorkerCount(imageAnalyzer);
            int runningWorkers = workerCount;

            // The capacity is four queued paths per worker, for example 16 for 4 workers; with
            // Wait mode the producer pauses when the channel is full instead of listing every path
            // ahead.
            var channel = Channel.CreateBounded<string>(new BoundedChannelOptions(workerCount * 4)
            {
                FullMode = BoundedChannelFullMode.Wait,
                SingleWriter = true,
                SingleReader = false
            });

            // Producer
            Task producerTask = Task.Run(async () =>
            {
                try
                {
                    foreach (string file in files)
                    {
                        token.ThrowIfCancellationRequested();
                        await channel.Writer.WriteAsync(file, token);
                    }
                }
                catch (ChannelClosedException)
                {
                    // Every worker has stopped on an error; awaiting the workers below reports it.
                }
                finally
                {
                    // Completing the writer in finally, including after cancellation, lets each
                    // worker's read loop end once the queue is empty.
                    channel.Writer.TryComplete();
                }
            }, token);

            // Consumers (workers)
            Task[] workers = Enumerable.Range(0, workerCount)
             .Select(_ => Task.Run(async () =>
             {
                 try
                 {
                     // Several workers read the same reader, and each path is handed to exactly
                     // one of them.
                     await foreach (string file in channel.Reader.ReadAllAsync(token))
                     {
                         QueueLogMessage($"Processing file: {file}", LogType.Information);
                         await this.ProcessSingleFileAsync(file, files.Count, imageAnalyzer, token);
                     }
                 }
                 catch (Exception ex) when (Interlocked.Decrement(ref runningWorkers) == 0)
                 {
                     // The last worker to stop on an error closes the channel, so the producer
                     // stops waiting for room that no worker will make.
                     channel.Writer.TryComplete(ex);
                     throw;
                 }
             }, token))
             .ToArray();

            // A cancelled producer makes this await throw before the workers are awaited; the scan
            // task then ends with that exception.
            await producerTask;
            await Task.WhenAll(workers);
        }

        /// <summary>
        /// Picks how many workers run inference at once: one on CUDA, otherwise the configured
        /// session count clamped to 1 to 4, so 8 gives 4 and 0 gives 1.
        /// </summary>
        private int GetRecommendedWorkerCount(ImageAnalyzer imageAnalyzer)
        {
            // CUDA (GPU) requires 1 worker to avoid context contention/thrashing
            bool isGpu = imageAnalyzer.ActiveProvider == ExecutionProvider.Cuda;
            if (isGpu)
            {
                return 1;
            }

            // CPU-only inference uses the configured number of sessions
            int configuredMax = _settings.AdvancedSettings[0].MaximumSessions;

            // Safety bounds check (1-4)
            return Math.Clamp(configuredMax, 1, 4);
        }

        /// <summary>
        /// Runs inference on one file, appends its CSV row and may save an annotated copy. Per-file
        /// errors inside the locked block are logged and swallowed, so a worker moves on to its
        /// next path.
        /// </summary>
        private async Task ProcessSingleFileAsync(
            string file,
            int total,
            ImageAnalyzer imageAnalyzer,
            CancellationToken token)
        {
            // The counter moves forward here for every file, including files with skipped
            // extensions; outside verbose mode the status shows it.
            var processedCount = Interlocked.Increment(ref _processedCount);
            if (_verboseLoggingEnabled == false)
            {
                UpdateProcessingCountStatus(processedCount, total);
            }

            // Only these six extensions go on to inference; any other file has already been
            // counted and simply returns.
            string? extension = Path.GetExtension(file).ToLowerInvariant();
            if (!(extension == ".png" || extension == ".jpg" || extension == ".jpeg" || extension == ".tiff" || extension == ".bmp" || extension == ".gif"))
            {
                return;
            }

            // The image format requested from the analyzer depends on the save format: a plain
            // bitmap for CSV, a bitmap with drawn boxes otherwise.
            var result = imageAnalyzer.RunInference(file, _extractMetaData, InternalImageFormat: this._saveFileFormat == SaveFileFormat.Csv ? InternalImageFormat.Bitmap : InternalImageFormat.BitmapWithDrawnBoundingBoxes);
            switch (_saveFileFormat)
            {
                case Models.Enum.SaveFileFormat.Csv:
                    // The lock covers the shared results writer and copying, so that lines from
                    // parallel workers do not interleave.
                    await _fileLock.WaitAsync();
                    try
                    {
                        // Sorting by key keeps the count columns in the same label order on every
                        // row, whatever order the dictionary holds.
                        var labels = imageAnalyzer.LabelCounts
                        .OrderBy(x => x.Key)
                        .Select(x => x.Value)
                        .ToList();

                        if (this._resultsWriter is not null)
                        {
                            // Write results to output file
                            _resultsWriter.WriteLine($"{CsvField(Path.GetFileName(file))},{_verboseLoggingEnabled},{String.Join(",", labels)},{total},{processedCount},{total - processedCount},{CsvField(result.FilePath)}");
                        }

                        // The flag is only ever raised, never reset here, so it ends true if any
                        // file had a count above zero; the lock serializes the updates.
                        _imageMatchingThresholdFound |= labels.Any(n => n > 0);

                        if (_shouldCopyToFolder)
                        {
                            // In verbose mode every classified file is copied; otherwise only
                            // files with at least one nonzero label count are copied.
                            if (this._verboseLoggingEnabled)
                            {
                                await HandleFoundFileAsync(file, result, token);
                            }
                            else
                            {
                                if (labels.Any(n => n > 0))
                                {
                                    await HandleFoundFileAsync(file, result, token);
                                }
                            }
                        }

                    }

                    catch (Exception ex)
                    {
                        this.QueueLogMessage($"[ERROR] File: {file} - {ex.Message}", LogType.Error);
                        Program.LogError("Error occurred processing file", ex);
                    }

                    finally
                    {
                        _fileLock.Release();

                        // Free memory
                        await _assetsPipeline.FlushAsync();
                    }

                    break;
            }
        }


        /// <summary>
        /// Logs the detections in verbose mode, then draws the analyzer's boxes onto the source
        /// image with ImageSharp and saves it as JPEG under a name that does not overwrite an
        /// earlier copy.
        /// </summary>
        private async Task HandleFoundFileAsync(string file, Models.ImageAnalysisResult result, CancellationToken token)
        {
            //if verbose logging is enabled then log that the image has been found
            if (_verboseLoggingEnabled)
            {
                StringBuilder stringBuilder = new();
                stringBuilder.Append("Image found.");
                switch (_saveFileFormat)
                {
                    case Models.Enum.SaveFileFormat.Csv:
                        foreach (var item in result.DetectedObjects)
                        {
                            stringBuilder.Append($" A {item.Label}, confidence {(item.Confidence * 100):F2}%;");
                        }
                        break;
                }

                QueueLogMessage(stringBuilder.ToString(), LogType.Information);
            }

            // Called while the file lock is held, so two workers cannot pick the same free name.
            string targetPath = GetUniqueDestinationPath(_saveFileCopyPath!, Path.GetFileName(file));

            switch (_saveFileFormat)
            {
                case Models.Enum.SaveFileFormat.Csv:
                    var detections = result.DetectedObjects;

                    using (var imageToConvert = await SixLabors.ImageSharp.Image.LoadAsync<SixLabors.ImageSharp.PixelFormats.Rgba32>(file))
                    {
                        // Boxes are drawn sorted by label and then widest first, so narrower boxes
                        // of the same label are drawn over wider ones.
                        foreach (var obj in detections.OrderBy(d => d.Label).ThenByDescending(d => d.Width))
                        {
                            // Clipping keeps boxes inside the image: on a 100 by 100 image, a box
                            // at left -10, top 5, width 50, height 20 becomes 0, 5, 40, 20.
                            Rectangle rect = Rectangle.Intersect(new
                            Rectangle(
                                (int)obj.Left,
                                (int)obj.Top,
                                (int)obj.Width,
                                (int)obj.Height),
                                new Rectangle(0, 0, imageToConvert.Width, imageToConvert.Height));

                            // A box entirely outside the image, or with zero width or height,
                            // leaves an empty rectangle and is skipped.
                            if (rect.IsEmpty)
                            {
                                continue;
                            }

                            // Draw bounding boxes on the image
                            var pen = SixLabors.ImageSharp.Drawing.Processing.Pens.Solid(
                                GetDrawingColor(obj.Label!),
                                2);


                            // Draw the bounding rectangle around the detected object
                            imageToConvert.Mutate(ctx => ctx.Draw(
                                pen,
                                new SixLabors.ImageSharp.RectangleF(rect.X, rect.Y, rect.Width, rect.Height)));
                        }

                        // The copy is JPEG-encoded whatever extension the target name keeps from
                        // the source file.
                        await imageToConvert.SaveAsJpegAsync(targetPath);

                        imageToConvert.Dispose();
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the folder path for the name if that file is free, otherwise appends _1, _2 and
        /// so on before the extension: with a.jpg and a_1.jpg present it returns a_2.jpg.
        /// </summary>
        private static string GetUniqueDestinationPath(
    string folder,
    string fileName)
        {
            string candidate = Path.Combine(folder, fileName);

            if (!File.Exists(candidate))
                return candidate;

            string nameWithoutExtension =
                Path.GetFileNameWithoutExtension(fileName);

            string extension =
                Path.GetExtension(fileName);

            for (int index = 1; index < int.MaxValue; index++)
            {
                string candidateName =
                    $"{nameWithoutExtension}_{index}{extension}";

                string candidatePath =
                    Path.Combine(folder, candidateName);

                if (!File.Exists(candidatePath))
                    return candidatePath;
            }

            throw new IOException(
                "Could not create a unique destination filename.");
        }

        /// <summary>
        /// Moves panel1 to one of five vertical positions 48 pixels apart: 3, 51, 99, 147 and 195.
        /// </summary>
        private void PictureBox5_Click(object sender, EventArgs e)
        {
            panel1.Location = new Point(0, 99);
        }

        /// <summary>
        /// Sends server log messages into the same log queue as the scan.
        /// </summary>
        private void _server_LogImageClassifierMessage(string message, Models.Enum.LogType logType = Models.Enum.LogType.Information)
        {
            QueueLogMessage(message, logType);
        }

        /// <summary>
        /// Restores the idle scan labels and flags. BeginInvoke posts the work to the UI thread
        /// without making a background caller wait.
        /// </summary>
        private void ResetButton()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(ResetButton));
                return;
            }

            lblStartFullScan.Text = "Step 3 - Start Full Scan";
            lblBeginScanningSelectedFolder.Text = "Begin scanning the selected folder";
            _isCurrentlyProcessingFiles = false;
            _hasScanButtonTextChangedFromScanningToProcessing = false;

            progressBar.Hide();
        }

        /// <summary>
        /// Workers read this flag per file, so changing it during a scan affects the rows and
        /// copies from then on.
        /// </summary>
        private void switchVerboseLogs_CheckedChanged(object sender, EventArgs e)
        {
            _verboseLoggingEnabled = this.switchVerboseLogs.Checked;
        }

        /// <summary>
        /// Also wired to the timer's Tick, so it runs on the first tick after a folder is picked
        /// and then stops the timer. For Professional models it keeps the subfolder switch off and
        /// shows the upgrade message once.
        /// </summary>
        private void swtchIncludeSubFolders_CheckedChanged(object sender, EventArgs e)
        {
            // Only in the folder-selection steps does it move the UI on to the subfolder step and
            // show the scan controls.
            if (currentStep == Enums.CurrentStep.SelectFolder || currentStep == Enums.CurrentStep.SelectSubfolder)
            {
                if (_modelType == Models.Enum.ModelType.Professional && swtchIncludeSubFolders.CheckState == CheckState.Checked)
                {
                    swtchIncludeSubFolders.CheckState = CheckState.Unchecked;
                    swtchIncludeSubFolders.Checked = false;
                    pnlScanOptions.Visible = true;


                    // The flag keeps the message to one showing per form instance, however often
                    // the switch is turned on.
                    if (!isLimitationMessageDisplayed)
                    {
                        MessageBox.Show("🔒 Recursive Subfolder Scanning is a Retail Feature.\n\nUpgrade to scan entire directory trees automatically.", "Paid feature", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        isLimitationMessageDisplayed = true;
                    }
                }

                else if (_modelType == Models.Enum.ModelType.Professional)
                {
                    swtchIncludeSubFolders.Checked = false;
                }

                currentStep = Enums.CurrentStep.SelectSubfolder;
                pnlScanOptions.Visible = true;
                btnStartFullScan.Visible = true;
                lblStartFullScan.Visible = true;
            }

            else if (_modelType == Models.Enum.ModelType.Professional)
            {
                swtchIncludeSubFolders.Checked = false;
            }

            _searchButtonEnabledTimer.Stop(); // Stop the timer after the first change
        }


        // Shared method to call
        private void btnChooseFolder_Click(object sender, EventArgs e) => PickFolder();
        private void lostButton2_Click(object sender, EventArgs e) => PickFolder();
        private void btnSelectFolder_Click(object sender, EventArgs e) => PickFolder();

        /// <summary>
        /// After the licence check, lets the user choose a folder, saves it into the stored
        /// settings and reveals the scan options. The settings are read from and written back to
        /// the store, not taken from the _settings field.
        /// </summary>
        private async void PickFolder()
        {
            await ValidateLicence();

            var folderBrowserDialog = new FolderBrowserDialog
            {
                Description = "Select your desired folder",
                ShowNewFolderButton = true,
                RootFolder = Environment.SpecialFolder.MyComputer
            };

            using (folderBrowserDialog)
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    _selectedFolderPath = folderBrowserDialog.SelectedPath;

                    // The subfolder switch appears only once a non-blank path has been chosen.
                    swtchIncludeSubFolders.Visible = !string.IsNullOrWhiteSpace(_selectedFolderPath);

                    var settingsData = Helpers.SettingsHelper.PopulateApplicationSettings(string.Empty);
                    if (settingsData.IsSuccessful)
                    {
                        // Only the first folder entry is updated, matching the first entry that
                        // the scan reads.
                        settingsData.Settings.FolderPaths[0].SelectedFolderPath = _selectedFolderPath;

                        var saveData = Helpers.SettingsHelper.SaveApplicationSettings(string.Empty, settingsData.Settings);
                        if (saveData.IsSuccessful == false)
                        {
                            MessageBox.Show("An error has occurred saving the system settings", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        else
                        {
                            lblSelectedFolder.Text = _selectedFolderPath;
                            lblSelectedFolder.Visible = !string.IsNullOrWhiteSpace(_selectedFolderPath);
                        }
                    }

                    else
                    {
                        MessageBox.Show("An error has occurred retrieving the system settings", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    currentStep = Enums.CurrentStep.SelectFolder;
                    pnlScanOptions.Visible = true;
                    pnlIncludeSubfolders.Visible = true;
                    // The start label follows the visibility of the label under it, so both appear
                    // or stay hidden together.
                    lblStartFullScan.Visible = lblBeginScanningSelectedFolder.Visible;
                    lblSelectedFolderHeader.Visible = true;

                    // Tie the subfolder check to the timer's Tick event, once: the handler is taken
                    // off first, so a folder picked again does not add a second one.
                    _searchButtonEnabledTimer.Tick -= swtchIncludeSubFolders_CheckedChanged;
                    _searchButtonEnabledTimer.Tick += swtchIncludeSubFolders_CheckedChanged;
                    _searchButtonEnabledTimer.Start(); // Start the timer
                }
            }
        }

        /// <summary>
        /// Opens the threshold editor modally and disposes it when it closes.
        /// </summary>
        private void btnMenuSettings_Click(object sender, EventArgs e)
        {
            using (ThresholdEditor.ThresholdForm form = new ThresholdEditor.ThresholdForm())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Clicks on the scan labels go through the same handler, so they also start a scan, or
        /// stop a running one.
        /// </summary>
        private void lblStartFullScan_Click(object sender, EventArgs e) => btnStartFullScan_Click(sender, e);

        private void lblBeginScanningSelectedFolder_Click(object sender, EventArgs e) => btnStartFullScan_Click(sender, e);

        private void PictureBox2_Click(object sender, EventArgs e)
        {
            panel1.Location = new Point(0, 3);
        }

        private void PictureBox3_Click(object sender, EventArgs e)
        {
            panel1.Location = new Point(0, 51);
        }

        private void PictureBox4_Click(object sender, EventArgs e)
        {
            panel1.Location = new Point(0, 147);
        }

        private void PictureBox6_Click(object sender, EventArgs e)
        {
            panel1.Location = new Point(0, 195);
        }

        /// <summary>
        /// Closing takes two passes. The first cancels the close, stops the scan, the server and
        /// the log timer, then calls Close again. The second finds _isShuttingDown set and lets the
        /// base class close the form.
        /// </summary>
        protected override async void OnFormClosing(FormClosingEventArgs e)
        {
            if (_isShuttingDown)
            {
                base.OnFormClosing(e);
                return;
            }

            // The close is cancelled before the first await, since the event returns to its caller
            // at that point and a later change to e.Cancel would not stop the first close.
            e.Cancel = true;
            _isShuttingDown = true;

            try
            {
                await StopCurrentScanAsync();

                if (_serverRunning && _server is not null)
                {
                    // Server stop errors are ignored so that closing still goes ahead.
                    try { await _server.StopAsync(); } catch { }
                }

                // The timer is stopped before the final flush so no timed flush runs while the
                // form is closing.
                _logFlushTimer.Stop();
                FlushPendingLogs();
            }
            finally
            {
                e.Cancel = false;
                this.Close();
            }
        }
        /// <summary>
        /// Runs on every change of the switch, on or off, and awaits StartAPI each time.
        /// </summary>
        private async void swtchAPIActivationToggle_CheckedChanged(object sender, EventArgs e)
        {
            await StartAPI();
        }
        #endregion

    }
}
