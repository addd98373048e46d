namespace BlueShell;

/// <summary>
/// Small modal wait while the web worker runs a command; it closes itself when the worker is done
/// (WebWorkerGetBusyOrTimeleft() == 0), as FormWait does for the BLE worker.
/// </summary>
public class WebWait : Form
{
    private readonly System.ComponentModel.IContainer components = new System.ComponentModel.Container();
    private readonly System.Windows.Forms.Timer timerWait;
    private readonly Label labelWait = new();

    public WebWait()
    {
        timerWait = new System.Windows.Forms.Timer(components) { Interval = 100, Enabled = true };
        timerWait.Tick += TimerWait_Tick;
        labelWait.AutoSize = true;
        labelWait.Location = new Point(12, 20);
        labelWait.Text = BlueShellGlobal.Ll["Wait..."];
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(231, 60);
        Controls.Add(labelWait);
        ControlBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        Text = "BlueShell";
    }

    private void TimerWait_Tick(object? sender, EventArgs e)
    {
        if (BlueShellGlobal.WebWeb.WebWorkerGetBusyOrTimeleft() == 0)
            Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components.Dispose();
        base.Dispose(disposing);
    }
}
