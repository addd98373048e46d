/*
 * Shows a modal wait dialog and polls a background worker from a timer. On each tick it reads the
 * time the worker has left, animates a three-frame spinner and updates either a countdown bar or,
 * in transfer mode, a percentage bar taken from the shared transfer state. When the time left
 * reaches zero, the worker's result code sets the dialog result and the form closes itself. Until
 * then, every attempt to close it becomes a cancel request.
 */
namespace BlueShell;

public partial class FormWait : Form
{
    public enum Result
    {
        Running, OK, Cancel, Timeout, Error
    }
    private Result waitFormResult;
    private readonly LocLanguage ll;
    private int timerCnt;
    private int maxtime;
    private readonly bool noInfo;
    private readonly bool modeProc;
    private int cancel_cnt;

    // spinner monochrome
    private readonly string[] wrkSpinner = new[] { "\uEDDA\uEDD6\uEDD6", "\uEDD6\uEDDA\uEDD6", "\uEDD6\uEDD6\uEDDA" };

    public FormWait(string header, string? info = null, bool procMode = false)
    {
        InitializeComponent();
        ll = BlueShellGlobal.Ll;

        buttonWaitCancel.Text = ll["Cancel"];
        waitFormResult = Result.Running;
        Text = header;
        if (info != null)
            labelWaitInfo.Text = info;
        else
        {
            labelWaitInfo.Text = "";
            noInfo = true;
        }
        timerWait.Enabled = true;    // start timer ==> test if thread is ready

        modeProc = procMode;
        if (modeProc)
        {
            progressBarWait.Maximum = 100;
            progressBarWait.Visible = true;
            progressBarWait.Value = 0;
        }
    }

    private void ButtonWaitCancel_Click(object? sender, EventArgs e)
    {
        // cancel_cnt is incremented before the comparison, so the first three clicks pass false
        // and the fourth and later clicks pass true.
        BlueShellGlobal.BlueBlue.BlueWorkerCancel(++cancel_cnt > 3);  // 3x cancel==> discard
    }

    private void TimerWait_Tick(object? sender, EventArgs e)
    {
        // monitor if thread ready or busy
        int tleft = BlueShellGlobal.BlueBlue.BlueWorkerGetBusyOrTimeleft(true);

        // show spinner
        int si = timerCnt++ % 6;
        // si runs from 0 to 5, so each of the three frames stays on screen for two ticks.
        labelSpinner.Text = wrkSpinner[si / 2];

        if (!modeProc)
        {
            // maxtime only grows. The bar's maximum is the largest time left seen so far, and a
            // new maximum sets si to 0 to force an immediate refresh.
            if (tleft > maxtime)
            {
                maxtime = tleft;
                progressBarWait.Maximum = tleft;
                progressBarWait.Visible = true;
                si = 0;
            }
            if (si == 0)            // refresh time
            {
                if (noInfo && tleft >= 500)
                {
                    // Rounds milliseconds to whole seconds: 2499 gives 2 and 2500 gives 3.
                    labelWaitInfo.Text =
                        string.Format(ll["Wait max. {0} sec"] + "...", (tleft + 500) / 1000);
                }
                // This is the elapsed time: with maxtime 8000 and tleft 3000 the bar stands at
                // 5000 of 8000.
                int n = maxtime - tleft;
                progressBarWait.Value = n;
            }
        }
        else
        {
            double wd = BlueShellGlobal.BlueBlue.blxTemp.transferProc;
            progressBarWait.Value = (int)wd;
            if (noInfo)
            {
                string wstr = wd.ToString("F2") + "%";
                double wlen = BlueShellGlobal.BlueBlue.blxTemp.transferMaxLen;
                if (wlen > 0)   // blx data to tansfer
                    wstr += " / " + (wlen / 1024).ToString("F3") + " kB";
                labelWaitInfo.Text = wstr;
            }
        }

        if (tleft <= 0)         // Abbruch bzw. Fertig
        {
            int r = BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
            if (r == -1000)
                waitFormResult = Result.Cancel;
            else if (r != 0)
                waitFormResult = Result.Error;
            else
                waitFormResult = Result.OK;
        }

        if (waitFormResult != Result.Running)
        {
            // The enum's numbers map onto DialogResult, so OK and Cancel match by name and Error
            // arrives as Retry.
            DialogResult = (DialogResult)waitFormResult;
            Close();
        }
    }

    private void FormWait_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // A close that comes before the worker finishes only sends a cancel, which counts toward
        // the fourth-click limit, and is refused. The timer closes the form later.
        if (waitFormResult == Result.Running)
        {
            ButtonWaitCancel_Click(null, null);
            e.Cancel = true;
        }
    }
}
