/*
 * Hosts a local HTTP endpoint that runs the Assets model on posted image bytes. StartAsync loads
 * an ImageAnalyzer on the CPU, relays its events and then opens an HttpListener on localhost. A
 * background loop accepts requests and answers each on the thread pool. Answer stores the body in
 * a temporary file, runs inference and answers with the detections and per-label counts as JSON.
 * Other routes get 404, bodies that are not images get 400, and any other failure gets 500.
 * StopAsync stops the listener, which ends the loop, and DisposeAsync frees the model.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Models.DTO;
using Models.Enum;
using ONNXClassifier;

namespace ImageClassifierFormPPE.WebServerCode;

/// <summary>
/// The local REST API: POST /api/analyze with an image's bytes as the body answers its detections
/// as JSON, with the model and labels of the Assets folder.
/// </summary>
public class WebServer : IAsyncDisposable
{
    private readonly int _port;
    private HttpListener? _listener;
    private Task? _listenTask;
    private ImageAnalyzer? _analyzer;

    /// <summary>
    /// Static, so handlers receive request logs from every WebServer instance.
    /// </summary>
    public static event Action<string, LogType>? LogIncomingAPIMessage;

    public event Action<string, LogType>? LogImageClassifierMessage;

    public event Action<bool>? LogOnnxGPU;

    public WebServer(int port)
    {
        _port = port;
    }

    public async Task<bool> StartAsync()
    {
        var assets = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets");
        try
        {
            // The model is loaded before the port is opened, so a missing model or labels file
            // returns false without listening.
            _analyzer = new ImageAnalyzer(Path.Combine(assets, "Labels.txt"), Path.Combine(assets, "640m.onnx"), 1, ExecutionProvider.Cpu, true);
            _analyzer.LogOnnxGPU += isGpu => LogOnnxGPU?.Invoke(isGpu);
            _analyzer.LogOnnxMessage += (message, type) => LogImageClassifierMessage?.Invoke(message, type);
            // Reports the device now, while the relays are attached; the analyzer then does not
            // report it again on the first request.
            _analyzer.NotifyCurrentGpuState();
        }
        catch (Exception ex)
        {
            LogImageClassifierMessage?.Invoke($"[SERVER] The model could not be loaded: {ex.Message}", LogType.Error);
            return false;
        }

        try
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://localhost:{_port}/");
            _listener.Start();
        }
        catch (Exception ex)
        {
            LogImageClassifierMessage?.Invoke($"[SERVER] Port {_port} could not be opened: {ex.Message}", LogType.Error);
            _listener = null;
            // Frees the already loaded model, so a failed start leaves nothing loaded.
            await DisposeAsync();
            return false;
        }

        _listenTask = Task.Run(ListenAsync);
        LogImageClassifierMessage?.Invoke($"[SERVER] Listening on http://localhost:{_port}/", LogType.Success);
        return true;
    }

    private async Task ListenAsync()
    {
        // Ends when StopAsync clears _listener or stops the listener; a GetContextAsync that fails
        // on the stopped listener also ends the loop.
        while (_listener is { IsListening: true } listener)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }

            // Requests are answered concurrently on the thread pool, all sharing the one analyzer.
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        int status;
        object body;
        if (request.HttpMethod != "POST" || request.Url.AbsolutePath.TrimEnd('/') != "/api/analyze")
        {
            (status, body) = (404, new { error = "Not found" });
        }
        else
        {
            // The temporary file is overwritten with the body and deleted in the finally block
            // whatever the outcome.
            var file = Path.GetTempFileName();
            try
            {
                using (var target = File.Create(file))
                    request.InputStream.CopyTo(target);

                var result = _analyzer!.RunInference(file, false, InternalImageFormat.Bitmap);
                // Read on the same flow right after this request's own inference, so the counts
                // belong to this image.
                var counts = _analyzer.LabelCounts;
                (status, body) = (200, new AnalyzeResponse
                {
                    Detections = result.DetectedObjects,
                    LabelCounts = counts.ToDictionary(c => _analyzer.Labels[c.Key], c => c.Value)
                });
            }
            catch (Exception ex) when (ex is SixLabors.ImageSharp.UnknownImageFormatException or SixLabors.ImageSharp.InvalidImageContentException)
            {
                (status, body) = (400, new { error = "The body is not an image: " + ex.Message });
            }
            catch (Exception ex)
            {
                (status, body) = (500, new { error = ex.Message });
            }
            finally
            {
                File.Delete(file);
            }
        }

        // Answers other than 200 are logged as warnings.
        LogIncomingAPIMessage?.Invoke($"[API] {request.HttpMethod} {request.Url.AbsolutePath} from {request.RemoteEndPoint} - {status}",
            status == 200 ? LogType.Information : LogType.Warning);

        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    public async Task StopAsync()
    {
        // Clearing the field first ends the loop's condition, and a second call returns early.
        var listener = _listener;
        _listener = null;
        if (listener is null)
            return;

        listener.Stop();
        listener.Close();
        // Waits until the loop has returned after the listener was stopped.
        if (_listenTask is not null)
            await _listenTask;
        LogImageClassifierMessage?.Invoke("[SERVER] Stopped.", LogType.Information);
    }

    /// <summary>
    /// Frees only the model; the listener is left to StopAsync.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        _analyzer?.Dispose();
        _analyzer = null;
        return default;
    }
}
