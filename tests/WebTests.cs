using BlueShell;

namespace BlueShell.Tests;

/// <summary>
/// Jobs 14 and 13 (web commands), and the web PIN lookup of job 3, against the web stand-in on 127.0.0.1.
/// </summary>
[Collection("Program")]
public class WebTests : IDisposable
{
    private static WebWorker Web => BlueShellGlobal.WebWeb;

    public WebTests() => Loggers.Fresh();

    /// <summary>
    /// Put the shared globals back, so a changed URL or activation key does not carry into later
    /// tests.
    /// </summary>
    public void Dispose()
    {
        BlueShellGlobal.BlueGlobals["WebWorker"] = ProgramFixture.WebUrl + "blueworker.php";
        BlueShellGlobal.BlueGlobals["Activation"] = "";
        Ui.Disconnect();
    }

    /// <summary>
    /// Starts a command, then waits until the worker is neither busy nor timing, and returns its
    /// result code.
    /// </summary>
    private static int Run(string cmd)
    {
        Web.WebWorkerDirectCmd(cmd);
        Ui.WaitFor(() => Web.WebWorkerGetBusyOrTimeleft() == 0);
        return Web.WebWorkerGetResult();
    }

    [Fact]
    public void NewerVersionOpensUpdateDialog()
    {
        string info = "";
        Ui.Answer<FormUpdate>(f => { info = Ui.Find<Label>(f, "labelInfo").Text; Ui.Find<Button>(f, "buttonClose").PerformClick(); });
        Assert.Equal(0, Run("!updatecheck"));   // as FormMain_Activated
        Assert.Equal("0.9.z0501", BlueShellGlobal.ACT_VERSION);
        Ui.WaitFor(() => info.Length > 0);
        Assert.Contains("'0.9.z0501'", info);
        // The handler's Close click must leave no update dialog open.
        Ui.WaitFor(() => Ui.Get(() => !Application.OpenForms.OfType<FormUpdate>().Any()));
    }

    [Fact]
    public void SameVersionOrNoServer()
    {
        var url = "http://127.0.0.1:" + new Random().Next(20000, 30000) + "/";
        var same = WebStandIn.Program.Serve(url, BlueShellGlobal.VERSION);
        try
        {
            BlueShellGlobal.BlueGlobals["WebWorker"] = url + "blueworker.php";
            Assert.Equal(0, Run("!updatecheck"));
            Assert.False(BlueShellGlobal.newversion);
        }
        finally
        {
            same.Stop();
        }
        Assert.Equal(-20002, Run("!updatecheck"));
        Assert.Contains("Update Check failed", BleTests.TerminalText());
    }

    [Fact]
    public void TerminalWebCommands()
    {
        // Without an activation key the PIN lookup ends with -20031.
        BleTests.Terminal("!getpin D3A1C0FFEE02");
        Assert.Equal(-20031, Web.WebWorkerGetResult());
        Assert.Contains("PIN: (Result:-1)", BleTests.Terminal("!getpin D3A1C0FFEE02 ABC"));
        Assert.Equal("", Web.getPinResult);

        FormBleTerminal term = BlueShellGlobal.BleTerminal;
        // Both commands are entered back to back, so the update check arrives while the two-second
        // sleep still holds the worker.
        Ui.Do(() =>
        {
            TextBox box = Ui.Find<TextBox>(term, "textBoxCommand");
            foreach (string cmd in new[] { "!sleep 2000", "!updatecheck" })
            {
                box.Text = cmd;
                Ui.Call(term, "TextBoxCommand_KeyPress", box, new KeyPressEventArgs('\r'));
            }
        });
        string text = BleTests.TerminalText();
        Assert.Contains("(WebWorker Busy)", text);
        Assert.Contains("Sleep OK", text);
        Assert.Equal(0, Web.WebWorkerGetResult());
    }

    [Fact]
    public void ActivationKeyAsksWebForPin()
    {
        // With an activation key set, connecting asks the web for the PIN. The input dialog shows
        // an empty preset, and cancelling it disconnects.
        BlueShellGlobal.BlueGlobals["Activation"] = "key:ABC";
        string preset = "?";
        Ui.Answer<FormInput>(f => { preset = Ui.Find<TextBox>(f, "textBoxInput").Text; Ui.Find<Button>(f, "buttonCancel").PerformClick(); });
        Ui.Connect(BleTests.LTXPIN);
        Assert.Equal("", preset);
        Assert.Contains("Generate PIN for MAC:0000D3A1C0FFEE02", BleTests.TerminalText());
        Assert.Equal(Ui.L("Disconnected"), Ui.LastLine());
    }
}
