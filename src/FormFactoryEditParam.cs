/*
 * A dialog that shows a list of parameter lines as rows, each with an index label, a text box and
 * a description, and edits them. The constructor copies the caller's list into locEditdata, and
 * BuildEditList turns that copy into rows; each "@n" line starts a block whose descriptions depend
 * on n (100, 200, or a channel). After each key release, boxes whose text differs from the
 * reference list at the same position turn yellow. Add Channel, OK and Export first copy the box
 * texts back into locEditdata, while Import replaces it from a file. Only OK, after
 * BlueBlx.CheckLocEditdata accepts the data, writes it into the caller's list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BlueShell;

public class FormFactoryEditParam : Form
{
	/// <summary>
	/// Picks the window title, whether the channel controls are shown, and the prefix of the
	/// import/export file name.
	/// </summary>
	internal BlueBlx.ParamType ptype;

	/// <summary>
	/// Box i is compared with entry i of this list to mark changes.
	/// </summary>
	internal readonly List<string>? referenceDatasrc;

	/// <summary>
	/// The caller's list; it is changed only by OK after the check passes.
	/// </summary>
	internal readonly List<string>? extDatasrc;

	/// <summary>
	/// Working copy that every rebuild reads; position i matches row i and textBoxList[i].
	/// </summary>
	internal List<string> locEditdata;

	internal const int IndexWidth = 60;

	internal const int TextWidth = 120;

	internal const int InfoWidth = 320;

	internal const int LineHeight = 16;

	internal const int LineSpacing = 9;

	internal const int HRowSpacing = 2;

	internal int maxchan = -1;

	/// <summary>
	/// Pixel top of the next row.
	/// </summary>
	internal int yPos;

	/// <summary>
	/// Rows created so far, which is also the index of the next row in textBoxList and locEditdata.
	/// </summary>
	internal int yAbsIndex;

	internal int yRelIndex;

	/// <summary>
	/// Taken from the first box created, so that unchanged boxes can get their color back after
	/// being marked yellow.
	/// </summary>
	internal Color tbDefaultBackColor;

	/// <summary>
	/// Indexed by position inside block 100; entry 0 describes the "@" header. Any description
	/// starting with '*' makes its box read-only.
	/// </summary>
	public readonly string[] p100_beschr = new string[]
	{
		"*@100_System", "*DEVICE_TYP", "*MAX_CHANNELS", "*HK_FLAGS", "*NewCookie [Parameter 10-digit Timestamp.32]", "Device_Name[BLE:$11/total:$41]", "Period_sec[10..86400]", "Period_Offset_sec[0..(Period_sec-1)]", "Period_Alarm_sec[0..Period_sec]", "Period_Internet_sec[0..604799]",
		"Period_Internet_Alarm_sec[0..Period_Internet_sec]", "UTC_Offset_sec[-43200..43200]", "Flags (B0:Rec B1:Ring) (0: RecOff) B2:Compress", "HK_flags (B0:Bat B1:Temp B2.Hum B3.Perc B4.Baro)", "HK_reload[0..255]", "Net_Mode (0:Off 1:OnOff 2:On_5min 3:Online)", "ErrorPolicy (O:None 1:RetriesForAlarms, 2:RetriesForAll)", "MinTemp_oC[-40..10]", "Config0_U31 (B0:OffPer.Inet:On/Off B1,2:BLE:On/Mo/Li/MoLi B3:nn B4:CE:Off/On B5:Live:Off/On)", "Configuration_Command[$79]"
	};

	public readonly string[] pkan_beschr = new string[]
	{
		"*@ChanNo", "Action[0..65535] (B0:Meas B1:Cache B2:Alarms)", "Physkan_no[0..65535]", "Kan_caps_str[$8]", "Src_index[0..255]", "Unit[$8]", "Number format[0..255]", "DB_id[0..2e31]", "Offset[float]", "Multi[float]",
		"Alarm_hi[float]", "Alarm_lo[float]", "Messbits[0..65535]", "Xbytes[$32]"
	};

	public readonly string[] p200_beschr = new string[]
	{
		"*@200_Sys_Param", "APN[$41]", "Server/VPN[$41]", "Script/Id[$41]", "API Key[$41]", "ConFlags[0..255] (B0:VB B1:ROAM B4:LOG_FILE (B5:LOG_UART) B7:DBG)", "SIM Pin[0..65535] (opt)", "APN User[$41]", "APN Password[$41]", "Max_creg[10..255]",
		"Port[1..65535]", "Server_timeout_0[1000..65535]", "Server_timeout_run[1000..65535]", "Modem Check Reload[60..3600]", "Bat. Capacity (mAh)[0..100000]", "Bat. Volts 0%[float]", "Bat. Volts 100%[float]", "Max Ringsize (Bytes)[1000..2e31]", "mAmsec/Measure[0..1e9]", "Mobile Protocol[0..255] B0:0/1:HTTP/HTTPS B1:PRESET B2,3:TCP/UDPSetup"
	};

	/// <summary>
	/// Kept in row order, so a box's index is the index of its line.
	/// </summary>
	internal List<TextBox> textBoxList = new List<TextBox>();

	private IContainer? components;

	private Button? buttonOK;

	private Button? buttonCancel;

	private Panel? panelEditParam;

	private Button? buttonAddChannel;

	private TextBox? textBoxAnzChannels;

	private Button? buttonLoadFile;

	private Button? buttonSaveFile;

	private OpenFileDialog? openFileDialogParam;

	private SaveFileDialog? saveFileDialogParam;

	/// <summary>
	/// datasrc and originaldata are kept by reference; only the copy in locEditdata is edited.
	/// </summary>
	internal FormFactoryEditParam(ref List<string> datasrc, BlueBlx.ParamType lptype, ref List<string> originaldata)
	{
		Cursor = Cursors.WaitCursor;
		InitializeComponent();
		MinimumSize = Size;
		referenceDatasrc = originaldata;
		extDatasrc = datasrc;
		locEditdata = new List<string>(datasrc);
		ptype = lptype;
		BuildEditList();
		Cursor = Cursors.Default;
	}

	internal void BuildEditList()
	{
		Cursor = Cursors.WaitCursor;
		// The panel stays hidden while all rows are disposed and recreated.
		panelEditParam.Visible = false;
		int lastChannel = -1;
		panelEditParam.SuspendLayout();
		ResetEditList();
		panelEditParam.ResumeLayout();
		panelEditParam.SuspendLayout();
		switch (ptype)
		{
		case BlueBlx.ParamType.Iparam:
			Text = "Service Mode: Parameter Edit 'iparam.lxp'";
			if (locEditdata.Count > 2)
			{
				int.TryParse(locEditdata[2], out maxchan);
			}
			break;
		case BlueBlx.ParamType.Sysparam:
			Text = "Service Mode: Parameter Edit 'sys_param.lxp'";
			buttonAddChannel.Visible = false;
			textBoxAnzChannels.Visible = false;
			break;
		}
		string[]? descriptions = null;
		for (int i = 0; i < locEditdata.Count; i++)
		{
			string info = "???";
			string line = locEditdata[i];
			// An "@" line that is not followed by a number is treated as an ordinary value line.
			if (line.Length > 1 && line[0] == '@')
			{
				if (int.TryParse(line.Substring(1), out int blockNo))
				{
					// No separator is drawn above the first row.
					if (i > 0)
					{
						CreateHRow();
					}
					yRelIndex = 0;
					switch (blockNo)
					{
					default:
					{
						descriptions = pkan_beschr;
						info = "*=== Channel #" + blockNo + " ===";
						// lastChannel only advances on an unbroken run 0,1,2,…. For example,
						// @0,@1,@3 leaves lastChannel at 1.
						if (blockNo == lastChannel + 1)
						{
							lastChannel = blockNo;
						}
						break;
					}
					case 100:
						descriptions = p100_beschr;
						info = "*=== System ===";
						break;
					case 200:
						descriptions = p200_beschr;
						info = "*=== Sys_Param ===";
						break;
					}
				}
			}
			// The header row (yRelIndex 0) keeps the info set above. Lines before the first block,
			// or beyond the end of the description table, get "???" and stay editable.
			if (descriptions != null && yRelIndex > 0 && yRelIndex < descriptions.Length)
			{
				info = descriptions[yRelIndex];
			}
			CreateEntry(info, line);
		}
		// Marks differences right after the build, such as rows added by Add Channel or an
		// imported file.
		CheckFactoryEditChanges();
		// For example, maxchan 4 with channels 0..3 gives lastChannel 3, which is at least 3, so
		// the button is disabled. While maxchan is still -1, this test is always true. A rebuild
		// with fewer channels enables it again.
		buttonAddChannel.Enabled = !(ptype == BlueBlx.ParamType.Iparam && lastChannel >= maxchan - 1);
		panelEditParam.ResumeLayout();
		panelEditParam.Visible = true;
		Cursor = Cursors.Default;
	}

	/// <summary>
	/// Adds one row at yPos and advances the position counters. The returned box is also appended
	/// to textBoxList.
	/// </summary>
	public TextBox CreateEntry(string info, string value)
	{
		Label label = new Label();
		label.Location = new Point(0, yPos);
		label.Text = "[" + yAbsIndex + "(+" + yRelIndex + ")]";
		label.Size = new Size(IndexWidth, LineHeight);
		label.TextAlign = ContentAlignment.MiddleRight;
		TextBox textBox = new TextBox();
		if (yAbsIndex == 0)
		{
			tbDefaultBackColor = textBox.BackColor;
		}
		textBoxList.Add(textBox);
		// Raised 1 px so the box lines up with the labels.
		textBox.Location = new Point(IndexWidth, yPos - 1);
		textBox.Text = value;
		textBox.Size = new Size(TextWidth, LineHeight);
		if (info[0] == '*')
		{
			textBox.Enabled = false;
		}
		else
		{
			textBox.KeyUp += Edit_KeyPressed;
			// Only editable boxes get a tab stop, so tab order follows row order.
			textBox.TabIndex = yAbsIndex + 1;
		}
		Label infoLabel = new Label();
		infoLabel.Location = new Point(IndexWidth + TextWidth, yPos);
		infoLabel.Text = info;
		infoLabel.Size = new Size(InfoWidth, LineHeight);
		infoLabel.AutoSize = true;
		infoLabel.TextAlign = ContentAlignment.MiddleLeft;
		panelEditParam.Controls.Add(label);
		panelEditParam.Controls.Add(infoLabel);
		panelEditParam.Controls.Add(textBox);
		// Each row takes 25 px (16 + 9).
		yPos += LineHeight + LineSpacing;
		yAbsIndex++;
		yRelIndex++;
		return textBox;
	}

	internal void ResetEditList()
	{
		while (panelEditParam.Controls.Count > 0)
		{
			// Disposing a control removes it from its parent's Controls, so index 0 keeps moving
			// forward until the collection is empty.
			panelEditParam.Controls[0].Dispose();
		}
		yPos = 0;
		yAbsIndex = 0;
		yRelIndex = 0;
		textBoxList.Clear();
	}

	internal void CreateHRow()
	{
		Panel panel = new Panel();
		panel.BackColor = SystemColors.ControlDarkDark;
		panel.Location = new Point(0, yPos);
		// A 2 px line as wide as the three columns together; the row position then moves down 4
		// px.
		panel.Size = new Size(IndexWidth + TextWidth + InfoWidth, HRowSpacing);
		panelEditParam.Controls.Add(panel);
		yRelIndex = 0;
		yPos += 2 * HRowSpacing;
	}

	/// <summary>
	/// Compares boxes with referenceDatasrc by position. Boxes beyond the end of the reference
	/// count as changed. Disabled boxes are skipped, but the index still advances. For example,
	/// with a 20-line reference and 34 rows, every enabled box from row 20 on turns yellow.
	/// </summary>
	private int CheckFactoryEditChanges()
	{
		int changes = 0;
		int index = 0;
		foreach (TextBox textBox in textBoxList)
		{
			if (textBox.Enabled)
			{
				bool changed = false;
				if (index < referenceDatasrc.Count)
				{
					if (referenceDatasrc[index] != textBox.Text)
					{
						changed = true;
					}
				}
				else
				{
					changed = true;
				}
				if (changed)
				{
					changes++;
					// Setting BackColor only when it differs avoids needless repaints on every key
					// release.
					if (textBox.BackColor != Color.Yellow)
					{
						textBox.BackColor = Color.Yellow;
					}
				}
				else if (textBox.BackColor != tbDefaultBackColor)
				{
					textBox.BackColor = tbDefaultBackColor;
				}
			}
			index++;
		}
		return changes;
	}

	private void Edit_KeyPressed(object? sender, KeyEventArgs e)
	{
		Keys keyCode = e.KeyCode;
		// Page and arrow keys and Return only move around or confirm, so they skip the recheck.
		if (!(keyCode == Keys.Prior || keyCode == Keys.Next || keyCode == Keys.Up || keyCode == Keys.Down || keyCode == Keys.Return))
		{
			CheckFactoryEditChanges();
		}
	}

	/// <summary>
	/// Replaces locEditdata with the values as they stand in the text boxes.
	/// </summary>
	private void TakeTextBoxValues()
	{
		locEditdata.Clear();
		foreach (TextBox textBox in textBoxList)
		{
			locEditdata.Add(textBox.Text);
		}
	}

	private void ButtonAddChannel_Click(object? sender, EventArgs e)
	{
		// When the text is not a number, TryParse yields 0, which then becomes 1.
		int.TryParse(textBoxAnzChannels.Text, out int count);
		if (count < 1)
		{
			count = 1;
			textBoxAnzChannels.Text = "1";
		}
		// The values typed since the last rebuild are taken over first.
		TakeTextBoxValues();
		BlueBlx.AddChannels(ref locEditdata, count);
		BuildEditList();
	}

	private void ButtonOK_Click(object? sender, EventArgs e)
	{
		TakeTextBoxValues();
		// If the check fails, the dialog stays open and the caller's list is left as it was.
		if (!BlueBlx.CheckLocEditdata(ref locEditdata, ptype))
		{
			return;
		}
		// The caller's list is cleared and refilled in place, so the caller's own reference sees
		// the new values.
		extDatasrc.Clear();
		extDatasrc.AddRange(locEditdata);
		DialogResult = DialogResult.OK;
		Close();
	}

	private void ButtonCancel_Click(object? sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		Close();
	}

	private void ButtonLoadFile_Click(object? sender, EventArgs e)
	{
		// The MAC is formatted as 16 upper-case hex digits for the default file name.
		string mac = BlueShellGlobal.BlueBlue.blxId.MAC.ToString("X16");
		string fileType = ptype == BlueBlx.ParamType.Iparam ? "iparam" : "sys_param";
		openFileDialogParam.Title = "Import Parameter File '" + fileType + ".lxp'";
		int deviceTyp = BlueShellGlobal.BlueBlue.blxId.deviceTyp;
		openFileDialogParam.FileName = fileType + "_" + deviceTyp + "_" + mac + ".lxp";
		if (openFileDialogParam.ShowDialog() != DialogResult.OK)
		{
			return;
		}
		string[] lines;
		try
		{
			lines = File.ReadAllLines(openFileDialogParam.FileName);
		}
		catch (Exception ex)
		{
			NormeVik.PlayExclamation();
			MessageBox.Show("File Read Error:\r\n" + ex.Message, "BlueShell - Error");
			return;
		}
		List<string> list = new List<string>(lines);
		// Only a copy of the file lines is passed to the check. On failure, nothing is changed.
		if (!BlueBlx.CheckLocEditdata(ref list, ptype))
		{
			return;
		}
		if (ptype == BlueBlx.ParamType.Iparam)
		{
			if (textBoxList.Count > 5 && textBoxList[5].Text.Length > 0)
			{
				lines[5] = textBoxList[5].Text; // the name as it stands in its box
			}
			lines[4] = ((uint)new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds()).ToString();
		}
		locEditdata.Clear();
		locEditdata.AddRange(lines);
		BuildEditList();
	}

	private void ButtonSaveFile_Click(object? sender, EventArgs e)
	{
		// Writes the values as they stand in the text boxes.
		TakeTextBoxValues();
		// Nothing is written if the check rejects the data.
		if (!BlueBlx.CheckLocEditdata(ref locEditdata, ptype))
		{
			return;
		}
		string mac = BlueShellGlobal.BlueBlue.blxId.MAC.ToString("X16");
		string fileType = ptype == BlueBlx.ParamType.Iparam ? "iparam" : "sys_param";
		int deviceTyp = BlueShellGlobal.BlueBlue.blxId.deviceTyp;
		string fileName = fileType + "_" + deviceTyp + "_" + mac + ".lxp";
		saveFileDialogParam.Title = "Export Parameter File '" + fileName + "'";
		saveFileDialogParam.FileName = fileName;
		if (saveFileDialogParam.ShowDialog() != DialogResult.OK)
		{
			return;
		}
		try
		{
			// One line per row, in row order.
			File.WriteAllLines(saveFileDialogParam.FileName, locEditdata);
		}
		catch (Exception ex)
		{
			NormeVik.PlayExclamation();
			MessageBox.Show("File Write Error:\r\n" + ex.Message, "BlueShell - Error");
		}
	}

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
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormFactoryEditParam));
		buttonOK = new System.Windows.Forms.Button();
		buttonCancel = new System.Windows.Forms.Button();
		panelEditParam = new System.Windows.Forms.Panel();
		buttonAddChannel = new System.Windows.Forms.Button();
		textBoxAnzChannels = new System.Windows.Forms.TextBox();
		buttonLoadFile = new System.Windows.Forms.Button();
		buttonSaveFile = new System.Windows.Forms.Button();
		openFileDialogParam = new System.Windows.Forms.OpenFileDialog();
		saveFileDialogParam = new System.Windows.Forms.SaveFileDialog();
		SuspendLayout();
		buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
		buttonOK.Location = new System.Drawing.Point(12, 272);
		buttonOK.Name = "buttonOK";
		buttonOK.Size = new System.Drawing.Size(75, 23);
		buttonOK.TabIndex = 0;
		buttonOK.Text = "OK";
		buttonOK.UseVisualStyleBackColor = true;
		buttonOK.Click += ButtonOK_Click;
		buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
		buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		buttonCancel.Location = new System.Drawing.Point(93, 272);
		buttonCancel.Name = "buttonCancel";
		buttonCancel.Size = new System.Drawing.Size(75, 23);
		buttonCancel.TabIndex = 1;
		buttonCancel.Text = "Cancel";
		buttonCancel.UseVisualStyleBackColor = true;
		buttonCancel.Click += ButtonCancel_Click;
		panelEditParam.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
		panelEditParam.AutoScroll = true;
		panelEditParam.BackColor = System.Drawing.Color.Transparent;
		panelEditParam.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		panelEditParam.Location = new System.Drawing.Point(12, 12);
		panelEditParam.MinimumSize = new System.Drawing.Size(200, 2);
		panelEditParam.Name = "panelEditParam";
		panelEditParam.Size = new System.Drawing.Size(552, 250);
		panelEditParam.TabIndex = 2;
		buttonAddChannel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		buttonAddChannel.Location = new System.Drawing.Point(461, 272);
		buttonAddChannel.Name = "buttonAddChannel";
		buttonAddChannel.Size = new System.Drawing.Size(102, 23);
		buttonAddChannel.TabIndex = 3;
		buttonAddChannel.Text = "Add Channel(s)";
		buttonAddChannel.UseVisualStyleBackColor = true;
		buttonAddChannel.Click += ButtonAddChannel_Click;
		textBoxAnzChannels.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		textBoxAnzChannels.Location = new System.Drawing.Point(428, 272);
		textBoxAnzChannels.Name = "textBoxAnzChannels";
		textBoxAnzChannels.Size = new System.Drawing.Size(35, 23);
		textBoxAnzChannels.TabIndex = 9999;
		textBoxAnzChannels.Text = "1";
		buttonLoadFile.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
		buttonLoadFile.Location = new System.Drawing.Point(189, 272);
		buttonLoadFile.Name = "buttonLoadFile";
		buttonLoadFile.Size = new System.Drawing.Size(111, 23);
		buttonLoadFile.TabIndex = 10000;
		buttonLoadFile.Text = "Import from File";
		buttonLoadFile.UseVisualStyleBackColor = true;
		buttonLoadFile.Click += ButtonLoadFile_Click;
		buttonSaveFile.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
		buttonSaveFile.Location = new System.Drawing.Point(306, 272);
		buttonSaveFile.Name = "buttonSaveFile";
		buttonSaveFile.Size = new System.Drawing.Size(87, 23);
		buttonSaveFile.TabIndex = 10001;
		buttonSaveFile.Text = "Export to File";
		buttonSaveFile.UseVisualStyleBackColor = true;
		buttonSaveFile.Click += ButtonSaveFile_Click;
		openFileDialogParam.Filter = "Parameter|*.lxp";
		saveFileDialogParam.Filter = "Parameter|*.lxp";
		AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(575, 307);
		Controls.Add(buttonSaveFile);
		Controls.Add(buttonLoadFile);
		Controls.Add(textBoxAnzChannels);
		Controls.Add(buttonAddChannel);
		Controls.Add(panelEditParam);
		Controls.Add(buttonCancel);
		Controls.Add(buttonOK);
		DoubleBuffered = true;
		Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
		MinimizeBox = false;
		MinimumSize = new System.Drawing.Size(200, 150);
		Name = "FormFactoryEditParam";
		SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = ":FactoryEditParam";
		ResumeLayout(false);
		PerformLayout();
	}
}
