using System.Reflection;
using ImageClassifierFormPPE.Helpers;
using Models.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageClassifierFormPPE.Tests;

/// <summary>
/// One UI thread with a message loop for every test: the forms live there, and a timer on it
/// answers the dialogs the program opens (the EULA, message boxes, the folder dialog).
/// </summary>
internal static class Ui
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    private static readonly Control Marshal;

    /// <summary>A fresh home for the program's app-data folder, outside the user's own.</summary>
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "scanner-tests-" + Guid.NewGuid().ToString("N"));

    public static readonly string AppData = Path.Combine(Home, "config", "Velretec", "VelretecSiteSafeScanner");

    /// <summary>The texts of the message boxes answered, in order.</summary>
    public static readonly List<string> Messages = [];

    /// <summary>How a message box is answered, from its text.</summary>
    public static Func<string, DialogResult> Answer = _ => DialogResult.OK;

    /// <summary>The folder the folder dialog answers with; null cancels it.</summary>
    public static string? FolderToPick;

    /// <summary>What the test does with the program's other dialogs (gallery, settings, About) when they open.</summary>
    public static Action<Form>? OnDialog;

    static Ui()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        // The stand-in for Windows' file manager, as the start command puts it.
        var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        Directory.CreateDirectory(Path.Combine(AppData, "results"));
        Control? marshal = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            marshal = new Control();
            marshal.CreateControl();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, _) => AnswerDialogs();
            timer.Start();
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        Marshal = marshal!;
    }

    /// <summary>Runs the work on the UI thread and waits for it.</summary>
    public static void Run(Func<Task> work)
    {
        var done = new TaskCompletionSource<bool>();
        Marshal.BeginInvoke(new Action(async () =>
        {
            try
            {
                await work();
                done.SetResult(true);
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        }));
        if (!done.Task.Wait(TimeSpan.FromMinutes(2)))
            throw new TimeoutException("The UI work did not finish");
        done.Task.GetAwaiter().GetResult();
    }

    public static async Task Until(Func<bool> condition, int seconds = 60)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                throw new TimeoutException("The condition did not come true");
            await Task.Delay(50);
        }
    }

    /// <summary>Writes the settings file the program reads, as after a first run, changed by the test.</summary>
    public static SettingsRoot WriteSettings(Action<SettingsRoot>? change = null)
    {
        var settings = new SettingsRoot();
        settings.FolderPaths[0].SaveFileFolderPath = Path.Combine(AppData, "results");
        settings.FolderPaths[0].LogFilePath = Path.Combine(AppData, "logs");
        settings.AdvancedSettings[0].MinimumFileSize = 1;
        settings.AdvancedSettings[0].MaximumSessions = 2;
        change?.Invoke(settings);
        SettingsHelper.SaveApplicationSettings(string.Empty, settings);
        return settings;
    }

    /// <summary>A Defender made as Program makes it, shown, for the work; closed afterwards.</summary>
    public static void WithDefender(Func<Defender, Task> work)
    {
        Messages.Clear();
        Run(async () =>
        {
            var form = new Defender();
            form.Show();
            try
            {
                await work(form);
            }
            finally
            {
                form.Close();
                await Until(() => form.IsDisposed || !form.Visible, 10);
            }
        });
    }

    public static T Get<T>(this object target, string name) => (T)target.GetType().GetField(name, Members)!.GetValue(target)!;

    public static void Set(this object target, string name, object? value) => target.GetType().GetField(name, Members)!.SetValue(target, value);

    /// <summary>
    /// Puts a command of that name first on the PATH that records its argument, runs the work on a
    /// Defender, and answers what the program handed the command.
    /// </summary>
    public static string RunCommandStandIn(string command, Action<Defender> work)
    {
        var bin = Directory.CreateDirectory(Path.Combine(Home, "bin-" + Guid.NewGuid().ToString("N"))).FullName;
        var record = Path.Combine(bin, "argument");
        File.WriteAllText(Path.Combine(bin, command), $"#!/bin/sh\nprintf '%s' \"$1\" > '{record}'\n");
        System.Diagnostics.Process.Start("chmod", $"+x {bin}/{command}")!.WaitForExit();
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        try
        {
            WithDefender(form =>
            {
                work(form);
                return Until(() => File.Exists(record));
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }

        return File.ReadAllText(record);
    }

    /// <summary>Raises the control's Click as a user's click does, whether or not it is visible now.</summary>
    public static void Press(this Defender form, string control) =>
        typeof(Control).GetMethod("OnClick", Members)!.Invoke(form.Get<Control>(control), [EventArgs.Empty]);

    private static void AnswerDialogs()
    {
        foreach (var form in Application.OpenForms.Cast<Form>().ToList())
        {
            switch (form.GetType().Name)
            {
                case nameof(Eula):
                    form.Controls.OfType<Button>().First(b => b.Text == "Accept").PerformClick();
                    break;
                case "MessageBoxForm" when form.Visible:
                    var text = form.Get<string>("msgbox_text");
                    Messages.Add(text);
                    var answer = Answer(text);
                    form.DialogResult = answer;
                    break;
                case nameof(ImageViewer) or nameof(About) or nameof(ThresholdEditor.ThresholdForm) when form.Visible && OnDialog is { } onDialog:
                    OnDialog = null;
                    onDialog(form);
                    break;
                case "DialogForm" when form.Visible && form.Get<CommonDialog>("owner") is FolderBrowserDialog dialog:
                    dialog.Set("selectedPath", FolderToPick);
                    form.DialogResult = FolderToPick is null ? DialogResult.Cancel : DialogResult.OK;
                    break;
            }
        }
    }
}
