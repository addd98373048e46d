using System.ComponentModel;

namespace BlueShell
{
    partial class FormMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.buttonBleJob = new System.Windows.Forms.Button();
            this.groupBoxMemo = new System.Windows.Forms.GroupBox();
            this.checkBoxRssiPing = new System.Windows.Forms.CheckBox();
            this.labelSelectedDevice = new System.Windows.Forms.Label();
            this.richTextBoxMemo = new System.Windows.Forms.RichTextBox();
            this.groupBoxDevices = new System.Windows.Forms.GroupBox();
            this.labelBleActive = new System.Windows.Forms.Label();
            this.checkBoxShowAllDevices = new System.Windows.Forms.CheckBox();
            this.listBoxDevices = new System.Windows.Forms.ListBox();
            this.buttonExit = new System.Windows.Forms.Button();
            this.buttonSetup = new System.Windows.Forms.Button();
            this.buttonInfo = new System.Windows.Forms.Button();
            this.buttonSynchonise = new System.Windows.Forms.Button();
            this.buttonDisplayMeasure = new System.Windows.Forms.Button();
            this.buttonLoadToDisk = new System.Windows.Forms.Button();
            this.buttonClearDevice = new System.Windows.Forms.Button();
            this.buttonParameters = new System.Windows.Forms.Button();
            this.buttonDbgAction = new System.Windows.Forms.Button();
            this.timerMainForm = new System.Windows.Forms.Timer(this.components);
            this.buttonConnectDisconnect = new System.Windows.Forms.Button();
            this.buttonDeviceInfo = new System.Windows.Forms.Button();
            this.labelTime = new System.Windows.Forms.Label();
            this.buttonView = new System.Windows.Forms.Button();
            this.openFileDialogView = new System.Windows.Forms.OpenFileDialog();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.labelInfo = new System.Windows.Forms.Label();
            this.groupBoxMemo.SuspendLayout();
            this.groupBoxDevices.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonBleJob
            // 
            this.buttonBleJob.Location = new System.Drawing.Point(9, 12);
            this.buttonBleJob.Name = "buttonBleJob";
            this.buttonBleJob.Size = new System.Drawing.Size(155, 23);
            this.buttonBleJob.TabIndex = 0;
            this.buttonBleJob.Text = ":Ble&Scan On/Off";
            this.buttonBleJob.UseVisualStyleBackColor = true;
            this.buttonBleJob.Click += new System.EventHandler(this.ButtonBleJob_Click);
            // 
            // groupBoxMemo
            // 
            this.groupBoxMemo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxMemo.Controls.Add(this.checkBoxRssiPing);
            this.groupBoxMemo.Controls.Add(this.labelSelectedDevice);
            this.groupBoxMemo.Controls.Add(this.richTextBoxMemo);
            this.groupBoxMemo.Location = new System.Drawing.Point(169, 12);
            this.groupBoxMemo.Name = "groupBoxMemo";
            this.groupBoxMemo.Size = new System.Drawing.Size(400, 353);
            this.groupBoxMemo.TabIndex = 1;
            this.groupBoxMemo.TabStop = false;
            this.groupBoxMemo.Text = ":Memo";
            // 
            // checkBoxRssiPing
            // 
            this.checkBoxRssiPing.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxRssiPing.AutoSize = true;
            this.checkBoxRssiPing.Font = new System.Drawing.Font("Segoe MDL2 Assets", 12F);
            this.checkBoxRssiPing.Location = new System.Drawing.Point(359, 17);
            this.checkBoxRssiPing.Name = "checkBoxRssiPing";
            this.checkBoxRssiPing.Size = new System.Drawing.Size(33, 20);
            this.checkBoxRssiPing.TabIndex = 8;
            this.checkBoxRssiPing.Text = "#";
            this.checkBoxRssiPing.UseVisualStyleBackColor = true;
            // 
            // labelSelectedDevice
            // 
            this.labelSelectedDevice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSelectedDevice.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.labelSelectedDevice.Enabled = false;
            this.labelSelectedDevice.Location = new System.Drawing.Point(6, 18);
            this.labelSelectedDevice.Name = "labelSelectedDevice";
            this.labelSelectedDevice.Padding = new System.Windows.Forms.Padding(18, 0, 0, 0);
            this.labelSelectedDevice.Size = new System.Drawing.Size(344, 16);
            this.labelSelectedDevice.TabIndex = 1;
            this.labelSelectedDevice.Text = ":SelectedDevice";
            this.labelSelectedDevice.Paint += new System.Windows.Forms.PaintEventHandler(this.LabelSelectedDevice_Paint);
            // 
            // richTextBoxMemo
            // 
            this.richTextBoxMemo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBoxMemo.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.richTextBoxMemo.Location = new System.Drawing.Point(6, 42);
            this.richTextBoxMemo.Name = "richTextBoxMemo";
            this.richTextBoxMemo.ReadOnly = true;
            this.richTextBoxMemo.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.richTextBoxMemo.Size = new System.Drawing.Size(388, 305);
            this.richTextBoxMemo.TabIndex = 0;
            this.richTextBoxMemo.Text = "";
            this.richTextBoxMemo.WordWrap = false;
            this.richTextBoxMemo.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.RichTextBoxMemo_LinkClicked);
            // 
            // groupBoxDevices
            // 
            this.groupBoxDevices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxDevices.Controls.Add(this.labelBleActive);
            this.groupBoxDevices.Controls.Add(this.checkBoxShowAllDevices);
            this.groupBoxDevices.Controls.Add(this.listBoxDevices);
            this.groupBoxDevices.Enabled = false;
            this.groupBoxDevices.Location = new System.Drawing.Point(573, 12);
            this.groupBoxDevices.Name = "groupBoxDevices";
            this.groupBoxDevices.Size = new System.Drawing.Size(206, 353);
            this.groupBoxDevices.TabIndex = 2;
            this.groupBoxDevices.TabStop = false;
            this.groupBoxDevices.Text = ":Devices:0";
            // 
            // labelBleActive
            // 
            this.labelBleActive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBleActive.BackColor = System.Drawing.Color.Transparent;
            this.labelBleActive.Font = new System.Drawing.Font("Segoe MDL2 Assets", 16F);
            this.labelBleActive.Location = new System.Drawing.Point(179, 11);
            this.labelBleActive.Margin = new System.Windows.Forms.Padding(0);
            this.labelBleActive.Name = "labelBleActive";
            this.labelBleActive.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.labelBleActive.Size = new System.Drawing.Size(24, 23);
            this.labelBleActive.TabIndex = 2;
            this.labelBleActive.Text = "#";
            this.labelBleActive.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelBleActive.Visible = false;
            // 
            // checkBoxShowAllDevices
            // 
            this.checkBoxShowAllDevices.AutoSize = true;
            this.checkBoxShowAllDevices.Location = new System.Drawing.Point(6, 18);
            this.checkBoxShowAllDevices.Name = "checkBoxShowAllDevices";
            this.checkBoxShowAllDevices.Size = new System.Drawing.Size(112, 19);
            this.checkBoxShowAllDevices.TabIndex = 9;
            this.checkBoxShowAllDevices.Text = ":ShowAllDevices";
            this.checkBoxShowAllDevices.UseVisualStyleBackColor = true;
            this.checkBoxShowAllDevices.Click += new System.EventHandler(this.CheckBoxShowAllDevices_Click);
            // 
            // listBoxDevices
            // 
            this.listBoxDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listBoxDevices.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBoxDevices.FormattingEnabled = true;
            this.listBoxDevices.ItemHeight = 15;
            this.listBoxDevices.Location = new System.Drawing.Point(6, 43);
            this.listBoxDevices.Name = "listBoxDevices";
            this.listBoxDevices.Size = new System.Drawing.Size(195, 304);
            this.listBoxDevices.TabIndex = 0;
            this.listBoxDevices.Click += new System.EventHandler(this.ListBoxDevices_Click);
            this.listBoxDevices.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ListBoxDevices_DrawItem);
            // 
            // buttonExit
            // 
            this.buttonExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonExit.Location = new System.Drawing.Point(9, 371);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(155, 23);
            this.buttonExit.TabIndex = 30;
            this.buttonExit.Text = ":&Exit";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.ButtonExit_Click);
            // 
            // buttonSetup
            // 
            this.buttonSetup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSetup.Location = new System.Drawing.Point(588, 371);
            this.buttonSetup.Name = "buttonSetup";
            this.buttonSetup.Size = new System.Drawing.Size(92, 23);
            this.buttonSetup.TabIndex = 10;
            this.buttonSetup.Text = ":&Setup";
            this.buttonSetup.UseVisualStyleBackColor = true;
            this.buttonSetup.Click += new System.EventHandler(this.ButtonSetup_Click);
            // 
            // buttonInfo
            // 
            this.buttonInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonInfo.Location = new System.Drawing.Point(691, 371);
            this.buttonInfo.Name = "buttonInfo";
            this.buttonInfo.Size = new System.Drawing.Size(75, 23);
            this.buttonInfo.TabIndex = 12;
            this.buttonInfo.Text = ":Info";
            this.buttonInfo.UseVisualStyleBackColor = true;
            this.buttonInfo.Click += new System.EventHandler(this.ButtonInfo_Click);
            // 
            // buttonSynchonise
            // 
            this.buttonSynchonise.Enabled = false;
            this.buttonSynchonise.Location = new System.Drawing.Point(9, 113);
            this.buttonSynchonise.Name = "buttonSynchonise";
            this.buttonSynchonise.Size = new System.Drawing.Size(155, 23);
            this.buttonSynchonise.TabIndex = 3;
            this.buttonSynchonise.Text = ":S&ynchronise";
            this.buttonSynchonise.UseVisualStyleBackColor = true;
            this.buttonSynchonise.Click += new System.EventHandler(this.ButtonSynchonise_Click);
            // 
            // buttonDisplayMeasure
            // 
            this.buttonDisplayMeasure.Enabled = false;
            this.buttonDisplayMeasure.Location = new System.Drawing.Point(9, 141);
            this.buttonDisplayMeasure.Name = "buttonDisplayMeasure";
            this.buttonDisplayMeasure.Size = new System.Drawing.Size(155, 23);
            this.buttonDisplayMeasure.TabIndex = 4;
            this.buttonDisplayMeasure.Text = ":Displa&Measure";
            this.buttonDisplayMeasure.UseVisualStyleBackColor = true;
            this.buttonDisplayMeasure.Click += new System.EventHandler(this.ButtonDisplayMeasure_Click);
            // 
            // buttonLoadToDisk
            // 
            this.buttonLoadToDisk.Enabled = false;
            this.buttonLoadToDisk.Location = new System.Drawing.Point(9, 169);
            this.buttonLoadToDisk.Name = "buttonLoadToDisk";
            this.buttonLoadToDisk.Size = new System.Drawing.Size(155, 23);
            this.buttonLoadToDisk.TabIndex = 5;
            this.buttonLoadToDisk.Text = ":&LoadToDisk";
            this.buttonLoadToDisk.UseVisualStyleBackColor = true;
            this.buttonLoadToDisk.Click += new System.EventHandler(this.ButtonLoadToDisk_Click);
            // 
            // buttonClearDevice
            // 
            this.buttonClearDevice.Enabled = false;
            this.buttonClearDevice.Location = new System.Drawing.Point(9, 197);
            this.buttonClearDevice.Name = "buttonClearDevice";
            this.buttonClearDevice.Size = new System.Drawing.Size(155, 23);
            this.buttonClearDevice.TabIndex = 6;
            this.buttonClearDevice.Text = ":Cl&earDevice";
            this.buttonClearDevice.UseVisualStyleBackColor = true;
            this.buttonClearDevice.Click += new System.EventHandler(this.ButtonClearDevice_Click);
            // 
            // buttonParameters
            // 
            this.buttonParameters.Enabled = false;
            this.buttonParameters.Location = new System.Drawing.Point(9, 225);
            this.buttonParameters.Name = "buttonParameters";
            this.buttonParameters.Size = new System.Drawing.Size(155, 23);
            this.buttonParameters.TabIndex = 7;
            this.buttonParameters.Text = ":&Parameters";
            this.buttonParameters.UseVisualStyleBackColor = true;
            this.buttonParameters.Click += new System.EventHandler(this.ButtonParameters_Click);
            // 
            // buttonDbgAction
            // 
            this.buttonDbgAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDbgAction.BackColor = System.Drawing.Color.Yellow;
            this.buttonDbgAction.Location = new System.Drawing.Point(371, 371);
            this.buttonDbgAction.Name = "buttonDbgAction";
            this.buttonDbgAction.Size = new System.Drawing.Size(99, 23);
            this.buttonDbgAction.TabIndex = 99;
            this.buttonDbgAction.Text = "DebugAction";
            this.buttonDbgAction.UseVisualStyleBackColor = false;
            this.buttonDbgAction.Visible = false;
            this.buttonDbgAction.Click += new System.EventHandler(this.ButtonDbgAction_Click);
            // 
            // timerMainForm
            // 
            this.timerMainForm.Enabled = true;
            this.timerMainForm.Interval = 1000;
            this.timerMainForm.Tick += new System.EventHandler(this.TimerMainForm_Tick);
            // 
            // buttonConnectDisconnect
            // 
            this.buttonConnectDisconnect.Enabled = false;
            this.buttonConnectDisconnect.Location = new System.Drawing.Point(9, 52);
            this.buttonConnectDisconnect.Name = "buttonConnectDisconnect";
            this.buttonConnectDisconnect.Size = new System.Drawing.Size(155, 23);
            this.buttonConnectDisconnect.TabIndex = 1;
            this.buttonConnectDisconnect.Text = ":&Connect/Disconnect";
            this.buttonConnectDisconnect.UseVisualStyleBackColor = true;
            this.buttonConnectDisconnect.Click += new System.EventHandler(this.ButtonConnectDisconnect_Click);
            // 
            // buttonDeviceInfo
            // 
            this.buttonDeviceInfo.Enabled = false;
            this.buttonDeviceInfo.Location = new System.Drawing.Point(9, 85);
            this.buttonDeviceInfo.Name = "buttonDeviceInfo";
            this.buttonDeviceInfo.Size = new System.Drawing.Size(155, 23);
            this.buttonDeviceInfo.TabIndex = 2;
            this.buttonDeviceInfo.Text = ":Device &Info";
            this.buttonDeviceInfo.UseVisualStyleBackColor = true;
            this.buttonDeviceInfo.Click += new System.EventHandler(this.ButtonDeviceInfo_Click);
            // 
            // labelTime
            // 
            this.labelTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTime.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.labelTime.Location = new System.Drawing.Point(476, 371);
            this.labelTime.Name = "labelTime";
            this.labelTime.Size = new System.Drawing.Size(100, 23);
            this.labelTime.TabIndex = 15;
            this.labelTime.Text = ":time";
            this.labelTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // buttonView
            // 
            this.buttonView.Location = new System.Drawing.Point(9, 269);
            this.buttonView.Name = "buttonView";
            this.buttonView.Size = new System.Drawing.Size(155, 23);
            this.buttonView.TabIndex = 20;
            this.buttonView.Text = "Daten von Festplatte  anz.";
            this.buttonView.UseVisualStyleBackColor = true;
            this.buttonView.Click += new System.EventHandler(this.ButtonView_Click);
            // 
            // openFileDialogView
            // 
            this.openFileDialogView.FileName = "*.edt";
            this.openFileDialogView.Filter = "EDT-File|*.edt";
            this.openFileDialogView.InitialDirectory = "c:\\";
            this.openFileDialogView.RestoreDirectory = true;
            // 
            // toolTip
            // 
            this.toolTip.AutomaticDelay = 250;
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 250;
            this.toolTip.ReshowDelay = 50;
            // 
            // labelInfo
            // 
            this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelInfo.AutoSize = true;
            this.labelInfo.Location = new System.Drawing.Point(175, 375);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(36, 15);
            this.labelInfo.TabIndex = 100;
            this.labelInfo.Text = "(Info)";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(783, 406);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.buttonView);
            this.Controls.Add(this.labelTime);
            this.Controls.Add(this.buttonDeviceInfo);
            this.Controls.Add(this.buttonConnectDisconnect);
            this.Controls.Add(this.buttonDbgAction);
            this.Controls.Add(this.buttonParameters);
            this.Controls.Add(this.buttonClearDevice);
            this.Controls.Add(this.buttonLoadToDisk);
            this.Controls.Add(this.buttonDisplayMeasure);
            this.Controls.Add(this.buttonSynchonise);
            this.Controls.Add(this.buttonInfo);
            this.Controls.Add(this.buttonSetup);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.groupBoxDevices);
            this.Controls.Add(this.groupBoxMemo);
            this.Controls.Add(this.buttonBleJob);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMain";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = ":FormMain";
            this.Activated += new System.EventHandler(this.FormMain_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.Resize += new System.EventHandler(this.FormMain_Resize);
            this.groupBoxMemo.ResumeLayout(false);
            this.groupBoxMemo.PerformLayout();
            this.groupBoxDevices.ResumeLayout(false);
            this.groupBoxDevices.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonBleJob;
        private System.Windows.Forms.GroupBox groupBoxMemo;
        private System.Windows.Forms.RichTextBox richTextBoxMemo;
        private System.Windows.Forms.GroupBox groupBoxDevices;
        private System.Windows.Forms.CheckBox checkBoxShowAllDevices;
        private System.Windows.Forms.ListBox listBoxDevices;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.Button buttonSetup;
        private System.Windows.Forms.Button buttonInfo;
        private System.Windows.Forms.Button buttonSynchonise;
        private System.Windows.Forms.Button buttonDisplayMeasure;
        private System.Windows.Forms.Button buttonLoadToDisk;
        private System.Windows.Forms.Button buttonClearDevice;
        private System.Windows.Forms.Button buttonParameters;
        private System.Windows.Forms.Label labelSelectedDevice;
        private System.Windows.Forms.Button buttonDbgAction;
        private System.Windows.Forms.Timer timerMainForm;
        private System.Windows.Forms.Label labelBleActive;
        private System.Windows.Forms.Button buttonConnectDisconnect;
        private System.Windows.Forms.Button buttonDeviceInfo;
        private System.Windows.Forms.CheckBox checkBoxRssiPing;
        private System.Windows.Forms.Label labelTime;
        private System.Windows.Forms.Button buttonView;
        private System.Windows.Forms.OpenFileDialog openFileDialogView;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Label labelInfo;
    }
}
