/*
 * Shows a settings dialog that reads and writes the string settings in
 * BlueShellGlobal.BlueGlobals, where flags are "1" or "0". The constructor localizes every caption
 * through ll, copies the stored values into the controls and fills the language list. OK writes
 * the controls back. CSV, time, data path and log changes take effect directly and only set
 * doWriteInifile, while service mode, decimal point, font and language changes are gathered as
 * restart reasons that end in Application.Restart. Cancel just closes, but an activation code
 * entered through the product activation button is already stored.
 */
namespace BlueShell;

public partial class FormSetup : Form
{
	private readonly LocLanguage ll = BlueShellGlobal.Ll;

	/// <summary>
	/// Captured when the dialog is built, so the language check on OK compares against the language
	/// in force when the dialog opened.
	/// </summary>
	private readonly string oldCurrentLang = BlueShellGlobal.BlueGlobals["Language"];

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
		// OK compares this text with the stored DataPath, so a stored value with '/' or ".", once
		// converted here, counts as changed and is saved in its converted form.
		textBoxDataPath.Text = BlueShellGlobal.BlueGlobals["DataPath"].Replace('/', '\\');
		if (textBoxDataPath.Text == ".")
		{
			textBoxDataPath.Text = Path.GetFullPath(textBoxDataPath.Text);
		}
		// Setting Checked here also fires CheckBoxServiceMode_CheckedChanged, which applies the
		// same colour and visibility.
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
		// When the original float separator is already a point, the option is greyed out but keeps
		// its stored state.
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
	/// Replaces the design-time language items with ll.LanguageList and selects the current
	/// language, or "English" when the current language is not listed.
	/// </summary>
	private void FillLanguages()
	{
		string currentLanguage = BlueShellGlobal.BlueGlobals["Language"];
		var found = false;
		comboBoxLanguage.Items.Clear();
		try
		{
			foreach (string languageName in ll.LanguageList)
			{
				comboBoxLanguage.Items.Add(languageName);
				if (languageName == currentLanguage)
				{
					found = true;
				}
			}
			if (!found)
			{
				comboBoxLanguage.SelectedItem = "English";
			}
			else
			{
				comboBoxLanguage.SelectedItem = currentLanguage;
			}
		}
		catch
		{
			if (!found)
			{
				comboBoxLanguage.SelectedItem = "English";
			}
		}
	}

