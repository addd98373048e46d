/*
 * Drives the running program through its main window, BLE terminal and worker against logger
 * folders that Loggers.Fresh copies before each test. It then checks the history text, the
 * terminal text, the worker's results and the files on both sides. Tests change what a logger
 * reports by editing its files, such as device.ini settings, data.edt or messages.txt. They read
 * what the program fetched from the cache under blxTemp.dirpath. Terminal and TerminalText wait
 * until both the BLE and the web worker report zero busy time, so every assertion sees a finished
 * command.
 */
using System.Text;
using BlueShell;

namespace BlueShell.Tests;

/// <summary>
/// Jobs 2-8, 13, 15, 16 through FormMain, FormBleTerminal and BlueWorker on the BLE stand-in.
/// </summary>
[Collection("Program")]
public class BleTests : IDisposable
{
    /// <summary>
    /// Twelve-digit hex BLE addresses that are also the folder names used by Loggers.File; the
    /// first three are expected as loggers (isLtx true), OTHER only as a plain device once show-all
    /// is on.
    /// </summary>
    internal const string LTX1 = "D3A1C0FFEE01", LTXPIN = "D3A1C0FFEE02", NODISK = "D3A1C0FFEE03", OTHER = "5A4B3C2D1E0F";
    private static BlueWorker Blue => BlueShellGlobal.BlueBlue;

    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from fresh logger copies and
    /// a fresh data folder.
    /// </summary>
    public BleTests() => Loggers.Fresh();

    public void Dispose()
    {
        // Forms are closed on the UI thread; ToList copies OpenForms first because closing a form
        // removes it from that collection.
        Ui.Do(() => { foreach (Form f in Application.OpenForms.OfType<FormViewData>().ToList()) f.Close(); });
        Ui.Disconnect();
    }

    /// <summary>
    /// Where the program keeps its copy of a file fetched from the logger, in the .cache folder of
    /// its current temp directory.
    /// </summary>
    internal static string Cache(string name) => Path.Combine(Blue.blxTemp.dirpath, ".cache", name);

    /// <summary>A command typed into the terminal; returns the terminal text once the worker is done.</summary>
    internal static string Terminal(string cmd)
    {
        FormBleTerminal term = BlueShellGlobal.BleTerminal;
        Ui.Do(() =>
        {
            // The command is put into textBoxCommand and the private key-press handler is called
            // with a carriage return, as pressing Enter would do.
            TextBox box = Ui.Find<TextBox>(term, "textBoxCommand");
            box.Text = cmd;
            Ui.Call(term, "TextBoxCommand_KeyPress", box, new KeyPressEventArgs('\r'));
        });
        return TerminalText();
    }

    /// <summary>The terminal text once the workers are done.</summary>
    internal static string TerminalText()
    {
        FormBleTerminal term = BlueShellGlobal.BleTerminal;
        // Waits up to 30 s for both workers to report zero, so the text holds the command's full
        // output.
        Ui.WaitFor(() => Blue.BlueWorkerGetBusyOrTimeleft(false) == 0 && BlueShellGlobal.WebWeb.WebWorkerGetBusyOrTimeleft() == 0, 30000);
        return Ui.Get(() =>
        {
            // The collection expression passes one null argument to TerminalWriteLine before the
            // terminal text is read.
            Ui.Call(term, "TerminalWriteLine", [null]);
            return Ui.Find<TextBox>(term, "textBoxTerminal").Text;
        });
    }

