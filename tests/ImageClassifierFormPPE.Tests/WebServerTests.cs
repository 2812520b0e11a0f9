/*
 * Tests the REST API behind the window's toggle. Without the Enterprise edition the toggle is
 * refused. With the edition set, the toggle starts, stops and restarts the server, which analyses
 * posted images and returns detections and label counts, rejects bad bodies and unknown paths, and
 * logs each request. Closing the window frees the port. The last test starts WebServer directly on
 * a port already in use and expects a failed start with a message. FreePort and PostAsync are
 * shared helpers.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using ImageClassifierFormPPE.WebServerCode;
using Models.DTO;
using Models.Enum;
using SixLabors.ImageSharp;
using Xunit;
using Color = SixLabors.ImageSharp.Color;

namespace ImageClassifierFormPPE.Tests;

public class WebServerTests
{
    private static int FreePort()
    {
        // Binding to port 0 lets the operating system pick a free port; the listener is stopped so
        // the server can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// WebRequest throws a WebException for error statuses, so the catch reads the error response
    /// and returns its status and body as a success would.
    /// </summary>
    private static async Task<(HttpStatusCode Status, string Body)> PostAsync(int port, string path, byte[] body)
    {
        var request = WebRequest.CreateHttp($"http://localhost:{port}{path}");
        request.Method = "POST";
        using (var stream = await request.GetRequestStreamAsync())
            stream.Write(body, 0, body.Length);
        try
        {
            using var response = (HttpWebResponse)await request.GetResponseAsync();
            return (response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd());
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse response)
        {
            using (response)
                return (response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd());
        }
    }

    [Fact]
    public void WithoutAnEnterpriseLicenceTheToggleIsRefused()
    {
        Ui.WriteSettings();
        Ui.WithDefender(async form =>
        {
            var toggle = form.Get<CheckBox>("swtchAPIActivationToggle");
            toggle.Checked = true;
            // The toggle is disabled once the refusal is handled; only then are its state and the
            // server flag checked.
            await Ui.Until(() => !toggle.Enabled);
            Assert.False(toggle.Checked);
            Assert.False(form.Get<bool>("_serverRunning"));
        });
        Assert.StartsWith("🔒 REST API integration is an Enterprise Feature.", Assert.Single(Ui.Messages));
    }

    [Fact]
    public void BehindTheGateTheToggleServesTheAnalysisAndStopsIt()
    {
        var port = FreePort();
        var image = TestImages.Save(Path.Combine(TestImages.NewFolder(), "api.png"), 640, 640, Color.White, Color.Red, ScanTests.Patch);
        Ui.WriteSettings(s =>
        {
            // The free port goes into the settings, so the server listens where the test will
            // post.
            s.AdvancedSettings[0].APIPortNumber = port;
            s.FolderPaths[0].SelectedFolderPath = Path.GetDirectoryName(image)!;
        });
        Ui.WithDefender(async form =>
        {
            // Behind the licence gate: the test itself sets the edition the licence would give.
            form.Set("_modelType", ModelType.Enterprise);
            // A scan reloads the settings, and the server is started, stopped and started again.
            await ScanTests.ScanAsync(form);
            var toggle = form.Get<CheckBox>("swtchAPIActivationToggle");
            toggle.Checked = true;
            await Ui.Until(() => form.Get<bool>("_serverRunning"));
            toggle.Checked = false;
            await Ui.Until(() => !form.Get<bool>("_serverRunning"));
            toggle.Checked = true;
            await Ui.Until(() => form.Get<bool>("_serverRunning"));
            // After the restart the flag is checked again half a second later, to show the server
            // stays up and did not just flicker on.
            await Task.Delay(500);
            Assert.True(form.Get<bool>("_serverRunning"));

            var (status, body) = await PostAsync(port, "/api/analyze", File.ReadAllBytes(image));
            Assert.Equal(HttpStatusCode.OK, status);
            var answer = JsonSerializer.Deserialize<AnalyzeResponse>(body)!;
            var found = Assert.Single(answer.Detections);
            // Rounding allows for fractional box values; left 64 and width 96 are the position and
            // size of ScanTests.Patch.
            Assert.Equal(("People", 64f, 96f), (found.Label, (float)Math.Round(found.Left), (float)Math.Round(found.Width)));
            Assert.Equal(1, answer.LabelCounts["People"]);
            Assert.Equal(0, answer.LabelCounts["Vest"]);

            // Three bytes are not an image and must give 400, and an unknown path must give 404.
            Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync(port, "/api/analyze", [1, 2, 3])).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await PostAsync(port, "/other", [])).Status);
            var log = form.Get<RichTextBox>("txtTextBoxLogger");
            // The test waits for the last request's log line, so the earlier ones are logged too.
            // Only the successful analyze request may end with "- 200".
            await Ui.Until(() => log.Text.Contains("[API] POST /other"));
            Assert.Single(log.Lines, l => l.Contains("[API] POST /api/analyze") && l.EndsWith("- 200"));
        });

        // Closing the window stopped the server: the port is free again.
        var again = new TcpListener(IPAddress.Loopback, port);
        // Start would throw if the server still held the port.
        again.Start();
        again.Stop();
    }

    [Fact]
    public async Task ATakenPortIsReported()
    {
        var taken = new TcpListener(IPAddress.Loopback, 0);
        taken.Start();
        var messages = new List<string>();
        var server = new WebServer(((IPEndPoint)taken.LocalEndpoint).Port);
        server.LogImageClassifierMessage += (message, _) => messages.Add(message);
        try
        {
            // The port is held by another listener, so StartAsync must return false and log that
            // the port could not be opened.
            Assert.False(await server.StartAsync());
            Assert.Contains(messages, m => m.Contains("could not be opened"));
        }
        finally
        {
            // The server is disposed and the held port released even if an assertion fails.
            await server.DisposeAsync();
            taken.Stop();
        }
    }
}
