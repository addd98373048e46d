/*
 * Computes a new Multi and Offset for one channel from two points, so that readings X1 and X2 map
 * onto targets Y1 and Y2 under y = x·Multi − Offset. The original coefficients come from the
 * device's iparam list. X values are measured on the device or typed in, and Calculate must
 * succeed before Apply is enabled. Apply writes the new pair as text into the caller's list.
 */
namespace BlueShell;
using System.Collections.Generic;
using System.Globalization;

public partial class FormZweipunkt : Form
{
    private readonly LocLanguage ll;

    internal double offsetOrig;
    internal double multiOrig;
    internal double offsetNew;
    internal double multiNew;

    internal int paridx;
    internal List<string> destParam;
    internal int achan;

    /// <summary>
    /// Lower limit for the size of the original Multi and of both point deltas, guarding the
    /// divisions in Calculate.
    /// </summary>
    internal const double MLIMIT = 0.0001;

    public FormZweipunkt(ref List<string> dpar, int parachan)
    {
        InitializeComponent();

        // The list reference itself is stored, so the writes in ButtonOK_Click land in the
        // caller's list. paridx is found in blxId.iparam but also indexes this list, so both lists
        // must share the same layout.
        destParam = dpar;
        achan = parachan;

        ll = BlueShellGlobal.Ll;
        Text = ll["Linearisation (with 2 Points) - Channel #"] + achan.ToString();
        buttonOK.Text = ll["Apply Coefficients"];
        buttonCalculate.Text = ll["Calculate"];
        toolTip2P.SetToolTip(buttonCalculate, ll["Calculate new Coefficients"]);
        buttonCancel.Text = ll["Cancel"];
        buttonMeasureX1.Text = ll["Measure"] + " X1";
        toolTip2P.SetToolTip(textBoxMeasureX1, ll["Measure or manually Enter this Point"]);
        buttonMeasureX2.Text = ll["Measure"] + " X2";
        toolTip2P.SetToolTip(textBoxMeasureX2, ll["Measure or manually Enter this Point"]);
        labelSollY1.Text = ll["Set"] + " Y1";
        toolTip2P.SetToolTip(textBoxY1, ll["Manually Enter this Point"]);
        labelSollY2.Text = ll["Set"] + "Y2";
        toolTip2P.SetToolTip(textBoxY2, ll["Manually Enter this Point"]);
        labelOffset.Text = ll["Offset"] + " " + ll["(Original)"];
        labelMulti.Text = ll["Multi"] + " " + ll["(Original)"];
        labelMeasureX1.Text = ll["Measure"] + " X1";
        labelMeasureX2.Text = ll["Measure"] + " X2";
        toolTip2P.SetToolTip(pictureBox1, ll["Easy Calculation of Multi and Offset:\r\nExample: to map a 4-20mA Sensor to 0..100%.\r\nEnter Y1:'0' and Y2'100', then\r\nX1:Measure for 4mA and X2:Measure for 20mA."]);

        // retrieve old parameters
        paridx = BlueBlx.BlxFindIparamIdx(ref BlueShellGlobal.BlueBlue.blxId.iparam, achan);
        // The coefficients sit at offsets 8 and 9 from the channel's index and are stored with '.'
        // as the separator, hence the invariant culture.
        offsetOrig = double.Parse(BlueShellGlobal.BlueBlue.blxId.iparam[paridx + 8], CultureInfo.InvariantCulture);
        multiOrig = double.Parse(BlueShellGlobal.BlueBlue.blxId.iparam[paridx + 9], CultureInfo.InvariantCulture);
        textBoxMulti.Text = multiOrig.ToString();
        textBoxOffset.Text = offsetOrig.ToString();

        // Calculate divides by multiOrig, so a near-zero value disables it.
        if (Math.Abs(multiOrig) < MLIMIT)
        {
            NormeVik.PlayError();
            BlueErrors.Show(ll["Coefficient 'Multi' too small for 2-Point Linearisation"]);
            buttonCalculate.Enabled = false;
        }
    }

