// Stand-in for the BLE loggers ("LTX" devices) behind the radio. Each subfolder of the folder named by the
// environment variable BLUESHELL_LOGGERS, named by its BLE address in hex, is one logger: device.ini (key TAB
// value, as blueshell.ini) holds its settings and the state it keeps (clock offset, boot time, format date, file
// dates); every other file is a file on the logger's disk. It answers BlueWorker's commands as
// shared/device-protocol.md describes. A tester raises the logger's own messages by writing lines to
// messages.txt in its folder: reply lines such as "~M1 60", "~Z1 10", "~!text", "~X"; "R:<rssi>" (an info frame);
// "DROP" (the link drops).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace BleStandIn;

internal sealed class SimLogger
{
    internal static readonly Guid NusService = new("5c170001-b5a3-f393-e0a9-a37f42997c22");
    internal static readonly Guid NusWrite = new("5c170002-b5a3-f393-e0a9-a37f42997c22");
    internal static readonly Guid NusNotify = new("5c170003-b5a3-f393-e0a9-a37f42997c22");
    private const byte CMD = 0x10, BINBLK_IN = 0x11, INFO = 0x20, REPLY_END = 0x21, BINBLK_OUT = 0x22, REPLY = 0x23;
    private const string SETTINGS = "device.ini", MESSAGES = "messages.txt", MEMORY = "memory.bin";
    private const string DATA = "data.edt", DATA_OLD = "data.edt.old";
    private static readonly ConcurrentDictionary<string, SimLogger> loggers = new();   // by folder

    internal readonly ulong Address;
    private readonly string dir;
    private BluetoothLEDevice? device;
    private BlockingCollection<byte[]>? inbox;
    internal GattCharacteristic? Notifier;

    // Link state, new at each connect
    private bool authed;
    private string challenge = "";
    private int speed;
    private string selected = "";
    private string putFile = "";
    private long putPos;
    private List<byte>? put;

    private SimLogger(ulong address, string dir)
    {
        Address = address;
        this.dir = dir;
    }

    internal static IEnumerable<SimLogger> All()
    {
        string? root = Environment.GetEnvironmentVariable("BLUESHELL_LOGGERS");
        if (root == null || !Directory.Exists(root)) yield break;
        foreach (string d in Directory.GetDirectories(root).OrderBy(d => d))
        {
            if (ulong.TryParse(Path.GetFileName(d), System.Globalization.NumberStyles.HexNumber, null, out ulong adr) && File.Exists(Path.Combine(d, SETTINGS)))
                yield return loggers.GetOrAdd(d, _ => new SimLogger(adr, d));
        }
    }

    internal bool Connected => device != null;
    internal bool IsLtx => Setting("LTX") == "1";
    internal string Setting(string key) => ReadSettings().TryGetValue(key, out string? v) ? v : "";
    internal int IntSetting(string key, int preset) => int.TryParse(Setting(key), out int v) ? v : preset;

