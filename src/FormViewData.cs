/*
 * Turns a logger data file into CSV lines in one pass. AnalyseFile resets the shared state and
 * sends each non-empty line, by its leading characters, to a handler; the handlers share the
 * current row, its time and the column list. A row collects values by channel and is flushed by
 * EndRow on a new time, a '<' line, a new '!U' header or the end of file, so each CSV line follows
 * the latest header's column order. Problems are counted with their line number and do not stop
 * the pass, and ExportCsv writes whatever lines were built.
 */
using System.Globalization;

namespace BlueShell;

/// <summary>
/// Viewer for a logger data file (.edt): reads it, builds the CSV lines (one per measurement time, one
/// column per channel of the '!U' line), lists warnings and errors with their line numbers and exports
/// the CSV to DataPath/export.
/// </summary>
public class FormViewData : Form
{
    private const char CSVSEP = ';';
    private readonly LocLanguage ll = BlueShellGlobal.Ll;
    private readonly string filePath;

    /// <summary>
    /// Number of messages (warnings and errors) of the last analysis.
    /// </summary>
    public int anzmsg;
    internal int anzLines;
    internal int anzWarnings;
    internal int anzErrors;
    internal List<string> csvLines = new();
    internal List<string> messages = new();

    // State while reading
    private readonly List<int> channels = new();    // CSV columns, from the '!U' line
    private Dictionary<int, string>? row;           // values of the measurement being read
    /// <summary>
    /// Kept across rows so a '+' time adds to the previous row's time; only AnalyseFile resets it.
    /// </summary>
    private long? rowTime;                          // its time (Unix UTC seconds)
    private int lineNo;
    /// <summary>
    /// Both are copied from the check boxes when an analysis starts, so a change applies at the
    /// next Analyse.
    /// </summary>
    private bool detailed;
    private bool useUtc;

    private Label labelFile;
    private Label labelCounts;
    private GroupBox groupBoxPreview;
    private TextBox textBoxPreview;
    private GroupBox groupBoxMessages;
    private TextBox textBoxMessages;
    private GroupBox groupBoxSettings;
    private CheckBox checkBoxDetailedCSV;
    private CheckBox checkBoxUTCTime;
    private Button buttonAnalyse;
    private Button buttonExport;
    private Button buttonClose;

    /// <summary>
    /// Reads the file at once; with exportNow the CSV file is written too.
    /// </summary>
    public FormViewData(string path, bool exportNow)
    {
        InitializeComponent();
        filePath = path;
        Text = ll["View File"] + " - " + Path.GetFileName(path);
        labelFile.Text = ll["Read File"] + ": " + path;
        groupBoxPreview.Text = ll["CSV Preview"];
        groupBoxMessages.Text = ll["Messages"];
        groupBoxSettings.Text = ll["Temporary CSV Settings"];
        checkBoxDetailedCSV.Text = ll["Include Details in CSV"];
        checkBoxUTCTime.Text = ll["Use UTC Time in CSV"];
        buttonAnalyse.Text = ll["Analyse File"];
        buttonExport.Text = ll["Export CSV File"];
        buttonClose.Text = ll["Close"];
        checkBoxDetailedCSV.Checked = BlueShellGlobal.BlueGlobals["DetailedCSV"] == "1";
        checkBoxUTCTime.Checked = BlueShellGlobal.BlueGlobals["UseUTCTime"] == "1";
        // Analysis runs during construction, so the counts and CSV lines are ready before the form
        // is shown or exported.
        AnalyseFile();
        if (exportNow)
            ExportCsv();
    }

    internal void AnalyseFile()
    {
        csvLines.Clear();
        messages.Clear();
        channels.Clear();
        anzLines = anzWarnings = anzErrors = lineNo = 0;
        row = null;
        rowTime = null;
        detailed = checkBoxDetailedCSV.Checked;
        useUtc = checkBoxUTCTime.Checked;
        string[] lines = [];
        try
        {
            // If reading fails, the error is listed and the loop has no lines to process, but the
            // counts and empty views are still set. Splitting on '\n' and trimming '\r' below
            // accept both line endings.
            lines = File.ReadAllText(filePath).Split('\n');
        }
        catch (Exception e)
        {
            Error(e.Message);
        }

        foreach (string rawline in lines)
        {
            // Blank lines are counted here so message numbers match the file, while anzLines
            // counts only non-empty lines.
            lineNo++;
            string line = rawline.TrimEnd('\r');
            if (line.Length == 0)
                continue;
            anzLines++;
            try
            {
                if (line[0] == '<')
                {
                    // A '<' line closes the current measurement; the line itself reaches the CSV
                    // only in detailed mode.
                    EndRow();
                    if (detailed)
                        csvLines.Add(line);
                }
                else if (line.StartsWith("!U"))
                    UnitsLine(line);
                else if (line[0] == '!')
                    MeasureLine(line);
                else if (line[0] == '$')
                    CompressedLine(line);
                else
                    Error("'" + line + "'");
            }
            catch (Exception e)
            {
                // Parse and index exceptions from any handler land here, so a bad line becomes one
                // error and the loop goes on.
                Error("'" + line + "' (" + e.Message + ")");
            }
        }
        // Flushes the last measurement, which no later line closes.
        EndRow();
        anzmsg = anzWarnings + anzErrors;

        labelCounts.Text = ll["Line"] + ": " + anzLines + "    " + ll["CSV File Lines"] + ": " + csvLines.Count + "    "
            + ll["Warnings found"] + ": " + anzWarnings + "    " + ll["Errors found"] + ": " + anzErrors;
        // The preview shows at most 1000 lines; the export writes all of them.
        textBoxPreview.Lines = [.. csvLines.Take(1000)];
        textBoxMessages.Lines = [.. messages];
    }