	/// <summary>
	/// OK applies the CSV flags, data path and session log at once and only marks the ini for
	/// writing. Service mode, decimal point, font and language are collected in restartReasons and
	/// need a restart.
	/// </summary>
	private void ButtonClose_Click(object sender, EventArgs e)
	{
		string restartReasons = "";
		string oldAutoExportCSV = BlueShellGlobal.BlueGlobals["AutoExportCSV"];
		string newValue = checkBoxExportCSV.Checked ? "1" : "0";
		// Each flag is stored unconditionally, but the ini is marked dirty only on a change; for
		// example, AutoExportCSV "0" with the box checked becomes "1" and sets doWriteInifile.
		BlueShellGlobal.BlueGlobals["AutoExportCSV"] = newValue;
		if (oldAutoExportCSV != newValue)
		{
			BlueShellGlobal.doWriteInifile = true;
		}
		string oldDetailedCSV = BlueShellGlobal.BlueGlobals["DetailedCSV"];
		newValue = checkBoxDetailedCSV.Checked ? "1" : "0";
		BlueShellGlobal.BlueGlobals["DetailedCSV"] = newValue;
		if (oldDetailedCSV != newValue)
		{
			BlueShellGlobal.doWriteInifile = true;
		}
		string oldUseUTCTime = BlueShellGlobal.BlueGlobals["UseUTCTime"];
		newValue = checkBoxForceUTCTime.Checked ? "1" : "0";
		BlueShellGlobal.BlueGlobals["UseUTCTime"] = newValue;
		if (oldUseUTCTime != newValue)
		{
			BlueShellGlobal.doWriteInifile = true;
		}
		if (textBoxDataPath.Text != BlueShellGlobal.BlueGlobals["DataPath"])
		{
			BlueShellGlobal.BlueGlobals["DataPath"] = textBoxDataPath.Text;
			BlueShellGlobal.MainForm.AsyncMemoWriteLine(ll["New Data Path"] + ": 'file:" + textBoxDataPath.Text + "'");
			BlueShellGlobal.doWriteInifile = true;
		}
		string oldWriteLog = BlueShellGlobal.BlueGlobals["WriteLog"];
		// The runtime logging flag changes at once, before the change itself is logged.
		BlueShellGlobal.writeLog = checkBoxWriteLog.Checked;
		BlueShellGlobal.BlueGlobals["WriteLog"] = checkBoxWriteLog.Checked ? "1" : "0";
		if (oldWriteLog != BlueShellGlobal.BlueGlobals["WriteLog"])
		{
			BlueShellGlobal.doWriteInifile = true;
			BlueShellGlobal.SessionLogLine(">> WriteLog = '" + BlueShellGlobal.BlueGlobals["WriteLog"] + "'");
		}
		// From here on, settings are stored only when they differ and are listed as restart
		// reasons instead of setting doWriteInifile one by one.
		string oldServiceMode = BlueShellGlobal.BlueGlobals["ServiceMode"];
		string newServiceMode = checkBoxServiceMode.Checked ? "1" : "0";
		if (oldServiceMode != newServiceMode)
		{
			restartReasons += "- Service Mode changed\r\n";
			BlueShellGlobal.BlueGlobals["ServiceMode"] = newServiceMode;
		}
		string oldDecimalPoint = BlueShellGlobal.BlueGlobals["DecimalPoint"];
		string newDecimalPoint = checkBoxDecPoint.Checked ? "1" : "0";
		if (oldDecimalPoint != newDecimalPoint)
		{
			restartReasons += "- Use of Decimal Point changed\r\n";
			BlueShellGlobal.BlueGlobals["DecimalPoint"] = newDecimalPoint;
		}
		string oldFont = BlueShellGlobal.BlueGlobals["Font"];
		string newFont = textBoxDefaultFontNameAndSize.Text;
		if (oldFont != newFont)
		{
			restartReasons += "- Default Font changed\r\n";
			BlueShellGlobal.BlueGlobals["Font"] = newFont;
		}
		// A missing selection counts as "English".
		string newLanguage = comboBoxLanguage.SelectedItem?.ToString() ?? "English";
		if (newLanguage != oldCurrentLang)
		{
			restartReasons += "- New Language: '" + newLanguage + "'\r\n";
			BlueShellGlobal.BlueGlobals["Language"] = newLanguage;
		}
		if (restartReasons.Length > 0)
		{
			NormeVik.PlayExclamation();
			// The message box offers only OK, so once any restart reason exists, the restart
			// always follows.
			MessageBox.Show("Setup:\r\n" + restartReasons + "OK to Restart Software", "BlueShell - Setup", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			BlueShellGlobal.doWriteInifile = true;
			// The main form is disabled while this dialog is open (and then ignores Close under Mono):
			// it is closed, and the program restarted, once the dialog is gone.
			BlueShellGlobal.MainForm.BeginInvoke(() =>
			{
				BlueShellGlobal.MainForm.Close();
				Application.Restart();
			});
		}
		// Runs in both branches, so the dialog is gone before the queued restart delegate
		// executes.
		Close();
	}

	private void ButtonBrowseDataPath_Click(object sender, EventArgs e)
	{
		// Starts browsing at the shown path. Cancelling the folder browser leaves the text
		// unchanged.
		folderBrowserDialog.SelectedPath = textBoxDataPath.Text;
		if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
		{
			textBoxDataPath.Text = folderBrowserDialog.SelectedPath;
		}
	}

	private void ButtonTerminal_Click(object sender, EventArgs e)
	{
		// Uses the one shared terminal form. It is restored from minimized first, because Show
		// alone would leave it minimized.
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
	/// Splits "Name Size" at the last space, so "Segoe UI 9" gives the name "Segoe UI" and size 9.
	/// "(Default)" has no space, so the dialog opens with its own font.
	/// </summary>
	private void ButtonSelFont_Click(object sender, EventArgs e)
	{
		string fontNameAndSize = textBoxDefaultFontNameAndSize.Text;
		int lastSpace = fontNameAndSize.LastIndexOf(' ');
		if (lastSpace > 0)
		{
			var fontName = fontNameAndSize[..lastSpace];
			// A size that fails to parse becomes 0 and is then raised to the minimum of 6.
			int.TryParse(fontNameAndSize[(lastSpace + 1)..], out int size);
			if (size < 6)
			{
				size = 6;
			}
			fontDialogAppFont.Font = new Font(new FontFamily(fontName), size);
		}
		if (fontDialogAppFont.ShowDialog() == DialogResult.OK)
		{
			Font font = fontDialogAppFont.Font;
			// Rounds to the nearest whole size: 8.25 becomes 8 and 9.75 becomes 10.
			textBoxDefaultFontNameAndSize.Text = font.Name + " " + (int)(font.Size + 0.5);
		}
	}

	private void ButtonDefaultFont_Click(object sender, EventArgs e)
	{
		// Marks the font as reset. On OK this counts as a font change and triggers a restart.
		textBoxDefaultFontNameAndSize.Text = "(Default)";
	}

	private void ButtonProductActivation_Click(object sender, EventArgs e)
	{
		string text = BlueShellGlobal.BlueGlobals["Activation"];
		var formInput = new FormInput(ll["Product Activation"], "", text);
		// Empty input is ignored, so this cannot clear an existing code. The value is stored right
		// away, and Cancel on the setup dialog does not undo it.
		if (formInput.ShowDialog() == DialogResult.OK && formInput.userInput.Length > 0)
		{
			BlueShellGlobal.BlueGlobals["Activation"] = formInput.userInput;
			BlueShellGlobal.doWriteInifile = true;
		}
	}
}
