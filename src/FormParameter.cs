/*
 * Edits working copies of the parameter lists, taken at construction, through controls generated
 * from Field entries; each entry is bound to a line of iparam and, for check boxes, one bit of it.
 * General fields index iparam from 0, and channel fields from the shown channel's line found by
 * BlueBlx.BlxFindIparamIdx. Every action that switches channel, opens a sub-dialog or saves first
 * calls StoreFields so on-screen edits reach the copy; FillFields or ShowChannel reload the
 * controls afterwards. On OK the copies are compacted, checked and compared with the originals,
 * and only changed lists are written.
 */
namespace BlueShell;

/// <summary>
/// Edits the logger's parameters on copies of blxId.iparam and blxId.sysparam. "OK and Save" checks
/// them (BlueBlx), writes each changed list to the cache and sets its dirty flag, so FormMain puts it to
/// the logger. Cancel changes nothing.
/// </summary>
public class FormParameter : Form
{
    private readonly LocLanguage ll = BlueShellGlobal.Ll;
    /// <summary>
    /// These are copies; they are passed by ref to the sub-dialogs and to the BlueBlx helpers,
    /// which may change them.
    /// </summary>
    internal List<string> iparam;
    internal List<string> sysparam;
    private readonly List<int> channelNumbers = new();
    internal int channel;   // channel shown

    /// <summary>
    /// An edit control for a line of iparam.lxp, or for one bit of it. Channel lines count from the
    /// channel's '@n' line.
    /// </summary>
    private sealed class Field(Control box, int line, int bit)
    {
        internal readonly Control Box = box;
        internal readonly int Line = line;
        /// <summary>
        /// AddField's default leaves this at -1 for text boxes and combo boxes, which never read
        /// it.
        /// </summary>
        internal readonly int Bit = bit;
    }

    private readonly List<Field> generalFields = new();
    private readonly List<Field> channelFields = new();

    private GroupBox groupBoxGeneral;
    private GroupBox groupBoxChannels;
    private Button buttonChannelDown;
    private Button buttonChannelUp;
    private Button buttonResetCoefficients;
    private Button buttonZweipunkt;
    private Button buttonDirectParam;
    private Button buttonDirectSysParam;
    private Button buttonOK;
    private Button buttonCancel;

    public FormParameter()
    {
        iparam = new List<string>(BlueShellGlobal.BlueBlue.blxId.iparam);
        sysparam = new List<string>(BlueShellGlobal.BlueBlue.blxId.sysparam);
        InitializeComponent();
        Text = ll["Device Parameter"];
        groupBoxGeneral.Text = ll["General"];
        buttonChannelDown.Text = ll["Channel Down"];
        buttonChannelUp.Text = ll["Channel Up"];
        buttonResetCoefficients.Text = ll["Reset Coefficients"];
        buttonZweipunkt.Text = ll["Linearisation (2P)"];
        buttonDirectParam.Text = ll["Direct Parameter Access. Only for Service Mode!"];
        buttonDirectSysParam.Text = ll["Direct System Parameter Access. Only for Service Mode!"];
        buttonOK.Text = ll["OK and Save"];
        buttonCancel.Text = ll["Cancel"];
        buttonDirectParam.Visible = BlueShellGlobal.serviceMode;
        buttonDirectSysParam.Visible = BlueShellGlobal.serviceMode;
        FillFields();
    }

    /// <summary>
    /// An unparsable line reads as 0. Example: value "5" with Bit 2 gives (5 &gt;&gt; 2) &amp; 1 =
    /// 1, so the box is checked.
    /// </summary>
    private void LoadField(Field f, int baseIdx)
    {
        string val = iparam[baseIdx + f.Line];
        int.TryParse(val, out int n);
        if (f.Box is CheckBox cb)
            cb.Checked = ((n >> f.Bit) & 1) == 1;
        else if (f.Box is ComboBox cob)
            cob.SelectedIndex = n >= 0 && n < cob.Items.Count ? n : -1;
        else
            f.Box.Text = val;
    }