    private void Warning(string text)
    {
        anzWarnings++;
        messages.Add(ll["Line"] + " " + lineNo + ": Warning: " + text);
    }

    private void Error(string text)
    {
        anzErrors++;
        messages.Add(ll["Line"] + " " + lineNo + ": " + ll["Error"] + ": " + text);
    }

    // '!U 0:oC 1:% 90:V_HK': the columns of the following measurements
    private void UnitsLine(string line)
    {
        // The pending row is flushed first so it still uses the old columns. Example: "!U 0:oC
        // 1:%" gives the header "Time;oC(0);%(1)". A unit without ':' throws and is reported by
        // AnalyseFile.
        EndRow();
        channels.Clear();
        string header = "Time" + (useUtc ? "(UTC)" : "");
        foreach (string unit in line[2..].Split([' '], StringSplitOptions.RemoveEmptyEntries))
        {
            int ix = unit.IndexOf(':');
            channels.Add(int.Parse(unit[..ix]));
            header += CSVSEP + unit[(ix + 1)..] + "(" + unit[..ix] + ")";
        }
        csvLines.Add(header);
    }

    // '!1591782000 0:15.74 1:45.2' or '!+600 0:15.75'
    private void MeasureLine(string line)
    {
        string[] words = line[1..].Split([' '], StringSplitOptions.RemoveEmptyEntries);
        // A '+' prefix makes the time relative: after "!1000", "!+600" gives 1600. If NewRow
        // refuses, the values of this line are skipped.
        if (!NewRow(words[0].StartsWith("+"), long.Parse(words[0].TrimStart('+'))))
            return;
        foreach (string word in words.Skip(1))
        {
            int ix = word.IndexOf(':');
            // Catches both a missing ':' and an empty channel number.
            if (ix <= 0)
                Error("'" + word + "'");
            else
                ChannelValue(int.Parse(word[..ix]), word[(ix + 1)..]);
        }
    }

    // '$<base64>': channel/float, alarm (110) and delta time (111) tokens
    private void CompressedLine(string line)
    {
        string b64 = line[1..];
        // Restores stripped padding: a length of 6 gets (4 - 2) % 4 = 2 '=' signs, while a length
        // of 8 gets 0.
        b64 += new string('=', (4 - b64.Length % 4) % 4);
        byte[] bytes;
        try
        {
            bytes = Convert.FromBase64String(b64);
        }
        catch (FormatException)
        {
            Error("Base64 '" + line + "'");
            return;
        }
        bool alarm = false;
        int i = 0;
        while (i < bytes.Length)
        {
            byte token = bytes[i++];
            // A token below 90 is a channel number followed by four value bytes. A value before
            // any time (row null) or a cut-off value ends the line with an error.
            if (token < 90)
            {
                if (i + 4 > bytes.Length || row == null)
                {
                    Error("'" + line + "'");
                    return;
                }
                string val;
                // A first byte of 0xFD marks a status instead of a float: a fourth byte of 2 gives
                // "NoReply", any other gives "Error(n)". Float bytes arrive most significant first
                // and are reversed for BitConverter.
                if (bytes[i] == 0xFD)
                    val = bytes[i + 3] == 2 ? "NoReply" : "Error(" + bytes[i + 3] + ")";
                else
                    val = BitConverter.ToSingle([bytes[i + 3], bytes[i + 2], bytes[i + 1], bytes[i]], 0).ToString(CultureInfo.InvariantCulture);
                i += 4;
                ChannelValue(token, (alarm ? "*" : "") + val);
                // The alarm mark applies only to the one value that follows token 110.
                alarm = false;
            }
            else if (token == 110)
                alarm = true;
            else if (token == 111)
            {
                if (i + 2 > bytes.Length)
                {
                    Error("'" + line + "'");
                    return;
                }
                // The two bytes are big-endian seconds added to the previous time, so 0x02 0x58
                // adds 600.
                if (!NewRow(true, (bytes[i] << 8) | bytes[i + 1]))
                    return;
                i += 2;
            }
            else
            {
                // An unknown token stops the rest of this line.
                Warning("Token " + token + " in '" + line + "'");
                return;
            }
        }
    }

