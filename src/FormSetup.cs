namespace BlueShell;

public partial class FormSetup : Form
{
	private readonly LocLanguage ll = BlueShellGlobal.Ll;

	/// <summary>
	/// Captured before FillLanguages, so OK compares against the language in effect when the dialog
	/// opened.
	/// </summary>
	private readonly string oldCurrentLang = BlueShellGlobal.BlueGlobals["Language"];

	/// <summary>
	/// Stored flags are strings, and only "1" counts as on.
	/// </summary>
	public FormSetup()
	{
		InitializeComponent();
		Text = ll["Service"];
		groupBoxGeneral.Text = ll["General"];
		groupBoxService.Text = ll["Service"];
		labelDataPath.Text = ll["Data Path"] + " ('MAC\\...')";
		buttonTerminal.Text = ll["Terminal"];
		checkBoxServiceMode.Text = ll["Service Mode (not required for normal use!)"];
		checkBoxDecPoint.Text = ll["Force use of Decimal Point for Numbers"];
		checkBoxWriteLog.Text = ll["Write Session Logfile"] + " ('..\\log\\session...txt')";
		checkBoxBuiltinViewer.Text = ll["Open Data with Builtin Graph Viewer"];
		checkBoxExportCSV.Text = ll["Automatic export Data as CSV-File"];
		checkBoxDetailedCSV.Text = ll["Include Details in CSV"];
		checkBoxForceUTCTime.Text = ll["Use UTC Time in CSV"];
		buttonProductActivation.Text = ll["Product Activation"];
		labelFont.Text = ll["Font"];
		textBoxDefaultFontNameAndSize.Text = BlueShellGlobal.BlueGlobals["Font"];
		buttonDefaultFont.Text = ll["Reset"];
		buttonClose.Text = ll["OK"];
		buttonCancel.Text = ll["Cancel"];
		textBoxDataPath.Text = BlueShellGlobal.BlueGlobals["DataPath"].Replace('/', '\\');
		// A stored "." is shown as the full working directory, so OK then stores that absolute
		// path.
		if (textBoxDataPath.Text == ".")
		{
			textBoxDataPath.Text = Path.GetFullPath(textBoxDataPath.Text);
		}
		if (BlueShellGlobal.BlueGlobals["ServiceMode"] == "1")
		{
			checkBoxServiceMode.Checked = true;
			checkBoxServiceMode.BackColor = Color.Yellow;
			buttonProductActivation.Visible = true;
		}
		else
		{
			checkBoxServiceMode.BackColor = Color.Transparent;
			buttonProductActivation.Visible = false;
		}
		if (BlueShellGlobal.BlueGlobals["DecimalPoint"] == "1")
		{
			checkBoxDecPoint.Checked = true;
		}
		// The box is locked when BlueShellGlobal.floatTrennerOriginal is already ".", but its
		// stored state is still shown.
		if (BlueShellGlobal.floatTrennerOriginal == ".")
		{
			checkBoxDecPoint.Enabled = false;
		}
		if (BlueShellGlobal.BlueGlobals["WriteLog"] == "1")
		{
			checkBoxWriteLog.Checked = true;
		}
		if (BlueShellGlobal.BlueGlobals["AutoExportCSV"] == "1")
		{
			checkBoxExportCSV.Checked = true;
		}
		if (BlueShellGlobal.BlueGlobals["DetailedCSV"] == "1")
		{
			checkBoxDetailedCSV.Checked = true;
		}
		if (BlueShellGlobal.BlueGlobals["UseUTCTime"] == "1")
		{
			checkBoxForceUTCTime.Checked = true;
		}
		FillLanguages();
	}