    [Fact]
    public void ScanListsLoggersAndOthersOnlyWithShowAll()
    {
        // Matches on the address parsed as hexadecimal and on the logger flag, read on the UI
        // thread.
        bool Seen(string adr, bool ltx) => Ui.Get(() => Blue.BleDevices.Any(d => d.BleAddr == Convert.ToUInt64(adr, 16) && d.isLtx == ltx));
        Ui.WaitFor(() => Seen(LTX1, true) && Seen(LTXPIN, true) && Seen(NODISK, true));
        // Without show-all the non-logger device stays absent even after all three loggers have
        // appeared.
        Assert.False(Seen(OTHER, false));
        Assert.Equal("LTX1", Ui.Get(() => Blue.BleDevices.First(d => d.BleAddr == Convert.ToUInt64(LTX1, 16)).DeviceName));

        void ShowAll(bool on) => Ui.Do(() =>
        {
            Ui.Find<CheckBox>(Ui.Main, "checkBoxShowAllDevices").Checked = on;
            // Setting Checked raises no Click, so the click handler is invoked directly after the
            // box changes.
            Ui.Call(Ui.Main, "CheckBoxShowAllDevices_Click", null, EventArgs.Empty);
        });
        ShowAll(true);
        Ui.WaitFor(() => Seen(OTHER, false));

        // A device unseen for more than 30 s drops out
        File.Delete(Loggers.File(OTHER, "device.ini"));
        // A TimeStampCnt of 31 is one past the 30 s limit; the wait then expects the device to
        // leave BleDevices.
        Ui.Do(() => Blue.BleDevices.First(d => d.BleAddr == Convert.ToUInt64(OTHER, 16)).TimeStampCnt = 31);
        Ui.WaitFor(() => !Seen(OTHER, false));
        ShowAll(false);
    }

    [Fact]
    public void ConnectIdentifiesAndShowsDeviceInfo()
    {
        Ui.Connect(LTX1);
        Assert.Equal(ConnectionStatus.FullConnected, Ui.Get(() => Ui.Main.constat));
        string h = Ui.History();
        // The Ui.L formats give the German texts the history holds; 174/174 shows total and new
        // data equal on a fresh copy.
        Assert.Contains(string.Format(Ui.L("Device Type: {0} Firmware: {1}"), 1101, "V1.2"), h);
        Assert.Contains(string.Format(Ui.L("Disk Size/Available: {0}/{1} kB"), 1024, 1023), h);
        Assert.Contains(Ui.L("Data (total/new)") + ": 174/174 Bytes", h);
        Assert.Contains(string.Format(Ui.L("Time Deviation to PC: {0} sec"), 0), h);

        // blxId holds what connect read: each file's length, flags and CRC, plus the iparam and
        // sysparam lines.
        BlueWorker.BlxId id = Blue.blxId;
        Assert.Equal(Convert.ToUInt64(LTX1, 16), id.MAC);
        Assert.Equal((uint)new FileInfo(Loggers.File(LTX1, "data.edt")).Length, id.FindFile("data.edt")!.Flen);
        Assert.True(id.FindFile("data.edt")!.UclFlag);
        byte[] ip = File.ReadAllBytes(Loggers.File(LTX1, "iparam.lxp"));
        // The stored CRC equals CalcCrc32 over the whole file, started from 0xffffffff.
        Assert.Equal(BlueWorker.CalcCrc32(ref ip, ip.Length, 0xffffffff), id.FindFile("iparam.lxp")!.FsCrc32);
        Assert.Equal(File.ReadAllLines(Loggers.File(LTX1, "iparam.lxp")), id.iparam);
        Assert.Equal("3.0", id.sysparam[15]);

        // The same button disconnects; the last history line says so, scanning resumes and the BLE
        // job button is usable again.
        Ui.Click("buttonConnectDisconnect");
        Assert.Equal(Ui.L("Disconnected"), Ui.LastLine());
        Ui.WaitFor(() => Ui.Get(() => Ui.Main.constat) == ConnectionStatus.Scanning);
        Assert.True(Ui.Get(() => Ui.Find<Button>(Ui.Main, "buttonBleJob").Enabled));
    }

