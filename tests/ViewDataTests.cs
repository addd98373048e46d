/*
 * Tests the data viewer on .edt files written into the logger folder, through the history link in
 * the main window and by driving the viewer form directly. Each test writes its file, opens the
 * viewer and checks either the CSV export on disk, the form's CSV lines, or its message list and
 * counters. The shared logged text decodes into five rows at ten-minute steps, shown in local time
 * or in UTC.
 */
using BlueShell;

namespace BlueShell.Tests;

/// <summary>
/// Job 10: FormViewData on .edt files made here (test.sh runs the tests with TZ=Europe/Berlin).
/// </summary>
[Collection("Program")]
public class ViewDataTests
{
    /// <summary>
    /// Header tags, an '!U' line with a unit per channel, one absolute Unix time and two '+600'
    /// relative steps. The rows after the '!' lines in the expected exports come from the closing
    /// '$' line.
    /// </summary>
    private const string Logged = "<MAC: 0000D3A1C0FFEE01>\n<NAME: LTX1>\n<NOWUTC: 12/13/2026 10:00:00>\n<NEW>\n!U 0:oC 1:%rH 90:V_HK\n"
        + "!1765000000 0:21.50 1:45.2 90:3.61\n!+600 0:21.48 1:*85.3\n!+600 0:NoReply 1:45.0\n$bwJYAEGrMzMBQjOZmm8CWABBqmZmbgFCrAAA\n";

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a freshly reset logger
    /// folder.
    /// </summary>
    public ViewDataTests() => Loggers.Fresh();

    /// <summary>
    /// Writes the text as a file in the logger folder and returns its full path for the viewer.
    /// </summary>
    private static string Edt(string name, string text)
    {
        string path = Path.Combine(Loggers.Dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void HistoryLinkOpensViewerThatExportsCsv()
    {
        string path = Edt("LTX1_20261213100000.edt", Logged);
        int anzmsg = -1;
        // The viewer's message count is read before Export and Close are clicked, so the assertion
        // sees it as it was when the file loaded.
        Ui.Answer<FormViewData>(f => { anzmsg = f.anzmsg; Ui.Find<Button>(f, "buttonExport").PerformClick(); Ui.Find<Button>(f, "buttonClose").PerformClick(); });
        // Calls the main window's link handler by name with a "file:" link, as if the user clicked
        // a history entry.
        Ui.Do(() => Ui.Call(Ui.Main, "RichTextBoxMemo_LinkClicked", null, new LinkClickedEventArgs("file:" + path)));
        Assert.Equal(1, anzmsg);
        // The export keeps the .edt base name with a .csv extension, under data/export.
        string csv = Path.Combine(Loggers.Dir, "data", "export", "LTX1_20261213100000.csv");
        string ft = BlueShellGlobal.floatTrenner;
        string[] expected =
        [
            "<MAC: 0000D3A1C0FFEE01>", "<NAME: LTX1>", "<NOWUTC: 12/13/2026 10:00:00>", "<NEW>",
            "Time;oC(0);%rH(1);V_HK(90)",
            "2025-12-06 06:46:40;21.50;45.2;3.61",
            "2025-12-06 06:56:40;21.48;*85.3;",
            "2025-12-06 07:06:40;NoReply;45.0;",
            "2025-12-06 07:16:40;21.4;44.9;",
            "2025-12-06 07:26:40;21.3;*86;",
        ];
        // Only data rows get the local decimal separator. Lines starting with "<" are kept
        // verbatim, and the times contain no dots, so only numbers change.
        Assert.Equal(expected.Select(l => l.StartsWith("<") ? l : l.Replace(".", ft)), File.ReadAllLines(csv));
        // The main log's last line must carry a link to the exported CSV.
        Assert.Contains(": file:" + csv, Ui.LastLine());
    }

    [Fact]
    public void PlainCsvInUtcTime()
    {
        string path = Edt("plain.edt", Logged);
        List<string> lines = Ui.Get(() =>
        {
            using var f = new FormViewData(path, false);
            f.Show();
            Ui.Find<CheckBox>(f, "checkBoxDetailedCSV").Checked = false;
            Ui.Find<CheckBox>(f, "checkBoxUTCTime").Checked = true;
            // With detailed CSV off, the header tags are dropped and the '*' markers are stripped,
            // so "*85.3" becomes "85.3".
            Ui.Find<Button>(f, "buttonAnalyse").PerformClick();
            return f.csvLines;
        });
        string ft = BlueShellGlobal.floatTrenner;
        // Unix 1765000000 is 05:46:40 UTC, one hour before the 06:46:40 local time in the export
        // above.
        Assert.Equal(["Time(UTC);oC(0);%rH(1);V_HK(90)", "2025-12-06 05:46:40;21" + ft + "50;45" + ft + "2;3" + ft + "61",
            "2025-12-06 05:56:40;21" + ft + "48;85" + ft + "3;", "2025-12-06 06:06:40;NoReply;45" + ft + "0;",
            "2025-12-06 06:16:40;21" + ft + "4;44" + ft + "9;", "2025-12-06 06:26:40;21" + ft + "3;86;"], lines);
    }

    [Fact]
    public void FaultsAreReportedWithLineNumbers()
    {
        string path = Edt("faults.edt", "!+600 0:1.0\n!U 0:oC\n!1765000000 0:1.5 7:2.0\ngarbage\n$@@@@\n$Xw\n!+60 0:*SensorError\n");
        FormViewData f = Ui.Get(() => new FormViewData(path, false));
        string L(int n) => Ui.L("Line") + " " + n + ": ";
        string error = Ui.L("Error") + ": ";
        Assert.Equal(
        [
            L(1) + error + "Relative time without absolute time",
            L(3) + "Warning: Channel 7 not in '!U'",
            L(4) + error + "'garbage'",
            L(5) + error + "Base64 '$@@@@'",
            L(6) + "Warning: Token 95 in '$Xw'",
            L(7) + "Warning: Channel 0: 'SensorError'",
        ], f.messages);
        // Six messages follow from three errors plus three warnings over the seven lines read.
        Assert.Equal((7, 3, 3, 6), (f.anzLines, f.anzErrors, f.anzWarnings, f.anzmsg));
        Assert.Equal("2025-12-06 06:47:40;*SensorError", f.csvLines.Last());
        // The form was created on the UI thread, so it is disposed there too.
        Ui.Do(f.Dispose);
    }
}
