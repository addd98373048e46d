/*
 * Shows a scrolling terminal with a command line for a connected device. Other code queues lines
 * through AsyncTerminalWriteLine, and a 502 ms UI timer writes them out and enables the firmware
 * button only while connected and idle. Entered commands go to BlueShellGlobal.WebWeb or
 * BlueShellGlobal.BlueBlue depending on their prefix. ButtonPut_Click reuses that path by filling
 * the command box and calling the key handler with null arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Forms;

namespace BlueShell {

  public class FormBleTerminal : Form {

    /// <summary>
    /// Once the terminal holds more than MAXLINES lines, SKIPLINES extra lines are dropped so
    /// trimming does not repeat on every write.
    /// </summary>
    internal const int MAXLINES = 250, SKIPLINES = 25;

    private System.ComponentModel.IContainer components;
    private TextBox textBoxCommand;
    private Label labelCmd;
    private System.Windows.Forms.Timer timerAsync;
    private TextBox textBoxTerminal;
    private Button buttonClsTerm;
    private OpenFileDialog openFileDialogPut;
    private Button buttonPut;

    /// <summary>
    /// Concurrent, so lines can be enqueued while the UI thread drains the queue in
    /// TerminalWriteLine.
    /// </summary>
    internal ConcurrentQueue<string> asyncFifo = new();
    private string lastcmd = "";


    public FormBleTerminal() {
      InitializeComponent();
      timerAsync.Enabled = true;
      textBoxTerminal.Text = "*** BlueShell Terminal***\r\n";
      Text = "BlueShell - Terminal";
    }


    /// <summary>
    /// Queued lines are written before line to keep arrival order, and a null line only flushes the
    /// queue. Trimming runs before appending, e.g. 260 lines skip 25 + 10 = 35, leaving 225.
    /// </summary>
    private void TerminalWriteLine(string line) {
      // Nothing to write, so a timer tick skips trimming and scrolling.
      if (line == null && asyncFifo.IsEmpty) return;
      if (textBoxTerminal.Lines.Length > MAXLINES) {
        int lfs = SKIPLINES + (textBoxTerminal.Lines.Length - MAXLINES);
        textBoxTerminal.Lines = textBoxTerminal.Lines.Skip(lfs).ToArray();
      }
      while (asyncFifo.TryDequeue(out string x)) {
        textBoxTerminal.AppendText(x + "\r\n");
        BlueShellGlobal.SessionLogLine(x);
      }
      if (line != null) {
        textBoxTerminal.AppendText(line + "\r\n");
        BlueShellGlobal.SessionLogLine(line);
      }
      textBoxTerminal.ScrollToCaret();
    }


    private void TimerAsync_Tick(object sender, EventArgs e) {
      TerminalWriteLine(null);
      bool fl = BlueShellGlobal.BlueBlue.BlueIsConnected();
      if (BlueShellGlobal.BlueBlue.BlueWorkerGetBusyOrTimeleft(true) > 0) fl = false;
      buttonPut.Enabled = fl;
    }


    public void AsyncTerminalWriteLine(string line) {
      asyncFifo.Enqueue(line);
    }


    /// <summary>
    /// Cancelling the close and hiding keeps this instance and its history for the next Show.
    /// </summary>
    private void FormBleTerminal_FormClosing(object sender, FormClosingEventArgs e) {
      e.Cancel = true;
      Hide();
    }


    private void FormBleTerminal_Activated(object sender, EventArgs e) {
      textBoxCommand.Focus();
    }


    /// <summary>
    /// Null sender and e mean a call from ButtonPut_Click; otherwise only Enter acts. A busy worker
    /// returns before the box is cleared, so the command stays for another try.
    /// </summary>
    private void TextBoxCommand_KeyPress(object sender, KeyPressEventArgs e) {
      if (sender is null || e is null || e.KeyChar == '\n' || e.KeyChar == '\r') {
        string s = textBoxCommand.Text;
        if (s.StartsWith(".dbg")) {
          // A failed parse leaves m at 0, so ".dbg" sets level 0 and ".dbg3" sets 3.
          int.TryParse(s[4..], out int m);
          BlueShellGlobal.BlueBlue.debugLevel = m;
          BlueShellGlobal.WebWeb.debugLevel = m;
          TerminalWriteLine("=>" + s);
          TerminalWriteLine("Debuglevel: " + m);
          if (e is not null) e.Handled = true;
          textBoxCommand.Text = "";
        } else if (s.StartsWith("!") || (s == "*" && lastcmd.StartsWith("!"))) {
          int sb = BlueShellGlobal.WebWeb.WebWorkerGetBusyOrTimeleft();
          if (sb != 0) {
            TerminalWriteLine("(WebWorker Busy)" + sb);
            return;
          }
          if (e is not null) e.Handled = true;
          TerminalWriteLine("=>" + s);
          textBoxCommand.Text = "";
          if (s == "*")
            s = lastcmd;
          else
            lastcmd = s;
          Cursor.Current = Cursors.WaitCursor;
          BlueShellGlobal.WebWeb.WebWorkerDirectCmd(s);
          Cursor.Current = Cursors.Default;
        } else {
          int bl = BlueShellGlobal.BlueBlue.BlueWorkerGetBusyOrTimeleft(false);
          if (bl != 0) {
            TerminalWriteLine($"(Busy (max. {bl} msec))");
            return;
          }
          if (e is not null) e.Handled = true;

          TerminalWriteLine("=>" + s);
          textBoxCommand.Text = "";
          if (s == "*")
            s = lastcmd;
          else
            lastcmd = s;
          Cursor.Current = Cursors.WaitCursor;
          BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(s);
          Cursor.Current = Cursors.Default;
        }
      }
    }


    private void ButtonClsTerm_Click(object sender, EventArgs e) {
      textBoxTerminal.Clear();
      textBoxCommand.Focus();
    }


    /// <summary>
    /// Paths with spaces are rejected. A .sec file needs confirmation and is followed by .reset,
    /// and the upload uses .put when the device reports a disk size, else .memput.
    /// </summary>
    private void ButtonPut_Click(object sender, EventArgs e) {
      openFileDialogPut.FileName = "_firmware.sec";
      if (openFileDialogPut.ShowDialog() != DialogResult.OK) return;
      string fpath = openFileDialogPut.FileName;
      if (fpath.Contains(' '))
        TerminalWriteLine("Error: Path or Filename ('" + fpath + "')contains Whitespace (' ')");
      else {
        bool fl = false;
        int lst = fpath.LastIndexOf('.');
        // lst > 0 ignores a dot in the first position, and the case-insensitive compare also
        // accepts "FW.SEC".
        if (lst > 0 && fpath[lst..].ToLower() == ".sec") {
          string fname;
          if (fpath.Contains('/')) fname = fpath[(fpath.LastIndexOf('/') + 1)..];
          else if (fpath.Contains('\\')) fname = fpath[(fpath.LastIndexOf('\\') + 1)..];
          else fname = fpath;
          string typ = BlueShellGlobal.BlueBlue.blxId.deviceTyp.ToString();
          if (MessageBox.Show("Download '" + fname + "'\r\nto Device Typ: " + typ + "\r\n\r\nWrong firmware can damage the device!\r\nSure to continue?",
              "BlueShell - Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
          fl = true;
          TerminalWriteLine("Firmware Update...");
        }
        if (BlueShellGlobal.BlueBlue.blxId.diskSize > 0) {
          textBoxCommand.Text = ".put " + fpath;
        } else {
          textBoxCommand.Text = ".memput " + fpath;
        }
        // Submits the filled command box through the same handler as a typed command.
        TextBoxCommand_KeyPress(null, null);
        new FormWait("Put File", null, true).ShowDialog();
        if (fl) {
          textBoxCommand.Text = ".reset";
          TextBoxCommand_KeyPress(null, null);
          new FormWait("Disconnect and Reset...", null, true).ShowDialog();
        }
      }
    }


    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }


    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBleTerminal));
      textBoxCommand = new TextBox();
      labelCmd = new Label();
      timerAsync = new System.Windows.Forms.Timer(components);
      textBoxTerminal = new TextBox();
      buttonClsTerm = new Button();
      openFileDialogPut = new OpenFileDialog();
      buttonPut = new Button();
      SuspendLayout();
      // 
      // textBoxCommand
      // 
      textBoxCommand.AcceptsReturn = true;
      textBoxCommand.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      textBoxCommand.BackColor = System.Drawing.SystemColors.WindowText;
      textBoxCommand.BorderStyle = BorderStyle.FixedSingle;
      textBoxCommand.ForeColor = System.Drawing.SystemColors.Window;
      textBoxCommand.Location = new System.Drawing.Point(55, 226);
      textBoxCommand.MaxLength = 80;
      textBoxCommand.Name = "textBoxCommand";
      textBoxCommand.Size = new System.Drawing.Size(270, 23);
      textBoxCommand.TabIndex = 1;
      textBoxCommand.KeyPress += TextBoxCommand_KeyPress;
      // 
      // labelCmd
      // 
      labelCmd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      labelCmd.AutoSize = true;
      labelCmd.Location = new System.Drawing.Point(12, 230);
      labelCmd.Name = "labelCmd";
      labelCmd.Size = new System.Drawing.Size(37, 15);
      labelCmd.TabIndex = 2;
      labelCmd.Text = "CMD:";
      // 
      // timerAsync
      // 
      timerAsync.Interval = 502;
      timerAsync.Tick += TimerAsync_Tick;
      // 
      // textBoxTerminal
      // 
      textBoxTerminal.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      textBoxTerminal.BackColor = System.Drawing.Color.Black;
      textBoxTerminal.BorderStyle = BorderStyle.FixedSingle;
      textBoxTerminal.ForeColor = System.Drawing.SystemColors.Window;
      textBoxTerminal.Location = new System.Drawing.Point(12, 12);
      textBoxTerminal.Multiline = true;
      textBoxTerminal.Name = "textBoxTerminal";
      textBoxTerminal.ReadOnly = true;
      textBoxTerminal.ScrollBars = ScrollBars.Vertical;
      textBoxTerminal.Size = new System.Drawing.Size(491, 208);
      textBoxTerminal.TabIndex = 3;
      textBoxTerminal.Text = ":Terminal";
      textBoxTerminal.WordWrap = false;
      // 
      // buttonClsTerm
      // 
      buttonClsTerm.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonClsTerm.Location = new System.Drawing.Point(454, 226);
      buttonClsTerm.Name = "buttonClsTerm";
      buttonClsTerm.Size = new System.Drawing.Size(49, 23);
      buttonClsTerm.TabIndex = 4;
      buttonClsTerm.Text = "Clear";
      buttonClsTerm.UseVisualStyleBackColor = true;
      buttonClsTerm.Click += ButtonClsTerm_Click;
      // 
      // openFileDialogPut
      // 
      openFileDialogPut.Filter = "Firmware|*.sec|AllFiles|*.*";
      openFileDialogPut.Multiselect = false;
      // 
      // buttonPut
      // 
      buttonPut.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonPut.Location = new System.Drawing.Point(331, 226);
      buttonPut.Name = "buttonPut";
      buttonPut.Size = new System.Drawing.Size(117, 23);
      buttonPut.TabIndex = 5;
      buttonPut.Text = "Firmware Update...";
      buttonPut.UseVisualStyleBackColor = true;
      buttonPut.Click += ButtonPut_Click;
      // 
      // FormBleTerminal
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(515, 261);
      Controls.Add(buttonPut);
      Controls.Add(buttonClsTerm);
      Controls.Add(textBoxTerminal);
      Controls.Add(labelCmd);
      Controls.Add(textBoxCommand);
      Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      MinimumSize = new System.Drawing.Size(250, 180);
      Name = "FormBleTerminal";
      SizeGripStyle = SizeGripStyle.Show;
      Text = ":Terminal";
      Activated += FormBleTerminal_Activated;
      FormClosing += FormBleTerminal_FormClosing;
      ResumeLayout(false);
      PerformLayout();

    }
  }
}
