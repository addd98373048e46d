/*
 * Dialog telling the user that a newer version exists. It either simply closes, or shell-opens
 * BlueShellGlobal.INSTALL and then shuts down the whole application.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace BlueShell {
    public partial class FormUpdate : Form {
	// --- Setup
	public FormUpdate() {
            InitializeComponent();
            Text = ll["Update Check"];
            labelInfo.Text = ll["Info: New Version available"] + ":\r\n'" + BlueShellGlobal.ACT_VERSION + "'\r\n" + ll["Homepage"] + ": " + BlueShellGlobal.HOMEPAGE;
            buttonClose.Text = ll["Skip this Version"];
            buttonVisit.Text = ll["Exit and goto Download"];

            NormeVik.PlayAsterisk();
        }
        private void ButtonClose_Click(object sender, EventArgs e) {
            Close();
        }
        private void ButtonVisit_Click(object sender, EventArgs e) {
            string myurl = BlueShellGlobal.INSTALL;
            try {
                // UseShellExecute = true lets the operating system choose the handler for the
                // value instead of running it directly as an executable.
                var ps = new ProcessStartInfo {
                    FileName = myurl,
                    UseShellExecute = true
                };
                // The steps after Process.Start run only if the start succeeded; these include
                // closing the main form and exiting. A failure goes to the catch, which leaves the
                // application running and shows the target together with the exception message.
                Process.Start(ps);

                // Exit and goto Download
                BlueShellGlobal.MainForm.Close();
                System.Windows.Forms.Application.Exit();
                Close();

            } catch (Exception e1) {
                NormeVik.PlayExclamation();
                MessageBox.Show(ll["Problem with URL"] + ": '" + myurl + "'\r\n" + e1.Message, "BlueShell - Error");
            }
        }
    }
}