    internal void MeasureXn(ref TextBox desttb)
    {
        // Does nothing while the connection is busy. A failed measurement shows its error and
        // leaves the text box unchanged.
        if (BlueShellGlobal.MainForm.CheckBleIsBusy())
            return;
        int r = BlueShellGlobal.MainForm.MeasureDevice();
        if (r != 0)
        {
            NormeVik.PlayError(); BlueErrors.Show(ll["Measure"], BlueErrors.ErrorCompleteString(r)); return;
        }

        string acstr = "#" + achan.ToString() + ": ";
        // Takes the second space-separated token of lines starting '#<channel>: ', strips '*' and
        // swaps '.' for the local decimal separator. If several lines match, the last one wins; if
        // none match, the box keeps its text.
        foreach (string l in BlueShellGlobal.BlueBlue.blxTemp.measures)
        {
            if (l.StartsWith(acstr))
            {
                string valstr = l.Split(' ')[1].Replace("*", "").Replace(".", BlueShellGlobal.floatTrenner);
                if (double.TryParse(valstr, out double d))
                    desttb.Text = d.ToString();
                else
                {
                    NormeVik.PlayError(); BlueErrors.Show(ll["Result Format"], "'" + valstr + "'"); return;
                }
            }
        }
    }

    private void ButtonMeasureX1_Click(object? sender, EventArgs e)
    {
        MeasureXn(ref textBoxMeasureX1);
    }
    private void ButtonMeasureX2_Click(object? sender, EventArgs e)
    {
        MeasureXn(ref textBoxMeasureX2);
    }

    private void ButtonCalculate_Click(object? sender, EventArgs e)
    {
        double x1 = 0, y1 = 0, dx = 0, dy = 0;
        try
        {
            if (!double.TryParse(textBoxMeasureX1.Text.Replace(".", BlueShellGlobal.floatTrenner),
                out double dx1))
                throw new Exception("X1");
            // Turns a displayed value back into a raw one by inverting y = x·multiOrig −
            // offsetOrig, so the new coefficients act on raw input.
            x1 = (dx1 + offsetOrig) / multiOrig;

            if (!double.TryParse(textBoxMeasureX2.Text.Replace(".", BlueShellGlobal.floatTrenner),
                out double dx2))
                throw new Exception("X2");
            double x2 = (dx2 + offsetOrig) / multiOrig;

            if (!double.TryParse(textBoxY1.Text.Replace(".", BlueShellGlobal.floatTrenner),
                out double dy1))
                throw new Exception("Y1");
            y1 = dy1;

            if (!double.TryParse(textBoxY2.Text.Replace(".", BlueShellGlobal.floatTrenner),
                out double dy2))
                throw new Exception("Y2");
            dy = dy2 - y1;
            if (Math.Abs(dy2 - y1) < MLIMIT)
                throw new Exception("Y " + ll["Delta too small"]);

            dx = x2 - x1;
            if (Math.Abs(dx) < MLIMIT)
                throw new Exception("X " + ll["Delta too small"]);

            // Example with original Multi 1 and Offset 0: X1 4, X2 20, Y1 0 and Y2 100 give Multi
            // 100/16 = 6.25 and Offset 4·6.25 − 0 = 25, so 4 maps to 0 and 20 maps to 100.
            multiNew = dy / dx;
            offsetNew = (x1 * multiNew) - y1;
        }
        catch (Exception ex)
        {
            // Any failing field disables Apply so an earlier result cannot be written, and the
            // exception text names that field.
            buttonOK.Enabled = false;
            NormeVik.PlayError();
            BlueErrors.Show(ll["Number Format"], ex.Message);
            return;
        }
        textBoxMulti.Text = ((float)multiNew).ToString();
        textBoxOffset.Text = ((float)offsetNew).ToString();
        labelOffset.Text = ll["Offset"] + " " + ll["(Calculated)"];
        labelMulti.Text = ll["Multi"] + " " + ll["(Calculated)"];
        buttonOK.Enabled = true;
    }

    private void ButtonOK_Click(object? sender, EventArgs e)
    {
        // Stored as single-precision text with '.' as the separator, matching how the constructor
        // parses it. buttonOK carries DialogResult.OK, so the caller sees OK.
        destParam[paridx + 8] = ((float)offsetNew).ToString().Replace(BlueShellGlobal.floatTrenner, ".");
        destParam[paridx + 9] = ((float)multiNew).ToString().Replace(BlueShellGlobal.floatTrenner, ".");
        Close();
    }
}