    /// <summary>
    /// A check box changes only its own bit and keeps the others. Example: 5 with bit 1 checked
    /// gives 5 | 2 = 7; 5 with bit 2 cleared gives 5 &amp; ~4 = 1. A combo box with no selection
    /// leaves the line untouched.
    /// </summary>
    private void StoreField(Field f, int baseIdx)
    {
        int idx = baseIdx + f.Line;
        int.TryParse(iparam[idx], out int n);
        if (f.Box is CheckBox cb)
            iparam[idx] = (cb.Checked ? n | (1 << f.Bit) : n & ~(1 << f.Bit)).ToString();
        else if (f.Box is ComboBox cob)
        {
            if (cob.SelectedIndex >= 0)
                iparam[idx] = cob.SelectedIndex.ToString();
        }
        else
            iparam[idx] = f.Box.Text;
    }

    private int ChannelIdx() => BlueBlx.BlxFindIparamIdx(ref iparam, channel);

    /// <summary>
    /// Copy into the fields; the channel shown stays if it is still there.
    /// </summary>
    private void FillFields()
    {
        foreach (Field f in generalFields)
            LoadField(f, 0);
        channelNumbers.Clear();
        foreach (string line in iparam)
        {
            // line[1..] drops the '@', so "@3" adds 3.
            if (line.StartsWith("@") && int.TryParse(line[1..], out int n) && n < 100)
                channelNumbers.Add(n);
        }
        // With no channel lines at all, channel keeps its value, and ShowChannel finds position
        // -1, disables both buttons and loads no channel fields.
        if (!channelNumbers.Contains(channel) && channelNumbers.Count > 0)
            channel = channelNumbers[0];
        ShowChannel();
    }

    private void ShowChannel()
    {
        int pos = channelNumbers.IndexOf(channel);
        groupBoxChannels.Text = ll["Channels"] + ": #" + channel;
        buttonChannelDown.Enabled = pos > 0;
        buttonChannelUp.Enabled = pos >= 0 && pos < channelNumbers.Count - 1;
        if (pos >= 0)
        {
            foreach (Field f in channelFields)
                LoadField(f, ChannelIdx());
        }
    }

    /// <summary>
    /// Fields back into the copy.
    /// </summary>
    private void StoreFields()
    {
        foreach (Field f in generalFields)
            StoreField(f, 0);
        // Channel fields are stored only while the channel exists, because ChannelIdx needs its
        // line.
        if (channelNumbers.Contains(channel))
        {
            foreach (Field f in channelFields)
                StoreField(f, ChannelIdx());
        }
    }

    private void ButtonChannel_Click(object? sender, EventArgs e)
    {
        StoreFields();
        // The index stays in range because each button is enabled only when a neighbour exists in
        // that direction.
        channel = channelNumbers[channelNumbers.IndexOf(channel) + (sender == buttonChannelUp ? 1 : -1)];
        ShowChannel();
    }

    private void ButtonResetCoefficients_Click(object? sender, EventArgs e)
    {
        channelFields.First(f => f.Line == 8).Box.Text = "0";
        channelFields.First(f => f.Line == 9).Box.Text = "1";
    }

    private void ButtonZweipunkt_Click(object? sender, EventArgs e)
    {
        // Stored first so FormZweipunkt works on the current edits; on OK the channel fields are
        // reloaded from the list it may have changed.
        StoreFields();
        if (new FormZweipunkt(ref iparam, channel).ShowDialog() == DialogResult.OK)
            ShowChannel();
    }

    private void ButtonDirectParam_Click(object? sender, EventArgs e)
    {
        StoreFields();
        // A full FillFields follows because direct editing can add or remove '@n' lines.
        if (new FormFactoryEditParam(ref iparam, BlueBlx.ParamType.Iparam, ref BlueShellGlobal.BlueBlue.blxId.iparam).ShowDialog() == DialogResult.OK)
            FillFields();
    }

    private void ButtonDirectSysParam_Click(object? sender, EventArgs e)
    {
        StoreFields();
        // sysparam has no controls in this form, so nothing is reloaded afterwards.
        _ = new FormFactoryEditParam(ref sysparam, BlueBlx.ParamType.Sysparam, ref BlueShellGlobal.BlueBlue.blxId.sysparam).ShowDialog();
    }

