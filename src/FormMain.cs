/*
 * Runs the main window of a BLE device tool: scanning for devices, choosing one, connecting and
 * identifying it (with PIN prompts), and then running device commands such as info, measurement,
 * time sync, upload to disk, memory clear and parameter transfer. The connection state in constat
 * decides which controls ButtonsEnabler enables. A one-second timer drains text queued from other
 * threads into the memo, notices lost or new links, and while scanning ages the device list and
 * decides whether to repaint or rebuild it. Each device command follows the same steps: send a
 * command to the worker, block in a modal FormWait, then read the worker's result code.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace BlueShell
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Ticks since the device list was last repainted or rebuilt; TimerMainForm_Tick forces a
        /// repaint once it passes 10 and resets it to 0 after each redraw.
        /// </summary>
        internal int listBoxRefreshCounter = 0;
        /// <summary>
        /// Connection state that ButtonsEnabler and TimerMainForm_Tick branch on; the code compares
        /// it with &lt; and &gt;= HalfConnected, so the enum order matters, with HalfConnected and
        /// FullConnected counted as connected.
        /// </summary>
        internal ConnectionStatus constat;
        /// <summary>
        /// Address of the device chosen in the list; 0 means none is chosen, and while scanning the
        /// Connect button is enabled only when it is nonzero.
        /// </summary>
        internal ulong currentSelectedBleAdr = 0;
        /// <summary>
        /// Latest RSSI in dBm of the chosen device; the start value -128 gives a negative bar
        /// length in PaintRssiBox, so only the silver box is drawn.
        /// </summary>
        internal int currentRssi = -128;
        /// <summary>
        /// Whether the chosen device has been seen recently; PaintRssiBox colours the label's bar
        /// only while this is true.
        /// </summary>
        internal bool currentSelectedDeviceSeen = false;
        internal string currentSelectedDeviceName = string.Empty;
        private readonly LocLanguage ll = BlueShellGlobal.Ll;
        /// <summary>
        /// Separator of 30 characters written to the memo before a command's output.
        /// </summary>
        internal readonly string trennzeile = new('―', 30);
        /// <summary>
        /// Lines from other threads wait here until MemoWriteLine, running on the UI thread,
        /// dequeues them in order.
        /// </summary>
        internal ConcurrentQueue<string> asyncFifo = new();
        /// <summary>
        /// Height in pixels of the RSSI bars, five less than the rounded font height set in the
        /// constructor.
        /// </summary>
        private readonly int rss_h;
        /// <summary>
        /// Width of the form right after construction; FormMain_Resize measures growth against it.
        /// </summary>
        internal int form_w = 0;
        /// <summary>
        /// When set, device list rows also show the last four hex digits of the address and the
        /// RSSI.
        /// </summary>
        internal bool full_list_draw = false;
        /// <summary>
        /// Stays false until the first activation; FormMain_Resize ignores all resizes until then.
        /// </summary>
        internal bool mwin_activated = false;
        /// <summary>
        /// Makes the screen-size check and the update check in FormMain_Activated run on the first
        /// activation only.
        /// </summary>
        private bool df_asked = false;
        /// <summary>
        /// When the memo has more than MAXLINES lines, MemoWriteLine drops SKIPLINES extra lines,
        /// so trimming does not happen again on every write.
        /// </summary>
        internal const int MAXLINES = 100;
        internal const int SKIPLINES = 25;
        /// <summary>
        /// Count of timer ticks; tick 1 restores the window and the lowest bit drives the blinking
        /// scan indicator.
        /// </summary>
        internal int timerTicks = 0;

        public FormMain()
        {
            // The controls must exist before their captions are set, and ReadTranstab runs before
            // the first ll lookup below.
            InitializeComponent();
            ll.ReadTranstab();
            // The form cannot be made smaller than its designed size.
            MinimumSize = Size;
            BlueShellGlobal.MainForm = this;
            labelInfo.Text = ""; // nice looking invisible text

            form_w = Width;

            // The workers and the terminal form are created here, before the Shown and Activated
            // handlers that send commands to them can run.
            BlueShellGlobal.BlueBlue = new BlueWorker();
            BlueShellGlobal.WebWeb = new WebWorker();

            BlueShellGlobal.BleTerminal = new FormBleTerminal();

            string s = "BlueShell " + ll["Version"] + " " + BlueShellGlobal.VERSION;
            Text = s;
            MemoWriteLine("*** " + s + " ***" , null);

            labelTime.Text = "";

            // In service mode a red notice is written and the terminal window is opened at start.
            bool do_show_terminal = false;
            if (BlueShellGlobal.serviceMode)
            {
                MemoWriteLine(ll["Info: Service Mode enabled"], Color.Red);
                do_show_terminal = true;
            }

            if (do_show_terminal)
            {
                BlueShellGlobal.BleTerminal.Show();
            }

            // init gui TransTable stuff
            buttonDeviceInfo.Text = ll["Device &Info"];
            // Each tooltip is set from the caption assigned just before it, so it must follow that
            // assignment.
            toolTip.SetToolTip(buttonDeviceInfo, buttonDeviceInfo.Text);
            buttonSynchonise.Text = ll["S&ynchronise Device"];
            toolTip.SetToolTip(buttonSynchonise, buttonSynchonise.Text);
            buttonDisplayMeasure.Text = ll["Display &Measure"];
            toolTip.SetToolTip(buttonDisplayMeasure, buttonDisplayMeasure.Text);
            buttonLoadToDisk.Text = ll["&Load Data to Disk"];
            toolTip.SetToolTip(buttonLoadToDisk, buttonLoadToDisk.Text);
            buttonClearDevice.Text = ll["Cl&ear Device Memory"];
            toolTip.SetToolTip(buttonClearDevice, buttonClearDevice.Text);
            buttonParameters.Text = ll["Device &Parameters"];
            toolTip.SetToolTip(buttonParameters, buttonParameters.Text);
            buttonExit.Text = ll["E&xit"];
            toolTip.SetToolTip(buttonExit, buttonExit.Text);
            buttonInfo.Text = ll["In&fo"];
            toolTip.SetToolTip(buttonInfo, buttonInfo.Text);
            buttonSetup.Text = ll["Se&tup"];
            toolTip.SetToolTip(buttonSetup, buttonSetup.Text);
            buttonView.Text = ll["&View Data from Disk"];
            toolTip.SetToolTip(buttonView, buttonView.Text);
            groupBoxMemo.Text = ll["History"];
            // The count in parentheses starts at 0; BleScannerStart and TimerMainForm_Tick rewrite
            // it.
            groupBoxDevices.Text = ll["Devices"] + " (0)";
            checkBoxShowAllDevices.Text = ll["Show all BLE Devices"];
            toolTip.SetToolTip(checkBoxShowAllDevices, checkBoxShowAllDevices.Text);
            labelSelectedDevice.Text = ll["(Selected)"];

            // red icon
            labelBleActive.Text = "\uEC41";
            // speaker icon
            checkBoxRssiPing.Text = "\uEC4F";


            // The grey background marks the list as inactive until BleScannerStart switches it to
            // the window colour.
            listBoxDevices.BackColor = SystemColors.Control;


            // h = form FONT height
            int h = (int)(buttonExit.Font.GetHeight() + 0.5);
            // Example: a font height of 15.4 rounds to h = 15, giving list rows 15 px high and
            // RSSI bars 10 px tall.
            rss_h = h - 5;
            listBoxDevices.ItemHeight = h;

            // Sets the controls for the starting connection state before the form is shown.
            ButtonsEnabler();
        }



        private void FormMain_Activated(object sender, EventArgs e)
        {
            // The flag is set before any message box so that activations while the box is open do
            // not run the check again.
            if (!df_asked)
            {
                df_asked = true;
                // Font TEST
                Rectangle r = Screen.PrimaryScreen!.WorkingArea;
                // A window larger than the primary screen's working area is taken as a font
                // problem; the reset is offered only when a font other than the default is
                // configured.
                if (Width > r.Width || Height > r.Height)
                {
                    if (BlueShellGlobal.BlueGlobals["Font"] != "(Default)")
                    {
                        if (System.Windows.Forms.MessageBox.Show("Display/Font Problems!'\r\n*Restart Software?*", "BlueShell",
                                                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                        {
                            // The font setting goes back to default and the ini file is flagged
                            // for writing, so the restarted program starts with the default font.
                            BlueShellGlobal.BlueGlobals["Font"] = "(Default)";
                            BlueShellGlobal.doWriteInifile = true;
                            Close();
                            System.Windows.Forms.Application.Restart();
                        }
                    }
                }
                // The update check is requested once; the timer opens FormUpdate whenever
                // BlueShellGlobal.newversion is true.
                BlueShellGlobal.WebWeb.WebWorkerDirectCmd("!updatecheck");
            }
            if (!mwin_activated)
            {
                mwin_activated = true;
            }
        }

        /// <summary>
        /// Appends a line to the memo and the session log, after flushing the lines queued in
        /// asyncFifo so they stay ahead of the new line; a null line only flushes. It touches the
        /// RichTextBox, so it must run on the UI thread.
        /// </summary>
        internal void MemoWriteLine(string? line, Color? color = null)
        {
            // A null line with an empty queue changes nothing, so trimming and scrolling are
            // skipped.
            if (line == null && asyncFifo.IsEmpty) return; // nothing to do
            if (richTextBoxMemo.Lines.Length > MAXLINES)
            {
                // Example: with 104 lines, r = 25 + 4 = 29 lines are dropped from the top, leaving
                // 75.
                int r = SKIPLINES + (richTextBoxMemo.Lines.Length - MAXLINES);
                richTextBoxMemo.Lines = [.. richTextBoxMemo.Lines.Skip(r)];
            }
            while (asyncFifo.TryDequeue(out string? s))
            {
                // Queued lines are logged with '|' and direct lines with '| ', so the session log
                // shows which path a line took.
                richTextBoxMemo.AppendText(s + "\r\n");
                BlueShellGlobal.SessionLogLine("|" + s);
            }

            if (line != null)
            {
                if (color != null)
                {
                    // To colour only the new text, its start offset is kept and the appended text
                    // is selected, coloured and deselected; the line break is appended afterwards
                    // so it stays uncoloured.
                    int x = richTextBoxMemo.TextLength;
                    richTextBoxMemo.AppendText(line);
                    richTextBoxMemo.Select(x, richTextBoxMemo.TextLength - x);
                    richTextBoxMemo.SelectionColor = (Color)color;
                    richTextBoxMemo.DeselectAll();
                    richTextBoxMemo.AppendText("\r\n");
                }

                else
                {
                    richTextBoxMemo.AppendText(line + "\r\n");
                }

                BlueShellGlobal.SessionLogLine("| " + line);
            }

            try
            {
                // Failures of ScrollToCaret are ignored.
                richTextBoxMemo.ScrollToCaret();
            }
            catch
            { }
        }

        /// <summary>
        /// Only enqueues, so it can be called from any thread; the text appears at the next
        /// MemoWriteLine, at the latest on the next one-second timer tick.
        /// </summary>
        public void AsyncMemoWriteLine(string line)
        {
            asyncFifo.Enqueue(line);
        }

        /// <summary>
        /// Stores a new RSSI for the chosen device and, with the speaker box checked, beeps with a
        /// pitch that rises with signal strength.
        /// </summary>
        public void AsyncNewRssi(int rssi)
        {
            currentRssi = rssi;
            labelSelectedDevice.Invalidate();
            currentSelectedDeviceSeen = true;

            if (checkBoxRssiPing.Checked)
            {
                // Clamping at -30 dBm bounds the pitch: f = 100 * 2^((100 + rssi) / 12), so -100
                // dBm gives 100 Hz, -76 gives 400 Hz and -30 gives about 5702 Hz; each 12 dB
                // doubles it.
                if (rssi > -30) rssi = -30;
                double f = Math.Pow(2, (100 + rssi) / 12.0) * 100.0;
                if (f > 8000.0) f = 8000.0;
                NormeVik.PlayJoBeep((int)f, 4000, 8000); // Higher beep at stronger signal.
            }
        }


        /// <summary>
        /// Queues a motion message with the count and, when nextmeas is 0 or more, the seconds
        /// until the next measurement, then beeps at 100 Hz.
        /// </summary>
        public void AsyncNewMotion(int mcnt, int nextmeas)
        {
            string s = string.Format(ll["Device Motion (Count:{0})"], mcnt);
            if (nextmeas >= 0)
                s += string.Format(", " + ll["Next Measure in {0} sec"], nextmeas);
            AsyncMemoWriteLine(s);

            NormeVik.PlayJoBeep(100, 1500, 8000);
        }

        /// <summary>
        /// Turns a busy report into one queued memo line: 1 is a measurement (wait time shown only
        /// above 1 s), 9 gives the seconds until an internet transfer, 10 marks a transfer in
        /// progress, and 11 a finished transfer with param 0 for OK or an error code; any other
        /// reason is shown raw.
        /// </summary>
        public void AsyncDeviceBuZy(int reason, int param)  // called from BLE Thread
        {
            string s;
            switch (reason)
            {
                case 1:
                    s = ll["Measure"];
                    if (param > 1)
                        s += string.Format(", " + ll["Wait max. {0} sec"], param);
                    break;
                case 9:
                    s = string.Format(ll["Internet in {0} sec"], param);
                    break;
                case 10:
                    s = ll["Internet Transfer"] + "...";
                    break;
                case 11:
                    s = ll["Internet Transfer"] + " ";
                    if (param == 0)
                        s += ll["OK"];
                    else
                        s += BlueErrors.ErrorCompleteString(param);
                    break;
                default:
                    s = "Error: BuZy(" + reason + " " + param + ")";
                    break;
            }

            AsyncMemoWriteLine(s);

        }

        /// <summary>
        /// Only the exact text "Disconnect soon" is looked up through ll; any other reason is
        /// queued as given.
        /// </summary>
        public void AsyncMemoInfo(string reason)
        {
            if (reason == "Disconnect soon")
                reason = ll["Disconnect soon"];
            AsyncMemoWriteLine(reason);
        }




        /// <summary>
        /// Whenever the form closes, a disconnect is sent to the worker and the global settings are
        /// saved. This includes Close from ButtonExit_Click and the restart path in
        /// FormMain_Activated.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(".disconnect");
            BlueShellGlobal.WriteGlobals();
        }


        private void ButtonExit_Click(object sender, EventArgs e)
        {
            Close();
        }


        /// <summary>
        /// The bar is drawn at (2, 3) inside the label's 18 px left padding, to the left of the
        /// text; in service mode the text also gets the RSSI.
        /// </summary>
        private void LabelSelectedDevice_Paint(object sender, PaintEventArgs e)
        {
            PaintRssiBox(e.Graphics, 2, 3, currentRssi, currentSelectedDeviceSeen);
            if (BlueShellGlobal.serviceMode && currentSelectedDeviceName.Length > 0)
                labelSelectedDevice.Text = currentSelectedDeviceName + " [" + currentRssi + " dBm]";
        }


        /// <summary>
        /// Draws a 16 px wide silver box and over it a bar of length ess + 1, where ess =
        /// (int)(rssi * 0.273) + 28 and the cast truncates toward zero.
        /// </summary>
        private void PaintRssiBox(Graphics context, int x, int y, int rssi, bool usecolors)
        {
            // Silie bar to show RSSI (Received Signal Strength Indicator)
            using SolidBrush bb = new(Color.Silver);
            context.FillRectangle(bb, x, y, 16, rss_h);
            // Examples: -60 dBm gives -16 + 28 = 12, a green bar 13 px long; -85 gives 5 (orange);
            // -100 gives 1 (grey); -40 gives 18, clamped to 15, filling the box; at -107 dBm and
            // below ess is negative and no bar is drawn.
            int ess = (int)(rssi * 0.273) + 28;
            if (ess >= 0)
            {
                Color ccolor = Color.Green;

                if (ess < 4)
                    ccolor = Color.Gray;
                else if (ess < 8)
                    ccolor = Color.DarkOrange;
                else if (ess > 15)
                    ess = 15;

                // Without colours (device not seen, or the list not scanning) the bar is dark grey
                // but keeps its length.
                if (!usecolors)
                    ccolor = Color.DarkGray;
                using SolidBrush gb = new(ccolor);
                context.FillRectangle(gb, x, y, ess + 1, rss_h);
            }
        }


        /// <summary>
        /// The list is owner-drawn: its items are only placeholders, and each row is painted from
        /// BleDevices at the same index.
        /// </summary>
        private void ListBoxDevices_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            Rectangle rect = e.Bounds;
            // Check
            int dxc = BlueShellGlobal.BlueBlue.BleDevices.Count;
            // Between timer rebuilds the list may hold more rows than BleDevices, so indexes out
            // of range are skipped.
            if (e.Index < 0 || e.Index >= dxc)
                return;

            BleDevice bled = BlueShellGlobal.BlueBlue.BleDevices[e.Index];

            // Coloured bars and dark blue names are used only while scanning, when the RSSI values
            // are current.
            bool usecols = false;
            if (constat == ConnectionStatus.Scanning)
                usecols = true;
            PaintRssiBox(e.Graphics, 1, rect.Y + 3, bled.Rssi, usecols);
            // The text rectangle is shifted 17 px right to clear the 16 px bar drawn at x = 1.
            rect.Width -= 17;
            rect.X += 17;
            System.Drawing.Brush brush = System.Drawing.Brushes.Gray;
            if (bled.isLtx)
            {
                brush = usecols ? System.Drawing.Brushes.DarkBlue : System.Drawing.Brushes.CornflowerBlue;
            }

            string sd = bled.DeviceName;
            if (full_list_draw)
            {
                // X16 gives 16 hex digits and [12..] keeps the last four; for example,
                // 0000000000ABCDEF shows as ..CDEF.
                string s = sd + "  /  MAC:.." + bled.BleAddr.ToString("X16")[12..];
                sd = s;
            }

            if (BlueShellGlobal.serviceMode || full_list_draw)
                sd = sd + " [" + bled.Rssi + " dBm]";
            e.Graphics.DrawString(sd, e.Font!, brush, rect, StringFormat.GenericDefault);
            e.DrawFocusRectangle();
        }


        private void ButtonSetup_Click(object sender, EventArgs e)
        {
            FormSetup f = new();
            _ = f.ShowDialog();
        }

        /// <summary>
        /// Memo links of the form file:&lt;path&gt;.edt open in the data viewer; any other link is
        /// handed to the shell.
        /// </summary>
        private void RichTextBoxMemo_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            string url = e.LinkText;
            try
            {
                if(url.StartsWith("file:"))
                {
                    if (url.EndsWith(".edt"))
                    {
                        // [5..] strips the 'file:' prefix, leaving the path that
                        // ButtonLoadToDisk_Click wrote.
                        FormViewData f=new(url[5..], false); 
                        _ = f.ShowDialog();
                        return;
                    }
                }
                
                // UseShellExecute lets the OS open the link with its associated program; on
                // failure the link and the exception text are shown.
                _ = Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                NormeVik.PlayExclamation();
                _ = System.Windows.Forms.MessageBox.Show(ll["Problem with URL"] + ": '" + url + "'\r\n" + ex.Message, "BlueShell - Error");
            }
        }
        /// <summary>
        /// Toggles scanning: from Nothing it starts the scanner, and from any other state it stops
        /// it, which sets Nothing. Other code calls it with null arguments after setting Nothing,
        /// so that it restarts scanning.
        /// </summary>
        private void ButtonBleJob_Click(object sender, EventArgs? e)
        {
            if (constat == ConnectionStatus.Nothing)
            {
                BleScannerStart();
            }
            else
            {
                BleScannerStop();
            }
            ButtonsEnabler();
        }

        /// <summary>
        /// Sets which controls are enabled, and their captions, for the current constat. Each state
        /// changes only the controls it lists, so later states rely on what earlier states set; for
        /// example, WaitForConnect leaves the device buttons as Nothing left them.
        /// </summary>
        private void ButtonsEnabler()
        {

            switch (constat)
            {
                case ConnectionStatus.Nothing:
                    buttonBleJob.Enabled = true; // disabled from WaitForConnect on
                    buttonBleJob.Text = ll["BLE &Scan On/Off"];
                    toolTip.SetToolTip(buttonBleJob, buttonBleJob.Text);
                    buttonConnectDisconnect.Text = ll["&Connect"];
                    toolTip.SetToolTip(buttonConnectDisconnect, buttonConnectDisconnect.Text);
                    buttonConnectDisconnect.Enabled = false;
                    buttonDeviceInfo.Enabled = false;
                    buttonSynchonise.Enabled = false;
                    buttonDisplayMeasure.Enabled = false;
                    buttonLoadToDisk.Enabled = false;
                    buttonClearDevice.Enabled = false;
                    buttonParameters.Enabled = false;
                    checkBoxRssiPing.Enabled = false;

                    // Leaving the connection clears the seen flag, so the selected-device bar
                    // turns grey.
                    currentSelectedDeviceSeen = false;
                    buttonBleJob.Focus();
                    break;

                case ConnectionStatus.Scanning:
                    // Connect becomes possible only once a device has been chosen in the list.
                    buttonConnectDisconnect.Enabled = currentSelectedBleAdr != 0;
                    buttonBleJob.Text = ll["BLE &Scan Off/On"];
                    toolTip.SetToolTip(buttonBleJob, buttonBleJob.Text);
                    buttonConnectDisconnect.Focus();
                    break;

                case ConnectionStatus.WaitForConnect:
                    buttonConnectDisconnect.Focus();
                    buttonConnectDisconnect.Enabled = false;
                    buttonBleJob.Enabled = false;
                    break;

                case ConnectionStatus.HalfConnected:
                    buttonConnectDisconnect.Text = ll["Dis&connect"];
                    toolTip.SetToolTip(buttonConnectDisconnect, buttonConnectDisconnect.Text);
                    buttonConnectDisconnect.Enabled = true;
                    buttonConnectDisconnect.Focus();
                    checkBoxRssiPing.Enabled = true;
                    break;

                case ConnectionStatus.FullConnected:
                        buttonDeviceInfo.Enabled = true;
                        buttonSynchonise.Enabled = true;
                        buttonDisplayMeasure.Enabled = true;
                        bool df = false;
                        // Load, Clear and Parameters need a disk size above 0;
                        // ButtonParameters_Click lowers diskSize after a failed transfer to turn
                        // them off again.
                        if (BlueShellGlobal.BlueBlue.blxId.diskSize > 0) // old devices!
                            df = true;
                        buttonLoadToDisk.Enabled = df;
                        buttonClearDevice.Enabled = df;
                        buttonParameters.Enabled = df;
                        break;
            }

            // The label is repainted so that its RSSI bar matches the new seen flag.
            labelSelectedDevice.Invalidate();
        }


        /// <summary>
        /// Clears the list and starts the advertisement scanner with the show-all setting; constat
        /// becomes Scanning only if the start does not throw.
        /// </summary>
        private void BleScannerStart()
        {
            try
            {
                listBoxDevices.Items.Clear();
                groupBoxDevices.Text = ll["Devices"] + " (0)";

                BlueShellGlobal.BlueBlue.StartAdvScanner(checkBoxShowAllDevices.Checked);

                labelBleActive.Visible = true;
                listBoxRefreshCounter = 0;

                groupBoxDevices.Enabled = true;
                listBoxDevices.BackColor = SystemColors.Window;
                constat = ConnectionStatus.Scanning;
            }
            catch (Exception ex)
            {
                // On failure the state returns to Nothing, so the toggle button tries to start the
                // scanner again next time.
                constat = ConnectionStatus.Nothing;
                NormeVik.PlayExclamation();
                _ = System.Windows.Forms.MessageBox.Show(ll["Bluetooth LE"] + ":\r\n" + ex.Message, "BlueShell - Error");
            }

            currentSelectedDeviceSeen = false;
            labelSelectedDevice.Invalidate();
        }


        /// <summary>
        /// Stops scanning and greys out the list; constat is set to Nothing even when stopping
        /// throws.
        /// </summary>
        private void BleScannerStop()
        {
            try
            {
                BlueShellGlobal.BlueBlue.StopAdvScanner();

                labelBleActive.Visible = false;
                groupBoxDevices.Enabled = false;
                listBoxDevices.BackColor = SystemColors.Control;
            }

            catch (Exception ex)
            {
                NormeVik.PlayExclamation();
                _ = System.Windows.Forms.MessageBox.Show(ll["Bluetooth LE"] + ":\r\n" + ex.Message, "BlueShell - Error");
            }

            constat = ConnectionStatus.Nothing;
            currentSelectedDeviceSeen = false;
            labelSelectedDevice.Invalidate();
        }


        /// <summary>
        /// Runs once a second (designer interval 1000 ms): flushes queued memo lines, updates the
        /// clock, detects lost or new connections, and while scanning ages the device list and
        /// decides whether to repaint or rebuild it.
        /// </summary>
        private void TimerMainForm_Tick(object sender, EventArgs e)
        {
            // On tick 1, the second tick, the window is restored and brought to the front.
            if (timerTicks == 1)
            {
                WindowState = FormWindowState.Normal; // load
                BringToFront();
                Focus();
            }

            // New Info Dialog (Update Info)
            if (BlueShellGlobal.newversion)
            {
                // The flag is cleared before the form is shown, so each setting opens FormUpdate
                // only once.
                BlueShellGlobal.newversion = false;
                FormUpdate f = new();
                f.Show();
            }

            timerTicks = timerTicks + 1;
            // A null line only drains asyncFifo, so lines queued from other threads appear within
            // about one second.
            MemoWriteLine(null, null);
            labelTime.Text = System.DateTime.Now.ToLongTimeString();

            // Check connection ends...
            if (constat >= ConnectionStatus.HalfConnected)
            {
                // A lost link is noticed here while connected: the state drops to Nothing and
                // ButtonBleJob_Click restarts scanning.
                if (!BlueShellGlobal.BlueBlue.BlueIsConnected())
                {
                    NormeVik.PlayExclamation();
                    MemoWriteLine(ll["Disconnected (Auto)"], Color.Brown); // severed || a connection
                    constat = ConnectionStatus.Nothing;
                    ButtonsEnabler();
                    ButtonBleJob_Click(null, null!);
                }
                // Connected states return early, so the device-list code below runs only while
                // scanning.
                return;
            }

            // Scanning
            if (constat != ConnectionStatus.Scanning)
                return;
            // A connection that appears while scanning is adopted as HalfConnected; BleScannerStop
            // runs first because it sets constat to Nothing.
            if (BlueShellGlobal.BlueBlue.BlueIsConnected())
            {
                if (constat < ConnectionStatus.HalfConnected)
                {
                    BleScannerStop();
                    constat = ConnectionStatus.HalfConnected;
                    ButtonsEnabler();
                    NormeVik.PlayAsterisk();
                    MemoWriteLine(ll["Connected (Auto)"], Color.DarkGreen);
                }
                return;
            }


            // The scan indicator alternates between black and grey on each tick.
            labelBleActive.ForeColor = (timerTicks & 1) == 1 ? Color.Black : Color.Gray;

            // Devices-List
            int dxc = BlueShellGlobal.BlueBlue.BleDevices.Count;
            listBoxRefreshCounter = listBoxRefreshCounter + 1;
            int next_step = 0, tsc0 = 0;

            // first generell items
            for (int dx = 0; dx < dxc; dx++)
            {
                // Each device's TimeStampCnt grows by one per tick; a count of 0 adds to tsc0, and
                // a count above 30 (about 30 s) removes the device.
                BleDevice blex = BlueShellGlobal.BlueBlue.BleDevices[dx];

                // Check visibility inside VIEW first
                if (blex.BleAddr == currentSelectedBleAdr)
                {
                    // A changed RSSI or name of the chosen device updates the label and asks for a
                    // repaint with next_step 1.
                    if (currentRssi != blex.Rssi || currentSelectedDeviceName != blex.DeviceName)
                    {
                        currentRssi = blex.Rssi;
                        currentSelectedDeviceName = blex.DeviceName;
                        if (BlueShellGlobal.serviceMode)
                            labelSelectedDevice.Text = blex.DeviceName + " [" + blex.Rssi + " dBm]";
                        else
                            labelSelectedDevice.Text = blex.DeviceName;
                        currentSelectedDeviceSeen = true;
                        labelSelectedDevice.Invalidate();
                        next_step = 1;
                    }

                }

                if (blex.TimeStampCnt == 0)
                    tsc0++;
                else if (blex.TimeStampCnt > 30) // 30 sec..(11..30 bad!)
                {
                    // After RemoveAt the next device moves into index dx, so dx and dxc are
                    // decremented to check that index again, and the increment below is skipped.
                    BlueShellGlobal.BlueBlue.BleDevices.RemoveAt(dx);
                    if (blex.BleAddr == currentSelectedBleAdr)
                    {
                        currentSelectedDeviceSeen = false;
                        labelSelectedDevice.Invalidate();
                    }
                    dxc--;
                    dx--;
                    continue; // !!
                }
                blex.TimeStampCnt =  blex.TimeStampCnt + 1;
            }

            // A repaint happens after more than 10 ticks without one, or when more than half the
            // devices show a count of 0; for example, dxc = 5 and tsc0 = 3 > 2 forces it.
            if (listBoxRefreshCounter > 10 || tsc0 > (dxc / 2)) // RSSI Update every 10 seconds(ScanTCmd)
                next_step = next_step | 1;

            // A different row count means devices were added or removed, so the list is rebuilt
            // instead of just repainted.
            if (listBoxDevices.Items.Count != dxc)
                next_step = 2;  // Force Full Refresh

            if (next_step >= 2)
            {
                groupBoxDevices.Text = ll["Devices"] + " (" + dxc + ")";
                // BeginUpdate and EndUpdate keep the list from redrawing for each added row.
                listBoxDevices.BeginUpdate();
                int sel_index = -1;
                listBoxDevices.Items.Clear();
                for (int dx = 0; dx < dxc; dx++)
                {
                    // The items are placeholders that ListBoxDevices_DrawItem fills from
                    // BleDevices; the chosen device's index is remembered so it can be selected
                    // again after the rebuild.
                    _ = listBoxDevices.Items.Add("*");
                    if (BlueShellGlobal.BlueBlue.BleDevices[dx].BleAddr == currentSelectedBleAdr)
                        sel_index = dx;
                }
                if (sel_index >= 0)
                    listBoxDevices.SelectedIndex = sel_index;
                listBoxRefreshCounter = 0;
                listBoxDevices.EndUpdate();
            }
            else if (next_step >= 1)
            {
                listBoxDevices.Invalidate();
                listBoxRefreshCounter = 0;
            }
        }


        /// <summary>
        /// Restarts scanning so that the new state of the check box is passed to StartAdvScanner;
        /// this also clears the list.
        /// </summary>
        private void CheckBoxShowAllDevices_Click(object sender, EventArgs e)
        {
            BleScannerStart();
            ButtonsEnabler();
        }


        /// <summary>
        /// Toggles scanning as the window first appears, which starts the scanner while constat is
        /// Nothing.
        /// </summary>
        private void FormMain_Shown(object sender, EventArgs e)
        {
            ButtonBleJob_Click(null, null);
        }

        /// <summary>
        /// Only devices with isLtx can be chosen; clicking any other device clears the selection.
        /// Choosing a new address logs it and updates the buttons, which enables Connect while
        /// scanning.
        /// </summary>
        private void ListBoxDevices_Click(object sender, EventArgs e)
        {
            int six = listBoxDevices.SelectedIndex;
            int dxc = BlueShellGlobal.BlueBlue.BleDevices.Count;
            if (six < 0 || six >= dxc) return;

            BleDevice bled = BlueShellGlobal.BlueBlue.BleDevices[six];
            if (!bled.isLtx)
            {
                listBoxDevices.SelectedIndex = -1;
                return;
            }

            // Clicking the device that is already chosen still refreshes the RSSI and marks it
            // seen.
            currentRssi = bled.Rssi;
            currentSelectedDeviceSeen = true;

            if (bled.BleAddr != currentSelectedBleAdr)
            {
                currentSelectedBleAdr = bled.BleAddr;
                currentSelectedDeviceName = bled.DeviceName;
                labelSelectedDevice.Text = currentSelectedDeviceName;
                labelSelectedDevice.Enabled = true;
                MemoWriteLine(ll["Selected"] + " '" + currentSelectedDeviceName + "'", null);
                ButtonsEnabler();
            }
        }

        /// <summary>
        /// Sends 'e1', blocks in the modal FormWait and returns the worker's result code, which
        /// callers treat as an error when nonzero; -10024 is returned without sending anything when
        /// there is no connection.
        /// </summary>
        public int MeasureDevice()
        {
            if (!BlueShellGlobal.BlueBlue.BlueIsConnected()) return -10024;

            // Old measurement lines are cleared, so ButtonDisplayMeasure_Click lists only the
            // channels of this run.
            BlueShellGlobal.BlueBlue.blxTemp.measures.Clear();
            BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd("e1");
            _ = (new FormWait(ll["Measure"], null, false)).ShowDialog();
            return BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
        }

        /// <summary>
        /// Requests memory info with '.info 1', using the same send, wait and read steps as
        /// MeasureDevice.
        /// </summary>
        private int GetMemoryInfoDevice()
        {
            if (!BlueShellGlobal.BlueBlue.BlueIsConnected()) return -10024;

            BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(".info 1");
            _ = (new FormWait(ll["Get Memory Info"], ll["Wait..."], false)).ShowDialog();
            return BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
        }

        /// <summary>
        /// The check code is stored in BlueErrors.errarg before ErrorCompleteString(-10039) builds
        /// the message.
        /// </summary>
        private void CheckDiskCheckResult()
        {
            if (BlueShellGlobal.BlueBlue.blxTemp.diskCheckResultCode != 0)
            {
                NormeVik.PlayError();
                BlueErrors.errarg = BlueShellGlobal.BlueBlue.blxTemp.diskCheckResultCode.ToString();
                MemoWriteLine(BlueErrors.ErrorCompleteString(-10039), Color.Red);
            }
        }

        /// <summary>
        /// Sends '.identify', with the PIN appended after a space when one is given;
        /// ButtonConnectDisconnect_Click treats a result of -10035 as a request for a PIN.
        /// </summary>
        private int IdentifyDevice(string? pw)
        {
            if (!BlueShellGlobal.BlueBlue.BlueIsConnected()) return -10024;

            string cmd = ".identify";
            if (pw != null)
                cmd += " " + pw;

            BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(cmd);
            _ = (new FormWait(ll["Identify Device"], ll["Wait..."], false)).ShowDialog();
            return BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
        }

        /// <summary>
        /// Fetches memory info, then prints type, firmware, internet flag, disk and data figures
        /// and the device times from blxId and blxTemp. The details are printed even when the fetch
        /// returned an error, after that error.
        /// </summary>
        private void ButtonDeviceInfo_Click(object sender, EventArgs? e)
        {
            if (CheckBleIsBusy()) return;

            int x;
            x = GetMemoryInfoDevice();
            MemoWriteLine(trennzeile, null);
            CheckDiskCheckResult();
            if (x != 0)
            {
                NormeVik.PlayError();
                MemoWriteLine(BlueErrors.ErrorCompleteString(x), Color.Red);
            }

            BlueWorker.BlxId ibl = BlueShellGlobal.BlueBlue.blxId;

            // Device types 300 to 999 get an extra blue line.
            if (ibl.deviceTyp >= 300 && ibl.deviceTyp < 1000)
            {
                MemoWriteLine(ll["Device is an 'Open-SDI12-Blue' Sensor"], Color.Blue);
            }


            string s;
            s = string.Format(ll["Device Type: {0} Firmware: {1}"], ibl.deviceTyp, ibl.fwVersion);
            MemoWriteLine(s, null);
            if (ibl.hasInternet != 0)
            {
                MemoWriteLine(ll["Device has Internet"], null);
            }

            // Disk lines appear for diskSize 0 and above; sizes are shown in kB by integer
            // division, so 65536 bytes shows as 64.
            if (ibl.diskSize >= 0)
            {
                s = string.Format(ll["Disk Size/Available: {0}/{1} kB"], ibl.diskSize / 1024, ibl.diskAvailable / 1024);
                MemoWriteLine(s, null);
                BlueWorker.BlxDataMem blm = BlueShellGlobal.BlueBlue.CalculateMemory(false);
                s = ll["Data (total/new)"] + ": " + blm.totalData.ToString() + "/" + blm.incNewData.ToString() + " Bytes";
                if (blm.maximalMem > 0)
                {
                    // Example: 5120 bytes of a 20480 maximum gives 25.00 %; the percentage is left
                    // out when maximalMem is 0, which avoids dividing by zero.
                    double df = blm.totalData * 100.0 / blm.maximalMem;
                    s += " (" + df.ToString("F2") + "%)";
                }
                // The bit with value 2 in mode selects Ring, otherwise Linear.
                s += " (" + ll["Mode"] + ": " + (((blm.mode & 2) == 2) ? ll["Ring"] : ll["Linear"]) + ")";
                MemoWriteLine(s, null);
            }

            ShowDeviceTime(true, true, true);
            ButtonsEnabler();
        }

        /// <summary>
        /// The seconds are added as milliseconds to the UTC epoch start, and the sum is converted
        /// to the PC's local time zone.
        /// </summary>
        public static DateTime UnixTimeToLocalTime(long unixtimeSec)
        {
            DateTime dt = new(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            // Add UNIX seconds as milliseconds
            dt = dt.AddMilliseconds(unixtimeSec * 1000).ToLocalTime();
            return dt;
        }

        /// <summary>
        /// Formats the PC's current UTC offset after the ll["UTC"] prefix: whole hours as +01,
        /// otherwise hours and minutes with the minutes made positive, so an offset of -3:30 gives
        /// -03:30.
        /// </summary>
        public string GetLocalUTCOffset()
        {
            TimeSpan offsetTimeSpan = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
            if (offsetTimeSpan.Minutes == 0)
                return string.Format(ll["UTC"] + "{0:+00;-00}", offsetTimeSpan.Hours);
            return string.Format(ll["UTC"] + "{0:+00;-00}:{1:00}", offsetTimeSpan.Hours, Math.Abs(offsetTimeSpan.Minutes));
        }

        /// <summary>
        /// Prints device time, time deviation, runtime and next measurement from blxTemp; each part
        /// can be switched off, as ButtonSynchonise_Click does for the last two.
        /// </summary>
        private void ShowDeviceTime(bool showDeviceTime = true, bool showRunTime = true, bool showNextMeasure = true)
        {
            BlueWorker.BlxTemp blt = BlueShellGlobal.BlueBlue.blxTemp;

            if (showDeviceTime)
            {
                // The values are cast to long before subtracting, so a device time ahead of
                // nowTime gives a negative difference.
                long devd = (long)blt.nowTime - (long)blt.unixDeviceTime;
                long devaba = Math.Abs(devd);
                if (devaba <= 1) { devd = 0; } // Info or Time request/response delay
                string line1 = ll["Local Device Time"] + ": " + UnixTimeToLocalTime(blt.unixDeviceTime).ToString() + " (" + GetLocalUTCOffset() + ")";
                string line2 = string.Format(ll["Time Deviation to PC: {0} sec"], devd);

                const int CNTM = 60;
                const int CNTD = 86400;
                // Up to 60 s both lines are printed plainly; from 61 s up to one day the deviation
                // is printed in red; above one day only a single red line is printed.
                if (devaba > CNTM)
                {
                    if (devaba > CNTD)
                    {
                        // A device time below 1000000000 is treated as a lost clock. nowTime minus
                        // that small count is shown as a date, the moment the count would have
                        // started from zero; for example, a device count of 3600 gives one hour
                        // before nowTime.
                        if (blt.unixDeviceTime < 1000000000u)
                        {
                            long unlo = (long)blt.nowTime - (long)blt.unixDeviceTime; // Time lost
                            line2 = string.Format(ll["Device Time lost. Device Reset: {0}"], UnixTimeToLocalTime(unlo).ToString());
                        }
                        else
                        {
                            // Example: devd 200000 s gives 2 d and 7 h (the remaining 27200 s /
                            // 3600, truncated).
                            line2 = string.Format(ll["Large Time Deviation to PC: {0} d, {1} h "], devd / 86400, (devd % 86400) / 3600);
                        }
                        MemoWriteLine(line2, Color.Red);
                    }

                    else
                    {
                        MemoWriteLine(line1, null);
                        MemoWriteLine(line2, Color.Red);
                    }
                }
                else
                {
                    MemoWriteLine(line1, null);
                    MemoWriteLine(line2, null);
                }
            }


            if (showRunTime && blt.runDeviceTime > 0)
            {
                uint run = blt.runDeviceTime;
                // Example: run 90061 s prints 1 d, 1 h, 1 min, 1 sec.
                string line2 = string.Format(ll["Runtime: {0} d, {1} h, {2} min, {3} sec"], run / 86400, (run % 86400) / 3600, (run % 3600) / 60, run % 60);

                MemoWriteLine(line2, null);
            }

            if (showNextMeasure)
            {
                uint nex = blt.nextMeasureTS;
                // Shown only when a next-measure time is set and is not earlier than the device
                // time.
                if (nex > 0 && nex >= blt.unixDeviceTime)
                {
                    long nextt = (long)nex - (long)blt.unixDeviceTime;
                    string line2 = string.Format(ll["Next Measure in {0} sec"], nextt);
                    MemoWriteLine(line2, null);
                }
            }
        }

        /// <summary>
        /// Triggers a measurement, times it with a Stopwatch and reports the main and extended
        /// result codes. Each channel line is then printed after some processing.
        /// </summary>
        private void ButtonDisplayMeasure_Click(object sender, EventArgs e)
        {
            if (CheckBleIsBusy()) return;

            Stopwatch stw = new();
            stw.Start();
            int r = MeasureDevice();
            MemoWriteLine(trennzeile, null);
            if (r != 0)
            {
                NormeVik.PlayError();
                MemoWriteLine(BlueErrors.ErrorCompleteString(r), Color.Red);
            }
            double secs = (stw.ElapsedMilliseconds * 0.001);
            r = BlueShellGlobal.BlueBlue.BlueWorkerGetExtResult();
            if (r != 0)
            {
                NormeVik.PlayError();
                MemoWriteLine(BlueErrors.ErrorCompleteString(r), Color.Red);
            }
            BlueWorker.BlxTemp blt = BlueShellGlobal.BlueBlue.blxTemp;
            foreach (string s in blt.measures)
            {
                string p = s;
                bool usefloattr = true;
                Color? cx = null;
                try
                {
                    // Lines starting with 'H' and two digits are parsed, and the second
                    // space-separated field is the value. Channel 90 gets a supply percentage from
                    // system parameters 15 and 16, and channel 93 a charge percentage from
                    // parameter 18.
                    if (s[0] == 'H')
                    {
                        if (int.TryParse(s.AsSpan(1, 2), out int li))
                        {
                            float curva = float.Parse(s.Split(' ')[1], CultureInfo.InvariantCulture);
                            // Voltage Sensor in Percents => '90' = Supply-Voltage, '93' = ChargeVoltage
                            if (li == 90)
                            {
                                float msul = float.Parse(BlueShellGlobal.BlueBlue.blxId.sysparam![15], CultureInfo.InvariantCulture);
                                float msuh = float.Parse(BlueShellGlobal.BlueBlue.blxId.sysparam![16], CultureInfo.InvariantCulture);
                                if (msul > 0.0 && msuh > msul)
                                {
                                    // Example: low 3.0, high 4.2 and value 3.6 give 50.0 %; values
                                    // above high are capped at 100, and values below low are not
                                    // raised to 0.
                                    double per = ((curva - msul) * 100.0) / (msuh - msul);
                                    if (per > 100.0) per = 100.0;
                                    p += "(" + per.ToString("N1") + "%)";
                                }
                            }
                            else if (li == 93)
                            {
                                float mxah = float.Parse(BlueShellGlobal.BlueBlue.blxId.sysparam![18], CultureInfo.InvariantCulture);
                                if (mxah > 0.0)
                                {
                                    // Example: a maximum of 1000 and a value of 250 give 75.0 %.
                                    double per = ((mxah - curva) * 100.0) / mxah;
                                    p += "(" + per.ToString("N1") + "%)";
                                }
                            }
                        }
                        else
                        {
                            // An 'H' line without a two-digit number is text: the 'H' is dropped,
                            // and the rest is shown in blue without decimal replacement.
                            p = s[1..].Trim();
                            usefloattr = false;
                            cx = Color.Blue;
                        }
                    }
                }
                catch
                { }
                if (usefloattr) // because "Battery voltage unknown" does not matach !!!!!!
                {
                    // In every other line, decimal points become BlueShellGlobal.floatTrenner.
                    p = p.Replace(".", BlueShellGlobal.floatTrenner);
                }

                // ': *' marks an alarm value; it is replaced by a translated marker and the line
                // is shown in dark red.
                if (p.Contains(": *"))
                {
                    string cs = ": " + ll["(ALARM)"] + " ";
                    p = p.Replace(": *", cs);
                    MemoWriteLine(p, Color.DarkRed);
                }
                else
                {
                    MemoWriteLine(p, cx);
                }
            }

            // secs covers the whole measurement, including the time the FormWait dialog was open.
            string strms = string.Format(ll["{0} Channels in {1} sec"], blt.measures.Count, secs);
            MemoWriteLine(strms, null);

        }


        /// <summary>
        /// Sends 'T' plus the PC's current Unix time in UTC seconds, then shows only the device
        /// time lines.
        /// </summary>
        private void ButtonSynchonise_Click(object sender, EventArgs e)
        {
            if (CheckBleIsBusy()) return;
            if (!BlueShellGlobal.BlueBlue.BlueIsConnected()) return;

            uint n = (uint)new System.DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd("T " + n);
            _ = (new FormWait(ll["Synchronise Device"], null, false)).ShowDialog();
            int r = BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
            MemoWriteLine(trennzeile, null);
            if (r != 0)
            {
                NormeVik.PlayError();
                MemoWriteLine(BlueErrors.ErrorCompleteString(r), Color.Red);
            }

            MemoWriteLine(ll["Synchronise Device"], null);
            ShowDeviceTime(true, false, false);
        }




        /// <summary>
        /// Writes the text as UTF-8 bytes; GetBytes adds no byte-order mark.
        /// </summary>
        private static void WriteString(Stream stream, string stringToWrite)
        {
            byte[] data = Encoding.UTF8.GetBytes(stringToWrite);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Fetches memory info, asks for upload options and runs the upload. It then joins the
        /// cached data files behind a text header into a new .edt file and writes a clickable file:
        /// link to the memo.
        /// </summary>
        private void ButtonLoadToDisk_Click(object sender, EventArgs e)
        {
            if (CheckBleIsBusy()) return;
            if (!BlueShellGlobal.BlueBlue.BlueIsConnected())
            {
                NormeVik.PlayExclamation();
                _ = System.Windows.Forms.MessageBox.Show(ll["Disconnected"], "BlueShell - Error");
                return;
            }


            int r = GetMemoryInfoDevice();
            if (r != 0)
            {
                NormeVik.PlayError();
                MemoWriteLine(BlueErrors.ErrorCompleteString(r), Color.Red);
                return;
            }

            FormUpload f = new();
            DialogResult dres = f.ShowDialog();
            if (dres == DialogResult.Cancel)
            {
                return;
            }
            string upop = "";
            // A Yes from FormUpload adds the option ' 1' to the '.upload' command; Cancel ends
            // here.
            if (dres == DialogResult.Yes)
            {
                upop = " 1";
            }

            // Busy state and connection are checked again because either may change while the
            // dialog is open.
            if (CheckBleIsBusy()) return;
            if (!BlueShellGlobal.BlueBlue.BlueIsConnected())
            {
                NormeVik.PlayExclamation();
                _ = System.Windows.Forms.MessageBox.Show(ll["Disconnected"], "BlueShell - Error");
                return;
            }
            BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(".upload" + upop);
            _ = (new FormWait(ll["Load Data to Disk"], null, true)).ShowDialog();
            r = BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
            if (r != 0)
            {
                NormeVik.PlayError();
                MemoWriteLine(BlueErrors.ErrorCompleteString(r), Color.Red);
                return;
            }

            MemoWriteLine(trennzeile, null);
            CheckDiskCheckResult();

            int n = BlueShellGlobal.BlueBlue.blxTemp.transferredLenSum;
            string s;
            s = ll["Loaded from Device"] + ": " + n.ToString() + " Bytes";

            string? devn = null;
            // The device name comes from iparam[5] only when more than five entries exist, and is
            // sanitised for use in a file name; without it the file name starts with the
            // underscore.
            if (BlueShellGlobal.BlueBlue.blxId.iparam.Count > 5)
                devn = BlueShellGlobal.SanitizeFileName(BlueShellGlobal.BlueBlue.blxId.iparam[5]);
            DateTime nowu = DateTime.UtcNow;
            // The yyyyMMddHHmmss stamp in UTC makes file names sort by time as plain strings.
            string? nowt = nowu.ToString("yyyyMMddHHmmss");
            string dfi = devn + "_" + nowt + ".edt"; // We can not use Ticks for sortation!
            string? dfp = BlueShellGlobal.BlueBlue.blxTemp.dirpath + "/" + dfi;


            // Write Data(.hdr)+(.edt) => .edt
            int afs = 0; // adds length to edt_data.edt
            // The device MAC as 16 hex digits, written into the header.
            string s1 = BlueShellGlobal.BlueBlue.blxId.MAC.ToString("X16");
            try
            {
                // shd[0] holds the older cache file. Both files are optional, but together they
                // must hold at least one byte, otherwise 'No Data' is thrown and reported.
                byte[]?[]? shd = new byte[2][];
                string dat1p = BlueShellGlobal.BlueBlue.blxTemp.dirpath + "/.cache/data.edt.old";
                if (File.Exists(dat1p))
                {
                    shd[0] = File.ReadAllBytes(dat1p);
                    afs = shd[0]!.Length;
                }

                byte[]? shd2 = null;
                dat1p = BlueShellGlobal.BlueBlue.blxTemp.dirpath + "/.cache/data.edt";
                if (File.Exists(dat1p))
                {
                    shd2 = File.ReadAllBytes(dat1p);
                    afs+= shd2.Length;
                }

                if (afs < 1) { throw new Exception(ll["No Data"]); }

                // FileMode.Create replaces an existing file of the same name.
                using (FileStream fileStream = new(dfp, FileMode.Create))
                {
                    // Write Text-Header
                    string shdt = "<MAC: " + s1 + ">\n";
                    WriteString(fileStream, shdt);
                    if (devn != null)
                    {
                        shdt = "<NAME: " + devn + ">\n"; // Restore original device name inside EDT head
                        WriteString(fileStream, shdt);
                    }
                    // The header is two or three text lines of the form '<KEY: value>', each
                    // ending in '\n'. The older cache data follows directly, then the current
                    // cache data.
                    shdt = "<NOWUTC: " + nowu.ToString("G") + ">\n";
                    WriteString(fileStream, shdt);
                    
                    // Then Binary Data
                    if (shd[0] != null)
                        fileStream.Write(shd[0]!, 0, shd[0]!.Length);
                    if (shd2 != null)
                        fileStream.Write(shd2, 0, shd2.Length);

                    fileStream.Dispose();
                }
            }
            catch (Exception ex)
            {
                NormeVik.PlayError();
                MemoWriteLine(ll["Error"] + ": " + ex.Message, Color.Red);
                return;
            }
            // afs counts only the data bytes, not the header.
            MemoWriteLine(s, null);
            // The 'file:' prefix makes the path a link, which RichTextBoxMemo_LinkClicked opens in
            // the viewer.
            string dfipa = Path.GetFullPath(dfp);
            MemoWriteLine(ll["Data File"] + " (" + afs + " Bytes): file:" + dfipa, null);

            // Export and Show Dialog 
            if (BlueShellGlobal.BlueGlobals["AutoExportCSV"] == "1")
            {
                // With AutoExportCSV set to '1' the viewer is created in its true mode; it is
                // shown only when its anzmsg is above 0, otherwise it is disposed at once.
                FormViewData fvd = new(dfipa, true);
                if (fvd.anzmsg > 0)
                {
                    fvd.Show();
                }
                else
                {
                    fvd.Dispose();
                }
            }
        }

        /// <summary>
        /// After the confirm dialog returns OK, busy state and connection are checked again. It
        /// then sends 'n', or 'n1' when the last disk check failed and the user agrees to clean
        /// errors.
        /// </summary>
        private void ButtonClearDevice_Click(object sender, EventArgs e)
        {
            if (CheckBleIsBusy()) return;

            FormClearDevice f = new();
            DialogResult dr = f.ShowDialog();
            if (dr == DialogResult.OK)
            {
                if (CheckBleIsBusy()) return;
                if (!BlueShellGlobal.BlueBlue.BlueIsConnected())
                {
                    NormeVik.PlayExclamation();
                    _ = System.Windows.Forms.MessageBox.Show(ll["Disconnected"], "BlueShell - Error");
                    return;
                }

                string curop = "n";
                if (BlueShellGlobal.BlueBlue.blxTemp.diskCheckResultCode != 0)
                {
                    NormeVik.PlayError();
                    DialogResult qres = System.Windows.Forms.MessageBox.Show(ll["Clean FlashDisk from Errors?"], "BlueShell", MessageBoxButtons.YesNo);
                    if (qres == DialogResult.Yes)
                        curop = "n1";
                }

                BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(curop);
                _ = (new FormWait(ll["Clear Device Memory"], null, false)).ShowDialog();
                int r = BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
                if (r != 0)
                {
                    NormeVik.PlayError();
                    MemoWriteLine(BlueErrors.ErrorCompleteString(r), Color.Red);
                    return;
                }
                MemoWriteLine(trennzeile, null);
                MemoWriteLine(ll["Device cleared"], null);
            }
        }

        /// <summary>
        /// Opens the parameter dialog and sends only the parameter sets marked dirty, system
        /// parameters first and then iparam. Each dirty flag is cleared only after its transfer
        /// succeeds, so a failed set is sent again on the next OK.
        /// </summary>
        private void ButtonParameters_Click(object sender, EventArgs e)
        {
            FormParameter f = new();
            if (f.ShowDialog() == DialogResult.OK)
            {
                if (!BlueShellGlobal.BlueBlue.blxId.iparamDirty && !BlueShellGlobal.BlueBlue.blxId.sysparamDirty)
                {
                    MemoWriteLine(trennzeile, null);
                    MemoWriteLine(ll["No Parameters changed"], null);
                    return;
                }
                if (CheckBleIsBusy()) return;
                // Repeats until connected: each Retry calls ButtonConnectDisconnect_Click, and
                // Cancel abandons the transfer with the dirty flags kept.
                while (!BlueShellGlobal.BlueBlue.BlueIsConnected())
                {
                    NormeVik.PlayExclamation();
                    DialogResult res = System.Windows.Forms.MessageBox.Show(ll["Disconnected"] + "\r\n" + ll["Try to Reconnect?"],
                                          "BlueShell - Error", MessageBoxButtons.RetryCancel);
                    if (res == DialogResult.Cancel)
                        return;
                    ButtonConnectDisconnect_Click(null, null);
                }
                if(BlueShellGlobal.BlueBlue.blxId.sysparamDirty)
                {
                    BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(".put sys_param.lxp");
                    _ = (new FormWait(ll["Transfer System Parameters"], null, false)).ShowDialog();
                    int r= BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
                    if (r != 0)
                    {
                        // A failed system transfer sets diskSize to 0, which disables Load, Clear
                        // and Parameters in FullConnected; the iparam transfer below still runs.
                        BlueShellGlobal.BlueBlue.blxId.diskSize = 0;
                        ButtonsEnabler();
                        NormeVik.PlayError();
                        MemoWriteLine(BlueErrors.ErrorCompleteString(r), Color.Red);
                    }
                    else
                    {
                        MemoWriteLine(trennzeile, null);
                        MemoWriteLine(ll["System Parameter changed"], null);
                        BlueShellGlobal.BlueBlue.blxId.sysparamDirty = false;
                    }
                }
                
                if (BlueShellGlobal.BlueBlue.blxId.iparamDirty)
                {
                    BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(".put iparam.lxp 1");
                    _ = (new FormWait(ll["Transfer Parameter"], null, false)).ShowDialog();
                    int r= BlueShellGlobal.BlueBlue.BlueWorkerGetResult();
                    if (r != 0)
                    {
                        // A failed iparam transfer sets diskSize to -1 and stops; this also hides
                        // the disk lines in ButtonDeviceInfo_Click.
                        BlueShellGlobal.BlueBlue.blxId.diskSize = -1;
                        ButtonsEnabler();
                        NormeVik.PlayError();
                        MemoWriteLine(BlueErrors.ErrorCompleteString(r), Color.Red);
                        return;
                    }
                    MemoWriteLine(trennzeile, null);
                    MemoWriteLine(ll["Parameter changed"], null);
                    BlueShellGlobal.BlueBlue.blxId.iparamDirty = false;
                }
            }
        }

        /// <summary>
        /// Returns true, after a warning, when the worker reports a busy or remaining time above 0;
        /// callers then abort their action.
        /// </summary>
        public bool CheckBleIsBusy()
        {
            if (BlueShellGlobal.BlueBlue.BlueWorkerGetBusyOrTimeleft(true) > 0)
            {
                NormeVik.PlayExclamation();
                _ = System.Windows.Forms.MessageBox.Show(ll["Communication is busy. Please wait..."], "BlueShell - Error");
                return true;
            }
            return false;
        }

        /// <summary>
        /// While constat is below HalfConnected, stops scanning, connects by the address in hex and
        /// identifies the device, asking for a PIN when needed. Each failure of that path, and the
        /// disconnect path, ends in the code after it, which disconnects, sets Nothing and restarts
        /// scanning.
        /// </summary>
        private void ButtonConnectDisconnect_Click(object sender, EventArgs e)
        {
            if (CheckBleIsBusy()) return;
            if (constat < ConnectionStatus.HalfConnected) // connect
            {
                BleScannerStop();
                constat = ConnectionStatus.WaitForConnect;
                ButtonsEnabler();

                string s1 = ll["Connect to"] + " '" + currentSelectedDeviceName + "'...";
                MemoWriteLine(s1, null);
                BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(".connect " + currentSelectedBleAdr.ToString("X"));
                // FormWait returning OK counts as connected; any other result falls through to the
                // error message and the disconnect.
                if ((new FormWait(ll["Connect"], s1, false)).ShowDialog() == DialogResult.OK)
                {
                    NormeVik.PlayAsterisk();
                    MemoWriteLine(ll["Connected"], Color.DarkGreen);
                    constat = ConnectionStatus.HalfConnected;
                    ButtonsEnabler();

                    // Identify
                    string? pinstr = null;
                    // Up to four identify attempts: the first without a PIN, then up to three PINs
                    // entered as (1/3) to (3/3). Only -10035 leads to a PIN prompt, and a failed
                    // fourth attempt ends the loop.
                    for (int idsp = 1; idsp <= 4; idsp++)
                    {
                        int r = IdentifyDevice(pinstr);

                        if (r == 0)
                        {
                            constat = ConnectionStatus.FullConnected;
                            ButtonsEnabler();
                            // A full connection shows device info at once and returns, skipping
                            // the disconnect below.
                            ButtonDeviceInfo_Click(null, null);
                            return;
                        }
                        // ask PIN
                        if (r != -10035 || idsp > 3) break;


                        BlueWorker.BlxId ibl = BlueShellGlobal.BlueBlue.blxId;

                        NormeVik.PlayExclamation();
                        string mpw = "";
                        if (idsp == 1)
                        {
                            MemoWriteLine(ll["Device PIN needed"], null);
                            // The key kind is the text after 'key:' up to the next space, where
                            // 'key:' is matched regardless of case at the start or after a space;
                            // for example, 'abc key:XYZ def' gives 'XYZ'.
                            string dac = BlueShellGlobal.BlueGlobals["Activation"];
                            int ii = dac.ToLower().IndexOf("key:");
                            string? kind = "";
                            if (ii == 0 || (ii > 0 && dac[ii - 1] == ' '))
                            {
                                kind = dac[(ii + 4)..];
                                int i2 = kind.IndexOf(' ');
                                if (i2 > 0)
                                    kind = kind[..i2];
                            }
                            if (kind.Length > 0)
                            {
                                // On the first prompt only, and only with a key kind, a PIN for
                                // this MAC is requested from the web worker and offered as the
                                // default input.
                                BlueShellGlobal.WebWeb.WebWorkerDirectCmd("!getpin " + ibl.MAC.ToString("X16") + " " + kind);
                                _ = (new WebWait()).ShowDialog();
                                if (BlueShellGlobal.WebWeb.WebWorkerGetResult() == 0)
                                {
                                    mpw = BlueShellGlobal.WebWeb.getPinResult; // Set default PIN at first login
                                }
                            }
                        }
                        else // prevent using internet PIN twice
                        {
                            MemoWriteLine(ll["Error"] + ": " + ll["Wrong PIN"], Color.Red);
                        }
                        string si = ll["Device"] + ": '" + currentSelectedDeviceName + "'\r\nMAC: " + ibl.MAC.ToString("X16");
                        FormInput f1 = new(ll["Device PIN needed"] + " (" + idsp + "/3)", si, mpw);
                        // Cancelling or entering nothing ends the attempts and leads to the
                        // disconnect.
                        if (f1.ShowDialog() != DialogResult.OK || f1.userInput.Length <= 0)
                        {
                            break;
                        }
                        pinstr = f1.userInput;
                        MemoWriteLine(ll["Retry with PIN"] + "...", null);
                    }
                }

                // The worker's last result is reported as the reason the connect failed.
                string sis = BlueErrors.ErrorCompleteString(BlueShellGlobal.BlueBlue.BlueWorkerGetResult());
                NormeVik.PlayError();
                MemoWriteLine(sis, Color.Red);
            }

            BlueShellGlobal.BlueBlue.BlueWorkerDirectCmd(".disconnect");
            NormeVik.PlayExclamation();
            MemoWriteLine(ll["Disconnected"], Color.Brown);
            constat = ConnectionStatus.Nothing;
            ButtonsEnabler();
            ButtonBleJob_Click(null, null);
        }

        private void ButtonView_Click(object sender, EventArgs e)
        {
            //EDTfile Read/View
            openFileDialogView.InitialDirectory = BlueShellGlobal.BlueGlobals["DataPath"].Replace('/', '\\');
            // Opens the chosen file in a viewer that is not modal; the dialog starts in DataPath
            // with '/' changed to '\'.
            if (openFileDialogView.ShowDialog() == DialogResult.OK)
            {
                FormViewData f = new(openFileDialogView.FileName, false);
                f.Show();
            }
        }

        private void ButtonInfo_Click(object sender, EventArgs e)
        {
            FormAbout f = new();
            _ = f.ShowDialog();
        }

        /// <summary>
        /// Once the form is more than 300 px wider than at start, the list shows addresses and
        /// RSSI; the first time, 100 px also move from the memo box to the device box. For example,
        /// going from 799 px to 1150 px gives dw 351. Making the form narrower again does not undo
        /// either change.
        /// </summary>
        private void FormMain_Resize(object sender, EventArgs e)
        {
            int dw;

            dw = Width - form_w;
            bool iv = false;
            int rdw = 100;
            int sdw = 300;
            if (!mwin_activated)
                return;
            if (dw > sdw && !full_list_draw)
            {
                iv = true;
                full_list_draw = true;
                if (!enl_flag)
                {
                    groupBoxMemo.Width = groupBoxMemo.Width - rdw;
                    groupBoxDevices.Left = groupBoxDevices.Left - rdw;
                    groupBoxDevices.Width = groupBoxDevices.Width + rdw;
                    enl_flag = true;
                }
            }

            if (iv)
            {
                listBoxDevices.Invalidate();
            }
        }

        /// <summary>
        /// Makes the 100 px shift of the group boxes happen only once.
        /// </summary>
        private bool enl_flag = false;

        private void ButtonDbgAction_Click(object sender, EventArgs e)
        {
            // Button "Debug Action"
            FormViewData f = new("C:\\c\\csharp\\data\\LTX6C30B9CC_bas64ed.edt", false);
            _ = f.ShowDialog();
        }
    }
}