    /// <summary>
    /// Starts a new measurement at an absolute time, or at a time relative to the one before.
    /// </summary>
    private bool NewRow(bool relative, long t)
    {
        // The previous row is flushed first. A relative time with no earlier absolute time returns
        // false and leaves row null, so the caller drops the line's values.
        EndRow();
        if (relative && rowTime == null)
        {
            Error("Relative time without absolute time");
            return false;
        }
        rowTime = relative ? rowTime + t : t;
        row = new Dictionary<int, string>();
        return true;
    }

    private void ChannelValue(int chan, string val)
    {
        bool alarm = val.StartsWith("*");
        val = val.TrimStart('*');
        // Numbers get '.' replaced by floatTrenner; non-numbers such as "NoReply" are kept as they
        // are, with a warning.
        if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            val = val.Replace(".", BlueShellGlobal.floatTrenner);
        else
            Warning("Channel " + chan + ": '" + val + "'");
        // A channel missing from the header is warned about and dropped, which keeps every CSV
        // line to the header's columns.
        if (!channels.Contains(chan))
            Warning("Channel " + chan + " not in '!U'");
        else
            row![chan] = (alarm && detailed ? "*" : "") + val;
    }

    private void EndRow()
    {
        if (row == null)
            return;
        // Channels without a value leave an empty field. Example: with channels [0, 1] and a row
        // holding only 0:"15.7", the line ends ";15.7;".
        DateTimeOffset t = DateTimeOffset.FromUnixTimeSeconds(rowTime!.Value);
        string line = (useUtc ? t.UtcDateTime : t.LocalDateTime).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        foreach (int chan in channels)
            line += CSVSEP + (row.TryGetValue(chan, out string? v) ? v : "");
        csvLines.Add(line);
        row = null;
    }

    /// <summary>
    /// Writes DataPath/export/&lt;file name&gt;.csv and tells History where it went.
    /// </summary>
    internal void ExportCsv()
    {
        try
        {
            string dir = BlueShellGlobal.BlueGlobals["DataPath"] + "/export";
            Directory.CreateDirectory(dir);
            // An existing file of the same name in the export folder is overwritten.
            string csvPath = Path.GetFullPath(dir + "/" + Path.GetFileNameWithoutExtension(filePath) + ".csv");
            File.WriteAllLines(csvPath, csvLines);
            BlueShellGlobal.MainForm.MemoWriteLine(ll["Export CSV File"] + " (" + csvLines.Count + " " + ll["CSV File Lines"] + "): file:" + csvPath, null);
        }
        catch (Exception e)
        {
            // Export errors are only shown, so the dialog stays usable and the CSV lines remain in
            // memory.
            BlueErrors.Show(ll["Export CSV File"], e.Message);
        }
    }

    private void ButtonAnalyse_Click(object? sender, EventArgs e) => AnalyseFile();

    private void ButtonExport_Click(object? sender, EventArgs e) => ExportCsv();

    private void ButtonClose_Click(object? sender, EventArgs e) => Close();