    private void ButtonOK_Click(object? sender, EventArgs e)
    {
        StoreFields();
        // Compacting can move lines, so FillFields reloads the controls from the compacted list
        // before the check. If either check fails, the dialog stays open.
        BlueBlx.CompactIParam(ref iparam);
        FillFields();
        if (!BlueBlx.CheckLocEditdata(ref iparam, BlueBlx.ParamType.Iparam) || !BlueBlx.CheckLocEditdata(ref sysparam, BlueBlx.ParamType.Sysparam))
            return;

        BlueWorker.BlxId id = BlueShellGlobal.BlueBlue.blxId;
        string cache = BlueShellGlobal.BlueBlue.blxTemp.dirpath + "/.cache/";
        try
        {
            // The returned count decides whether the list is written at all; zero leaves both the
            // cache file and the dirty flag alone.
            int n = BlueBlx.CheckParameterChanges(ref iparam, ref id.iparam);
            if (n > 0)
            {
                iparam[4] = ((uint)new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds()).ToString();
                File.WriteAllLines(cache + "iparam.lxp", iparam);
                id.iparamDirty = true;
                BlueShellGlobal.MainForm.MemoWriteLine(string.Format(ll["Parameters changed ({0} Changes)"], n), null);
            }
            n = BlueBlx.CheckParameterChanges(ref sysparam, ref id.sysparam);
            if (n > 0)
            {
                File.WriteAllLines(cache + "sys_param.lxp", sysparam);
                id.sysparamDirty = true;
                BlueShellGlobal.MainForm.MemoWriteLine(string.Format(ll["System Parameters changed ({0} Changes)"], n), null);
            }
        }
        catch (Exception ex)
        {
            // The dialog stays open. If the sysparam step throws, iparam may already be written
            // and marked dirty.
            BlueErrors.Show(ll["Error"], ex.Message);
            return;
        }
        DialogResult = DialogResult.OK;
        Close();
    }

    private void AddField(GroupBox group, List<Field> fields, string key, Control box, int line, int bit = -1, string? text = null)
    {
        // Each label and box pair counts once because labels are left out. Example: the channel
        // group already holds buttonChannelDown, so its first field lands at 22 + 25 * 1 = 47.
        int y = 22 + 25 * (group.Controls.Count - group.Controls.OfType<Label>().Count());
        box.Name = key;
        if (box is CheckBox)
        {
            box.Text = text ?? ll[key];
            box.Location = new Point(10, y);
            box.Size = new Size(370, 23);
        }
        else
        {
            group.Controls.Add(new Label { Text = ll[key], Location = new Point(10, y + 3), Size = new Size(190, 20) });
            box.Location = new Point(200, y);
            box.Size = new Size(180, 23);
        }
        group.Controls.Add(box);
        fields.Add(new Field(box, line, bit));
    }

    private ComboBox NewCombo(params string[] keys)
    {
        var cob = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        // Item order is the stored value: for "Internet Mode", "Always On" is saved as 3.
        cob.Items.AddRange([.. keys.Select(k => ll[k])]);
        return cob;
    }

