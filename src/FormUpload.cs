/*
 * Dialog that shows the data sizes and returns the chosen load mode through DialogResult: OK for
 * all data, Yes for only new data, Cancel otherwise. The constructor fills both labels from
 * BlueBlue.CalculateMemory(false) and decides whether the incremental button is enabled.
 */
using System.Windows.Forms;

namespace BlueShell {
    public partial class FormUpload : Form {
        private readonly LocLanguage ll;
        public FormUpload() {
            InitializeComponent();
            ll = BlueShellGlobal.Ll;
            Text = ll["Load Data to Disk"];
            buttonCancel.Text = ll["Cancel"];
            buttonAll.Text = ll["All Data"];
            buttonIncremental.Text = ll["Only New"];
            BlueWorker.BlxDataMem blxdatamem = BlueShellGlobal.BlueBlue.CalculateMemory(false);
            string line1 = ll["Data (total/new)"] + ": " + blxdatamem.totalData.ToString() + "/" + blxdatamem.incNewData.ToString() + " Bytes";
            labelUploadLine1.Text = line1;
            string line2;
            // When lenDataOld is negative, only the size of 'data.edt' is listed.
            if(blxdatamem.lenDataOld >= 0 && blxdatamem.lenDataOld >= 0) {
                line2 = "('data.edt.old':" + blxdatamem.lenDataOld.ToString() + " 'data.edt':" + blxdatamem.lenData.ToString() + " Bytes)";
            } else {
                line2 = "('data.edt':" + blxdatamem.lenData.ToString() + " Bytes)";
            }
            labelUploadLine2.Text = line2;
            // Disabled if no changes
            if(blxdatamem.incNewData > 0 && blxdatamem.incNewData != blxdatamem.totalData) {
                buttonIncremental.Enabled = true;
            }
            // Cancel is preset so that any close other than through the All or Only New buttons
            // reports Cancel to the caller.
            DialogResult = DialogResult.Cancel;
        }
        private void ButtonCancel_Click(object sender, System.EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        private void ButtonAll_Click(object sender, System.EventArgs e) {
            DialogResult = DialogResult.OK;
            Close();
        }
        private void ButtonIncremental_Click(object sender, System.EventArgs e) {
            DialogResult = DialogResult.Yes;
            Close();
        }
    }
}