	/// <summary>
	/// Replaces the designer's items with ll.LanguageList. If the stored language is missing or the
	/// list fails before a match, "English" is selected. If the list fails after a match, nothing
	/// is selected.
	/// </summary>
	private void FillLanguages()
	{
		string text = BlueShellGlobal.BlueGlobals["Language"];
		var flag = false;
		comboBoxLanguage.Items.Clear();
		try
		{
			foreach (string languageName in ll.LanguageList)
			{
				comboBoxLanguage.Items.Add(languageName);
				if (languageName == text)
				{
					flag = true;
				}
			}
			if (!flag)
			{
				comboBoxLanguage.SelectedItem = "English";
			}
			else
			{
				comboBoxLanguage.SelectedItem = text;
			}
		}
		catch
		{
			if (!flag)
			{
				comboBoxLanguage.SelectedItem = "English";
			}
		}
	}

	/// <summary>
	/// OK applies the CSV flags, data path and session log at once and only marks the ini for
	/// writing. Service mode, decimal point, font and language are collected in text and need a
	/// restart.
	/// </summary>
	private void ButtonClose_Click(object sender, EventArgs e)
	{
		string text = "";
		string b = BlueShellGlobal.BlueGlobals["AutoExportCSV"];
		string text2 = (checkBoxExportCSV.Checked ? "1" : "0");
		BlueShellGlobal.BlueGlobals["AutoExportCSV"] = text2;
		if (b != text2)
		{
			BlueShellGlobal.doWriteInifile = true;
		}
		string b2 = BlueShellGlobal.BlueGlobals["DetailedCSV"];
		text2 = (checkBoxDetailedCSV.Checked ? "1" : "0");
		BlueShellGlobal.BlueGlobals["DetailedCSV"] = text2;
		if (b2 != text2)
		{
			BlueShellGlobal.doWriteInifile = true;
		}
		string b3 = BlueShellGlobal.BlueGlobals["UseUTCTime"];
		text2 = (checkBoxForceUTCTime.Checked ? "1" : "0");
		BlueShellGlobal.BlueGlobals["UseUTCTime"] = text2;
		if (b3 != text2)
		{
			BlueShellGlobal.doWriteInifile = true;
		}
		if (textBoxDataPath.Text != BlueShellGlobal.BlueGlobals["DataPath"])
		{
			BlueShellGlobal.BlueGlobals["DataPath"] = textBoxDataPath.Text;
			BlueShellGlobal.MainForm.AsyncMemoWriteLine(ll["New Data Path"] + ": 'file:" + textBoxDataPath.Text + "'");
			BlueShellGlobal.doWriteInifile = true;
		}
		string b4 = BlueShellGlobal.BlueGlobals["WriteLog"];
		BlueShellGlobal.writeLog = checkBoxWriteLog.Checked;
		BlueShellGlobal.BlueGlobals["WriteLog"] = (checkBoxWriteLog.Checked ? "1" : "0");
		if (b4 != BlueShellGlobal.BlueGlobals["WriteLog"])
		{
			BlueShellGlobal.doWriteInifile = true;
			BlueShellGlobal.SessionLogLine(">> WriteLog = '" + BlueShellGlobal.BlueGlobals["WriteLog"] + "'");
		}
		string text3 = BlueShellGlobal.BlueGlobals["ServiceMode"];
		string text4 = (checkBoxServiceMode.Checked ? "1" : "0");
		if (text3 != text4)
		{
			text += "- Service Mode changed\r\n";
			BlueShellGlobal.BlueGlobals["ServiceMode"] = text4;
		}
		string text5 = BlueShellGlobal.BlueGlobals["DecimalPoint"];
		string text6 = (checkBoxDecPoint.Checked ? "1" : "0");
		if (text5 != text6)
		{
			text += "- Use of Decimal Point changed\r\n";
			BlueShellGlobal.BlueGlobals["DecimalPoint"] = text6;
		}
		string text7 = BlueShellGlobal.BlueGlobals["Font"];
		string text8 = textBoxDefaultFontNameAndSize.Text;
		if (text7 != text8)
		{
			text += "- Default Font changed\r\n";
			BlueShellGlobal.BlueGlobals["Font"] = text8;
		}
		// With no selection, the language counts as "English".
		string text9 = comboBoxLanguage.SelectedItem?.ToString() ?? "English";
		if (text9 != oldCurrentLang)
		{
			text = text + "- New Language: '" + text9 + "'\r\n";
			BlueShellGlobal.BlueGlobals["Language"] = text9;
		}
		// Any collected change shows the message, closes the main form and restarts. Close below
		// still runs afterwards.
		if (text.Length > 0)
		{
			NormeVik.PlayExclamation();
			MessageBox.Show("Setup:\r\n" + text + "OK to Restart Software", "BlueShell - Setup", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			BlueShellGlobal.doWriteInifile = true;
			// The main form is disabled while this dialog is open (and then ignores Close under Mono):
			// it is closed, and the program restarted, once the dialog is gone.
			BlueShellGlobal.MainForm.BeginInvoke(() =>
			{
				BlueShellGlobal.MainForm.Close();
				Application.Restart();
			});
		}
		Close();
	}

	private void ButtonBrowseDataPath_Click(object sender, EventArgs e)
	{
		folderBrowserDialog.SelectedPath = textBoxDataPath.Text;
		if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
		{
			textBoxDataPath.Text = folderBrowserDialog.SelectedPath;
		}
	}

	private void ButtonTerminal_Click(object sender, EventArgs e)
	{
		// The terminal is one shared window, shown without blocking this dialog and restored first
		// if minimized.
		FormBleTerminal bleTerminal = BlueShellGlobal.BleTerminal;
		if (bleTerminal.WindowState == FormWindowState.Minimized)
		{
			bleTerminal.WindowState = FormWindowState.Normal;
		}
		bleTerminal.Show();
	}

	private void ButtonCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void CheckBoxServiceMode_CheckedChanged(object sender, EventArgs e)
	{
		if (checkBoxServiceMode.Checked)
		{
			checkBoxServiceMode.BackColor = Color.Yellow;
			buttonProductActivation.Visible = true;
		}
		else
		{
			checkBoxServiceMode.BackColor = Color.Transparent;
			buttonProductActivation.Visible = false;
		}
	}

	/// <summary>
	/// The text holds "Name Size" and is split at the last space, so "Segoe UI 9" gives family
	/// "Segoe UI" and size 9.
	/// </summary>
	private void ButtonSelFont_Click(object sender, EventArgs e)
	{
		string text = textBoxDefaultFontNameAndSize.Text;
		int num = text.LastIndexOf(' ');
		// "(Default)" has no space, so the dialog opens without a preset font.
		if (num > 0)
		{
			var fontName = text[..num];
            var floatValue2 = text[(num + 1)..];
			// A size that does not parse gives 0 and is raised to the minimum of 6.
			int.TryParse(floatValue2, out var result);
			if (result < 6)
			{
				result = 6;
			}
			fontDialogAppFont.Font = new Font(new FontFamily(fontName), result);
		}
		if (fontDialogAppFont.ShowDialog() == DialogResult.OK)
		{
			Font font = fontDialogAppFont.Font;
			// The size is rounded to whole points, so 8.25 becomes 8 and 9.5 becomes 10.
			var text2 = font.Name + " " + (int)(font.Size + 0.5);
			textBoxDefaultFontNameAndSize.Text = text2;
		}
	}

	private void ButtonDefaultFont_Click(object sender, EventArgs e)
	{
		textBoxDefaultFontNameAndSize.Text = "(Default)";
	}

	private void ButtonProductActivation_Click(object sender, EventArgs e)
	{
		string text = BlueShellGlobal.BlueGlobals["Activation"];
		var formInput = new FormInput(ll["Product Activation"], "", text);
		// Empty input or Cancel keeps the stored activation, so this cannot clear it.
		if (formInput.ShowDialog() == DialogResult.OK && formInput.userInput.Length > 0)
		{
			BlueShellGlobal.BlueGlobals["Activation"] = formInput.userInput;
			BlueShellGlobal.doWriteInifile = true;
		}
	}
}
