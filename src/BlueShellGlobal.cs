/*
 * Holds program-wide settings and shared form and worker references, loads the settings from a
 * tab-separated key-value file the first time the class is used, and writes them back on demand.
 * The static constructor fills BlueGlobals, adds defaults for missing keys, and may change the
 * current culture's decimal separator before any other member runs. SessionLogLine opens a session
 * log only when it is first needed and shares its writer with WriteGlobals, which closes it before
 * saving. ReadKeyValueFile and WriteKeyValueFile define the line format used in both directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace BlueShell {
  // GLOBALs are usable everywhere -> Alternative: Singleton in Separate Classes
  internal static class BlueShellGlobal {
    public static readonly string VERSION = "0.9.z0403";
    public static string ACT_VERSION = ""; // Offical actual version
    public static bool newversion = false;  /* NewVersion is avaiable */
    public const string COPYRIGHT = "(C)GalraVio.example";
    public const string HELP = "BlueShell and BLX.JS are 'living products'. Questions and requests are always " +
                                "welcome.";

    public const string HELPANDSUPPORT = "https://galravio.example/x3/blueshell/help.php";
    public const string INSTALL = "https://galravio.example/x3/blueshell/install.php";
    public const string HOMEPAGE = "https://galravio.example/x3/blueshell";
    public const string WEBWORKER = "https://galravio.example/x3/blueshell/blueworker.php";

    /// <summary>
    /// Decimal separator in effect after startup: the culture's own separator, or "." when
    /// DecimalPoint is "1". floatTrennerOriginal keeps the culture's value either way.
    /// </summary>
    public static readonly string floatTrenner;
    public static readonly string floatTrennerOriginal; /* Original Windows separator */
    public static readonly bool serviceMode;
    public static bool writeLog = false;


    public static readonly LocLanguage Ll = null;
    public static BlueWorker BlueBlue = null;
    public static WebWorker WebWeb = null;
    public static FormMain MainForm = null;
    public static FormBleTerminal BleTerminal = null;
    public static FormWait WaitForm = null;
    public static bool doWriteInifile = false;

    /// <summary>
    /// Every setting is stored as a string. Keys missing from the file get defaults in the static
    /// constructor, and the dictionary goes back to disk only through WriteGlobals when
    /// doWriteInifile is set.
    /// </summary>
    public static Dictionary<string, string> BlueGlobals = new Dictionary<string, string>();
    internal static StreamWriter logStreamWrite = null;
    internal static string SessionFileName = null;
    static readonly Regex InvalidFileRegex = new Regex(string.Format("[{0}]",
                                    Regex.Escape("<>:\"/\\|?*")));

 
    static BlueShellGlobal() {  // first init
      try {
        // Errors are rethrown here instead of shown. A missing ini file is therefore ignored
        // silently, while any other read error, including a duplicate key, shows a message.
        ReadKeyValueFile("blueshell.ini", ref BlueGlobals, false, '\t');
      }  catch(Exception e){
        if (e is not FileNotFoundException) {
          System.Windows.Forms.MessageBox.Show(e.Message, "BlueShell - Error");
        }
      }

      // Defaults are added only for keys absent from the file, so values read from disk win over
      // them.
      if (!BlueGlobals.ContainsKey("DataPath")) {  // If no Datapath global add one and create it
        string ldp = Path.GetFullPath(".") + "/data";
        BlueGlobals.Add("DataPath", ldp);
        if (!Directory.Exists(ldp)) Directory.CreateDirectory(ldp);
      }
      if (!BlueGlobals.ContainsKey("Language")) BlueGlobals.Add("Language", "English");
      if (!BlueGlobals.ContainsKey("ServiceMode")) BlueGlobals.Add("ServiceMode", "0");
      if (!BlueGlobals.ContainsKey("DecimalPoint")) BlueGlobals.Add("DecimalPoint", "0");
      if (!BlueGlobals.ContainsKey("UseUTCTime")) BlueGlobals.Add("UseUTCTime", "0");
      if (!BlueGlobals.ContainsKey("DetailedCSV")) BlueGlobals.Add("DetailedCSV", "1");
      if (!BlueGlobals.ContainsKey("AutoExportCSV")) BlueGlobals.Add("AutoExportCSV", "1");
      if (!BlueGlobals.ContainsKey("WriteLog")) BlueGlobals.Add("WriteLog", "1");

      if (!BlueGlobals.ContainsKey("Font")) BlueGlobals.Add("Font", "(Default)");
      if (!BlueGlobals.ContainsKey("Activation")) BlueGlobals.Add("Activation", "");
      if (!BlueGlobals.ContainsKey("WebWorker")) BlueGlobals.Add("WebWorker", WEBWORKER);

      Ll = new LocLanguage();

      floatTrenner = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator!;
      floatTrennerOriginal = floatTrenner; /* Original Windows separator */

      // Replaces the current culture with a copy that differs only in its decimal separator. For a
      // culture using ",", the value one and a half then formats as 1.5 instead of 1,5, while
      // floatTrennerOriginal stays ",".
      if (BlueGlobals["DecimalPoint"] == "1") {
        CultureInfo ci = new CultureInfo(CultureInfo.CurrentCulture.Name);
        ci.NumberFormat.NumberDecimalSeparator = ".";
        floatTrenner = ".";
        CultureInfo.CurrentCulture = ci;
      }

      if (BlueGlobals["ServiceMode"] == "1") serviceMode = true;
      if (BlueGlobals["WriteLog"] == "1") writeLog = true;
    }

    // LOG-Lines
    public static void SessionLogLine(string line) {
      try {
        // When logging has been switched off, the pending line is written without a timestamp and
        // the file is closed. A later call with writeLog set then starts a new file.
        if (!writeLog) {      // Logging off: close File
          if (logStreamWrite != null) {
            logStreamWrite.WriteLine(line); // Write Last Line
            logStreamWrite.Close(); logStreamWrite = null; SessionFileName = null;
          }
          return;
        }
        if (logStreamWrite == null) {   // Start new file
          string ldp = BlueGlobals["DataPath"] + "/log";
          if (!Directory.Exists(ldp)) Directory.CreateDirectory(ldp);
          DateTime Now = DateTime.Now;
          string sPar = Now.ToString("yyyyMMddHHmmss");
          string fileInName = ldp + "/session_" + sPar;
          while (File.Exists(fileInName + ".txt")) fileInName += "x";
          SessionFileName = fileInName + ".txt";
          logStreamWrite = new StreamWriter(SessionFileName);
        }
        logStreamWrite.WriteLine(string.Format("[{0}] {1}", DateTime.Now.ToLongTimeString(), line));

      }
      catch (Exception e) {
        System.Windows.Forms.MessageBox.Show("Logfile " + e.Message, "BlueShell - Error");
        // Any failure turns logging off for the rest of the session, so the message box appears
        // once, not on every line.
        writeLog = false; logStreamWrite = null;
      }
    }

    public static void WriteGlobals() {
      if (logStreamWrite != null) {
        // The log writer is closed first, so the log is flushed even when the settings are not
        // saved.
        logStreamWrite.Close(); logStreamWrite = null;
      }
      if (doWriteInifile) {
        try {
          WriteKeyValueFile("blueshell.ini", ref BlueGlobals, true, '\t');
        }
        catch (Exception e) {
          System.Windows.Forms.MessageBox.Show(e.Message, "BlueShell - Error");
        }
      }
    }
    // some inis for Blue, LogIns, Config
    public static bool WriteKeyValueFile(string fname, ref Dictionary<string, string> srcDict, bool handleErrors = true, char trenner = '\t') {
      List<string> lines = new List<string>();
      foreach (KeyValuePair<string, string> kvp in srcDict) {
        // Writes one line per entry: key, separator, value. A value that contains the separator
        // reads back cut off at that separator.
        string line = kvp.Key + trenner + kvp.Value;
        lines.Add(line);
      }

      try {
        File.WriteAllLines(fname, lines.ToArray());     // Create/Overwrite
      }
      catch (Exception e) {
        if (handleErrors) {
          System.Windows.Forms.MessageBox.Show(e.Message, "BlueShell - Error");
          return false;
        }
        else throw;
      }
      return true;
    }

    public static bool ReadKeyValueFile(string fname, ref Dictionary<string, string> srcDict, bool handleErrors = true, char trenner = '\t') {
      try {
        string[] lines = File.ReadAllLines(fname);
        // The dictionary is cleared only after the whole file was read. A missing or unreadable
        // file therefore leaves existing entries untouched.
        srcDict.Clear();  // kill all Entrys
        foreach (string line in lines) {
          string[] split = line.Split(trenner);
          // Lines without a separator or with an empty key are skipped. Only the field after the
          // first separator is kept, trimmed, and a repeated key makes Add throw.
          if (split.Length > 1 && split[0].Length > 0) {
            srcDict.Add(split[0], split[1].Trim());
          }
        }
      }
      catch (Exception e) {
        if (handleErrors) {
          System.Windows.Forms.MessageBox.Show(e.Message, "BlueShell - Error");
          return false;
        }
        else throw;
      }
      return true;
    }

    /// <summary>
    /// Removes, rather than replaces, each listed character. For example, "a:b?.txt" becomes
    /// "ab.txt".
    /// </summary>
    public static string SanitizeFileName(string fileName) {
      // Replace invalid characters in the filename with an empty string
      return InvalidFileRegex.Replace(fileName, string.Empty);
    }
  }

}