    [Fact]
    public void PinIsAskedCheckedWithChallengeAndKept()
    {
        // Two answers for two PIN prompts: 1111 is refused with Wrong PIN, then 12345678 is
        // accepted and saved to device_pin.dat.
        Ui.Answer<FormInput>(f => { Ui.Find<TextBox>(f, "textBoxInput").Text = "1111"; Ui.Find<Button>(f, "buttonOk").PerformClick(); });
        Ui.Answer<FormInput>(f => { Ui.Find<TextBox>(f, "textBoxInput").Text = "12345678"; Ui.Find<Button>(f, "buttonOk").PerformClick(); });
        Ui.Connect(LTXPIN);
        Assert.Equal(ConnectionStatus.FullConnected, Ui.Get(() => Ui.Main.constat));
        Assert.Contains(Ui.L("Error") + ": " + Ui.L("Wrong PIN"), Ui.History());
        Assert.Equal("12345678", File.ReadAllText(Path.Combine(Blue.blxTemp.dirpath, "device_pin.dat")));

        // The kept PIN answers the next challenge: no prompt
        Ui.Disconnect();
        Ui.Connect(LTXPIN);
        Assert.Equal(ConnectionStatus.FullConnected, Ui.Get(() => Ui.Main.constat));

        // Without it the logger refuses
        File.Delete(Path.Combine(Blue.blxTemp.dirpath, "device_pin.dat"));
        // With the saved PIN deleted, identify run directly on the worker returns -10035.
        Assert.Equal(-10035, Ui.Worker(".identify"));
    }

    [Fact]
    public void LoggerWithoutDiskHasNoDiskJobs()
    {
        Ui.Connect(NODISK);
        Assert.Equal(ConnectionStatus.FullConnected, Ui.Get(() => Ui.Main.constat));
        // The NODISK sample identifies as a sensor; the missing disk shows in the terminal and the
        // Load and Parameter buttons stay disabled.
        Assert.Contains(Ui.L("Device is an 'Open-SDI12-Blue' Sensor"), Ui.History());
        Assert.Contains("Info: Device has no (valid) Disk", TerminalText());
        Assert.False(Ui.Get(() => Ui.Find<Button>(Ui.Main, "buttonLoadToDisk").Enabled));
        Assert.False(Ui.Get(() => Ui.Find<Button>(Ui.Main, "buttonParameters").Enabled));

        // Firmware to a logger without disk: memory put at 0x48000, then reset
        string fw = Path.Combine(Loggers.Dir, "fw.bin");
        // 5000 bytes of i*7 cut to a byte, so every position has a known value to compare.
        byte[] image = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(fw, image);
        Assert.Contains("Sent 5000 Bytes", Terminal(".memput " + fw));
        byte[] mem = File.ReadAllBytes(Loggers.File(NODISK, "memory.bin"));
        // memory.bin holds the image at offset 0x48000 (294912) and 0xFF in the very next byte, so
        // nothing past the 5000 bytes was written.
        Assert.Equal(image, mem.Skip(0x48000).Take(5000));
        Assert.Equal(0xFF, mem[0x48000 + 5000]);
        // After .reset the program drops the link itself, goes back to scanning and logs an
        // automatic disconnect.
        Terminal(".reset");
        Ui.WaitFor(() => Ui.Get(() => Ui.Main.constat) == ConnectionStatus.Scanning);
        Assert.Contains(Ui.L("Disconnected (Auto)"), Ui.History());
    }

    [Fact]
    public void SynchroniseSetsDeviceClock()
    {
        // A ClockOffset of -4000 in device.ini makes connect report a 4000 s deviation;
        // Synchronise brings the offset within one second of zero.
        Loggers.SetSetting(LTX1, "ClockOffset", "-4000");
        Ui.Connect(LTX1);
        Assert.Contains(string.Format(Ui.L("Time Deviation to PC: {0} sec"), 4000), Ui.History());
        Ui.Click("buttonSynchonise");
        Assert.Equal(string.Format(Ui.L("Time Deviation to PC: {0} sec"), 0), Ui.LastLine());
        Assert.InRange(long.Parse(Loggers.Setting(LTX1, "ClockOffset")), -1, 1);
    }