    private void InitializeComponent()
    {
        groupBoxGeneral = new GroupBox { Location = new Point(12, 12), Size = new Size(395, 545), Name = "groupBoxGeneral" };
        groupBoxChannels = new GroupBox { Location = new Point(415, 12), Size = new Size(395, 545), Name = "groupBoxChannels" };
        SuspendLayout();
        AddField(groupBoxGeneral, generalFields, "Device Name", new TextBox(), 5);
        AddField(groupBoxGeneral, generalFields, "Measure Period", new TextBox(), 6);
        AddField(groupBoxGeneral, generalFields, "Measure Period Offset", new TextBox(), 7);
        AddField(groupBoxGeneral, generalFields, "Measure Period Alarm", new TextBox(), 8);
        AddField(groupBoxGeneral, generalFields, "Period Internet", new TextBox(), 9);
        AddField(groupBoxGeneral, generalFields, "Period Internet Alarm", new TextBox(), 10);
        AddField(groupBoxGeneral, generalFields, "UTC Offset(sec)", new TextBox(), 11);
        AddField(groupBoxGeneral, generalFields, "Record On", new CheckBox(), 12, 0);
        AddField(groupBoxGeneral, generalFields, "Memory Ring Mode", new CheckBox(), 12, 1);
        AddField(groupBoxGeneral, generalFields, "Compress Data", new CheckBox(), 12, 2);
        AddField(groupBoxGeneral, generalFields, "Battery Voltage", new CheckBox(), 13, 0, ll["HK Values ('Housekeeping')"] + ": " + ll["Battery Voltage"]);
        AddField(groupBoxGeneral, generalFields, "Temperature", new CheckBox(), 13, 1);
        AddField(groupBoxGeneral, generalFields, "Humidity", new CheckBox(), 13, 2);
        AddField(groupBoxGeneral, generalFields, "Battery Capacity", new CheckBox(), 13, 3);
        AddField(groupBoxGeneral, generalFields, "Barometric Pressure", new CheckBox(), 13, 4);
        AddField(groupBoxGeneral, generalFields, "HK Reload", new TextBox(), 14);
        AddField(groupBoxGeneral, generalFields, "Internet Mode", NewCombo("Off", "LowPower", "Smart (5 min)", "Always On"), 15);
        AddField(groupBoxGeneral, generalFields, "Error Policy", NewCombo("No Retries", "Alarms Retries", "Retries always"), 16);
        AddField(groupBoxGeneral, generalFields, "Min. Internet Temp. (°C)", new TextBox(), 17);

        buttonChannelDown = new Button { Location = new Point(10, 20), Size = new Size(150, 23), Name = "buttonChannelDown" };
        buttonChannelDown.Click += ButtonChannel_Click;
        buttonChannelUp = new Button { Location = new Point(230, 20), Size = new Size(150, 23), Name = "buttonChannelUp" };
        buttonChannelUp.Click += ButtonChannel_Click;
        groupBoxChannels.Controls.Add(buttonChannelDown);
        AddField(groupBoxChannels, channelFields, "Log Channel", new CheckBox(), 1, 0);
        AddField(groupBoxChannels, channelFields, "Use Cache", new CheckBox(), 1, 1);
        AddField(groupBoxChannels, channelFields, "Check Alarms", new CheckBox(), 1, 2);
        AddField(groupBoxChannels, channelFields, "Phys. Channel (Bus and Type)", new TextBox(), 2);
        AddField(groupBoxChannels, channelFields, "Channel Caps.", new TextBox(), 3);
        AddField(groupBoxChannels, channelFields, "Source Index", new TextBox(), 4);
        AddField(groupBoxChannels, channelFields, "Unit", new TextBox(), 5);
        AddField(groupBoxChannels, channelFields, "Number Format", new TextBox(), 6);
        AddField(groupBoxChannels, channelFields, "DB Index", new TextBox(), 7);
        AddField(groupBoxChannels, channelFields, "Offset", new TextBox(), 8);
        AddField(groupBoxChannels, channelFields, "Multi", new TextBox(), 9);
        AddField(groupBoxChannels, channelFields, "Alarm High", new TextBox(), 10);
        AddField(groupBoxChannels, channelFields, "Alarm Low", new TextBox(), 11);
        AddField(groupBoxChannels, channelFields, "Messbits", new TextBox(), 12);
        AddField(groupBoxChannels, channelFields, "Extra Command/Bytes", new TextBox(), 13);
        groupBoxChannels.Controls.Add(buttonChannelUp);
        buttonResetCoefficients = new Button { Location = new Point(10, 422), Size = new Size(180, 23), Name = "buttonResetCoefficients" };
        buttonResetCoefficients.Click += ButtonResetCoefficients_Click;
        buttonZweipunkt = new Button { Location = new Point(200, 422), Size = new Size(180, 23), Name = "buttonZweipunkt" };
        buttonZweipunkt.Click += ButtonZweipunkt_Click;
        groupBoxChannels.Controls.Add(buttonResetCoefficients);
        groupBoxChannels.Controls.Add(buttonZweipunkt);

        buttonDirectParam = new Button { Location = new Point(12, 565), Size = new Size(395, 23), Name = "buttonDirectParam" };
        buttonDirectParam.Click += ButtonDirectParam_Click;
        buttonDirectSysParam = new Button { Location = new Point(12, 594), Size = new Size(395, 23), Name = "buttonDirectSysParam" };
        buttonDirectSysParam.Click += ButtonDirectSysParam_Click;
        buttonOK = new Button { Location = new Point(575, 594), Size = new Size(130, 23), Name = "buttonOK" };
        buttonOK.Click += ButtonOK_Click;
        buttonCancel = new Button { Location = new Point(710, 594), Size = new Size(100, 23), Name = "buttonCancel", DialogResult = DialogResult.Cancel };
        Controls.Add(groupBoxGeneral);
        Controls.Add(groupBoxChannels);
        Controls.Add(buttonDirectParam);
        Controls.Add(buttonDirectSysParam);
        Controls.Add(buttonOK);
        Controls.Add(buttonCancel);
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = buttonCancel;
        ClientSize = new Size(822, 629);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormParameter";
        StartPosition = FormStartPosition.CenterScreen;
        ResumeLayout(false);
    }
}
