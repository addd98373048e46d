using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BlueShell;

namespace BlueShell.Tests;

[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

/// <summary>
/// The program as a user starts it: Program.Main on its own UI thread, in a working folder whose
/// blueshell.ini sets German, a font, and the web stand-in on 127.0.0.1.
/// </summary>
public sealed class ProgramFixture : IDisposable
{
    internal static readonly string Root = Path.Combine(Path.GetTempPath(), "blueshell-tests-" + Guid.NewGuid().ToString("N"));
    internal static readonly string Samples = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/loggers"));
    internal static string WebUrl = "";
    internal static string StartHistory = "";
    private readonly HttpListener web;
    private readonly Thread ui;

    public ProgramFixture()
    {
        Directory.CreateDirectory(Root);
        Directory.SetCurrentDirectory(Root);
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        WebUrl = "http://127.0.0.1:" + port + "/";
        web = WebStandIn.Program.Serve(WebUrl, "0.9.z0501");
        File.WriteAllLines("blueshell.ini", ["Language\tGerman", "Font\tDejaVu Serif 11", "AutoExportCSV\t1", "WebWorker\t" + WebUrl + "blueworker.php"]);
        Loggers.Fresh();
        ui = new Thread(() => typeof(FormMain).Assembly.EntryPoint!.Invoke(null, null));
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        Ui.WaitFor(() => BlueShellGlobal.MainForm is { IsHandleCreated: true } && Ui.Get(() => BlueShellGlobal.MainForm.Visible));
        StartHistory = Ui.History();
        Ui.Do(Ui.StartAnswering);
    }

    public void Dispose()
    {
        Ui.Do(() => BlueShellGlobal.MainForm.Close());
        ui.Join(10000);
        web.Stop();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(Root, true);
    }
}

/// <summary>
/// Fresh copies of the sample loggers for the BLE stand-in, and a fresh data folder.
/// </summary>
internal static class Loggers
{
    internal static string Dir = "";

    internal static void Fresh()
    {
        Dir = Path.Combine(ProgramFixture.Root, Guid.NewGuid().ToString("N"));
        foreach (string src in Directory.GetDirectories(ProgramFixture.Samples))
        {
            string dst = Path.Combine(Dir, "loggers", Path.GetFileName(src));
            Directory.CreateDirectory(dst);
            foreach (string f in Directory.GetFiles(src))
                System.IO.File.Copy(f, Path.Combine(dst, Path.GetFileName(f)));
        }
        Environment.SetEnvironmentVariable("BLUESHELL_LOGGERS", Path.Combine(Dir, "loggers"));
        BlueShellGlobal.BlueGlobals["DataPath"] = Path.Combine(Dir, "data");
    }

    internal static string File(string adr, string name) => Path.Combine(Dir, "loggers", adr, name);

    /// <summary>A line key TAB value of the logger's device.ini (settings and state).</summary>
    internal static string Setting(string adr, string key) =>
        System.IO.File.ReadAllLines(File(adr, "device.ini")).Select(l => l.Split('\t')).First(kv => kv[0] == key)[1];

    internal static void SetSetting(string adr, string key, string val) =>
        System.IO.File.WriteAllLines(File(adr, "device.ini"),
            System.IO.File.ReadAllLines(File(adr, "device.ini")).Where(l => !l.StartsWith(key + "\t")).Append(key + "\t" + val));
}

/// <summary>
/// Runs code on the program's UI thread, clicks its buttons and answers its dialogs.
/// </summary>
internal static class Ui
{
    internal static FormMain Main => BlueShellGlobal.MainForm;
    private static readonly ConcurrentQueue<(Func<Form, bool> match, Action<Form> act)> answers = new();
    private static readonly HashSet<Form> answered = new();

    internal static void Do(Action a) => Get<object?>(() => { a(); return null; });

    /// <summary>Runs f on the UI thread; a dialog nobody answers fails the test instead of hanging the run.</summary>
    internal static T Get<T>(Func<T> f)
    {
        IAsyncResult r = Main.BeginInvoke(f);
        if (!r.AsyncWaitHandle.WaitOne(120000)) throw new TimeoutException("UI thread");
        return (T)Main.EndInvoke(r);
    }

    internal static void WaitFor(Func<bool> cond, int ms = 20000)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (!cond())
        {
            if (sw.ElapsedMilliseconds > ms) throw new TimeoutException("WaitFor");
            Thread.Sleep(50);
        }
    }

    internal static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    internal static object? Call(object target, string method, params object?[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(target, args);

    /// <summary>Clicks a button of the main window as a user does; returns when its handler is done.</summary>
    internal static void Click(string button) => Do(() => Find<Button>(Main, button).PerformClick());

    internal static string History() => Get(() => Find<RichTextBox>(Main, "richTextBoxMemo").Text);

    internal static string LastLine() => History().TrimEnd().Split('\n').Last().Trim('\r');

    internal static string L(string key) => BlueShellGlobal.Ll[key];

    /// <summary>The next open dialog of type T gets act (on the UI thread, posted after it is shown).</summary>
    internal static void Answer<T>(Action<T> act) where T : Form => answers.Enqueue((f => f is T, f => act((T)f)));

    /// <summary>The next message box: its text goes to seen, then its button with that text is clicked.</summary>
    internal static void AnswerMessage(List<string> seen, string button = "OK") =>
        answers.Enqueue((f => f.GetType().Name == "MessageBoxForm", f =>
        {
            seen.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(f));
            f.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        }));

    internal static void StartAnswering()
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
        timer.Tick += (s, e) =>
        {
            if (!answers.TryPeek(out var next)) return;
            Form? f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && !answered.Contains(x) && next.match(x));
            if (f == null) return;
            answers.TryDequeue(out _);
            answered.Add(f);
            f.BeginInvoke(() => next.act(f));
        };
    }

    /// <summary>A command to the BLE worker as the terminal sends it; returns the worker's result when done.</summary>
    internal static int Worker(string cmd, int ms = 30000)
    {
        BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(cmd);
        WaitFor(() => BlueShellGlobal.BlueBlue.BlueWorkerGetBusyOrTimeleft(false) == 0, ms);
        return BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
    }

    /// <summary>Selects the logger in the device list and clicks Connect, as a user does.</summary>
    internal static void Connect(string adr)
    {
        ulong mac = Convert.ToUInt64(adr, 16);
        WaitFor(() => Get(() => BlueShellGlobal.BlueBlue.BleDevices.FindIndex(d => d.BleAddr == mac) is int i && i >= 0
            && Find<ListBox>(Main, "listBoxDevices").Items.Count > i));
        Do(() =>
        {
            Find<ListBox>(Main, "listBoxDevices").SelectedIndex = BlueShellGlobal.BlueBlue.BleDevices.FindIndex(d => d.BleAddr == mac);
            Call(Main, "ListBoxDevices_Click", null, EventArgs.Empty);
        });
        Click("buttonConnectDisconnect");
    }

    /// <summary>Back to scanning, when connected.</summary>
    internal static void Disconnect()
    {
        if (Get(() => Main.constat) >= ConnectionStatus.HalfConnected)
            Click("buttonConnectDisconnect");
        WaitFor(() => Get(() => Main.constat) == ConnectionStatus.Scanning);
    }
}