    private Dictionary<string, string> ReadSettings()
    {
        var s = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(Path.Combine(dir, SETTINGS)))
        {
            string[] kv = line.Split('\t');
            if (kv.Length > 1 && kv[0].Length > 0) s[kv[0]] = kv[1].Trim();
        }
        return s;
    }

    private void WriteSettings(Dictionary<string, string> s) =>
        File.WriteAllLines(Path.Combine(dir, SETTINGS), s.Select(kv => kv.Key + "\t" + kv.Value));

    private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    // ***** Link *****
    internal bool Connect(BluetoothLEDevice dev)
    {
        lock (this)
        {
            if (device != null) return false;
            device = dev;
            inbox = new BlockingCollection<byte[]>();
            authed = false; challenge = ""; speed = 60; selected = ""; put = null;
            var box = inbox;
            new Thread(() => Run(box)) { IsBackground = true }.Start();
            return true;
        }
    }

    internal void Disconnect(BluetoothLEDevice dev)
    {
        lock (this)
        {
            if (device != dev) return;
            device = null;
            Notifier = null;
            inbox?.CompleteAdding();
        }
    }

    private void Drop()
    {
        BluetoothLEDevice? dev = device;
        if (dev == null) return;
        Disconnect(dev);
        dev.SetStatus(BluetoothConnectionStatus.Disconnected);
    }

    internal bool Receive(byte[] frame)
    {
        try
        {
            inbox!.Add(frame);
            return device != null;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    private void Run(BlockingCollection<byte[]> box)
    {
        DateTime nextRssi = DateTime.UtcNow.AddSeconds(1);
        while (!box.IsCompleted)
        {
            try
            {
                if (box.TryTake(out byte[]? frame, 200))
                {
                    if (frame.Length < 2 || frame[0] != frame.Length - 2) continue;
                    if (frame[1] == CMD) Command(Encoding.ASCII.GetString(frame, 2, frame.Length - 2));
                    else if (frame[1] == BINBLK_IN) put?.AddRange(frame.Skip(2));
                }
                else if (device != null)
                {
                    Messages();
                    if (DateTime.UtcNow > nextRssi)
                    {
                        Send(INFO, "R:" + IntSetting("RSSI", -60));
                        nextRssi = DateTime.UtcNow.AddSeconds(5);
                    }
                }
            }
            catch (Exception e)
            {
                Send(REPLY_END, "ERROR: -256 " + e.Message);
            }
        }
    }

    private void Send(byte type, string text) => Send(type, Encoding.ASCII.GetBytes(text));

    private void Send(byte type, byte[] payload)
    {
        byte[] frame = new byte[payload.Length + 2];
        frame[0] = (byte)payload.Length;
        frame[1] = type;
        payload.CopyTo(frame, 2);
        Notifier?.Notify(frame);
    }

    private void Line(string line) => Send(REPLY, line);
    private void End(int code) => Send(REPLY_END, code == 0 ? "OK" : "ERROR: " + code);

    private void Messages()
    {
        string path = Path.Combine(dir, MESSAGES);
        if (!File.Exists(path)) return;
        string[] lines = File.ReadAllLines(path);
        File.Delete(path);
        foreach (string line in lines.Where(l => l.Length > 0))
        {
            if (line == "DROP") { Drop(); return; }
            Send(line.StartsWith("R:") ? INFO : REPLY, line);
        }
    }

    // ***** Commands *****
    private void Command(string cmd)
    {
        var s = ReadSettings();
        string Setting(string key) => s.TryGetValue(key, out string? v) ? v : "";
        int IntSetting(string key, int preset) => int.TryParse(Setting(key), out int v) ? v : preset;
        string pin = Setting("PIN");
        bool disk = IntSetting("DiskSize", 0) > 0;
        int code = 0;

        if (cmd == "~")
        {
            authed = false;
            challenge = pin.Length > 0 && Setting("Challenge") == "1" ? new Random().Next().ToString("X8") : "";
            Line("~B:" + IntSetting("MTU", 247) + " " + Address.ToString("X"));
            if (challenge.Length > 0) Line("~A:" + challenge);
        }
        else if (cmd.StartsWith("/"))
        {
            string expected = challenge.Length > 0 ? Response(uint.Parse(pin), challenge) : pin;
            authed = pin.Length == 0 || string.Equals(cmd.Substring(1), expected, StringComparison.OrdinalIgnoreCase);
            if (authed)
                Line("~V:" + Setting("Type") + " " + Setting("Firmware") + " " + IntSetting("Bootloader", 0) + " " + IntSetting("CPU", 0) + " " + IntSetting("Internet", 0));
            else
            {
                Line("~E:PIN");
                code = -1;
            }
        }
        else if (!authed)
            code = -256;
        else if (cmd == "") { }
        else if (cmd == "CS") Line("~C:" + (speed = 60) + " 0");
        else if (cmd == "C") Line("~C:" + speed + " 0");
        else if (cmd.StartsWith("C") && int.TryParse(cmd.Substring(1), out int fast))
        {
            if (fast < 50) speed = fast;
            Line("~C:" + speed + " " + (fast < 50 ? 0 : -1));
        }
        else if (cmd == "T" || cmd.StartsWith("T "))
        {
            if (cmd.Length > 2) s["ClockOffset"] = (long.Parse(cmd.Substring(2)) - Now).ToString();
            long devTime = Now + (s.TryGetValue("ClockOffset", out string? o) ? long.Parse(o) : 0);
            Line("~T:" + devTime + " " + (Now - Stamp(s, "BootTime")) + " " + (disk ? NextMeasure(devTime) : 0));
        }
        else if (cmd == "e1")
        {
            Line("~e1 1000");
            Thread.Sleep(1000);
            foreach (string m in Setting("Measure").Split('|').Where(m => m.Trim().Length > 0)) Line("~" + m.Trim());
        }
        else if (cmd == "R")
        {
            s["BootTime"] = Now.ToString();
            WriteSettings(s);
            End(0);
            Thread.Sleep(100);
            Drop();
            return;
        }
        else if (cmd.StartsWith("K:") || cmd.StartsWith("I:"))
        {
            long pos = long.Parse(cmd.Substring(2).Split(' ')[0]);
            if (cmd[0] == 'K') WriteMemory(pos, Enumerable.Repeat((byte)0xFF, 4096).ToArray());
            else { putFile = MEMORY; putPos = pos; put = new List<byte>(); }
        }
        else if (cmd == "L")
        {
            if (put == null) code = -117;
            else
            {
                Line("~L:" + put.Count);
                if (putFile == MEMORY) WriteMemory(putPos, put.ToArray());
                else
                {
                    File.WriteAllBytes(Path.Combine(dir, putFile), put.ToArray());
                    s["Date:" + putFile] = Now.ToString();
                }
                put = null;
            }
        }
        else if (!disk)
            code = -273;
        else if (cmd == "v")
        {
            Rotate(s);
            string[] files = Files();
            long used = files.Sum(f => new FileInfo(Path.Combine(dir, f)).Length);
            Line("~DS:" + IntSetting("DiskSize", 0) + " AV:" + (IntSetting("DiskSize", 0) - used) + " FD:" + Stamp(s, "Formatted"));
            foreach (string f in files)
            {
                byte[] bytes = File.ReadAllBytes(Path.Combine(dir, f));
                // data.edt is unclosed (the logger writes to it): it has no CRC yet
                Line("~\"" + f + "\" L:" + bytes.Length + (f == DATA ? "" : " CR:" + Crc32(bytes).ToString("X8")) + " T:" + Stamp(s, "Date:" + f) + (f == DATA ? " UC" : ""));
            }
        }
        else if (cmd == "V")
            code = IntSetting("DiskError", 0);
        else if (cmd == "X" || cmd == "Y")
        {
            string path = Path.Combine(dir, cmd == "X" ? "iparam.lxp" : "sys_param.lxp");
            if (!File.Exists(path)) code = -124;
            else
            {
                string[] lines = File.ReadAllLines(path);
                if (lines.Length < 19 || lines[0] != (cmd == "X" ? "@100" : "@200")) code = -4011;
            }
        }
        else if (cmd.StartsWith("N:"))
        {
            selected = cmd.Substring(2);
            if (!Files().Contains(selected)) code = -124;
            else Line("~N:" + new FileInfo(Path.Combine(dir, selected)).Length + " " + Stamp(s, "Date:" + selected));
        }
        else if (cmd.StartsWith("G "))
        {
            string[] w = cmd.Split(' ');
            int len = int.Parse(w[1]), pos = int.Parse(w[2]);
            byte[] bytes = Files().Contains(selected) ? File.ReadAllBytes(Path.Combine(dir, selected)) : [];
            if (len <= 0 || pos < 0 || pos + len > bytes.Length) code = -119;
            else
            {
                Line("~G:" + len + " " + pos);
                int block = (IntSetting("MTU", 247) - 2) & ~3;
                for (int i = pos; i < pos + len; i += block)
                    Send(BINBLK_OUT, bytes.Skip(i).Take(Math.Min(block, pos + len - i)).ToArray());
            }
        }
        else if (cmd.StartsWith("P:") || cmd.StartsWith("P!:"))
        {
            putFile = cmd.Substring(cmd.IndexOf(':') + 1);
            if (putFile.Length == 0 || putFile.Length > 21 || putFile.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || putFile == SETTINGS || putFile == MESSAGES || putFile == MEMORY) code = -110;
            else { putPos = -1; put = new List<byte>(); }
        }
        else if (cmd == "n" || cmd == "n1")
        {
            foreach (string f in new[] { DATA, DATA_OLD })
            {
                File.Delete(Path.Combine(dir, f));
                s.Remove("Date:" + f);
            }
            if (cmd == "n1") s["DiskError"] = "0";
        }
        else
            code = -256;

        WriteSettings(s);
        End(code);
    }

    private string[] Files() =>
        Directory.GetFiles(dir).Select(Path.GetFileName).Where(f => f != SETTINGS && f != MESSAGES && f != MEMORY).OrderBy(f => f).ToArray();

    /// <summary>A stored time stamp, set to now when the key is new (a file's date when it is first seen).</summary>
    private static long Stamp(Dictionary<string, string> s, string key)
    {
        if (!s.ContainsKey(key)) s[key] = Now.ToString();
        return long.Parse(s[key]);
    }

    private string[] Param(string name)
    {
        string path = Path.Combine(dir, name);
        return File.Exists(path) ? File.ReadAllLines(path) : [];
    }

    private static int ParamInt(string[] lines, int idx) => lines.Length > idx && int.TryParse(lines[idx], out int v) ? v : 0;

    /// <summary>Ring mode (iparam line 12, bit 1): data.edt becomes data.edt.old when it reaches MAX_RING_SIZE
    /// (sys_param line 17); data.edt.old keeps the date data.edt had.</summary>
    private void Rotate(Dictionary<string, string> s)
    {
        foreach (string key in s.Keys.Where(k => k.StartsWith("Date:") && !File.Exists(Path.Combine(dir, k.Substring(5)))).ToList()) s.Remove(key);
        int ring = ParamInt(Param("sys_param.lxp"), 17);
        string data = Path.Combine(dir, DATA);
        if ((ParamInt(Param("iparam.lxp"), 12) & 2) == 0 || ring <= 0 || !File.Exists(data) || new FileInfo(data).Length < ring) return;
        File.Delete(Path.Combine(dir, DATA_OLD));
        File.Move(data, Path.Combine(dir, DATA_OLD));
        s["Date:" + DATA_OLD] = Stamp(s, "Date:" + DATA).ToString();
        s.Remove("Date:" + DATA);
    }

    /// <summary>Next measure time: periods (iparam line 6) with their offset (line 7), counted in local time
    /// (UTC offset, line 11); 0 when recording (line 12, bit 0) is off.</summary>
    private long NextMeasure(long devTime)
    {
        string[] ip = Param("iparam.lxp");
        int period = ParamInt(ip, 6), offset = ParamInt(ip, 7), utc = ParamInt(ip, 11);
        if ((ParamInt(ip, 12) & 1) == 0 || period <= 0) return 0;
        long local = devTime + utc;
        return ((local - offset) / period + 1) * period + offset - utc;
    }

    private void WriteMemory(long pos, byte[] bytes)
    {
        using var f = new FileStream(Path.Combine(dir, MEMORY), FileMode.OpenOrCreate);
        f.Position = pos;
        f.Write(bytes, 0, bytes.Length);
    }

    internal static uint Crc32(byte[] bytes)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in bytes)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return crc;
    }

    /// <summary>The logger's side of the PIN challenge: AES-128 (ECB) of the challenge, keyed with the PIN as 8 hex
    /// digits; the first 4 bytes of the cipher block as hex.</summary>
    private static string Response(uint pin, string challenge)
    {
        byte[] key = new byte[16], block = new byte[16];
        Encoding.ASCII.GetBytes(pin.ToString("X8")).CopyTo(key, 0);
        Encoding.ASCII.GetBytes(challenge).CopyTo(block, 0);
        using Aes aes = Aes.Create();
        aes.Key = key;
        aes.Mode = CipherMode.ECB;
        aes.Padding = PaddingMode.None;
        byte[] c = aes.CreateEncryptor().TransformFinalBlock(block, 0, 16);
        return BitConverter.ToString(c, 0, 4).Replace("-", "");
    }
}
