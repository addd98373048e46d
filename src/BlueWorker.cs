/*
 * Drives a Bluetooth LE link to devices that expose one custom GATT service. It scans
 * advertisements, connects, authenticates with a PIN or a challenge response, and runs text
 * commands and file transfers. A GUI-side caller starts one job at a time through
 * BlueWorkerDirectCmd, which passes the command string to a BackgroundWorker.
 * BackgroundBLECom_DoWork dispatches it to a Worker* method and blocks on that method's task.
 * Every device command goes out as a framed write in WorkerNusExecuteCmd, which polls NusCmdActive
 * and WorkerTimeleft until the notification handler, through ParseBlueReply, sees the end reply
 * and fills the shared blxId and blxTemp objects that the workers read next. The caller polls
 * BlueWorkerGetBusyOrTimeleft and then reads WorkerResult and WorkerExtResult.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace BlueShell
{
    /// <summary>
    /// Keeps all link, transfer and device state in fields shared by the notification handler and
    /// the running background job. BlueWorkerDirectCmd refuses a new job while the BackgroundWorker
    /// is busy, so only one job touches this state at a time.
    /// </summary>
    class BlueWorker
    {
        /// <summary>
        /// At 0, terminal output is limited to reply lines that no reply case has already printed.
        /// Above 0, every reply line and every worker command is echoed with a DBG or Worker
        /// prefix. Above 1, each command frame sent to the device is printed as well.
        /// </summary>
        internal int debugLevel = 0;

        /// <summary>
        /// Frame type codes, carried in the second byte of every frame; the first byte holds the
        /// payload length. BB_BLE_CMD and BB_BLE_BINBLK_IN are written to the device. The other
        /// four arrive by notification and are routed in NusNotifyCharacteristic_ValueChanged.
        /// </summary>
        const int BB_BLE_CMD = 0x10;
        const int BB_BLE_BINBLK_IN = 0x11;
        const int BB_BLE_INFO = 0x20;
        const int BB_BLE_REPLY_END = 0x21;
        const int BB_BLE_BINBLK_OUT = 0x22;
        const int BB_BLE_REPLY_INTERM = 0x23;

        private readonly BluetoothLEAdvertisementWatcher watcher;
        /// <summary>
        /// Records whether watcher was started, because StopAdvScanner must stop only a running
        /// watcher.
        /// </summary>
        private bool watcherRunning = false;
        /// <summary>
        /// When true, advertisements without the service UUID are also listed, but only if they
        /// carry a local name; unnamed foreign devices are still skipped.
        /// </summary>
        private bool scanall;
        /// <summary>
        /// Runs one job at a time. Its DoWork handler waits on async tasks with .Result, so each
        /// job occupies a pool thread until it ends.
        /// </summary>
        private readonly BackgroundWorker backgroundBLECom;
        /// <summary>
        /// Set only when WorkerConnectTo finishes with the service and both characteristics found.
        /// The connection status handler uses it to tell an established link from the first
        /// Connected event, and BlueIsConnected requires it.
        /// </summary>
        private bool blueWorkerPublicConnectedStatus = false;
        /// <summary>
        /// Boundary for the speed value the device reports. Above it counts as slow and below it as
        /// fast; ConnectionSlow and ConnectionFast compare against it, and WorkerConnectTo assumes
        /// this value after each connect.
        /// </summary>
        const int BLE_SPEED_FASTSLOW = 50;
        /// <summary>
        /// XOR value applied in CalcCrc32's right-shifting bit loop whenever a 1 bit is shifted
        /// out.
        /// </summary>
        const uint POLY32 = 0xedb88320;

        /// <summary>
        /// Identify the device service in advertisements and, in WorkerConnectTo, the service plus
        /// its write characteristic and its notify characteristic.
        /// </summary>
        private readonly Guid NUS_SERVICE_UUID = new("5c170001-b5a3-f393-e0a9-a37f42997c22");
        private readonly Guid NUS_DATA_CHARA_WRITE = new("5c170002-b5a3-f393-e0a9-a37f42997c22");
        private readonly Guid NUS_DATA_CHARA_READ_NOTI = new("5c170003-b5a3-f393-e0a9-a37f42997c22");

        /// <summary>
        /// True while a command waits for its end reply. WorkerNusExecuteCmd sets it and spins on
        /// it; ParseBlueReply clears it on BB_BLE_REPLY_END or on an exception, and a timeout, a
        /// failed write or a new connect clear it too.
        /// </summary>
        private bool NusCmdActive = false;
        /// <summary>
        /// Scan results with one entry per Bluetooth address, filled by OnAdvertisementReceived and
        /// cleared by StartAdvScanner.
        /// </summary>
        internal List<BleDevice> BleDevices = new List<BleDevice>();
        /// <summary>
        /// Keeps the last non-empty local name seen for each address, so a later advertisement
        /// without a name can still be listed under it. It is emptied when a new address arrives
        /// while it holds more than 10000 entries.
        /// </summary>
        internal Dictionary<ulong, string> BleNamesBackup = new Dictionary<ulong, string>(); // Backup BT devices names

        /// <summary>
        /// Address used for connects and reconnects. Set by '.connect' with a MAC or by
        /// WorkerConnectTo with a non-zero argument, and kept across disconnects so '.connect'
        /// without an argument can reuse it.
        /// </summary>
        private UInt64 currentBleAdr;
        private GattDeviceService? nusDeviceService = null;
        private GattCharacteristic? nusWriteCharacteristic = null;
        private GattCharacteristic? nusNotifyCharacteristic = null;
        private BluetoothLEDevice? bluetoothLeDevice = null;

        // *** Status for WORKER ***
        private int WorkerResult;
        /// <summary>
        /// Device result code from the end reply. Filled only when the job itself returned OK and
        /// the device reported something other than OK or the -10036 sentinel.
        /// </summary>
        private int WorkerExtResult;
        /// <summary>
        /// Milliseconds left before the running command times out, shared by several threads.
        /// WorkerNusExecuteCmd counts it down, reply handling raises it, connect steps lower it,
        /// and 0 tells pollers the job is over.
        /// </summary>
        private int WorkerTimeleft;
        /// <summary>
        /// Set by BlueWorkerCancel or by a disconnect after a completed connect. The command wait,
        /// transfer loops and '.sleep' check it and end with -10000; only BlueWorkerDirectCmd
        /// clears it.
        /// </summary>
        private bool WorkerCancelRequest;

        // *** BLX Update vars ***
        internal class BlxTemp
        {
            /// <summary>
            /// WorkerGetDeviceInfo presets -148 and, when a disk is present, replaces it with the
            /// end code of the 'V' command. For device types below 1000 with no disk and end code
            /// -273 it is set to 0.
            /// </summary>
            internal int diskCheckResultCode = 0;
            internal uint alarmBits=0;              // (global) Alarm bits
            internal uint nowTime = 0;              // (Global) Get actual 32 Bit Unix-Timestamp (seconds)
            internal uint unixDeviceTime = 0;       // (Global) Get RTC UTC Time (Partial, precission is sec).  [~]
            internal uint runDeviceTime = 0;        // Current Run time
            internal uint nextMeasureTS = 0;        // If Measurements active: Next Measurement Timestamp

            internal string datapath = "";
            internal string dirpath = "";
            internal int linecounter = 0;

            internal int infileFileLen = 0;         // Length of File on client
            internal int infileFileCtime = 0;       // Creation time of File on client
            internal int infileExpLen = 0;          // Length to Expect to receive
            internal int infilePos0 = 0;            // Data Read Start (0 for whole file)
            internal int infileReadLen = 0;         // Eead Data length in Bytes
            internal long infileT0 = 0;             // Read T0 (start) in msec
            internal long infileInfottime = 0;      // next infofoutput tx time in msec
            /// <summary>
            /// Allocated by the '~G' reply at the expected length. Each BB_BLE_BINBLK_OUT frame is
            /// copied in at infileReadLen, so more bytes than announced make Buffer.BlockCopy throw
            /// inside the notification handler.
            /// </summary>
            internal byte[] infileBytebuf = Array.Empty<byte>(); // Byte buffer for Data

            internal int transferredLen = 0;           // Len transferred in L Repoort
            internal int transferredLenSum = 0;        // all transferred Data
            internal double transferProc = 0;          // full Transfer progress in %
            internal double transferMaxLen = 0;        // max Transferlen

            internal int busyReason = 0;            // if Busy: Busy Reason
            internal int busyForSec = 0;            // if Busy: Busy-Time for next x sec

            /// <summary>
            /// Restarted at each connect. Gives the millisecond base for transfer timing and for
            /// the once-per-second progress lines.
            /// </summary>
            internal Stopwatch bleStopwatch = new Stopwatch();
            /// <summary>
            /// Last speed value from a '~C' reply. WorkerConnectTo resets it to BLE_SPEED_FASTSLOW,
            /// so ConnectionSlow does not skip its first request on a fresh link.
            /// </summary>
            internal int bleCurrentDeviceSpeed = BLE_SPEED_FASTSLOW;
            /// <summary>
            /// -10036 marks "no reply has set this yet". Workers write the sentinel before each
            /// command whose reply they depend on, so a stale value from an earlier command is
            /// never taken as the answer.
            /// </summary>
            internal int bleSetSpeedResultCode = -10036;
            internal int bleEndResultCode = -10036;
            /// <summary>
            /// Result lines from '~#' and '~H' replies, emptied when an '~e' reply announces a new
            /// measurement.
            /// </summary>
            internal List<string> measures = new List<string>();  // Results of measure
            internal int lastRssi = -128; // if (!= -128 after InfoString: meaning unknown)

            // ** PIN **
            internal string pinChallenge = "";      // Received Challenge

        } // Extended Class for temporary Data

        internal BlxTemp blxTemp = new BlxTemp();

        // *** Connection Globals (defaults)
        internal class BlxConnectionGlobals
        {
            internal int FastConSpeed = 1;      // Speed for Fast Connections (as needed) 1..5
            internal int FastMemSpeed = 15;     // Speed for Mem Access (16..1)
        }

        internal BlxConnectionGlobals blxConnectionGlobals = new BlxConnectionGlobals();

        // *** File Entry in ID */
        internal class BlxFile
        {
            /// <summary>
            /// Public properties, so JsonSerializer can write and read them in the .meta files kept
            /// by WorkerGetFile and CalculateMemory. Fname is also the lookup key of FindFile.
            /// </summary>
            public string Fname { get; set; }           // Filename '...'
            public uint Fpos0 { get; set; }             // FPOS 0 (Start at 0)
            public uint Flen { get; set; }              // LEN <nn>
            public bool CrcFlag {  get; set; }          // Internal CRC32 given
            public uint FsCrc32 { get; set; }           // Internal Flash CRC32 (if CrcFlag)
            public uint Fdate { get; set; }             // Creation Date

            // Following Entries are for send / export
            public bool UclFlag { get; set; }           // File is in Write-Mode;
            public bool EsyncFlag { get; set; }         // Additional Flag Ext Sync (Rename and write old to data.edt.old)
            /// <summary>
            /// CRC of the cached file's bytes as last written. The next get compares it with a
            /// fresh CRC of the cached file to detect local edits.
            /// </summary>
            public uint PcCrc32 { get; set; }           // Remembered last CRC of data on PC

            /// <summary>
            /// Flen, FsCrc32, Fdate and PcCrc32 keep their default 0. An entry parsed from a
            /// directory line without L, C or T tokens therefore reports length 0 and date 0.
            /// </summary>
            public BlxFile()
            {
                Fname = "?";
                Fpos0 = 0;
                CrcFlag = false;
                UclFlag = false;
                EsyncFlag = false;
            }

            /// <summary>
            /// MemberwiseClone copies every property. They are value types or immutable strings, so
            /// changing the copy, as WorkerGetFile and CalculateMemory do, leaves the directory
            /// entry unchanged.
            /// </summary>
            public BlxFile DeepCopy()
            {
                return (BlxFile)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Memory figures produced by CalculateMemory; -1 marks a value that is not known.
        /// </summary>
        public class BlxDataMem
        {
            /// <summary>
            /// Bytes available for data. Derived either from sysparam in block mode or from
            /// diskSize less 102400 bytes.
            /// </summary>
            internal int maximalMem = -1;
            internal int mode = -1;

            internal int totalData = 0;
            internal int incNewData = 0;
            /// <summary>
            /// Length of data.edt.old and of data.edt on the device. They stay -1 when the file is
            /// not in the directory, so WorkerUpload fetches only files present there.
            /// </summary>
            internal int lenDataOld = -1;
            internal int lenData = -1;
        }

        // ** Everything the Device offers **
        internal class BlxId
        {
            /// <summary>
            /// Set by the '~B', '~D' and directory-entry replies whenever they change this record.
            /// </summary>
            internal bool dirtyFlag = false;           // To crosscheck
            internal bool pinOk = false;               // True if PIN accepted

            internal UInt64 MAC = 0;                   // The 48 Bit MAC of the BLX Device (Aabsolutly Unique)
            internal int maxMtu = 0;                   // The negotiated MTU Size x (use x-3)
            internal int deviceTyp = 0;                // 1..nnn
            internal string fwVersion = "?";           // Firmware 'Vx.x'
            internal uint bootloaderCookie = 0;        // Bootloader Erstelldatum as Cookie, [0: No Bootloader,1.1.1970:Error]
            internal int cpuTyp = 0;
            internal int hasInternet = 0;              // 1: Has Internet
            /// <summary>
            /// Stays -1 from connect until a '~D' reply arrives. WorkerGetDeviceInfo treats a
            /// negative value as "no disk".
            /// </summary>
            internal int diskSize = -1;
            internal int diskAvailable = -1;
            internal uint diskFormated = 0;            // FileSys created on Device

            internal bool iparamDirty = false;          // If True, some Workers will require explizite re-Read
            internal bool sysparamDirty = false;        // If True, some Workers will require explizite re-Read
                       
            /// <summary>
            /// Replaced by a fresh object on each CalculateMemory call.
            /// </summary>
            internal BlxDataMem mem = new BlxDataMem();

            /// <summary>
            /// Directory built from '~"' reply lines. Each '~D' reply empties it first, so a 'v'
            /// listing rebuilds it from scratch.
            /// </summary>
            internal List<BlxFile> files = new List<BlxFile>();
            /// <summary>
            /// Raw lines of the cached iparam.lxp and sys_param.lxp. CalculateMemory reads iparam
            /// entry 12 and sysparam entry 17 by index.
            /// </summary>
            internal List<string> iparam = new List<string>();
            internal List<string> sysparam = new List<string>();

            /// <summary>
            /// Linear search by exact, case-sensitive name. Returns the first match, or null when
            /// no entry has that name.
            /// </summary>
            internal BlxFile? FindFile(string sfname)
            {
                foreach(var file in files) {  
                    if (file.Fname == sfname) return file;
                }
                return null;
            }

        }

        internal BlxId blxId = new BlxId();


        //******************************** CONSTRUCTOR ********************
        public BlueWorker()
        {
            // Creating the watcher fails on PCs without usable BLE. Any failure, including the
            // null check, is rethrown as one message that carries the system text, so the caller
            // sees a single exception type.
            try
            {
                watcher = new BluetoothLEAdvertisementWatcher();
                if (watcher == null)
                {
                    throw new Exception("No BLE");
                }
            }
            catch (Exception ee)
            {
                throw new Exception("No Bluetooth LE (required: BLE 4.3 or later) on this PC!\r\n(System: '" + ee.Message + "')");
            }
            watcher.Received += OnAdvertisementReceived;
            watcher.ScanningMode = BluetoothLEScanningMode.Active; // passive: NO ManufacturerData 

            // No completion handler is attached. Results travel only through WorkerResult,
            // WorkerExtResult and WorkerTimeleft, which the pollers read.
            backgroundBLECom = new BackgroundWorker();
            backgroundBLECom.DoWork += BackgroundBLECom_DoWork;
        }

        /// <summary>
        /// All terminal output goes through here, so linecounter counts every line printed by this
        /// class.
        /// </summary>
        private void BleTerminal(string line)
        {
            blxTemp.linecounter++;
            BlueShellGlobal.BleTerminal.AsyncTerminalWriteLine(line);
        }

        // *******************************************************************
        // *** ALL following modules in GUI Thread (not in Background Thread)
        public void StartAdvScanner(bool doscanall)
        {
            // Empties the list on every call, so a rescan starts fresh. Calling it while the
            // watcher runs keeps the watcher and only changes scanall.
            try
            {
                BleDevices.Clear();
                if (!watcherRunning)
                {
                    watcher.Start();
                }
                watcherRunning = true;
                scanall = doscanall;
            }
            catch
            {
                // On a failed start the list and flag are reset and the exception goes on to the
                // caller.
                BleDevices.Clear();
                watcherRunning = false;
                throw;
            }
        }

        public void StopAdvScanner()
        {
            if (watcherRunning)
            {
                // Stopping a stopped watcher throws th e e x e p t i o n
                watcherRunning = false;
                // The flag is cleared before Stop, so if Stop throws, a later call does not try
                // again.
                watcher.Stop();
            }
        }

        /// <summary>
        /// Handles every received advertisement. A known address only refreshes its counter, RSSI
        /// and name; a new address is added when it advertises the service or scanall is set.
        /// Example: a new device with the service UUID but an empty local name, whose name was
        /// stored earlier in BleNamesBackup, is listed under that stored name.
        /// </summary>
        private void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            // Scan: Create List and display!
            BluetoothLEAdvertisement advertisement = args.Advertisement;

            // Known device: update it
            for (int i = 0; i < BleDevices.Count; i++)
            {
                // A matching entry always returns from this loop, so one address is never added
                // twice. Resetting TimeStampCnt marks the entry as freshly seen.
                if (BleDevices[i].BleAddr == args.BluetoothAddress)
                {
                    BleDevices[i].TimeStampCnt = 0;
                    BleDevices[i].Rssi = args.RawSignalStrengthInDBm;
                    if (advertisement.LocalName.Length > 0)
                    {
                        if (BleDevices[i].DeviceName != advertisement.LocalName)
                        {
                            // Keeps the name backup in step with the newest advertised name for
                            // this address.
                            if (!BleNamesBackup.ContainsKey(args.BluetoothAddress))
                            {
                                BleNamesBackup.Add(args.BluetoothAddress, advertisement.LocalName);
                            }
                            else
                            {
                                string akt_name = BleNamesBackup[args.BluetoothAddress];
                                if (akt_name != advertisement.LocalName)
                                {
                                    BleNamesBackup[args.BluetoothAddress] = advertisement.LocalName;
                                }
                            }
                            BleDevices[i].DeviceName = advertisement.LocalName;
                        }
                    }
                    return;
                }
            }
            bool islinex = false;
            // A device counts as matching only when the service UUID appears in this
            // advertisement's UUID list.
            foreach (var suid in advertisement.ServiceUuids)
            {
                if (NUS_SERVICE_UUID == suid)
                {
                    islinex = true;
                    break;
                }
            }
            // Named devices are added when they match or when scanall is set. Unnamed ones are
            // added only when they match, using a backed-up name if one exists.
            if (islinex || scanall)
            {
                if (advertisement.LocalName.Length > 0)
                {
                    if (!BleNamesBackup.ContainsKey(args.BluetoothAddress))
                    {
                        // Bounds the backup: when it holds more than 10000 names it is emptied
                        // before the new one is stored.
                        if (BleNamesBackup.Count > 10000) BleNamesBackup.Clear();
                        BleNamesBackup.Add(args.BluetoothAddress, advertisement.LocalName);
                    }
                    BleDevices.Add(new BleDevice(args.BluetoothAddress, args.RawSignalStrengthInDBm, islinex, advertisement.LocalName));
                }
                else
                {
                    if (islinex)
                    {
                        if (advertisement.LocalName.Length == 0 && BleNamesBackup.ContainsKey(args.BluetoothAddress))
                        {
                            string aktname = BleNamesBackup[args.BluetoothAddress];
                            BleDevices.Add(new BleDevice(args.BluetoothAddress, args.RawSignalStrengthInDBm, islinex, aktname));
                        }
                        else
                        {
                            BleDevices.Add(new BleDevice(args.BluetoothAddress, args.RawSignalStrengthInDBm, islinex));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prints both lists for '.devicelist': all backed-up names, then each listed device with
        /// its id and an LTX mark for matching devices.
        /// </summary>
        private void ShowBleLists()
        {
            BleTerminal("=== BackupNames: [" + BleNamesBackup.Count.ToString() + "] ===");
            for (int i = 0; i < BleNamesBackup.Count; i++)
            {
                // Addresses are printed in hex, in the dictionary's enumeration order.
                ulong adr = BleNamesBackup.ElementAt(i).Key;
                BleTerminal("BleAdr:" + adr.ToString("X") + " '" + BleNamesBackup.ElementAt(i).Value + "'");
            }
            BleTerminal("=== Devices: [" + BleDevices.Count.ToString() + "] ===");
            for (int i = 0; i < BleDevices.Count; i++)
            {
                string islin = BleDevices[i].isLtx ? " LTX" : "";
                BleTerminal("BleAdr:" + BleDevices[i].BleAddr.ToString("X") + " '" + BleDevices[i].DeviceName + "' Id:" + BleDevices[i].DeviceId.ToString() + islin);
            }
        }

        /// <summary>
        /// Connect to device 
        /// </summary>
        private void BluetoothLeDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            // The first Connected event, while the link is not yet marked connected, only prints a
            // note. WorkerConnectTo sets the public flag itself once the service is set up.
            if (sender.ConnectionStatus == BluetoothConnectionStatus.Connected && !blueWorkerPublicConnectedStatus)
            {
                BleTerminal("Connected. Wait for Authentification...");
            }
            else
            {
                if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
                {
                    // A drop after a completed connect cancels the running job, clears the RSSI,
                    // leaves modem mode and clears the flag. A drop while still connecting is
                    // ignored here; WorkerConnectTo catches it with its final status check.
                    if (blueWorkerPublicConnectedStatus) // Disconnect requested from outside
                    {
                        WorkerCancelRequest = true; // anyway cancel commands
                        blxTemp.lastRssi = -128;    // Set invalid 
                        cmdModeFlag = true;
                        blueWorkerPublicConnectedStatus = false;
                        BleTerminal("Disconnected");
                    }
                }
            }
        }

        // Receive Notify from BLExt
        private void NusNotifyCharacteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Characteristi read Val. 
            var reader = DataReader.FromBuffer(args.CharacteristicValue);
            // Copies the whole notification payload. Frames shorter than 2 bytes cannot hold
            // length and type and are rejected with -10021.
            var input = new byte[reader.UnconsumedBufferLength];
            reader.ReadBytes(input);

            // Simple check of received bytes
            if (input.Length < 2)
            {
                NormeVik.PlayExclamation();
                BleTerminal("ProtocolError (-10021)");
                return;
            }

            // The first byte must equal the payload length. For example, a 7-byte frame must start
            // with 5; otherwise the frame is dropped with -10022.
            if (input[0] != input.Length - 2)
            {
                NormeVik.PlayExclamation();
                BleTerminal("ProtocolError (-10022)");
                return;
            }

            switch (input[1])
            {
                case BB_BLE_REPLY_END:
                case BB_BLE_REPLY_INTERM:
                    // The payload is decoded as UTF-8 with newlines removed. The type byte is
                    // passed on so ParseBlueReply can recognise the final line of a reply.
                    String instr = (new UTF8Encoding(true)).GetString(input, 2, input.Length - 2).Replace("\n", ""); // extract line
                    ParseBlueReply(input[1], instr);
                    break;
                case BB_BLE_INFO:
                    instr = (new UTF8Encoding(true)).GetString(input, 2, input.Length - 2).Replace("\n", ""); // extract info line
                    ParseBlueInfo(instr);
                    break;


                // A binary block of a file read, appended at infileReadLen. Progress prints at
                // most once per second, and the '~G' reply sets infileInfottime one second back so
                // the first block prints at once. Example: 5000 of 20000 bytes prints 25.00%.
                case BB_BLE_BINBLK_OUT:
                    int lenb = input.Length - 2;
                    Buffer.BlockCopy(input, 2, blxTemp.infileBytebuf, blxTemp.infileReadLen, lenb);
                    blxTemp.infileReadLen += lenb;

                    long newtime = blxTemp.bleStopwatch.ElapsedMilliseconds;
                    if (newtime > blxTemp.infileInfottime)
                    {
                        double procval = blxTemp.infileReadLen * 100d / blxTemp.infileExpLen;
                        blxTemp.transferProc = procval;
                        blxTemp.infileInfottime = newtime + 1000;
                        BleTerminal("Read " + procval.ToString("F2") + "% of " + blxTemp.infileExpLen.ToString() + " Bytes");
                    }
                    break;

                default:
                    NormeVik.PlayExclamation();
                    BleTerminal("ProtocolError (-10023)");
                    break;
            }
        }

        // Create CRC-32 array 
        internal static uint CalcCrc32(ref byte[] buf, int wlen, uint crcRun)
        {
            // Updates a running CRC over the first wlen bytes of buf, one bit at a time, with no
            // final inversion. A returned value can therefore be passed back as crcRun to continue
            // over further bytes, as WorkerGetFile does when appending. Callers start with
            // 0xffffffff; wlen 0 returns crcRun unchanged.
            int bufpos = 0;

            while (wlen > 0)
            {
                crcRun ^= buf[bufpos];
                for (int i = 0; i < 8; i++)
                {
                    // Reflected form: the low bit decides whether POLY32 is XORed in after the
                    // right shift.
                    if ((crcRun & 0x01) == 0x01)
                    {
                        crcRun = (crcRun >> 1) ^ POLY32;
                    }
                    else
                    {
                        crcRun >>= 1;
                    }
                };
                wlen--;
                bufpos++;
            }
            return crcRun;
        }


        /// <summary>
        /// Derives the PIN response. The PIN as 8 uppercase hex ASCII digits fills the first 8
        /// bytes of a 16-byte AES key, the rest zero; the challenge's ASCII bytes, zero-padded to
        /// 16, are encrypted in ECB mode. Example: PIN 1234 gives key text '000004D2'. A challenge
        /// longer than 16 bytes makes Array.Copy throw.
        /// </summary>
        private static uint ChallengeResponseCalc(uint devicePin, string challengeString)
        {
            byte[] key = new byte[16];
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(devicePin.ToString("X8")), key, 8);

            byte[] src = new byte[16];
            var bytes = System.Text.Encoding.ASCII.GetBytes(challengeString);
            Array.Copy(bytes, src, bytes.Length);

            var objAes = Aes.Create();
            objAes.Key = key;
            objAes.Mode = System.Security.Cryptography.CipherMode.ECB;
            objAes.BlockSize = 128;
            objAes.IV = new byte[16];  // Strange, but 32-Tee: Must be all Zero! 

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, objAes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(src, 0, src.Length);
                    cryptoStream.FlushFinalBlock();
                    // With the default PKCS7 padding a full 16-byte block yields 32 output bytes.
                    // Only the first 8 hex digits, the first four cipher bytes read big-endian,
                    // become the result.
                    return uint.Parse(Convert.ToHexString(memoryStream.ToArray()).Substring(0, 8),System.Globalization.NumberStyles.HexNumber);
                }
            }
        }

       // This is executed on the UI Thread (not the Background thread!!!)
        private bool cmdModeFlag = true;
        /// <summary>
        /// Handles one text reply line. The frame type chooses the terminal prefix and, for
        /// BB_BLE_REPLY_END, sets the end result code. Lines starting with '~' carry structured
        /// data, dispatched on their second character into blxId or blxTemp. Any parse exception is
        /// caught, clears NusCmdActive and is printed, so a malformed line ends the command wait
        /// instead of running into the timeout.
        /// </summary>
        private void ParseBlueReply(int bbtyp, string replystr)
        {
            try
            {
                bool markOutput = false;
                string outstr;
                string modstr;
                // cmdModeFlag is false only while a '#' command runs in modem mode. Any end reply,
                // a timeout, a cancel, a failed write, a connect or a disconnect sets it back to
                // true.
                if (!cmdModeFlag) modstr = "(Modem):"; else modstr = "(Reply):";
                // An end reply always returns to command mode and records the device's verdict in
                // bleEndResultCode.
                if (bbtyp == BB_BLE_REPLY_END)
                {
                    cmdModeFlag = true;
                    modstr = "(End):";
                    // Text starting with 'OK' gives BB_OK. 'ERROR: <n>' gives the number after the
                    // last colon, e.g. 'ERROR: -123' gives -123. Any other text leaves the -10036
                    // preset that WorkerNusExecuteCmd wrote.
                    if (replystr.StartsWith("OK"))
                    {
                        blxTemp.bleEndResultCode = BlueErrors.BB_OK;
                    }
                    else
                    {
                        if (replystr.StartsWith("ERROR: "))
                        {
                            int ix = replystr.LastIndexOf(':');
                            // The colon of the 'ERROR:' prefix sits at index 5, so the last colon
                            // is at least there. A non-numeric tail after it yields -10038.
                            if (ix >= 5)
                            {
                                if (int.TryParse(replystr[(ix + 1)..], out int errorCode))
                                {
                                    blxTemp.bleEndResultCode = errorCode;
                                    // normal end
                                }
                                else
                                {
                                    blxTemp.bleEndResultCode = -10038; // there is a error code, but wrong format                                               
                                }
                            }
                            else
                            {
                                blxTemp.bleEndResultCode = -10038; // there is no error code after ERROR: !!!
                            }
                        }
                    }
                }

                // Structured lines: words holds the space-separated tokens after '~'. words[0]
                // still begins with the type letter, so the [n..] slices below drop that prefix.
                if (replystr.Length >= 2 && (replystr[0] == '~'))
                {
                    string[] words = replystr[1..].Split(' ');
                    switch (replystr[1])
                    {
                        case 'B': // 48 Bit MAC Address BLX Device <mtusize> <48BitMacAsUINT>= Reply to '~'
                            // cs0 = "~B02 2803" b s-ctrl-0 Min MTU-Size
                            // cs0 = "~B157 280393A182376EB3" b DEVADR Max MTU-Size
                            blxId.dirtyFlag = true;
                            blxId.MAC = 0;
                            // MTU comes from the first token without its first two characters and
                            // must lie in 20..250. The MAC is the second token in hex and must not
                            // be 0. Either failure throws into the catch below, possibly after
                            // maxMtu was already stored.
                            blxId.maxMtu = int.Parse(words[0][2..]);
                            if (blxId.maxMtu < 20 || blxId.maxMtu > 250) throw new Exception("Error MTU Size (" + blxId.maxMtu.ToString() + ")");
                            blxId.MAC = Convert.ToUInt64(words[1], 16);
                            if (blxId.MAC == 0) throw new Exception("Error MAC");
                            BleTerminal("Device MAC:" + blxId.MAC.ToString("X16"));
                            markOutput = true;
                            break;

                        // pinOk false makes WorkerIdentify return -10035 after the PIN command
                        // ends.
                        case 'E': // PIN Error
                            blxId.pinOk = false;
                            markOutput = true;
                            BleTerminal("Error: need (correct) PIN");
                            break;

                        // This line is what marks authentication as passed. The firmware number
                        // holds major times ten plus minor, e.g. 23 gives 'V2.3'. The CPU type and
                        // internet flag are optional fourth and fifth tokens and read as 0 when
                        // missing.
                        case 'V': // Device Typ Vx.x <bootloader-cookie>
                            blxId.pinOk = true;
                            blxId.deviceTyp = int.Parse(words[0][2..]);
                            int ver = int.Parse(words[1]);
                            blxId.fwVersion = "V" + (ver / 10).ToString() + "." + (ver % 10).ToString();
                            blxId.bootloaderCookie = uint.Parse(words[2]);
                            if (words.Length >= 4)
                            {
                                blxId.cpuTyp = int.Parse(words[3]);
                            }
                            else
                            {
                                blxId.cpuTyp = 0;
                            }
                            if (words.Length >= 5)
                            {
                                blxId.hasInternet = int.Parse(words[4]);
                            }
                            else
                            {
                                blxId.hasInternet = 0;
                            }
                            markOutput = true; // Show always
                            outstr = ("Device Typ:" + blxId.deviceTyp.ToString() + " Firmware:" + blxId.fwVersion + " CPU Typ:" + blxId.cpuTyp.ToString() + " Bootloader:");
                            // A cookie of 0 prints '(none)'; any other value is shown as a date
                            // from Unix seconds.
                            if (blxId.bootloaderCookie == 0)
                            {
                                outstr += "(none)";
                            }
                            else
                            {
                                outstr += ("'" + DateTimeOffset.FromUnixTimeSeconds(blxId.bootloaderCookie).DateTime.ToString() + "'");
                            }
                            if (blxId.hasInternet != 0)
                            {
                                outstr += " Internet";
                            }
                            outstr += (" MTU:" + blxId.maxMtu.ToString());
                            BleTerminal(outstr);
                            break;

                        case 'A': // Challenge
                            // Stored for WorkerIdentify, which turns a numeric PIN into the
                            // challenge response before sending it.
                            blxTemp.pinChallenge = words[0][2..];
                            markOutput = true;
                            break;

                        case 'C': // Speed setting: '~C<bleconncfg.SlowSpeedSetVal> <Resultcode>'
                            // ConnectionSlow and ConnectionFast read both values after each 'C'
                            // command to decide whether the speed change was accepted.
                            blxTemp.bleCurrentDeviceSpeed = int.Parse(words[0][2..]);
                            blxTemp.bleSetSpeedResultCode = int.Parse(words[1]);
                            markOutput = true; // Show always
                            break;

                        // Each token loses its first three characters before parsing. Sizes print
                        // in kB by integer division, e.g. 1048576 bytes print as 1024 kB. The file
                        // list is emptied because the directory lines follow.
                        case 'D': // Disk ('~D sss uuu p (iii)')
                            blxId.dirtyFlag = true;
                            blxId.diskSize = int.Parse(words[0][3..]);
                            blxId.diskAvailable = int.Parse(words[1][3..]);
                            blxId.diskFormated = uint.Parse(words[2][3..]);
                            outstr = ("Disksize: " + (blxId.diskSize / 1024).ToString() + " kB / Available: " + (blxId.diskAvailable / 1024).ToString() + " kB ");
                            outstr += "Formated: '" + DateTimeOffset.FromUnixTimeSeconds(blxId.diskFormated).DateTime.ToString() + "'";
                            BleTerminal(outstr);
                            blxId.files.Clear();
                            markOutput = true;
                            break;

                        // Builds one directory entry from its tokens: a quoted name, 'UC', 'ES',
                        // or a token starting with L, C or T. Anything else throws, which aborts
                        // the parse of this line. L and T values follow a two-character prefix,
                        // the C value a three-character prefix in hex.
                        case '"': // '~"<fname>"[...]...', The File Result Line
                            blxId.dirtyFlag = true;
                            BlxFile bf = new BlxFile();
                            outstr = "";
                            foreach (var word in words)
                            {
                                if (word[0] == '"')
                                {
                                    // Removes the surrounding quotes of the name token.
                                    bf.Fname = word[1..^1];
                                }
                                else
                                {
                                    if (word == "UC")
                                    {
                                        bf.UclFlag = true;
                                        outstr = " (Unclosed)";
                                    }
                                    else
                                    {
                                        if (word[0] == 'L')
                                        {
                                            bf.Flen = uint.Parse(word[2..]);
                                        }
                                        else
                                        {
                                            if (word[0] == 'C')
                                            {
                                                bf.CrcFlag = true;
                                                // CRC given by the device; WorkerGetFile compares
                                                // the CRC of the read data against it.
                                                bf.FsCrc32 = Convert.ToUInt32(word[3..], 16);
                                                outstr += (" CRC: " + bf.FsCrc32.ToString("X8"));
                                            }
                                            else
                                            {
                                                if (word == "ES")
                                                {
                                                    bf.EsyncFlag = true;
                                                    outstr += " ExtSync";
                                                }
                                                else 
                                                {
                                                    if (word[0] == 'T')
                                                    {
                                                        bf.Fdate = uint.Parse(word[2..]);
                                                    }
                                                    else
                                                    {
                                                        throw new Exception("Invalid Directory Entry, Check Disk!");
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            // The line is rebuilt with name and length first, followed by the flag
                            // text collected above and the creation date.
                            outstr = " - '" + bf.Fname + "' Len: " + bf.Flen.ToString() + " Bytes " + outstr;
                            outstr += (" ['" + DateTimeOffset.FromUnixTimeSeconds(bf.Fdate).DateTime.ToString() + "']");
                            BleTerminal(outstr);
                            markOutput = true;
                            blxId.files.Add(bf);
                            break;

                        // A device warning is shown in the terminal and in the main form's info
                        // memo.
                        case 'X': // Warning from Device
                            NormeVik.PlayExclamation();
                            outstr = "Disconnect soon";
                            BleTerminal(outstr);
                            BlueShellGlobal.MainForm.AsyncMemoInfo(outstr);
                            markOutput = true;
                            break;

                        // Starts a measurement. Waits over 500 ms extend the timeout to wait plus
                        // 500, e.g. 2000 gives 2500 ms. Earlier measurement lines are discarded.
                        case 'e': // Tell the client to wait min. x msec (show!)
                            int waitMs = int.Parse(words[1]);
                            if (waitMs > 500) WorkerTimeleft = waitMs + 500;
                            if (waitMs > 0)
                            {
                                BleTerminal("Measure (Wait " + waitMs.ToString() + " msec)");
                            }
                            else
                            {
                                BleTerminal("Measure...");
                            }
                            markOutput = true;
                            blxTemp.measures.Clear();
                            break;

                        // Measurement result lines are kept without the '~' and also printed.
                        case '#':
                        case 'H':
                            outstr = replystr[1..];

                            blxTemp.measures.Add(outstr);
                            BleTerminal(outstr); // Show also in terminal
                            markOutput = true;
                            break;

                        // The value after two characters is stored as the alarm bit mask.
                        case 'h': // Reply to '-h'
                            int talarm = int.Parse(words[0][2..]);
                            BleTerminal("Alarmbits: " + talarm.ToString());
                            blxTemp.alarmBits = (UInt32)talarm;
                            markOutput = true;
                            break;

                        case '!': // Info Stirng
                            string outs = "Info: " + replystr[2..];  // without '~!'
                            BleTerminal(outs);
                            BlueShellGlobal.MainForm.AsyncMemoInfo(outs);
                            markOutput = true;
                            break;

                        // Records PC and device clocks as Unix seconds for the caller to compare.
                        // The optional runtime and next-measure values fall back to 0 when their
                        // tokens are missing.
                        case 'T': // Device UNIXTIME float[sec]
                            blxTemp.nowTime = (uint)new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                            blxTemp.unixDeviceTime = uint.Parse(words[0][2..]); // Format: '~T <unixtime_in_seconds.subsec> []<runtimecounter> <nextmeasuretimestamp>'
                            if (words.Length >= 2)
                            {
                                blxTemp.runDeviceTime = uint.Parse(words[1]);
                            }
                            else
                            {
                                blxTemp.runDeviceTime = 0;
                            }
                            if (words.Length >= 3)
                            {
                                blxTemp.nextMeasureTS = uint.Parse(words[2]);
                            }
                            else
                            {
                                blxTemp.nextMeasureTS = 0;
                            }
                            markOutput = true;
                            break;

                        // File info for WorkerGetFile: length and creation time, which it checks
                        // against the directory entry. Success of the request is recorded here as
                        // the end result.
                        case 'N': // Info for File in Read '"<Bytes-to-Read> <Bytes-Gelesen> <CreateTime>"' -> "N:5000"
                            int reclen = int.Parse(words[0][2..]);
                            int ctime = int.Parse(words[1]);
                            blxTemp.infileFileLen = reclen;
                            blxTemp.infileFileCtime = ctime;
                            blxTemp.bleEndResultCode = BlueErrors.BB_OK;
                            markOutput = true;
                            break;

                        // Prepares the receive side of a read. Sets the expected length and start
                        // position, empties the counter and allocates the buffer before the first
                        // BB_BLE_BINBLK_OUT frame arrives.
                        case 'G': // Prepare Data Transfer '"G<>ET <Bytes> <POS0>"'
                            int len = int.Parse(words[0][2..]);
                            int posa = int.Parse(words[1]);
                            if (posa != 0)
                            {
                                BleTerminal("Get " + len.ToString() + " Bytes from Position " + posa.ToString());
                            }
                            else
                            {
                                BleTerminal("Get " + len.ToString() + " Bytes");
                            }
                            blxTemp.infileExpLen = len;
                            blxTemp.infilePos0 = posa;
                            blxTemp.infileReadLen = 0;
                            blxTemp.infileBytebuf = new byte[len];
                            blxTemp.infileT0 = blxTemp.bleStopwatch.ElapsedMilliseconds;
                            // One second in the past, so the first block's progress line prints at
                            // once.
                            blxTemp.infileInfottime = blxTemp.infileT0 - 1000; // make first Transfer info earlyer
                            markOutput = true;
                            break;

                        // These replies to the put and sector commands carry nothing this class
                        // uses; they are only kept out of the terminal.
                        case 'I': // PUT-Info to device ('~I<pos>')
                        case 'K':
                        case 'P':
                            // Not used here
                            markOutput = true;
                            break;

                        // Put report: WorkerPutFile and WorkerMemPutFile compare transferredLen
                        // with the file size. transferredLenSum accumulates across a job.
                        case 'L': // Put Report
                            len = int.Parse(words[0][2..]);
                            BleTerminal("Put " + len.ToString() + " Bytes");
                            blxTemp.transferredLen = len;
                            blxTemp.transferredLenSum += len;
                            markOutput = true;
                            break;

                        // Long-running commands raise the timeout to their maximum plus 500 ms.
                        // For example, 20000 gives 20500 ms and prints 'Wait max. 20 sec'.
                        case '@': // Slow command info
                            int maxms = int.Parse(words[1]);
                            if (maxms > 500)
                            {
                                WorkerTimeleft = maxms + 500; // Slow Save Device needs longer
                                BleTerminal("Slow Cmd (Wait max. " + (maxms / 1000).ToString() + " sec)");
                            }
                            markOutput = true;
                            break;

                        // A motion event is printed and passed to the main form with its id and
                        // the seconds to the next measurement.
                        case 'M': // New Motion: '~M<MotionId> <NextMeasureTS>'
                            string cntstr = words[0][1..];
                            int cnt = int.Parse(cntstr);
                            int ctx = int.Parse(words[1]);
                            if (ctx > 0)
                            {
                                BleTerminal("Motion(" + cnt.ToString() + ") Next Measure in " + ctx.ToString() + " sec");
                            }
                            else
                            {
                                BleTerminal("Motion(" + cnt.ToString() + ")");
                            }
                            BlueShellGlobal.MainForm.AsyncNewMotion(cnt, ctx);
                            markOutput = true;
                            break;

                        // Busy reason and duration are passed to the main form and stored in
                        // blxTemp. The duration defaults to 0 when its token is missing.
                        case 'Z': // Busy Device '~Z<BusyReasonId> <TargetUnixTs>'
                            string buzstr = words[0][1..];
                            int buz = int.Parse(buzstr);
                            int buz2 = 0;
                            if (words.Length >= 2) buz2 = int.Parse(words[1]);
                            BlueShellGlobal.MainForm.AsyncDeviceBuZy(buz, buz2);
                            blxTemp.busyReason = buz;
                            blxTemp.busyForSec = buz2;
                            markOutput = true;
                            break;

                        default: // illegal reply
                            break;
                    }
                }
                // Lines a case has already handled are not printed again unless debugging. Plain
                // lines and unknown '~' lines are printed with their prefix.
                if (debugLevel > 0)
                {
                    BleTerminal("DBG-REP:" + modstr + replystr);
                }
                else
                {
                    if (!markOutput) BleTerminal(modstr + replystr);
                }
                // Only the end reply finishes the command.
                if (bbtyp == BB_BLE_REPLY_END)
                {
                    NusCmdActive = false; // Last line in reply
                }
                else
                {
                    // *** Reset Timeout (disabled after first Bytes of Reply)
                    if (NusCmdActive)
                    {
                        // Any intermediate line while a command waits keeps at least 3 s on the
                        // clock, so a command that keeps talking does not time out between lines.
                        if (WorkerTimeleft < 3000) WorkerTimeleft = 3000; // after 1st message give 3 sec
                    }
                }
            }
            catch (Exception ee)
            {
                NusCmdActive = false;
                BleTerminal("Worker EXCEPTION: ParseBlueReply (" + ee.Message + ")");
            }
        }

        // This is executed on the UI Thread (not the Background thread!!!)
        private void ParseBlueInfo(string infostr)
        {
            // 'R:<n>' lines carry the RSSI and go to the main form and lastRssi without terminal
            // output. Any other line, including an R value that does not parse, is printed.
            if (infostr.StartsWith("R:"))
            {
                int rssi_val;
                if (int.TryParse(infostr[2..], out rssi_val))
                {
                    BlueShellGlobal.MainForm.AsyncNewRssi(rssi_val);
                    blxTemp.lastRssi = rssi_val;
                    return;
                }
            }
            BleTerminal("(Info):" + infostr);
        }

        // Worker for direct commands (expected end-response '~!' to finish)
        private async Task<int> WorkerNusExecuteCmd(string cmd, int mintimeout = 5000)
        {
            // Sends one command frame and, in command mode, waits for its end reply. A return of 0
            // only means the end reply arrived; the device's own verdict stays in
            // blxTemp.bleEndResultCode. Returns -10033 while another command is pending, -10024
            // when not connected, -10025 on a failed write, -10032 on timeout and -10000 on
            // cancel.
            int localresult = 0;

            if (debugLevel > 1)
            {
                BleTerminal("DBG-CMD:" + cmd);
            }
            if (NusCmdActive) // Cmd still active (not finished) or Cancel missing?
            {
                BleTerminal("Error: Command still active, Device not Ready(-10033)");
                return -10033;
            }
            if (!BlueShellGlobal.BlueBlue.BlueIsConnected())
            {
                NormeVik.PlayExclamation();
                BleTerminal("Error: Not Connected");
                return -10024;
            }

            // Sentinel replaced only by an end reply, so callers can tell "no verdict received"
            // from a real code.
            blxTemp.bleEndResultCode = -10036; // Must be set by <replyend>

            byte[] input; // 'chr(x);Command'
            // Frame layout: length byte, type byte, ASCII text. For example, 'v' becomes 01 10 76.
            // The length byte keeps only the low 8 bits of cmd.Length, and non-ASCII characters
            // are encoded as '?'.
            input = new byte[cmd.Length + 2];
            input[0] = (byte)(cmd.Length);
            input[1] = BB_BLE_CMD;
            System.Text.Encoding.ASCII.GetBytes(cmd).CopyTo(input, 2);

            var writer = new DataWriter();
            writer.WriteBytes(input);

            // '#' commands switch to modem mode. NusCmdActive then stays false, so the wait loop
            // is skipped and the call returns once the write completes; the end reply later
            // restores command mode.
            if (cmd.StartsWith('#')) cmdModeFlag = false;

            NusCmdActive = cmdModeFlag;
            GattCommunicationStatus rc = await nusWriteCharacteristic.WriteValueAsync(writer.DetachBuffer());
            if (rc != GattCommunicationStatus.Success)
            {
                NusCmdActive = false; // Error stops operation
                cmdModeFlag = true;
                NormeVik.PlayExclamation();
                BlueErrors.errarg = rc.ToString();
                BleTerminal("Error: Write(" + BlueErrors.errarg + ")");
                localresult = -10025;
            }
            else
            {
                // The timeout only grows here. A longer time already set, e.g. by a
                // long-running-command reply, is kept.
                if (WorkerTimeleft < mintimeout) WorkerTimeleft = mintimeout;

                // Polls every 10 ms on the background thread. ParseBlueReply, running from the
                // notification handler, clears NusCmdActive to end the loop.
                while (NusCmdActive)
                {
                    Thread.Sleep(10);
                    WorkerTimeleft -= 10;  // POSSIBLE THREAD ACCESS ON WorkerTimeleft has no stronger locking, and there are also direct access, but this is only Monitoring and should be ok.
                    if (WorkerTimeleft < 0)
                    {
                        NusCmdActive = false;
                        cmdModeFlag = true;
                        localresult = -10032;
                        break;
                    }
                    // A cancel leaves NusCmdActive set, so the next command returns -10033 until
                    // an end reply arrives or a reconnect clears it.
                    if (WorkerCancelRequest)
                    {
                        localresult = -10000; // User canceled
                        cmdModeFlag = true; // Exit Modem Mode, which also means abort. Can sace 30 sec timeout!
                        break;
                    }
                }
            }
            return localresult;
        }

        /// <summary>
        /// Sets datapath and dirpath, the per-device folder named by the MAC as 16 hex digits; e.g.
        /// MAC 0x1A2B gives '0000000000001A2B'. With createFlag false it returns -1 at the first
        /// missing folder. With true it creates the device folder, .cache, .cache/.meta and the
        /// shared export folder. All later cache paths depend on dirpath.
        /// </summary>
        private int CheckDeviceDirectories(ulong mac, bool createFlag)
        {
            blxTemp.datapath = BlueShellGlobal.BlueGlobals["DataPath"];
            blxTemp.dirpath = blxTemp.datapath + "/" + mac.ToString("X16");
            if (!Directory.Exists(blxTemp.dirpath))
            {
                if (!createFlag) return -1;
                Directory.CreateDirectory(blxTemp.dirpath);
            }
            if (!Directory.Exists(blxTemp.dirpath + "/.cache"))
            {
                if (!createFlag) return -1;
                Directory.CreateDirectory(blxTemp.dirpath + "/.cache");
            }
            if (!Directory.Exists(blxTemp.dirpath + "/.cache/.meta"))
            {
                if (!createFlag) return -1;
                Directory.CreateDirectory(blxTemp.dirpath + "/.cache/.meta");
            }
            if (!Directory.Exists(blxTemp.datapath + "/export"))
            {
                if (!createFlag) return -1;
                Directory.CreateDirectory(blxTemp.datapath + "/export");
            }

            return 0;
        }

        // *******************************************************************************+ */
        // *** Helper Functions, Worker Class only

        private async Task<int> ConnectionSlow()
        {
            // Default result for the case where no request got through.
            int retval = -10037;

            // Speed values above BLE_SPEED_FASTSLOW already count as slow, so nothing is sent.
            if (blxTemp.bleCurrentDeviceSpeed > BLE_SPEED_FASTSLOW)
            {
                BleTerminal("Slow Speed Already (B" + blxTemp.bleCurrentDeviceSpeed.ToString() + ")");
                return BlueErrors.BB_OK;
            }
            int wait = 750; // Speed up by 750 msec rounds
            int tries;
            // Up to four 'CS' requests, each after a 750 ms pause. The loop stops early when a
            // command fails or the device confirms a slow speed. The returned value is the last
            // command result, not the speed verdict.
            for (tries = 0; tries < 4; tries++)
            {
                if (wait > 0) Thread.Sleep(wait);
                blxTemp.bleSetSpeedResultCode = -10036; // Must be set by <replyend>
                retval = await WorkerNusExecuteCmd("CS", 15000);
                if (retval != BlueErrors.BB_OK || (blxTemp.bleSetSpeedResultCode == BlueErrors.BB_OK && blxTemp.bleCurrentDeviceSpeed > BLE_SPEED_FASTSLOW))
                {
                    break;
                }
            }
            if (retval == BlueErrors.BB_OK)
            {
                BleTerminal("Slow Speed OK (B" + blxTemp.bleCurrentDeviceSpeed.ToString() + ")");
            }
            else
            {
                BleTerminal("Warning: Slow Connection failed (" + blxTemp.bleSetSpeedResultCode.ToString() + "/" + retval.ToString() + ")");
            }
            // Workaround for  Bluetooth is not Active in Dongles ?!?!?!
            Thread.Sleep(100); // Workaround, Slow where dongles are missing!
            return retval;
        }

        /// <summary>
        /// Tries to raise the link speed: first a bare 'C' checks whether the link is already fast,
        /// then 'C&lt;n&gt;' requests are sent with n defaulting to FastConSpeed.
        /// </summary>
        private async Task<int> ConnectionFast(int speed = 0)
        {
            int retval;

            // *** Check first. If already there, done for saving TIME ! ***
            blxTemp.bleSetSpeedResultCode = -10036; // Must be set by <replyend>
            // A bare 'C' only queries, so an already fast link costs one round trip.
            retval = await WorkerNusExecuteCmd("C", 5000);
            if ((retval == BlueErrors.BB_OK) && (blxTemp.bleSetSpeedResultCode == BlueErrors.BB_OK && blxTemp.bleCurrentDeviceSpeed < BLE_SPEED_FASTSLOW))
            {
                BleTerminal("Fast Speed Already (B" + blxTemp.bleCurrentDeviceSpeed.ToString() + ")");
                return BlueErrors.BB_OK;
            }

            retval = -10037; // just to have a error
            // Zero or negative selects the configured default speed.
            if (speed <= 0)
            {
                speed = blxConnectionGlobals.FastConSpeed;
            }
            int wait = 750; // 750 incremental Speeds 4 times
            int reqspeed = speed;
            int tries;
            // Each refused request doubles the value. Starting at 1 it tries C1, C2, C4 and C8.
            // After four refusals the warning is printed and the last command result is returned.
            for (tries = 0; tries < 4; tries++)
            {
                if (wait > 0) Thread.Sleep(wait);
                blxTemp.bleSetSpeedResultCode = -10036; // Must be set by <replyend>
                retval = await WorkerNusExecuteCmd("C" + speed.ToString(), 15000);
                if (retval != BlueErrors.BB_OK)
                {
                    break;
                }
                else
                {
                    if (blxTemp.bleSetSpeedResultCode != BlueErrors.BB_OK)
                    {
                        speed *= 2;
                    }
                    else
                    {
                        if (reqspeed != speed)
                        {
                            BleTerminal("Warning: Fast Speed reduced (" + "reqested/set: " + reqspeed.ToString() + "/" + speed.ToString() + ":B" + blxTemp.bleCurrentDeviceSpeed.ToString() + ")");
                        }
                        BleTerminal("Fast Speed OK (" + speed.ToString() + ":B" + blxTemp.bleCurrentDeviceSpeed.ToString() + ")");
                        Thread.Sleep(100); // Workaround, Slow where dongles are missing!
                        return BlueErrors.BB_OK;
                    }
                }
            }
            BleTerminal("Warning: Fast Connection failed (" + blxTemp.bleSetSpeedResultCode.ToString() + "/" + retval.ToString() + ")");
            return retval;
        }

        /// <summary>
        /// Authenticates after connect. '~' reports MAC and MTU and possibly a challenge;
        /// per-device folders are then created, the PIN is sent with '/', and finally the speed is
        /// queried and raised. With pinStr null the PIN is read from device_pin.dat. A numeric PIN
        /// passed by the caller is written there only after the device accepts it.
        /// </summary>
        private async Task<int> WorkerIdentify(string pinStr)
        {
            int retval;
            try
            {
                // The first exchange after connect may throw if the link is not usable; that is
                // reported as -10028 with the message in errarg.
                retval = await WorkerNusExecuteCmd("~");
            }
            catch (Exception e)
            {
                BlueErrors.errarg = e.Message;
                return -10028;
            }
            if (retval != BlueErrors.BB_OK)
            {
                return retval;
            }

            // Needs the MAC stored by the '~B' reply to the '~' command, so this must follow it.
            retval = CheckDeviceDirectories(blxId.MAC, true);
            if (retval != BlueErrors.BB_OK)
            {
                return retval;
            }
            // OK... is there a PIN in the Device-Dir?
            bool extNumPin = false;
            // A missing or unreadable PIN file leaves pinStr null, which is later sent as an empty
            // PIN.
            if (pinStr == null)
            {  // Auto-Mode, test localy first, else try extern '-pin NNNNNNNN'
                try
                {
                    pinStr = File.ReadAllText(blxTemp.dirpath + "/device_pin.dat");
                }
                catch
                {
                    pinStr = null;
                }
            }
            else
            {
                // Only a PIN that parses as a decimal uint is remembered for later automatic use.
                extNumPin = uint.TryParse(pinStr, out _);
            }
            // Only a '~V' reply to the PIN command sets pinOk to true again.
            blxId.pinOk = false; // not set if not pin missing

            // *** There is a challenge? Encrypt PIN! (if pin available) ***
            string tpinstr = pinStr ?? "";
            // With a challenge present and a numeric PIN, the 8 hex digits of
            // ChallengeResponseCalc are sent instead of the PIN, e.g. PIN '1234' uses key text
            // '000004D2'. Otherwise the PIN text, possibly empty, is sent unchanged.
            if (blxTemp.pinChallenge.Length > 0)
            {
                // Try local challenge-response calc
                if (uint.TryParse(tpinstr, out uint pn32))
                {
                    tpinstr = ChallengeResponseCalc(pn32, blxTemp.pinChallenge).ToString("X8");
                }
            }

            // *** Authentication started ***
            retval = await WorkerNusExecuteCmd("/" + tpinstr);

            if (retval != BlueErrors.BB_OK)
            {
                return retval;
            }

            // The command itself succeeded but no '~V' reply confirmed the PIN.
            if (!blxId.pinOk)
            {
                return -10035; // Authentication not OK
            }

            // Pin is OK, save only if extern pin was used
            if (extNumPin)
            {
                // A failure to store the PIN does not fail the identification.
                try
                {
                    File.WriteAllText(blxTemp.dirpath + "/device_pin.dat", pinStr);
                }
                catch
                {
                    // Do nothing, this is no fatal error
                }
            }
            // The PIN text as entered or loaded is printed, not the challenge response.
            if (pinStr?.Length > 0) BleTerminal("PIN: " + pinStr);


            // Check speed
            retval = await WorkerNusExecuteCmd("C");
            // The speed query must succeed before ConnectionFast runs.
            if (retval != BlueErrors.BB_OK) return retval;

            // After the PIN is accepted the link is switched to fast speed; a failure here fails
            // the identification.
            retval = await ConnectionFast(); // Speedup immed. after pin
            if (retval != BlueErrors.BB_OK)
            {
                return retval;
            }
            return BlueErrors.BB_OK;
        }

        /// <summary>
        ///  Reset the Device
        /// </summary>
        private async Task<int> WorkerResetAndDisconnect()
        {
            // 'R' resets the device. A cancel counts as completion too, since the link may drop
            // during the reset, and is followed by a local disconnect.
            int res = await WorkerNusExecuteCmd("R");

            if (res != BlueErrors.BB_OK && res != -10000)
            {
                // Other Errors
                return res;
            }
            // On Reset: Disconnect, Mem-Size may have changed
            NusCmdActive = false;
            // Clearing NusCmdActive first lets the next connect start without a pending command.
            WorkerDisconnect();
            return BlueErrors.BB_OK;
        }

        /// <summary>
        /// File Handling Helper.
        /// Read iparam.lxp and createa a new copy.
        /// </summary>
        /// <returns>0 or Error</returns>

        private int UpdateBlxIparam()
        {
            // Reloads iparam from the cached copy. A read failure or fewer than 19 lines leaves
            // the list empty and returns -10052. Clearing first ensures that no stale lines remain
            // after a failure.
            blxId.iparam.Clear();
            try
            {
                string[] lines = File.ReadAllLines(blxTemp.dirpath + "/.cache/iparam.lxp");
                if (lines.Length < 19)
                {
                    throw new Exception("iparam.lxp <19 lines");
                }
                foreach (string line in lines)
                {
                    blxId.iparam.Add(line);
                }
            }
            catch
            {
                BleTerminal("Error: 'iparam.lxp' too short");
                return -10052;
            }
            blxId.iparamDirty = false;
            return BlueErrors.BB_OK;
        }

        /// <summary>
        /// File Handling Helper.
        /// Read sys_param.lxp and create a new copy..
        /// </summary>
        /// <returns></returns>
        private int UpdateBlxSysparam()
        {
            // Same as UpdateBlxIparam for sys_param.lxp, with -10053 on failure.
            blxId.sysparam.Clear();
            try
            {
                string[] lines = File.ReadAllLines(blxTemp.dirpath + "/.cache/sys_param.lxp");
                if (lines.Length < 19)
                {
                    throw new Exception("sys_param.lxp <19 lines");
                }
                foreach (string line in lines)
                {
                    blxId.sysparam.Add(line);
                }
            }
            catch
            {
                BleTerminal("Error: 'sys_param.lxp' too short");
                return -10053;
            }
            blxId.sysparamDirty = false;
            return BlueErrors.BB_OK;
        }


        /// <summary>
        /// Gathers device info. 'v' yields disk and directory lines and 'T' yields time; with a
        /// disk, iparam.lxp and sys_param.lxp are fetched into the cache, 'V' is read, and 'X' or
        /// 'Y' is sent for each param file that loaded. swToSlow above 0 adds ConnectionSlow at the
        /// end. Errors are collected and the first of res, res0, res2, res3 is returned, so later
        /// steps still run after a param failure.
        /// </summary>
        private async Task<int> WorkerGetDeviceInfo(int swToSlow)
        {

            int res2 = 0;
            int res3 = 0;
            int res0 = 0;
            bool hasDisk = false;

            blxTemp.diskCheckResultCode = -148; // BB_ERROR_SDFAT_NOTFOUND

            // diskSize is -1 from connect and changes only if this reply includes a '~D' line.
            int res = await WorkerNusExecuteCmd("v");
            if (res != BlueErrors.BB_OK) return res;

            if (blxId.diskSize >= 0)
            {
                hasDisk = true;
            }
            else
            {
                BleTerminal("Info: Device has no (valid) Disk");
                res0 = blxTemp.bleEndResultCode;
                // Device types below 1000 with end code -273 count as no error. Any other end code
                // of 'v' becomes res0.
                if (blxId.deviceTyp < 1000 && res0 == -273)
                {
                    res0 = 0; // Error only important for disk devices (<1000)
                    blxTemp.diskCheckResultCode = 0;
                }
                blxId.iparam.Clear(); // no Disk means no param
                blxId.sysparam.Clear();
            }
            res = await WorkerNusExecuteCmd("T");
            if (res != BlueErrors.BB_OK) return res;

            if (hasDisk)
            {
                // Speed is left unchanged here, and a cached copy is reused when its meta data
                // still match. The list is emptied after the get, so it stays empty when the file
                // could not be read.
                res2 = await WorkerGetFile(new string[] { ".get", "iparam.lxp" }, false, false);
                blxId.iparam.Clear();   
                if (res2 == BlueErrors.BB_OK)
                {
                    res2 = UpdateBlxIparam();
                }

                res3 = await WorkerGetFile(new string[] { ".get", "sys_param.lxp" }, false, false);
                blxId.sysparam.Clear();
                if (res3 == BlueErrors.BB_OK)
                {
                    res3 = UpdateBlxSysparam();
                }

                // *** Read Disk after Param is Read! -> Param defines memory
                res = await WorkerNusExecuteCmd("V");
                if (res != BlueErrors.BB_OK) return res;
                // The end code of 'V' becomes the disk check result.
                blxTemp.diskCheckResultCode = blxTemp.bleEndResultCode;

                // 'X' and 'Y' run only for param files that were read; their device end codes
                // become the results.
                if (res2 == BlueErrors.BB_OK)
                {
                    res2 = await WorkerNusExecuteCmd("X");
                    if (res2 == BlueErrors.BB_OK)
                    {
                        res2 = blxTemp.bleEndResultCode;
                    }
                }
                if (res3 == BlueErrors.BB_OK)
                {
                    res3 = await WorkerNusExecuteCmd("Y");
                    if (res3 == BlueErrors.BB_OK)
                    {
                        res3 = blxTemp.bleEndResultCode;
                    }
                }

            }

            // Slow speed is set only when requested, and its result does not affect the return
            // value.
            if (swToSlow > 0)
            {
                await ConnectionSlow();
            }

            if (res != BlueErrors.BB_OK) return res; // First error
            if (res0 != BlueErrors.BB_OK) return res0; // Second-Error
            if (res2 != BlueErrors.BB_OK) return res2; // Third-Error
            if (res3 != BlueErrors.BB_OK) return res3; // Forth-Error
            return BlueErrors.BB_OK;
        }

        //******* MEMORY HANDLING ****/

        private async Task<int> WorkerUpload(int incremental)
        {
            // Downloads data.edt and data.edt.old after switching to fast speed. incremental above
            // 0 lets WorkerGetFile reuse or extend cached copies, while 0 forces full transfers.
            // An empty command and ConnectionSlow run afterwards even on error, and the first
            // error in the order get, slow, empty command is returned.
            bool forcetransfer = true;
            if(incremental > 0) forcetransfer = false;

            int res=await ConnectionFast(); // Connection must be fast
            if (res != 0) return res;

            res = await WorkerNusExecuteCmd ("v");
            if(res == 0)
            {
                // With saveflag true the cache may be shifted or pruned on disk. It fills lenData
                // and lenDataOld, which are -1 for files absent from the directory.
                CalculateMemory(true); // saveflag: Touch files if internal conversion
                blxTemp.transferredLenSum = 0;

                // Only files present on the device are fetched, data.edt.old only after data.edt
                // succeeded or was not needed.
                if (blxId.mem.lenData > 0)
                {
                    res = await WorkerGetFile(new string[] { ".get", "data.edt" }, false, forcetransfer);
                }
                if (res == 0 && blxId.mem.lenDataOld > 0)
                {
                    res = await WorkerGetFile(new string[] { ".get", "data.edt.old" }, false, forcetransfer);
                }
            }

            // An empty command is a frame with length 0 and the command type byte.
            int res2 = await WorkerNusExecuteCmd("");
            int res3 = await ConnectionSlow();

            if (res != 0) return res; // First Report
            if (res3 != 0) return res3; // Second Report>
            if (res2 != 0) return res2; // Third Report
            return 0;
        }

        /// <summary>
        /// Put -> Mirror of Get
        /// </summary>
        /// <returns>0 or Error</returns>
        private async Task<int> WorkerPutFile(string[] cparams, bool autospeed = true)
        {
            // Uploads a local file. cparams[1] is either a bare name taken from the device cache
            // folder, or a path whose last segment becomes the device name; any '.sec' file is
            // sent as '_firmware.sec'. 'P' opens the upload, the data follows in BB_BLE_BINBLK_IN
            // frames without per-block replies, and 'L' confirms the received length. Param files
            // trigger 'X' or 'Y' and a cache reload, and 'v' refreshes status.
            string localfile;
            string localpath;
            string filename;
            bool fulllocpath = true;
            int synchro = 0;
            int retval;

            // Default: Filename local starting without path
            if (cparams.Length < 2)
            {
                return -10040; // Files not given
            }
            filename = cparams[1];
            localfile = filename;

            // A slash or backslash marks a path. For example, 'C:\x\iparam.lxp' is read from that
            // path and sent as 'iparam.lxp'.
            if (filename.Contains('/'))
            {
                localfile = filename[(filename.LastIndexOf('/') + 1)..];
                fulllocpath = false;
            }
            else
            {
                if (filename.Contains('\\'))
                {
                    localfile = filename[(filename.LastIndexOf('\\') + 1)..];
                    fulllocpath = false;
                }
            }

            // check for special filenames
            int ixx = localfile.LastIndexOf('.');    // test for extension
            // The dot must not be the first character, so a name like '.sec' keeps its name.
            // 'app.SEC' becomes '_firmware.sec', compared case-insensitively.
            if (ixx > 0)
            {
                if (localfile[ixx..].ToLower() == ".sec")
                {
                    localfile = "_firmware.sec"; // Special name for Firmware
                }
            }

            // Add localpath
            if (fulllocpath)
            {
                localpath = blxTemp.dirpath + "/.cache/" + localfile;
            }
            else
            {
                // Full local path given
                localpath = filename;
            }
            // Device names must be 1 to 21 characters. A path ending in a separator gives an empty
            // name and fails here.
            if (localfile.Length > 21 || localfile.Length == 0)
            {
                return -10040; // Filename too long
            }

            // A third parameter above 0 selects the synchronous form 'P!:'; text that does not
            // parse leaves 0.
            if (cparams.Length > 2)
            {
                int.TryParse(cparams[2], out synchro); // >0: Synchronous Upload
            }

            // **** Now create the file which will be uploaded
            byte[] bytebuf;
            try
            {
                bytebuf = System.IO.File.ReadAllBytes(localpath); // Do not use 'DownloadData'
                int bytelen = bytebuf.Length;
                if (bytelen < 1)
                {
                    BleTerminal("Error: Size is Zero '" + filename + "' (-10048)");
                    return -10048;
                }

                // Files over 1000 bytes are sent at fast speed and followed by a switch back to
                // slow speed.
                if (autospeed && bytebuf.Length > 1000)
                {
                    int result_0 = await ConnectionFast(); // Connection must be fast
                    if (result_0 != 0) return result_0;
                }

                // Total size for progress display by the caller.
                blxTemp.transferMaxLen = bytelen;

                BleTerminal("Put File '" + localfile + "', " + bytelen.ToString() + " Bytes" + (synchro > 0 ? " (SYNC)" : ""));
                retval = await WorkerNusExecuteCmd("P" + (synchro > 0 ? "!" : "") + ":" + localfile);

                if (retval == 0)
                {
                    try
                    {
                        int p = 0;
                        // Block size is the MTU less 2, rounded down to a multiple of 4. For
                        // example, MTU 247 gives 245, then 244 bytes per frame. This keeps the
                        // length within one byte.
                        int mtu = blxId.maxMtu - 2;
                        mtu &= ~3; // 32 Bit-Alignment
                        long t0 = blxTemp.bleStopwatch.ElapsedMilliseconds;
                        long nextmsinf = t0 - 1000;
                        do
                        {
                            long len = bytelen;
                            // The last block is shorter: 1000 bytes at 244 per frame are sent as
                            // four full frames and one of 24.
                            if (len > mtu) len = mtu;
                            byte[] cbytebuf = new byte[len + 2];
                            cbytebuf[0] = (byte)(len);
                            cbytebuf[1] = BB_BLE_BINBLK_IN;
                            Buffer.BlockCopy(bytebuf, p, cbytebuf, 2, (int)len);
                            // *** Send it ***
                            var writer = new DataWriter();
                            writer.WriteBytes(cbytebuf);
                            GattCommunicationStatus rc = await nusWriteCharacteristic.WriteValueAsync(writer.DetachBuffer());
                            if (rc != GattCommunicationStatus.Success)
                            {
                                NormeVik.PlayExclamation();
                                BlueErrors.errarg = rc.ToString();
                                BleTerminal("Error: Write(" + BlueErrors.errarg + ")");
                                retval = -10025;
                                break;
                            }
                            bytelen -= (int)len;
                            p += (int)len;

                            long newtime = blxTemp.bleStopwatch.ElapsedMilliseconds;
                            if (newtime > nextmsinf)
                            {
                                double procval = p * 100d / bytebuf.Length;
                                blxTemp.transferProc = procval;
                                nextmsinf = newtime + 1000;
                                BleTerminal("Sent " + procval.ToString("F2") + "% of " + bytebuf.Length.ToString() + " Bytes");
                                // Cancel is checked only on progress ticks, about once a second,
                                // which is enough to end the loop early.
                                if (WorkerCancelRequest)
                                {
                                    retval = -10000; // User canceled
                                    BleTerminal("Canceled");
                                    break; // simple defined Abort
                                }
                            }

                        }
                        while (!(bytelen <= 0));

                        long t1 = blxTemp.bleStopwatch.ElapsedMilliseconds;
                        long dt = t1 - t0;
                        // A floor of 100 ms keeps the rate finite for very quick transfers.
                        if (dt < 100) dt = 100; // prevent errors by division
                        // Bytes divided by 1.024 and by milliseconds give kB per second with kB as
                        // 1024 bytes. For example, 100000 bytes in 5000 ms give 19.531.
                        double kbsec = bytebuf.Length / 1.024 / dt;

                        BleTerminal("Sent " + bytebuf.Length.ToString() + " Bytes in " + dt.ToString() + " msec (" + kbsec.ToString("n3") + " kB/sec)");
                    }
                    catch (Exception e)
                    {
                        BleTerminal("Error: Send BLE:" + e.Message);
                        retval = -10049;
                    }

                    blxTemp.transferredLen = 0;
                    // After a cancel no length confirmation is requested.
                    if (retval != -10000)
                    {
                        // This is the MODEM emulation using echo (NOTE: Due to GUI PLOT this can be Modem or Record Echo)
                        int retval2 = await WorkerNusExecuteCmd("L");
                        // transferredLen was set to 0 just before, so only a fresh '~L' reply with
                        // the exact file size counts as complete; anything else gives -10050.
                        if (blxTemp.transferredLen != bytebuf.Length)
                        {
                            retval2 = -10050; // Transfer incomplete
                        }
                        if (retval == BlueErrors.BB_OK)
                        {
                            retval = retval2;
                        }
                    }

                    // After a param upload the device reloads it with 'X' or 'Y', and the cache
                    // copy is reread. The device end code then replaces the result.
                    if (localfile == "iparam.lxp")
                    {
                        int retv2 = await WorkerNusExecuteCmd("X");
                        if (retv2 == 0)
                        {
                            retv2 = UpdateBlxIparam();
                            if (retv2 == BlueErrors.BB_OK)
                            {
                                retval = blxTemp.bleEndResultCode;   // overwrite result
                            }
                        }
                    }
                    else
                    {
                        if (localfile == "sys_param.lxp")
                        {
                            int retv2 = await WorkerNusExecuteCmd("Y");
                            if (retv2 == 0)
                            {
                                retv2 = UpdateBlxSysparam();
                                if (retv2 == BlueErrors.BB_OK)
                                {
                                    retval = blxTemp.bleEndResultCode;
                                }
                            }
                        }
                    }
                    // Read Status only after upload of all params
                    int stat1 = await WorkerNusExecuteCmd("v");
                    // 'v' runs after every opened upload; its result is used only when nothing
                    // failed before.
                    if (retval == 0)
                    {
                        retval = stat1;
                    }
                }
                else
                {
                    BleTerminal("Error: Put failure (-10049)");
                    retval = -10049;
                }

                if (autospeed && bytebuf.Length > 1000)
                {
                    // Speed ALWAYS to normal speed after disk access (in order not to mess the normal transmission packages)
                    await ConnectionSlow();
                }

                // Releases the file data before the method returns.
                bytebuf = Array.Empty<byte>(); // Save some Memory
            }
            catch (Exception e)
            {
                BleTerminal("Error: Read File '" + filename + "' (-10047): " + e.Message);
                retval = -10047; // File not found or access denied
            }
            return (retval);
        }

        // similar to put file but uses put_mem_segment
        private async Task<int> WorkerMemPutFile(string[] cparams, bool autospeed = true)
        {
            // Writes a local file into a flash region chosen by CPU type instead of the device
            // file system. Each 4096-byte sector from the region start is cleared with 'K:<addr>
            // 1', 'I:<addr>' opens the write, the data follows in BB_BLE_BINBLK_IN frames as in
            // WorkerPutFile, and 'L' confirms the count. It uses FastMemSpeed and does not refresh
            // params or status.
            string localfile;
            string filename;
            bool fulllocpath = true;
            long preset;
            long presize;

            // ** Default: Filename local starting without path */
            if (cparams.Length < 2) return (-10040); // Files not given
            filename = cparams[1];

            // A bare name is read from the device cache folder, a path as given; unlike
            // WorkerPutFile no name is sent to the device.
            if (filename.Contains('/')) { 
                fulllocpath = false;
            } else if (filename.Contains('\\')) {
                fulllocpath = false;
            }
            if (fulllocpath)
            {
                localfile = blxTemp.dirpath + "/.cache/" + filename;
            }
            else
            {
                // Full local path given
                localfile = filename;
            }

            // Region start and size depend on cpuTyp from the '~V' reply; other CPU types stop
            // with -10056 before any command is sent.
            if (blxId.cpuTyp == 32)
            {
                preset = 0x48000;
                presize = 0x28000;
            }
            else
            {
                if (blxId.cpuTyp == 40)
                { 
                    preset = 0x99000;
                    presize = 0x57000;
                }
                else
                {
                    BleTerminal("Error: Unkonw CPU '" + blxId.cpuTyp.ToString() + "' (-10056)");
                    return (-10056); // Fatal error
                }
            }

            // ***** Now create the file which will be uploaded *****
            byte[] bytebuf;
            int retval = 0;
            try
            {
                bytebuf = System.IO.File.ReadAllBytes(localfile); // Do not use 'DownloadData'
                int bytelen = bytebuf.Length;
                if (bytelen < 1)
                {
                    BleTerminal("Error: Size is Zero '" + filename + "' (-10048)");
                    return -10048;
                }

                // The file must fit the region, e.g. at most 0x28000 = 163840 bytes for CPU type
                // 32.
                if (bytelen > presize)
                {
                    BleTerminal("Error: Size too large '" + filename + "':" + bytelen.ToString() + " Bytes, available:" + presize.ToString() + " Bytes. (-10057)");
                    return -10057;
                }

                if (autospeed && bytebuf.Length > 1000)
                {
                    int result_0 = await ConnectionFast(blxConnectionGlobals.FastMemSpeed); // Connection must be fast
                    if (0 != result_0) return result_0;
                }

                blxTemp.transferMaxLen = bytelen;

                BleTerminal("MemPut File '" + filename + "', " + bytelen.ToString() + " Bytes");
                long mempos = preset;
                long memlen = bytelen;
                long MEM_SHIFT = 4096; // Sectors of 4kB
                int count = 1;
                // tm is the sector count shown in progress lines. For example, for 10000 bytes it
                // is 14096 / 4096 = 3, and the loop below also clears three sectors as memlen goes
                // 10000, 5904, 1808.
                long tm = (bytelen + MEM_SHIFT) / MEM_SHIFT;


                while (memlen > 0)
                {
                    BleTerminal("Clear Sector " + count.ToString() + "/" + tm.ToString());
                    // Each sector clear is its own command; the first failing one ends the method
                    // with its code.
                    int result = await WorkerNusExecuteCmd("K:" + mempos.ToString() + " 1", 5000);
                    if (result != BlueErrors.BB_OK)
                    {
                        return result;
                    }
                    count++;
                    mempos += MEM_SHIFT;
                    memlen -= MEM_SHIFT;
                }
                // *** Interrim Info pos=0, but no len and Read Response ***
                int reta = await WorkerNusExecuteCmd("I:" + preset.ToString(), 5000);
                // The transfer starts only when the write-open command at the region start
                // succeeded.
                if (reta == BlueErrors.BB_OK)
                {
                    try
                    {
                        int p = 0;
                        // Same frame size rule as in WorkerPutFile: MTU less 2, rounded down to a
                        // multiple of 4.
                        int mtu = blxId.maxMtu - 2;
                        mtu &= ~3; // 32 Bit-Alignment
                        long t0 = blxTemp.bleStopwatch.ElapsedMilliseconds;
                        long nextmsinf = t0 - 1000;
                        do
                        {
                            int len = bytelen;
                            if (len > mtu) len = mtu;
                            byte[] cbytebuf = new byte[len + 2];
                            cbytebuf[0] = (byte)(len);
                            cbytebuf[1] = BB_BLE_BINBLK_IN;
                            Buffer.BlockCopy(bytebuf, p, cbytebuf, 2, len);
                            // *** Send it ***
                            var writer = new DataWriter();
                            writer.WriteBytes(cbytebuf);
                            GattCommunicationStatus rc = await nusWriteCharacteristic.WriteValueAsync(writer.DetachBuffer());
                            if (rc != GattCommunicationStatus.Success)
                            {
                                NormeVik.PlayExclamation();
                                BlueErrors.errarg = rc.ToString();
                                BleTerminal("Error: Write(" + BlueErrors.errarg + ")");
                                retval = -10025;
                                break;
                            }
                            bytelen -= len;
                            p += len;

                            long newtime = blxTemp.bleStopwatch.ElapsedMilliseconds;
                            if (newtime > nextmsinf)
                            {
                                double procval = p * 100d / bytebuf.Length;
                                blxTemp.transferProc = procval;
                                nextmsinf = newtime + 1000;
                                BleTerminal("Sent " + procval.ToString("F2") + "% of " + bytebuf.Length.ToString() + " Bytes");
                                if (WorkerCancelRequest)
                                {
                                    retval = -10000; // User canceled
                                    BleTerminal("Canceled");
                                    break; // simple defined Abort
                                }
                            }

                        }
                        while (!(bytelen <= 0));

                        long t1 = blxTemp.bleStopwatch.ElapsedMilliseconds;
                        long dt = t1 - t0;
                        if (dt < 100) dt = 100; // prevent errors by division
                        double kbsec = bytebuf.Length / 1.024 / dt;

                        BleTerminal("Sent " + bytebuf.Length.ToString() + " Bytes in " + dt.ToString() + " msec (" + kbsec.ToString("n3") + " kB/sec)");
                    }
                    catch (Exception e)
                    {
                        BleTerminal("Error: Send BLE:" + e.Message);
                        retval = -10049;
                    }

                    // ** Upload done ***
                    blxTemp.transferredLen = 0;
                    // As in WorkerPutFile, a cancel skips the 'L' check, and a length mismatch
                    // gives -10050.
                    if (retval != -10000)
                    {
                        // This is the MODEM emulation using echo (NOTE: Due to GUI PLOT this can be Modem or Record Echo)
                        int retval2 = await WorkerNusExecuteCmd("L");
                        if (blxTemp.transferredLen != bytebuf.Length)
                        {
                            retval2 = -10050; // Transfer incomplete
                        }
                        if (retval == BlueErrors.BB_OK)
                        {
                            retval = retval2;
                        }
                    }
                }
                else
                {
                    BleTerminal("Error: MemPut failure (-10049)");
                    retval = -10049;
                }

                // The switch back to slow speed follows whenever fast speed was requested for this
                // file.
                if (autospeed && bytebuf.Length > 1000)
                {
                    // Speed ALWAYS to normal speed after disk access
                    // (in order not to mess the normal transmission packages)
                    await ConnectionSlow();
                }

                bytebuf = Array.Empty<byte>();
            }
            catch (Exception e)
            {
                BleTerminal("Error: Read File '" + filename + "' (-10047): " + e.Message);
                retval = -10047; // File not found or access denied
            }
            return retval;
        }


        // **** Get File from Device to PC of filename f with extensiom param and len and don't remember via directory ****
        private async Task<int> WorkerGetFile(string[] cparams, bool autospeed = true, bool forcetransfer = false)
        {
            // Reads a file listed in blxId.files into .cache under dirpath. 'N:' checks size and
            // date against the directory, optional position and length pick a range, and the .meta
            // JSON of the last read decides whether the cached copy is reused, extended for a file
            // still open for writing, or fetched again. 'G <len> <pos>' streams the data into
            // infileBytebuf. The CRC is checked when the directory gave one, then the data are
            // written and, for whole or appended files, the meta as well.
            if ((cparams.Length < 2) || (cparams[1].Length < 1))
            {
                return -10040;
            }

            // The directory comes from the last 'v' listing; a name absent there fails with -10051
            // without asking the device.
            BlxFile? xIdFile = blxId.FindFile(cparams[1]);
            if(xIdFile==null)
            {
                BleTerminal("Error: File '" + cparams[1] + "' not in Directory");
                BlueErrors.errarg = cparams[1];
                return -10051;
            }


            // Always prepare Info before reading file 
            blxTemp.infileFileLen = -1;

            // infileFileLen was preset to -1, so a missing '~N' reply leaves it non-positive and
            // gives -10041.
            int retval = await WorkerNusExecuteCmd("N:" + xIdFile.Fname);
            if (retval != 0)
            {
                return retval;
            }
            // Both the reported length and the end result must be good before reading.
            int fglen = blxTemp.infileFileLen;
            if (fglen <= 0 || blxTemp.bleEndResultCode != 0)
            {
                return -10041;
            }

            // Set the MAXIMUM (in order to check for progress)
            blxTemp.transferMaxLen = fglen;
            BleTerminal("Get File '" + xIdFile.Fname + "', Filesize: " + fglen.ToString() + " Bytes");
            uint pcCalcCrc = 0xffffffff;
            bool incGetMode = false;

            // Check File Len/Date with File in Directory (may have changed after disconnect/connect?)
            if (xIdFile.Flen != fglen || xIdFile.Fdate != blxTemp.infileFileCtime)
            {
                // The directory entry must match the device's current size and date; otherwise the
                // caller must refresh the device info first.
                BleTerminal("Error: File Size/Date has changed - Read Device Info");
                return -10042;
            }

            // By default, get whole file from position 0
            int pos0 = 0;

            // User may specifiy POS-0 and length
            if (cparams.Length >= 3)
            {
                // Example: '.get data.edt 100' reads from 100 to the end, and '.get data.edt 100
                // 50' reads 50 bytes. Text that does not parse becomes 0, which the next check
                // rejects for the length.
                int.TryParse(cparams[2], out pos0);
                if (cparams.Length >= 4)
                {
                    int.TryParse(cparams[3], out fglen);
                }
                else
                {
                    fglen = blxTemp.infileFileLen - pos0;
                }
            }
            // The range must lie within the file, e.g. position 100 with length 50 needs a file of
            // at least 150 bytes.
            if (pos0 < 0 || fglen <= 0 || (pos0 + fglen) > blxTemp.infileFileLen)
            {
                BleTerminal("Error: Outside of File");
                return -10043;
            }

            // ******* Check using Meta-File if File must be transfered? /
            string metapath = blxTemp.dirpath + "/.cache/.meta/" + xIdFile.Fname + ".meta";
            // Names whose full path would leave the meta folder, for example through '..', are
            // rejected before any file access.
            if (!IsPathInFolder(blxTemp.dirpath + "/.cache/.meta", metapath))
            {
                BleTerminal("Error: Invalid Filename '" + xIdFile.Fname + "'");
                BlueErrors.errarg = xIdFile.Fname;
                return -10040;
            }
            // With forcetransfer false the cache may satisfy the request in whole or in part; any
            // error in this check falls back to a full read.
            if (!forcetransfer)
            {
                try
                {
                    var metaString = File.ReadAllText(metapath);
                    // The meta must describe the same name, a whole-file read on both sides, and
                    // the same flags, date and CRC before the cached copy is considered.
                    BlxFile? metaobj = JsonSerializer.Deserialize<BlxFile>(metaString, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    // Must be 'old'
                    if (metaobj != null)
                    {
                        // check properties of File for any changes ...
                        if ((xIdFile.Fname == metaobj.Fname)
                         && (!(pos0 > 0 || metaobj.Fpos0 > 0))
                         && (xIdFile.EsyncFlag == metaobj.EsyncFlag)
                         && (xIdFile.UclFlag == metaobj.UclFlag)
                         && (xIdFile.Fdate == metaobj.Fdate)
                         && (xIdFile.CrcFlag == metaobj.CrcFlag)
                         && (xIdFile.FsCrc32 == metaobj.FsCrc32))
                        {
                            // ... if none has changed: Test PC-File which must exist as well ...
                            string cachepath = blxTemp.dirpath + "/.cache/" + xIdFile.Fname;
                            // The cached data file must exist too; its current CRC is compared
                            // with the one stored in the meta to detect edits on the PC.
                            FileInfo fi = new FileInfo(cachepath);
                            if (fi.Exists)
                            {
                                // For the UCL-File test, if PC-file-len==Meta-Len except we have a new UCL-File (AND THEN INCOMPLETE)
                                byte[] pcFileBytebuf = File.ReadAllBytes(cachepath);
                                // CRC of the whole cached file. An incremental read continues from
                                // this value.
                                uint localCrc = CalcCrc32(ref pcFileBytebuf, pcFileBytebuf.Length, 0xffffffff);

                                if(localCrc != metaobj.PcCrc32)
                                {
                                    BleTerminal("Warning: File modified on PC");
                                }
                                else
                                { 
                                    // A closed file is reused only when directory, meta, request
                                    // and cached file all have the same length.
                                    if (!xIdFile.UclFlag)
                                    {
                                        // .. There is non-UCL-File in Cache with the same len as requested [and a maybe CRC?]
                                        if (xIdFile.Flen == metaobj.Flen && xIdFile.Flen == fglen && fi.Length == xIdFile.Flen)
                                        {
                                            // Nothing is read and no meta is rewritten.
                                            BleTerminal("File already in Cache");
                                            return BlueErrors.BB_OK; // Return OK, it is there
                                        }
                                    }
                                    else
                                    { 
                                        // UCL-File
                                        if (xIdFile.Flen >= metaobj.Flen && xIdFile.Flen >= fglen && metaobj.Flen == fi.Length)
                                        {
                                            // A file still open for writing may have grown. For
                                            // example, cached 3000 and device 5000 make the read
                                            // start at 3000 for 2000 bytes, with the CRC
                                            // continuing from the cached CRC.
                                            if(xIdFile.Flen>metaobj.Flen)
                                            {
                                                // ... incre. GET (from UCL File)
                                                uint newlen = xIdFile.Flen - metaobj.Flen;
                                                BleTerminal("File " + metaobj.Flen.ToString() + " Bytes already in Cache, " + newlen.ToString() + " Bytes new");
                                                // Switching to incremental mode changes the file
                                                // write below to append and the meta length to the
                                                // total.
                                                pos0 = (int)metaobj.Flen;
                                                fglen = (int) newlen;
                                                pcCalcCrc = localCrc;
                                                incGetMode = true;
                                                // Further processing
                                            }
                                            else
                                            { 
                                                // ... only Len exact
                                                BleTerminal("File already in Cache");
                                                return BlueErrors.BB_OK; // Return OK, it is there
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                catch {
                    // ignore
                } // Do start regular load
            }

            // Connection must be fast
            if (autospeed && fglen > 1000)
            {
                // Reads over 1000 bytes run at fast speed and switch back to slow afterwards.
                retval = await ConnectionFast();
                if (retval != 0)
                {
                    return retval;
                }
            }
            // Reads may take up to 10 minutes. The '~G' reply allocates the buffer, and the binary
            // frames fill it before the end reply finishes the wait.
            retval = await WorkerNusExecuteCmd("G " + fglen.ToString() + " " + pos0.ToString(), 10 * 60 * 1000);
            if (retval == 0)
            {
                // Rate from the time the '~G' reply arrived, floored at 100 ms, with kB as 1024
                // bytes.
                long t1 = blxTemp.bleStopwatch.ElapsedMilliseconds - blxTemp.infileT0;
                if (t1 < 100) t1 = 100; // prevent errors by division
                double kbsec = blxTemp.infileReadLen / 1.024 / t1;
                BleTerminal("Read " + blxTemp.infileReadLen.ToString() + " Bytes in " + t1.ToString() + " msec (" + kbsec.ToString("n3") + " kB/sec)");
            }
            // Speed ALWAYS to normal speed after disk access
            // (in order not to mess the normal transmission packages)
            if (autospeed && fglen > 1000)
            {
                await ConnectionSlow();
            }

            if (retval != 0)
            {
                // Error or Cancel
                return retval;
            }
            else
            {
                // The length announced by '~G' must match the requested length.
                if (fglen != blxTemp.infileExpLen)
                {
                    BleTerminal("Error: Read Len different(-10044)");
                    return -10044;
                }
            }

            // *** CREATE META-FILE ***
            BlxFile fx = xIdFile.DeepCopy(); // Copy all from file info
            // The meta starts as a copy of the directory entry, with position and length of this
            // read.
            fx.Fpos0 = (uint)pos0; // Except the read pos, which is used for the filename (for partial files)
            fx.Flen = (uint)fglen;
            bool savemode = true;

            // UCL-Len (incGetMode) is automatically attached to File (if increx is valid)
            if (!incGetMode)
            { 
                // First Part of file
                if (pos0 != 0 || fglen != xIdFile.Flen)
                {
                    // A partial read is saved under a new name without meta and without CRC check.
                    // For example, 'data.edt' from 100 for 50 bytes becomes 'data_100_50.edt', and
                    // 'data.edt.old' becomes 'data.edt_100_50.old'.
                    savemode = false; // no need to save meta for a non-flex-Backup
                    fx.CrcFlag = false;
                    string nbase = xIdFile.Fname;
                    int ix = nbase.LastIndexOf('.');
                    if (ix < 0) ix = nbase.Length; // no extension: the numbers go at the end
                    // The numbers are inserted before the last dot, or appended when the name has
                    // no dot.
                    fx.Fname = nbase[..ix] + "_" + pos0.ToString() + "_" + fglen.ToString() + nbase[ix..]; // Use hint filename '.' extension for renaming logged data
                    BleTerminal("Write (as partial) File '" + fx.Fname + "'");
                } else
                {
                    BleTerminal("Write File '" + fx.Fname + "'");
                }
            }
            else
            {
                BleTerminal("Add Data to File '" + fx.Fname + "'");
            }
            
            // ** Test CRC of FILE            
            uint locCRC = CalcCrc32(ref blxTemp.infileBytebuf, fglen, pcCalcCrc);
            // CRC over the newly read bytes, continuing from the cached CRC in incremental mode so
            // it covers the whole file. On a mismatch the data are still written, under the name
            // with '_ErrorCRC' added, and -10046 is returned.
            if (fx.CrcFlag && locCRC != fx.FsCrc32)
            {
                BleTerminal("Error: CRC of Read File corrupt(-10046)");
                fx.Fname = fx.Fname + "_ErrorCRC"; // Rename on Error
                retval = -10046;
            }
            fx.PcCrc32 = locCRC;

            blxTemp.transferredLenSum += fglen;
            // The target path gets the same folder check as the meta path.
            String apath = blxTemp.dirpath + "/.cache/" + fx.Fname;
            if (!IsPathInFolder(blxTemp.dirpath + "/.cache", apath))
            {
                BleTerminal("Error: Invalid Filename '" + fx.Fname + "'");
                BlueErrors.errarg = fx.Fname;
                return -10040;
            }
            try
            {
                FileMode mode = FileMode.Create;
                // Appending keeps the cached bytes, and the meta then records position 0 and the
                // total length, e.g. 3000 plus 2000 gives 5000.
                if (incGetMode)
                {
                    fx.Fpos0 = 0;
                    fx.Flen = (uint) pos0 + (uint) fglen;
                    mode = FileMode.Append;
                }

                using (var stream = File.Open(apath, mode))
                {
                    using BinaryWriter writer = new BinaryWriter(stream, encoding: Encoding.ASCII, leaveOpen: false);
                    // BinaryWriter.Write(byte[]) writes the raw bytes; the encoding affects only
                    // strings.
                    writer.Write(blxTemp.infileBytebuf);
                    // Meta is written only for whole or appended files, so partial files never
                    // become the reference for a later cache check.
                    if (savemode)
                    {
                        // Now save Meta-File; incremental load (or file wihtout pos0 )
                        var jsString = JsonSerializer.Serialize(fx);
                        File.WriteAllText(metapath, jsString);
                    }
                };
            }
            catch (Exception e)
            {
                BleTerminal("Error: Write File(-10045): " + e.Message);
                return(-10045);
            }
            // *** Meta CreatED

            return retval;
        }

        // Check that a path lies within the given folder
        private static bool IsPathInFolder(string folder, string path)
        {
            // Both paths are resolved in full, and the folder path gets a trailing separator
            // before the case-insensitive prefix test. For example, '.cacheX/file' does not pass
            // as inside '.cache'.
            string baseFull = Path.GetFullPath(folder);
            if (!Path.EndsInDirectorySeparator(baseFull)) baseFull += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Connect to Bluetooth LE Advertisement
        /// </summary>
        private async Task<int> WorkerConnectTo(ulong bleAdr)
        {
            // Connects to bleAdr, or to the last address when bleAdr is 0; with no address at all
            // it returns -10026. Old service, subscriptions and device are released first. Then
            // the service's notify and write characteristics are located and notifications
            // enabled. On success all per-connection state is reset.
            string res = ":OK";
            int retval = 0;
            if (bleAdr > 0) this.currentBleAdr = bleAdr;
            if (bleAdr > 0)
            {
                BleTerminal("Connect...");
            }
            else
            {
                if (this.currentBleAdr > 0)
                {
                    BleTerminal("(Re-)Connect...");
                }
                else
                {
                    BleTerminal("Error: No Device selected");
                    return -(10026);
                }
            }
            // Tearing down first removes the old event handlers, so a previous device no longer
            // feeds replies or status changes into this state.
            NusCmdActive = false;
            nusDeviceService?.Dispose();
            nusDeviceService = null;
            nusWriteCharacteristic = null;
            if (nusNotifyCharacteristic != null)
            { 
                nusNotifyCharacteristic.ValueChanged -= NusNotifyCharacteristic_ValueChanged;
                nusNotifyCharacteristic = null;
            }

            if (bluetoothLeDevice != null)
            {
                bluetoothLeDevice.ConnectionStatusChanged -= BluetoothLeDevice_ConnectionStatusChanged;
                bluetoothLeDevice.Dispose();
            }
            // The device object is obtained from the address alone, so a device not yet seen in a
            // scan can still be reached.
            bluetoothLeDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(currentBleAdr);

            // Regarding the MAC Address:
            // Szenario: Powerup, then scan id3-disk. user might be faster as all the scans, so user might enter '-c' with no mac as
            // First module: connect might jump right in even if it was not scanned before, in this case we must CONNECT to the defined mac
            // even its in a local var, there is no other chance to get the mac...
            // From here the global can be used... at dially from getgattservice
            bluetoothLeDevice.ConnectionStatusChanged += BluetoothLeDevice_ConnectionStatusChanged;

            // Each GATT step takes 250 ms off WorkerTimeleft as long as more than 1000 ms remain,
            // which moves the countdown the caller sees.
            GattDeviceServicesResult result = await bluetoothLeDevice.GetGattServicesAsync();
            if (WorkerTimeleft > 1000) WorkerTimeleft -= 250; // min. 1 sec per device
            if (result.Status == GattCommunicationStatus.Success)
            {
                var services = result.Services;
                try
                {
                    foreach (GattDeviceService service in services)
                    {
                        if (service.Uuid == NUS_SERVICE_UUID)
                        {
                            var cres = await service.GetCharacteristicsAsync();
                            if (WorkerTimeleft > 1000) WorkerTimeleft -= 250; // min. 1 sec per device
                            if (cres.Status == GattCommunicationStatus.Success)
                            {
                                var cs = cres.Characteristics;
                                foreach (GattCharacteristic c in cs)
                                {
                                    var pp = c.CharacteristicProperties;
                                    // The notify characteristic must support Notify, and writing
                                    // its descriptor must succeed. A failure releases the service
                                    // and device and returns -10027.
                                    if (c.Uuid == NUS_DATA_CHARA_READ_NOTI && pp.HasFlag(GattCharacteristicProperties.Notify))
                                    {
                                        nusDeviceService = service;
                                        var gsr = await c.WriteClientCharacteristicConfigurationDescriptorAsync(
                                            GattClientCharacteristicConfigurationDescriptorValue.Notify);
                                        if (WorkerTimeleft > 1000) WorkerTimeleft -= 250; // min. 1 sec per device
                                        if (gsr == GattCommunicationStatus.Success)
                                        {
                                            nusNotifyCharacteristic = c;
                                            nusNotifyCharacteristic.ValueChanged += NusNotifyCharacteristic_ValueChanged;
                                        }
                                        else
                                        {
                                            nusDeviceService?.Dispose();
                                            nusDeviceService = null;
                                            bluetoothLeDevice?.Dispose();
                                            res = gsr.ToString();
                                            BlueErrors.errarg = res;
                                            retval = -10027;
                                            break; // Illegal State
                                        }
                                    }
                                    else
                                    {
                                        // The write characteristic is taken only if it supports
                                        // Write; it receives every command and data frame.
                                        if ((c.Uuid == NUS_DATA_CHARA_WRITE) && pp.HasFlag(GattCharacteristicProperties.Write))
                                        {
                                            nusWriteCharacteristic = c;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                res = cres.Status.ToString();
                                BlueErrors.errarg = res;
                                retval = -10028;
                                break; // Warning
                            }
                        }
                    }
                }
                finally
                {
                }
            }
            else
            {
                GattCommunicationStatus s = result.Status;
                res = s.ToString();
                BlueErrors.errarg = res;
                retval = -10028;
            }
            if (retval == 0)
            {
                // The link must still be up after discovery; otherwise -10031 is returned.
                if(bluetoothLeDevice.ConnectionStatus != BluetoothConnectionStatus.Connected)
                {
                    res = "Connection broken";
                    BlueErrors.errarg = res;
                    retval = -10031;
                }
            }
            // Any failure releases the service and device and leaves the worker marked
            // disconnected.
            if (retval != 0)
            {
                NormeVik.PlayExclamation();
                BleTerminal("Error: " + res);
                nusDeviceService?.Dispose();
                nusDeviceService = null;
                bluetoothLeDevice.Dispose();
                blueWorkerPublicConnectedStatus = false; // Connect fail
                return retval;
            }

            BleTerminal("Connected");

            // Set before the state reset, so a later Connected event is not reported as a new
            // connection.
            blueWorkerPublicConnectedStatus = true; // avoids event 'just connected'
            blxTemp.bleStopwatch.Restart(); // Restart at Connect
            // The speed ends at BLE_SPEED_FASTSLOW. ConnectionSlow then still sends its request,
            // and ConnectionFast first queries the real value.
            blxTemp.bleCurrentDeviceSpeed = 0; // Update Speed after Pin Auth.: 0 if unknown
            blxTemp.bleCurrentDeviceSpeed = BLE_SPEED_FASTSLOW; // Slow usually ok (=Default)
            blxId.diskSize = -1; // Unknown, no Infoi about Mem-Size yet

            // At Connect EVERYTIME reset dynamic Status
            NusCmdActive = false;
            blxTemp.busyReason = 0;
            blxTemp.busyForSec = 0;
            blxId.iparamDirty = false; // Unknown, no Infoi about Mem-Size yet
            blxId.sysparamDirty = false; // Unknown, no Infoi about Mem-Size yet
            blxTemp.lastRssi = -128; // if (!= -128 after InfoString: meaning unknown)
            cmdModeFlag=true;   
            // A challenge from an earlier session is discarded, so WorkerIdentify sends the plain
            // PIN unless '~' brings a new one.
            blxTemp.pinChallenge = ""; // No challenge
            return BlueErrors.BB_OK;
        }

        /// <summary>
        ///  Force Disconnect from Device NOW (prev. any Communication!!!)
        /// </summary>
        private void WorkerDisconnect()
        {
            // Prepare for fresh (re)connect
            nusDeviceService?.Dispose();
            // Releases service and device but keeps the handler references; WorkerConnectTo
            // removes those before connecting again. 'Disconnected' is printed only if the link
            // was marked connected.
            nusDeviceService = null;
            blxTemp.lastRssi = -128; // if (!= -128 after InfoString: meaning unknown)
            cmdModeFlag = true;


            bluetoothLeDevice?.Dispose(); 
            if (blueWorkerPublicConnectedStatus)
            {
                blueWorkerPublicConnectedStatus = false;
                BleTerminal("Disconnected");
            }
        }

        /// <summary>
        /// Calculate Flash Memor for Info/Upload
        /// INPUT: getDev
        /// </summary>
        /// <returns></returns>
        public BlxDataMem CalculateMemory(bool saveflag = false)
        {
            // Fills and returns a new BlxDataMem, which is also stored in blxId.mem. It compares
            // device files data.edt and data.edt.old with their cached meta records to find how
            // many bytes are new. With saveflag true it also updates the cache on disk.
            BlxDataMem mem = new BlxDataMem();
            blxId.mem = mem; // Memory will be updated if Upload is active

            // The mode comes from iparam entry 12. Without that entry it stays -1, whose bit 1 is
            // set, so the block-mode branch runs.
            if (blxId.iparam.Count>12)
            {
                _ = int.TryParse(blxId.iparam[12], out mem.mode);
            }
            // ** Get Maximum Available
            if((mem.mode & 2) == 2) // Block mode
            {
                if (blxId.sysparam.Count > 17)
                {
                    if(int.TryParse(blxId.sysparam[17], out int res))
                    {
                        // In block mode the limit is twice sysparam entry 17; without that entry
                        // it stays -1.
                        mem.maximalMem = res * 2;
                    }
                }
            }
            else
            {
                // Otherwise 102400 bytes of the disk are held back, e.g. 1048576 gives 946176.
                mem.maximalMem = blxId.diskSize - 1024 * 100;
            }
            BlxFile? x_data = null;
            BlxFile? x_data_old = null;

            BlxFile? file_data = blxId.FindFile("data.edt");
            if (file_data != null)
            {
                x_data = file_data.DeepCopy();
            }
            BlxFile? file_data_old = blxId.FindFile("data.edt.old");
            if (file_data_old != null)
            {
                x_data_old = file_data_old.DeepCopy();
            }

            // totalData sums the device lengths of both files, e.g. 5000 and 2000 give 7000.
            if (x_data != null)
            {
                mem.totalData = (int)x_data.Flen;
                mem.lenData = (int)x_data.Flen;
            }
            if(x_data_old != null)
            {
                mem.totalData += (int)x_data_old.Flen;
                mem.lenDataOld= (int)x_data_old.Flen;
            }

            // If the cached data.edt meta has the same date as the device's data.edt.old, the
            // device has renamed its file. The cached data.edt then becomes data.edt.old, and
            // data.edt counts as fully new. Files are moved on disk only with saveflag; otherwise
            // only the in-memory records shift.
            BlxFile? metaobj_data = null;
            BlxFile? metaobj_data_old = null;
            try
            {
                var metaString = File.ReadAllText(blxTemp.dirpath + "/.cache/.meta/data.edt.meta");
                metaobj_data=JsonSerializer.Deserialize<BlxFile>(metaString, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch { }
            try
            {
                var metaString = File.ReadAllText(blxTemp.dirpath + "/.cache/.meta/data.edt.old.meta");
                metaobj_data_old = JsonSerializer.Deserialize<BlxFile>(metaString, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch { }

            // data.edt.old should be closed after upload
            if (metaobj_data != null && x_data_old != null && metaobj_data.Fdate == x_data_old.Fdate)
            {
                // If the data.edt.old matches data.edt meta-File, that data.edt.old-file might be renamed to data.edt.old
                BleTerminal("Shift 'data.edt'->'data.edt.old'");
                
                metaobj_data_old = metaobj_data.DeepCopy();
                metaobj_data = null; // will not match and result in new incrementel upload
                // Shift now. Save old meta-File, delete old meta-file, move data.edt-> data.edt.old, delete data.edt-meta-File
                if (saveflag) // save-Flag: During all list operation no save-flag: ONlzy during get-Device-Infos: Do accept modification in directory.
                {
                    try
                    {
                        File.Delete(blxTemp.dirpath + "/.cache/.meta/data.edt.old.meta"); // might not exist, so no error!
                        File.Delete(blxTemp.dirpath + "/.cache/data.edt.old"); // might not exist, so no error!
                        metaobj_data_old.Fname = "data.edt.old";
                        var jsString = JsonSerializer.Serialize(metaobj_data_old);
                        File.WriteAllText(blxTemp.dirpath + "/.cache/.meta/data.edt.old.meta", jsString);
                        File.Move(blxTemp.dirpath + "/.cache/data.edt", blxTemp.dirpath + "/.cache/data.edt.old");
                        File.Delete(blxTemp.dirpath + "/.cache/.meta/data.edt.meta");
                    }
                    catch (Exception exx)
                    {
                        BleTerminal("Error: Shift failed: " + exx.Message);
                    }
                }
            }
            // A data.edt.old meta counts only if its date matches the device file. Otherwise it is
            // dropped and, with saveflag, the cache copy and meta are deleted.
            if (metaobj_data_old != null)
            {
                if (x_data_old != null && metaobj_data_old.Fdate == x_data_old.Fdate)
                {
                    // Match -> Incremental transfer allowed
                }
                else
                {
                    // No Match -> New download
                    metaobj_data_old = null;
                    if (saveflag) // save-Flag: During all list operation no save-flag: ONlzy during get-Device-Infos: Do accept modification in directory.
                    {
                        try
                        {
                            File.Delete(blxTemp.dirpath + "/.cache/.meta/data.edt.old.meta"); // might not exist, so no error!
                            File.Delete(blxTemp.dirpath + "/.cache/data.edt.old");
                        }
                        catch { } // might not exist
                    }
                }
            }

            // Same rule for data.edt: a date mismatch drops the meta and, with saveflag, deletes
            // the cached copy.
            if (metaobj_data != null)
            {
                if (x_data != null && metaobj_data.Fdate == x_data.Fdate)
                {
                    // Match -> Incremental transfer allowed
                }
                else
                {
                    // No Match -> New download
                    metaobj_data = null;
                    if (saveflag) // save-Flag: During all list operation no save-flag: ONlzy during get-Device-Infos: Do accept modification in directory.
                    {
                        try
                        {
                            File.Delete(blxTemp.dirpath + "/.cache/.meta/data.edt.meta");
                            File.Delete(blxTemp.dirpath + "/.cache/data.edt");
                        }
                        catch { } // might not exist
                    }
                }
            }
            // true_mem_len sums the cached lengths of matching files. For example, data.edt with
            // 5000 on the device and 3000 cached, and no old file, gives incNewData 2000.
            int true_mem_len = 0; 
            if (x_data != null && metaobj_data != null && metaobj_data.Fdate == x_data.Fdate)
            {
                true_mem_len = (int)metaobj_data.Flen;
            }
            if (x_data_old != null && metaobj_data_old != null && metaobj_data_old.Fdate == x_data_old.Fdate)
            {
                true_mem_len += (int)metaobj_data_old.Flen;
            }

            if (true_mem_len <= mem.totalData)
            {
                mem.incNewData = mem.totalData - true_mem_len;
            }
            else
            { // This could happen in rare cases
                // More cached than present on the device gives -10054, and incNewData stays 0.
                NormeVik.PlayExclamation();
                BleTerminal("Error: Cache(-10054)");
            }
            return mem;
        }

        /// <summary>
        ///  Connection alive test
        /// </summary>
        /// <returns></returns>
        public bool BlueIsConnected()
        {
            // Requires both the worker's own flag and a live device link.
            if (this.blueWorkerPublicConnectedStatus)
            {
                if (this.bluetoothLeDevice.ConnectionStatus== BluetoothConnectionStatus.Connected)
                {
                    return true;
                }
            }
            return false;
        }

        // ***************** WORKER INTERFACE *****************
        // ***** Include in UI-THREAD to avoid Thread problems ***

        /// <summary>
        /// After BlueWorkerDirectCmd, poll regularly, until:
        /// Result: 0: finished, >0: Timeout active, <0 = Busy (Error/Return, check with blueWorkerGetResult or blueWorkerGetExtResult)
        /// </summary>
        /// <returns>0:finished, >0:busy</returns>
        public int BlueWorkerGetBusyOrTimeleft(bool checkModemTerminalMode)
        {
            // In modem mode it reports busy whenever checkModemTerminalMode is set, even with no
            // job running. It returns 0 only when no time is left and the BackgroundWorker has
            // finished, and otherwise the remaining milliseconds.
            if (checkModemTerminalMode && !cmdModeFlag) return 1;
            if (WorkerTimeleft <= 0)
            {
                // Check UI Thread only
                if (backgroundBLECom.IsBusy) return 1;
                // WorkerTimeleft reaches 0 slightly before DoWork returns, so the IsBusy check
                // above covers that gap.
                return 0;
            }
            return WorkerTimeleft;
        }

        /// <summary>
        /// After blueWorkerGetBusyOrTimeleft 0: This Tells if Job was finished or cancled or disconnect or...
        /// </summary>
        /// <returns></returns>
        public int BlueWorkerGetResult()
        {
            // -10029 while a job runs; otherwise the worker's code, or -10000 after a forced
            // cancel.
            return this.WorkerResult;
        }
        /// <summary>
        /// After blueWorkerGetResult<0: This Tells the Result of a Device-Command (BB_OK or any others) or because Device still busy.
        /// </summary>
        /// <returns></returns>
        public int BlueWorkerGetExtResult()
        {
            // A device code is set only when the job succeeded but the device reported an error.
            return WorkerExtResult;
        }

        /// <summary>
        ///  Cancel running worker process. Either connection is disconnected, or reconnect is required to cancle device action
        /// </summary>
        /// <param name="forcecancel">True: Report Busy (-10000) imediatly</param>
        public void BlueWorkerCancel(bool forcecancel)
        {
            // A cancel only sets a flag that running loops notice. With forcecancel it also
            // reports the job as ended with -10000 at once, although the background job may still
            // be running.
            this.WorkerCancelRequest = true;
            if (forcecancel) // Report Cancel immedeatly.
            {
                this.WorkerResult = -10000;
                this.WorkerExtResult = 0;
                this.WorkerTimeleft = 0;
            }
        }

        /// <summary>
        /// Start direct command as background process
        /// </summary>
        /// <param name="cmd">Command like like in Directmode with some more 'special commands'</param>
        /// <exception cref="Exception"></exception>
        public void BlueWorkerDirectCmd(string cmd)
        {
            // Only one job at a time. A second call while busy throws instead of queueing.
            if (backgroundBLECom.IsBusy) throw new Exception("Worker still Busy");

            // Presets the busy state that the pollers see until DoWork finishes: result -10029 and
            // a time left of 1.
            this.WorkerResult = -10029;
            this.WorkerExtResult = 0;
            this.WorkerTimeleft = 1; // Busy
            this.WorkerCancelRequest = false;

            // *** INIT DATA ***
            blxTemp.transferMaxLen = -1;
            blxTemp.transferProc = 0;
            backgroundBLECom.RunWorkerAsync(cmd); // now Worker Communicates with UI-Thread
        }

        /// <summary>
        /// This has to stay in the Bluetoothworker class, uses global Worker-Results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackgroundBLECom_DoWork(object? sender, DoWorkEventArgs e)
        {
            // Runs a job on the background thread. Dot commands map to worker methods, help words
            // print text, and anything else is sent to the device as is. Each async worker is
            // awaited with .Result, so exceptions arrive wrapped and land in the catch below. The
            // result is always published through WorkerTimeleft and WorkerResult.
            try // Because of ASYNC, local tries must not wrap awaits
            {
                string? cmd = e.Argument as string;
                // The argument is the string passed by BlueWorkerDirectCmd, split on single
                // spaces; the first token selects the job.
                string[] cparams = cmd.Split(' ');

                // When debugging, a fresh RSSI value is shown with the first command after it
                // arrived and then marked as used.
                if (debugLevel > 0)
                {
                    if (blxTemp.lastRssi > -128)
                    {
                        BleTerminal("Worker: '" + cmd + "' [" + blxTemp.lastRssi.ToString() + " dBm]");
                        blxTemp.lastRssi = -128; // update only once
                    } else
                    {
                        BleTerminal("Worker: '" + cmd + "'");
                    }
                }


                int retval;
                switch (cparams[0]) // No work in BT-Thread UI-ACCESS, WORKER ESCAPING
                {
                    case ".devicelist":
                        ShowBleLists();
                        retval = 0;
                        break;

                    case ".sl":
                    case ".sleep":
                        _ = int.TryParse(cparams[1], out int sltime);
                        // Sleeps in one-second steps with WorkerTimeleft as a visible countdown.
                        // For example, 2500 ms gives three steps. A missing or non-numeric
                        // argument sleeps 0 ms.
                        WorkerTimeleft = sltime;
                        retval = 0;
                        while (WorkerTimeleft > 0)
                        {
                            BleTerminal("Worker: Sleep " + WorkerTimeleft.ToString() + " msec");
                            Thread.Sleep(1000);
                            WorkerTimeleft -= 1000;
                            if (WorkerCancelRequest)
                            {
                                retval = -10000; // User canceled
                                WorkerTimeleft = 0;
                            }
                        }
                        break;

                    case ".d":
                    case ".disconnect":
                        WorkerDisconnect();
                        retval = BlueErrors.BB_OK;
                        break;

                    // Device jobs are refused with -10058 while modem mode is active. '.connect'
                    // is also refused with -10034 while already connected.
                    case ".c":
                    case ".connect":
                        if (!cmdModeFlag)
                        {
                            retval = -10058; // Terminal busy
                            break;
                        }
                        if (blueWorkerPublicConnectedStatus)
                        {
                            retval = -10034;
                            break;
                        }

                        if (cparams.Length > 1)
                        {
                            // The MAC is hex and must lie in 1..0xfffffffffffe; a token that is
                            // not hex throws and ends as -10001.
                            UInt64 mac = Convert.ToUInt64(cparams[1], 16);
                            if (mac > 0 && mac < 0xffffffffffffUL)
                            {
                                currentBleAdr = mac;
                            }
                            else
                            {
                                retval = -10055;
                                break;
                            }
                        }

                        // Connect gets 10 s on the countdown, reduced by each GATT step.
                        WorkerTimeleft = 10000; // If History maybe 30 sec
                        retval = WorkerConnectTo(currentBleAdr).Result;  // ***** ASYNC **** ==> Background Task 1 sec +x
                        break;

                    case ".i":
                    case ".identify":
                        if (!cmdModeFlag)
                        {
                            retval = -10058; // Terminal busy
                            break;
                        }
                        // An optional second token is the PIN; without it, WorkerIdentify loads
                        // the saved one.
                        retval = WorkerIdentify(cparams.Length > 1 ? cparams[1] : null).Result; // ASYNC Task
                        break;

                    case ".info":
                        if (!cmdModeFlag)
                        {
                            retval = -10058; // Terminal busy
                            break;
                        }
                        int swi = 0;
                        if (cparams.Length > 1)
                        {
                            int.TryParse(cparams[1], out swi);
                        }
                        retval = this.WorkerGetDeviceInfo(swi).Result;  // ASYNC Task
                        break;

                    case ".upload":
                        if (!cmdModeFlag)
                        {
                            retval = -10058; // Terminal busy
                            break;
                        }
                        int incrupload = 0;
                        if (cparams.Length > 1)
                        {
                            int.TryParse(cparams[1], out incrupload);
                        }
                        retval = this.WorkerUpload(incrupload).Result;  // ASYNC Task
                        break;

                    case ".get":
                        if (!cmdModeFlag)
                        {
                            retval = -10058; // Terminal busy
                            break;
                        }
                        retval = this.WorkerGetFile(cparams).Result;  // ASYNC Task
                        break;

                    case ".put":
                        if (!cmdModeFlag)
                        {
                            retval = -10058; // Terminal busy
                            break;
                        }
                        retval = this.WorkerPutFile(cparams).Result;  // ASYNC Task
                        break;

                    case ".memput":
                        if (!cmdModeFlag)
                        {
                            retval = -10058; // Terminal busy
                            break;
                        }
                        retval = this.WorkerMemPutFile(cparams).Result;  // ASYNC Task
                        break;

                    case ".reset":
                        if (!cmdModeFlag)
                        {
                            retval = -10058; // Terminal busy
                            break;
                        }
                        retval = this.WorkerResetAndDisconnect().Result;   // ASYNC Task                                               
                        break;

                    case "-h":
                    case "/h":
                    case "-?":
                    case "/?":
                    case "help":
                        // Prints fixed help lines and reports success.
                        BleTerminal("BlueShell - (C)GalraVio.example");
                        BleTerminal("BlueShell and BLX.JS are 'living products'. Questions and requests are always welcome.");
                        BleTerminal("Help and Support: https://galravio.example/x3/blueshell/help.php");
                        retval = 0;
                        break;

                    default:
                        // Any other text is sent as a device command with at least 10 s to answer.
                        retval = this.WorkerNusExecuteCmd(cmd, 10000).Result; // ASYNC Task
                        break;
                }


                // *** '.connect' etc. must provide extended information directly
                if (retval == BlueErrors.BB_OK)
                {
                    // A successful job whose device verdict is neither OK nor the -10036 sentinel
                    // publishes that verdict and prints its text.
                    if (blxTemp.bleEndResultCode != BlueErrors.BB_OK && blxTemp.bleEndResultCode != -10036)
                    {
                        WorkerExtResult = blxTemp.bleEndResultCode;
                        string m = BlueErrors.ErrorCompleteString(WorkerExtResult);
                        BleTerminal("RESULT: " + m);
                    }
                }
                else
                {
                    string m = BlueErrors.ErrorCompleteString(retval);
                    BleTerminal("RESULT: " + m);
                }
                // ***** ALWAYS RETURN !!!! ****
                WorkerTimeleft = 0;
                // Result and time left are set last, so pollers see the final result by the time
                // the countdown reads 0.
                WorkerResult = retval;
            }
            catch (Exception ee)
            {
                // .Result wraps task exceptions, so the inner exception is added to the message.
                var enstr = ee.Message;
                if (ee.InnerException != null)
                {
                    enstr += ", InnerException: " + ee.InnerException.ToString();
                }
                BleTerminal("EXCEPTION: Do_Work (" + enstr + ")");
                WorkerTimeleft = 0;
                WorkerResult = -10001;
                // After an exception the link is released only if it has already dropped.
                if (bluetoothLeDevice != null)
                {
                    if (bluetoothLeDevice.ConnectionStatus != BluetoothConnectionStatus.Connected)
                    {
                        WorkerDisconnect();
                    }
                }
            }
        }
    }
}