    [Fact]
    public void MeasureShowsChannelsBatteryAndAlarms()
    {
        Ui.Connect(LTX1);
        Ui.Click("buttonDisplayMeasure");
        // floatTrenner stands in place of the decimal point, so the expected texts follow the
        // program's number format.
        string ft = BlueShellGlobal.floatTrenner;
        string h = Ui.History();
        Assert.Contains("#0: 21" + ft + "50 oC", h);
        Assert.Contains("#1: " + Ui.L("(ALARM)") + " 85" + ft + "3 %rH", h);
        // The H90 line shows 3.61 V and 50.8 % with the same separator; the sample yields four
        // entries in blxTemp.measures.
        Assert.Contains("H90 3" + ft + "61 V(50" + ft + "8%)", h);
        Assert.Equal(4, Blue.blxTemp.measures.Count);
    }

    [Fact]
    public void LoadToDiskAllThenOnlyNew()
    {
        Ui.Connect(LTX1);
        // buttonAll fetches the whole data.edt: the cache copy equals the logger's bytes and
        // exactly one LTX1_*.edt file is written.
        Ui.Answer<FormUpload>(f => Ui.Find<Button>(f, "buttonAll").PerformClick());
        Ui.Click("buttonLoadToDisk");
        byte[] logged = File.ReadAllBytes(Loggers.File(LTX1, "data.edt"));
        Assert.Equal(logged, File.ReadAllBytes(Cache("data.edt")));
        string edt = Directory.GetFiles(Blue.blxTemp.dirpath, "LTX1_*.edt").Single();
        string text = File.ReadAllText(edt);
        // The EDT file starts with the MAC padded to 16 hex digits, the name and NOWUTC, and ends
        // with the raw data; AutoExportCSV from blueshell.ini adds a CSV of the same base name.
        Assert.StartsWith("<MAC: 0000D3A1C0FFEE01>\n<NAME: LTX1>\n<NOWUTC: ", text);
        Assert.EndsWith(Encoding.ASCII.GetString(logged), text);
        Assert.Contains(Ui.L("Data File") + " (174 Bytes): file:" + Path.GetFullPath(edt), Ui.History());
        Assert.True(File.Exists(Path.Combine(Loggers.Dir, "data", "export", Path.GetFileNameWithoutExtension(edt) + ".csv")));

        // New lines on the logger: only those are fetched
        Thread.Sleep(1000);
        // Each added line is 21 characters, 42 bytes in all; the incremental load moves just
        // these, and the cache matches the logger again.
        string added = "!+600 0:21.10 1:46.0\n!+600 0:21.00 1:46.1\n";
        File.AppendAllText(Loggers.File(LTX1, "data.edt"), added);
        Ui.Answer<FormUpload>(f => Ui.Find<Button>(f, "buttonIncremental").PerformClick());
        Ui.Click("buttonLoadToDisk");
        Assert.Equal(added.Length, Blue.blxTemp.transferredLenSum);
        Assert.Equal(File.ReadAllBytes(Loggers.File(LTX1, "data.edt")), File.ReadAllBytes(Cache("data.edt")));
        // Max picks the lexically last LTX1_*.edt name, which must end with the added lines.
        Assert.EndsWith(added, File.ReadAllText(Directory.GetFiles(Blue.blxTemp.dirpath, "LTX1_*.edt").Max()));
    }