    private void InitializeComponent()
    {
        labelFile = new Label();
        labelCounts = new Label();
        groupBoxPreview = new GroupBox();
        textBoxPreview = new TextBox();
        groupBoxMessages = new GroupBox();
        textBoxMessages = new TextBox();
        groupBoxSettings = new GroupBox();
        checkBoxDetailedCSV = new CheckBox();
        checkBoxUTCTime = new CheckBox();
        buttonAnalyse = new Button();
        buttonExport = new Button();
        buttonClose = new Button();
        groupBoxPreview.SuspendLayout();
        groupBoxMessages.SuspendLayout();
        groupBoxSettings.SuspendLayout();
        SuspendLayout();
        // 
        // labelFile
        // 
        labelFile.AutoSize = true;
        labelFile.Location = new Point(12, 9);
        labelFile.Name = "labelFile";
        labelFile.Text = ":File";
        // 
        // labelCounts
        // 
        labelCounts.AutoSize = true;
        labelCounts.Location = new Point(12, 31);
        labelCounts.Name = "labelCounts";
        labelCounts.Text = ":Counts";
        // 
        // groupBoxPreview
        // 
        groupBoxPreview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        groupBoxPreview.Controls.Add(textBoxPreview);
        groupBoxPreview.Location = new Point(12, 55);
        groupBoxPreview.Name = "groupBoxPreview";
        groupBoxPreview.Size = new Size(736, 250);
        groupBoxPreview.Text = ":CSV Preview";
        // 
        // textBoxPreview
        // 
        textBoxPreview.Dock = DockStyle.Fill;
        textBoxPreview.Multiline = true;
        textBoxPreview.Name = "textBoxPreview";
        textBoxPreview.ReadOnly = true;
        textBoxPreview.ScrollBars = ScrollBars.Both;
        textBoxPreview.WordWrap = false;
        // 
        // groupBoxMessages
        // 
        groupBoxMessages.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        groupBoxMessages.Controls.Add(textBoxMessages);
        groupBoxMessages.Location = new Point(12, 311);
        groupBoxMessages.Name = "groupBoxMessages";
        groupBoxMessages.Size = new Size(736, 115);
        groupBoxMessages.Text = ":Messages";
        // 
        // textBoxMessages
        // 
        textBoxMessages.Dock = DockStyle.Fill;
        textBoxMessages.Multiline = true;
        textBoxMessages.Name = "textBoxMessages";
        textBoxMessages.ReadOnly = true;
        textBoxMessages.ScrollBars = ScrollBars.Both;
        textBoxMessages.WordWrap = false;
        // 
        // groupBoxSettings
        // 
        groupBoxSettings.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        groupBoxSettings.Controls.Add(checkBoxDetailedCSV);
        groupBoxSettings.Controls.Add(checkBoxUTCTime);
        groupBoxSettings.Controls.Add(buttonAnalyse);
        groupBoxSettings.Location = new Point(12, 432);
        groupBoxSettings.Name = "groupBoxSettings";
        groupBoxSettings.Size = new Size(450, 76);
        groupBoxSettings.Text = ":Temporary CSV Settings";
        // 
        // checkBoxDetailedCSV
        // 
        checkBoxDetailedCSV.AutoSize = true;
        checkBoxDetailedCSV.Location = new Point(10, 22);
        checkBoxDetailedCSV.Name = "checkBoxDetailedCSV";
        checkBoxDetailedCSV.TabIndex = 0;
        checkBoxDetailedCSV.Text = ":Details";
        // 
        // checkBoxUTCTime
        // 
        checkBoxUTCTime.AutoSize = true;
        checkBoxUTCTime.Location = new Point(10, 47);
        checkBoxUTCTime.Name = "checkBoxUTCTime";
        checkBoxUTCTime.TabIndex = 1;
        checkBoxUTCTime.Text = ":UTC";
        // 
        // buttonAnalyse
        // 
        buttonAnalyse.Location = new Point(290, 22);
        buttonAnalyse.Name = "buttonAnalyse";
        buttonAnalyse.Size = new Size(150, 23);
        buttonAnalyse.TabIndex = 2;
        buttonAnalyse.Text = ":Analyse File";
        buttonAnalyse.UseVisualStyleBackColor = true;
        buttonAnalyse.Click += ButtonAnalyse_Click;
        // 
        // buttonExport
        // 
        buttonExport.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        buttonExport.Location = new Point(490, 485);
        buttonExport.Name = "buttonExport";
        buttonExport.Size = new Size(150, 23);
        buttonExport.TabIndex = 3;
        buttonExport.Text = ":Export CSV File";
        buttonExport.UseVisualStyleBackColor = true;
        buttonExport.Click += ButtonExport_Click;
        // 
        // buttonClose
        // 
        buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        buttonClose.Location = new Point(648, 485);
        buttonClose.Name = "buttonClose";
        buttonClose.Size = new Size(100, 23);
        buttonClose.TabIndex = 4;
        buttonClose.Text = ":Close";
        buttonClose.UseVisualStyleBackColor = true;
        buttonClose.Click += ButtonClose_Click;
        // 
        // FormViewData
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(760, 520);
        Controls.Add(buttonClose);
        Controls.Add(buttonExport);
        Controls.Add(groupBoxSettings);
        Controls.Add(groupBoxMessages);
        Controls.Add(groupBoxPreview);
        Controls.Add(labelCounts);
        Controls.Add(labelFile);
        MinimumSize = new Size(500, 400);
        Name = "FormViewData";
        StartPosition = FormStartPosition.CenterParent;
        Text = ":ViewData";
        groupBoxPreview.ResumeLayout(false);
        groupBoxPreview.PerformLayout();
        groupBoxMessages.ResumeLayout(false);
        groupBoxMessages.PerformLayout();
        groupBoxSettings.ResumeLayout(false);
        groupBoxSettings.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
