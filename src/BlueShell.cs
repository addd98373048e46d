// BlueShell
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BlueShell
{
    // Host Status for BLE Connection
    internal enum ConnectionStatus
    {
        Nothing,        // It's all over
        Scanning,       // Scanning for Load Devices
        WaitForConnect, // Scanning OK, Wait for CLoud actions (for ST=0)
        HalfConnected,  // Cloud and local Device established NOW: Set Time
        FullConnected,  // BLE Active on Host
    };

    internal static class Program
    {
        // The main entry point for the application.
        [STAThread]
        private static void Main()
        {
            try
            {
                ApplicationConfiguration.Initialize();
                // Preset Font
                try
                {
                    // Font setting is "Family Size", split at the last space so family names with
                    // spaces stay whole. Any failure here keeps the default font.
                    string bf = BlueShellGlobal.BlueGlobals["Font"];
                    int fp = bf.LastIndexOf(' ');
                    // fp > 0 also skips a value with no space or one starting with a space.
                    if (fp > 0)
                    {
                        string fn = bf.Substring(0, fp); // "Segoe UI"
                        // A missing or non-numeric size leaves fs at 0, which is raised to the 6
                        // point floor below.
                        _ = int.TryParse(bf[(fp + 1)..], out int fs);
                        if (fs < 6) fs = 6;
                        Application.SetDefaultFont(new Font(new FontFamily(fn), fs));
                    }
                }
                catch { }

                Application.Run(new FormMain());
            }
            catch (Exception ex)
            {
                string txt = ex.Message;
                // Only the first inner exception is added, and in full via its ToString, so its
                // stack trace is shown.
                if (ex.InnerException != null)
                    txt += "\r\n---Details (InnerException):---\r\n" + ex.InnerException;
                _ = MessageBox.Show(txt, "BlueShell - Fatal Exception (Exit)", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Logged after the box is closed, so the log line waits on the user.
                BlueShellGlobal.SessionLogLine(">> " + txt);
                BlueShellGlobal.logStreamWrite?.Close();
            }
        }// Main()
    }// BlueShell class
}// Namespace