    [Fact]
    public void ClearDeviceMemoryAfterDiskCheckError()
    {
        // DiskError -137 in device.ini makes connect report a critical disk check error.
        Loggers.SetSetting(LTX1, "DiskError", "-137");
        Ui.Connect(LTX1);
        Assert.Contains(string.Format(Ui.L("FlashDisk Check Error({0})"), -137) + Ui.L("(Critical)"), Ui.History());
        var seen = new List<string>();
        // FormClearDevice gets its clear box ticked and OK, then the one message box is answered
        // Yes and its text recorded in seen.
        Ui.Answer<FormClearDevice>(f => { Ui.Find<CheckBox>(f, "checkBoxClear").Checked = true; Ui.Find<Button>(f, "buttonOk").PerformClick(); });
        Ui.AnswerMessage(seen, "Yes");
        Ui.Click("buttonClearDevice");
        Assert.Equal([Ui.L("Clean FlashDisk from Errors?")], seen);
        Assert.Equal(Ui.L("Device cleared"), Ui.LastLine());
        // Clearing removed data.edt on the logger and set DiskError back to 0.
        Assert.False(File.Exists(Loggers.File(LTX1, "data.edt")));
        Assert.Equal("0", Loggers.Setting(LTX1, "DiskError"));
    }

    [Fact]
    public void TerminalCommandsAndFirmwareUpdate()
    {
        // Each call returns the whole terminal text so far, so Contains only checks that the new
        // output is present.
        Assert.Contains("BleAdr:D3A1C0FFEE01 'LTX1'", Terminal(".devicelist"));
        Assert.Contains("Connected", Terminal(".connect " + LTX1));
        Assert.Contains("Device Typ:1101 Firmware:V1.2", Terminal(".identify"));
        Assert.Contains("'sys_param.lxp' Len: ", Terminal("v"));
        Assert.Contains("Get File 'iparam.lxp'", Terminal(".get iparam.lxp"));
        Assert.Equal(File.ReadAllBytes(Loggers.File(LTX1, "iparam.lxp")), File.ReadAllBytes(Cache("iparam.lxp")));
        // An unknown command ends with ERROR -256; '*' sends it again, so the text then holds two
        // such lines.
        Assert.Contains("(End):ERROR: -256", Terminal("xyz"));
        int n = Terminal("*").Split('\n').Count(l => l.Contains("(End):ERROR: -256"));
        Assert.Equal(2, n);

        // Firmware update: put of the .sec file, then reset
        string fw = Path.Combine(Loggers.Dir, "new.sec");
        File.WriteAllBytes(fw, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
        // .put copies the local file byte for byte to the logger as _firmware.sec; .reset then
        // ends the connection.
        Assert.Contains("Put 3000 Bytes", Terminal(".put " + fw));
        Assert.Equal(File.ReadAllBytes(fw), File.ReadAllBytes(Loggers.File(LTX1, "_firmware.sec")));
        Assert.Contains("Disconnected", Terminal(".reset"));
        Assert.False(Blue.BlueIsConnected());
    }

    [Fact]
    public void LoggerMessagesReachHistory()
    {
        Ui.Connect(LTX1);
        Ui.Do(() => Ui.Find<CheckBox>(Ui.Main, "checkBoxRssiPing").Checked = true);   // RSSI updates beep
        // After these five lines the history must show motion count 3 with next measure in 60 s, a
        // measure waiting at most 10 s, the battery info and Disconnect soon, and currentRssi must
        // become -44.
        File.WriteAllLines(Loggers.File(LTX1, "messages.txt"), ["~M3 60", "~Z1 10", "~!Battery changed", "~X", "R:-44"]);
        string motion = string.Format(Ui.L("Device Motion (Count:{0})"), 3) + ", " + string.Format(Ui.L("Next Measure in {0} sec"), 60);
        Ui.WaitFor(() => Ui.History().Contains(Ui.L("Disconnect soon")) && Ui.Get(() => Ui.Main.currentRssi) == -44);
        string h = Ui.History();
        Assert.Contains(motion, h);
        Assert.Contains(Ui.L("Measure") + ", " + string.Format(Ui.L("Wait max. {0} sec"), 10), h);
        Assert.Contains("Info: Battery changed", h);

        // A DROP line ends the link from the logger side; the program logs an automatic disconnect
        // and scans again.
        File.WriteAllLines(Loggers.File(LTX1, "messages.txt"), ["DROP"]);
        Ui.WaitFor(() => Ui.History().Contains(Ui.L("Disconnected (Auto)")));
        Ui.WaitFor(() => Ui.Get(() => Ui.Main.constat) == ConnectionStatus.Scanning);
        Ui.Do(() => Ui.Find<CheckBox>(Ui.Main, "checkBoxRssiPing").Checked = false);
    }

    [Fact]
    public void SessionLogHoldsHistoryAndTerminalLines()
    {
        Assert.True(BlueShellGlobal.writeLog);
        Ui.Do(() => Ui.Main.MemoWriteLine("History line for the log"));
        Terminal("help");
        // The history line and the help output of the terminal go into the session file named
        // here.
        string file = BlueShellGlobal.SessionFileName!;
        Ui.Do(() =>
        {
            // writeLog is off while SessionLogLine writes and back on afterwards; the file must
            // then hold the history line with its '| ' prefix and the program's banner.
            BlueShellGlobal.writeLog = false;
            BlueShellGlobal.SessionLogLine("last line");
            BlueShellGlobal.writeLog = true;
        });
        string log = File.ReadAllText(file);
        Assert.Contains("| History line for the log", log);
        Assert.Contains("BlueShell - (C)GalraVio.example", log);
    }

    // ***** Rules the upload rests on *****

    [Fact]
    public void RotatedDataShiftsCacheToOld()
    {
        // Entry 17 of sys_param.lxp becomes 1000; after a full upload, 50 lines of 21 bytes (1050)
        // are appended to the 174, and the incremental upload must shift the cache file to
        // data.edt.old.
        string[] sys = File.ReadAllLines(Loggers.File(LTX1, "sys_param.lxp"));
        sys[17] = "1000";
        File.WriteAllLines(Loggers.File(LTX1, "sys_param.lxp"), sys);
        Ui.Connect(LTX1);
        Assert.Equal(0, Ui.Worker(".upload"));
        File.AppendAllText(Loggers.File(LTX1, "data.edt"), string.Concat(Enumerable.Repeat("!+600 0:21.10 1:46.0\n", 50)));
        Assert.Equal(0, Ui.Worker(".upload 1"));
        Assert.Contains("Shift 'data.edt'->'data.edt.old'", TerminalText());
        Assert.False(File.Exists(Cache("data.edt")));
        // The cached .old copy equals the logger's data.edt.old and gets its own meta file naming
        // it.
        Assert.Equal(File.ReadAllBytes(Loggers.File(LTX1, "data.edt.old")), File.ReadAllBytes(Cache("data.edt.old")));
        Assert.Contains("\"Fname\":\"data.edt.old\"", File.ReadAllText(Cache(".meta/data.edt.old.meta")));
    }

    [Fact]
    public void ChangedFileOnLoggerIsRefused()
    {
        Ui.Connect(LTX1);
        // Date changed since the directory was read
        Loggers.SetSetting(LTX1, "Date:data.edt", "1700000000");
        Assert.Equal(-10042, Ui.Worker(".get data.edt"));

        // Bytes that do not match the directory's CRC (same length and date)
        byte[] ip = File.ReadAllBytes(Loggers.File(LTX1, "iparam.lxp"));
        // One changed byte keeps length and date; with the cache copy deleted, .get must fetch,
        // returns -10046 and keeps the bytes as iparam.lxp_ErrorCRC.
        ip[1] = (byte)'2';
        File.WriteAllBytes(Loggers.File(LTX1, "iparam.lxp"), ip);
        File.Delete(Cache("iparam.lxp"));
        Assert.Equal(-10046, Ui.Worker(".get iparam.lxp"));
        Assert.True(File.Exists(Cache("iparam.lxp_ErrorCRC")));
    }
}
