namespace BlueShell;

partial class FormSetup
{
	private System.ComponentModel.IContainer components = null;

	private System.Windows.Forms.Button buttonClose;
	private System.Windows.Forms.GroupBox groupBoxGeneral;
	private System.Windows.Forms.Button buttonBrowseDataPath;
	private System.Windows.Forms.TextBox textBoxDataPath;
	private System.Windows.Forms.Label labelDataPath;
	private System.Windows.Forms.GroupBox groupBoxService;
	private System.Windows.Forms.Button buttonTerminal;
	private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
	private System.Windows.Forms.ComboBox comboBoxLanguage;
	private System.Windows.Forms.Button buttonCancel;
	private System.Windows.Forms.CheckBox checkBoxServiceMode;
	private System.Windows.Forms.CheckBox checkBoxDecPoint;
	private System.Windows.Forms.CheckBox checkBoxWriteLog;
	private System.Windows.Forms.CheckBox checkBoxBuiltinViewer;
	private System.Windows.Forms.CheckBox checkBoxDetailedCSV;
	private System.Windows.Forms.CheckBox checkBoxExportCSV;
	private System.Windows.Forms.Button buttonSelFont;
	private System.Windows.Forms.FontDialog fontDialogAppFont;
	private System.Windows.Forms.Label labelFont;
	private System.Windows.Forms.TextBox textBoxDefaultFontNameAndSize;
	private System.Windows.Forms.Button buttonDefaultFont;
	private System.Windows.Forms.Button buttonProductActivation;
	private System.Windows.Forms.CheckBox checkBoxForceUTCTime;

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSetup));
		buttonClose = new System.Windows.Forms.Button();
		groupBoxGeneral = new System.Windows.Forms.GroupBox();
		checkBoxForceUTCTime = new System.Windows.Forms.CheckBox();
		buttonDefaultFont = new System.Windows.Forms.Button();
		labelFont = new System.Windows.Forms.Label();
		textBoxDefaultFontNameAndSize = new System.Windows.Forms.TextBox();
		buttonSelFont = new System.Windows.Forms.Button();
		checkBoxBuiltinViewer = new System.Windows.Forms.CheckBox();
		checkBoxDetailedCSV = new System.Windows.Forms.CheckBox();
		checkBoxExportCSV = new System.Windows.Forms.CheckBox();
		checkBoxDecPoint = new System.Windows.Forms.CheckBox();
		buttonBrowseDataPath = new System.Windows.Forms.Button();
		comboBoxLanguage = new System.Windows.Forms.ComboBox();
		textBoxDataPath = new System.Windows.Forms.TextBox();
		labelDataPath = new System.Windows.Forms.Label();
		groupBoxService = new System.Windows.Forms.GroupBox();
		buttonProductActivation = new System.Windows.Forms.Button();
		checkBoxWriteLog = new System.Windows.Forms.CheckBox();
		checkBoxServiceMode = new System.Windows.Forms.CheckBox();
		buttonTerminal = new System.Windows.Forms.Button();
		folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
		buttonCancel = new System.Windows.Forms.Button();
		fontDialogAppFont = new System.Windows.Forms.FontDialog();
		groupBoxGeneral.SuspendLayout();
		groupBoxService.SuspendLayout();
		SuspendLayout();
		// 
		// buttonClose
		// 
		buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
		buttonClose.Location = new System.Drawing.Point(8, 332);
		buttonClose.Name = "buttonClose";
		buttonClose.Size = new System.Drawing.Size(75, 23);
		buttonClose.TabIndex = 0;
		buttonClose.Text = ":OK";
		buttonClose.UseVisualStyleBackColor = true;
		buttonClose.Click += ButtonClose_Click;
		// 
		// groupBoxGeneral
		// 
		groupBoxGeneral.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		groupBoxGeneral.Controls.Add(checkBoxForceUTCTime);
		groupBoxGeneral.Controls.Add(buttonDefaultFont);
		groupBoxGeneral.Controls.Add(labelFont);
		groupBoxGeneral.Controls.Add(textBoxDefaultFontNameAndSize);
		groupBoxGeneral.Controls.Add(buttonSelFont);
		groupBoxGeneral.Controls.Add(checkBoxBuiltinViewer);
		groupBoxGeneral.Controls.Add(checkBoxDetailedCSV);
		groupBoxGeneral.Controls.Add(checkBoxExportCSV);
		groupBoxGeneral.Controls.Add(checkBoxDecPoint);
		groupBoxGeneral.Controls.Add(buttonBrowseDataPath);
		groupBoxGeneral.Controls.Add(comboBoxLanguage);
		groupBoxGeneral.Controls.Add(textBoxDataPath);
		groupBoxGeneral.Controls.Add(labelDataPath);
		groupBoxGeneral.Location = new System.Drawing.Point(8, 12);
		groupBoxGeneral.Name = "groupBoxGeneral";
		groupBoxGeneral.Size = new System.Drawing.Size(537, 205);
		groupBoxGeneral.TabIndex = 1;
		groupBoxGeneral.TabStop = false;
		groupBoxGeneral.Text = ":General";
		// 
		// checkBoxForceUTCTime
		// 
		checkBoxForceUTCTime.AutoSize = true;
		checkBoxForceUTCTime.Location = new System.Drawing.Point(331, 172);
		checkBoxForceUTCTime.Name = "checkBoxForceUTCTime";
		checkBoxForceUTCTime.Size = new System.Drawing.Size(102, 19);
		checkBoxForceUTCTime.TabIndex = 13;
		checkBoxForceUTCTime.Text = ":UseLocalTime";
		checkBoxForceUTCTime.UseVisualStyleBackColor = true;
		// 
		// buttonDefaultFont
		// 
		buttonDefaultFont.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
		buttonDefaultFont.Location = new System.Drawing.Point(401, 87);
		buttonDefaultFont.Name = "buttonDefaultFont";
		buttonDefaultFont.Size = new System.Drawing.Size(88, 23);
		buttonDefaultFont.TabIndex = 12;
		buttonDefaultFont.Text = ":Default";
		buttonDefaultFont.UseVisualStyleBackColor = true;
		buttonDefaultFont.Click += ButtonDefaultFont_Click;
		// 
		// labelFont
		// 
		labelFont.AutoSize = true;
		labelFont.Location = new System.Drawing.Point(234, 69);
		labelFont.Name = "labelFont";
		labelFont.Size = new System.Drawing.Size(72, 15);
		labelFont.TabIndex = 11;
		labelFont.Text = ":DefaultFont";
		// 
		// textBoxDefaultFontNameAndSize
		// 
		textBoxDefaultFontNameAndSize.BackColor = System.Drawing.SystemColors.ControlLightLight;
		textBoxDefaultFontNameAndSize.Location = new System.Drawing.Point(234, 87);
		textBoxDefaultFontNameAndSize.Name = "textBoxDefaultFontNameAndSize";
		textBoxDefaultFontNameAndSize.ReadOnly = true;
		textBoxDefaultFontNameAndSize.Size = new System.Drawing.Size(145, 23);
		textBoxDefaultFontNameAndSize.TabIndex = 10;
		// 
		// buttonSelFont
		// 
		buttonSelFont.Location = new System.Drawing.Point(378, 87);
		buttonSelFont.Name = "buttonSelFont";
		buttonSelFont.Size = new System.Drawing.Size(25, 23);
		buttonSelFont.TabIndex = 9;
		buttonSelFont.Text = "...";
		buttonSelFont.UseVisualStyleBackColor = true;
		buttonSelFont.Click += ButtonSelFont_Click;
		// 
		// checkBoxBuiltinViewer
		// 
		checkBoxBuiltinViewer.AutoSize = true;
		checkBoxBuiltinViewer.Enabled = false;
		checkBoxBuiltinViewer.Location = new System.Drawing.Point(6, 122);
		checkBoxBuiltinViewer.Name = "checkBoxBuiltinViewer";
		checkBoxBuiltinViewer.Size = new System.Drawing.Size(98, 19);
		checkBoxBuiltinViewer.TabIndex = 8;
		checkBoxBuiltinViewer.Text = ":BuiltInViewer";
		checkBoxBuiltinViewer.UseVisualStyleBackColor = true;
		// 
		// checkBoxDetailedCSV
		// 
		checkBoxDetailedCSV.AutoSize = true;
		checkBoxDetailedCSV.Location = new System.Drawing.Point(331, 147);
		checkBoxDetailedCSV.Name = "checkBoxDetailedCSV";
		checkBoxDetailedCSV.Size = new System.Drawing.Size(108, 19);
		checkBoxDetailedCSV.TabIndex = 7;
		checkBoxDetailedCSV.Text = ":CSVwithDetails";
		checkBoxDetailedCSV.UseVisualStyleBackColor = true;
		// 
		// checkBoxExportCSV
		// 
		checkBoxExportCSV.AutoSize = true;
		checkBoxExportCSV.Location = new System.Drawing.Point(6, 147);
		checkBoxExportCSV.Name = "checkBoxExportCSV";
		checkBoxExportCSV.Size = new System.Drawing.Size(84, 19);
		checkBoxExportCSV.TabIndex = 6;
		checkBoxExportCSV.Text = ":ExportCSV";
		checkBoxExportCSV.UseVisualStyleBackColor = true;
		// 
		// checkBoxDecPoint
		// 
		checkBoxDecPoint.AutoSize = true;
		checkBoxDecPoint.Location = new System.Drawing.Point(6, 172);
		checkBoxDecPoint.Name = "checkBoxDecPoint";
		checkBoxDecPoint.Size = new System.Drawing.Size(106, 19);
		checkBoxDecPoint.TabIndex = 5;
		checkBoxDecPoint.Text = ":ForceDecPoint";
		checkBoxDecPoint.UseVisualStyleBackColor = true;
		// 
		// buttonBrowseDataPath
		// 
		buttonBrowseDataPath.Location = new System.Drawing.Point(378, 38);
		buttonBrowseDataPath.Name = "buttonBrowseDataPath";
		buttonBrowseDataPath.Size = new System.Drawing.Size(25, 23);
		buttonBrowseDataPath.TabIndex = 4;
		buttonBrowseDataPath.Text = "...";
		buttonBrowseDataPath.UseVisualStyleBackColor = true;
		buttonBrowseDataPath.Click += ButtonBrowseDataPath_Click;
		// 
		// comboBoxLanguage
		// 
		comboBoxLanguage.FormattingEnabled = true;
		comboBoxLanguage.Items.AddRange(new object[] { "Chinese", "English", "German", "Netherlands", "Suhaheli" });
		comboBoxLanguage.Location = new System.Drawing.Point(6, 86);
		comboBoxLanguage.Name = "comboBoxLanguage";
		comboBoxLanguage.Size = new System.Drawing.Size(144, 23);
		comboBoxLanguage.Sorted = true;
		comboBoxLanguage.TabIndex = 1;
		// 
		// textBoxDataPath
		// 
		textBoxDataPath.BackColor = System.Drawing.SystemColors.ControlLightLight;
		textBoxDataPath.Location = new System.Drawing.Point(6, 38);
		textBoxDataPath.Name = "textBoxDataPath";
		textBoxDataPath.ReadOnly = true;
		textBoxDataPath.Size = new System.Drawing.Size(373, 23);
		textBoxDataPath.TabIndex = 3;
		// 
		// labelDataPath
		// 
		labelDataPath.AutoSize = true;
		labelDataPath.Location = new System.Drawing.Point(6, 19);
		labelDataPath.Name = "labelDataPath";
		labelDataPath.Size = new System.Drawing.Size(58, 15);
		labelDataPath.TabIndex = 2;
		labelDataPath.Text = ":DataPath";
		// 
		// groupBoxService
		// 
		groupBoxService.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		groupBoxService.Controls.Add(buttonProductActivation);
		groupBoxService.Controls.Add(checkBoxWriteLog);
		groupBoxService.Controls.Add(checkBoxServiceMode);
		groupBoxService.Controls.Add(buttonTerminal);
		groupBoxService.Location = new System.Drawing.Point(8, 223);
		groupBoxService.Name = "groupBoxService";
		groupBoxService.Size = new System.Drawing.Size(537, 103);
		groupBoxService.TabIndex = 2;
		groupBoxService.TabStop = false;
		groupBoxService.Text = ":Service";
		// 
		// buttonProductActivation
		// 
		buttonProductActivation.BackColor = System.Drawing.Color.Yellow;
		buttonProductActivation.Location = new System.Drawing.Point(360, 48);
		buttonProductActivation.Name = "buttonProductActivation";
		buttonProductActivation.Size = new System.Drawing.Size(129, 23);
		buttonProductActivation.TabIndex = 4;
		buttonProductActivation.Text = ":ProductActivation";
		buttonProductActivation.UseVisualStyleBackColor = false;
		buttonProductActivation.Click += ButtonProductActivation_Click;
		// 
		// checkBoxWriteLog
		// 
		checkBoxWriteLog.AutoSize = true;
		checkBoxWriteLog.Location = new System.Drawing.Point(6, 76);
		checkBoxWriteLog.Name = "checkBoxWriteLog";
		checkBoxWriteLog.Size = new System.Drawing.Size(88, 19);
		checkBoxWriteLog.TabIndex = 3;
		checkBoxWriteLog.Text = ":SessionLog";
		checkBoxWriteLog.UseVisualStyleBackColor = true;
		// 
		// checkBoxServiceMode
		// 
		checkBoxServiceMode.Location = new System.Drawing.Point(6, 51);
		checkBoxServiceMode.Name = "checkBoxServiceMode";
		checkBoxServiceMode.Size = new System.Drawing.Size(356, 19);
		checkBoxServiceMode.TabIndex = 2;
		checkBoxServiceMode.Text = ":Servicemode";
		checkBoxServiceMode.UseVisualStyleBackColor = true;
		checkBoxServiceMode.CheckedChanged += CheckBoxServiceMode_CheckedChanged;
		// 
		// buttonTerminal
		// 
		buttonTerminal.Location = new System.Drawing.Point(6, 22);
		buttonTerminal.Name = "buttonTerminal";
		buttonTerminal.Size = new System.Drawing.Size(97, 23);
		buttonTerminal.TabIndex = 0;
		buttonTerminal.Text = ":Terminal";
		buttonTerminal.UseVisualStyleBackColor = true;
		buttonTerminal.Click += ButtonTerminal_Click;
		// 
		// folderBrowserDialog
		// 
		// 
		// buttonCancel
		// 
		buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		buttonCancel.Location = new System.Drawing.Point(470, 332);
		buttonCancel.Name = "buttonCancel";
		buttonCancel.Size = new System.Drawing.Size(75, 23);
		buttonCancel.TabIndex = 3;
		buttonCancel.Text = ":Cancel";
		buttonCancel.UseVisualStyleBackColor = true;
		buttonCancel.Click += ButtonCancel_Click;
		// 
		// FormSetup
		// 
		AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(554, 367);
		Controls.Add(buttonCancel);
		Controls.Add(groupBoxService);
		Controls.Add(groupBoxGeneral);
		Controls.Add(buttonClose);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormSetup";
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = ":Setup";
		groupBoxGeneral.ResumeLayout(false);
		groupBoxGeneral.PerformLayout();
		groupBoxService.ResumeLayout(false);
		groupBoxService.PerformLayout();
		ResumeLayout(false);
	}
}
