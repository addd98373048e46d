/*
 * Changes the sample logger's iparam.lxp through FormParameter and its FormFactoryEditParam and
 * FormZweipunkt dialogs, then checks the logger's file, the cache and blxId. Each test starts from
 * fresh logger copies connected to LTX1 and disconnects at the end. Dialog answers are queued with
 * Ui.Answer before the click that opens them, and a nested dialog is answered while the outer one
 * waits.
 */
using BlueShell;

namespace BlueShell.Tests;

/// <summary>
/// Job 9: FormParameter and FormMain's put on the sample logger.
/// </summary>
[Collection("Program")]
public class ParameterTests : IDisposable
{
    private const string LTX1 = BleTests.LTX1;

    public ParameterTests()
    {
        Loggers.Fresh();
        Ui.Connect(LTX1);
    }

    public void Dispose() => Ui.Disconnect();

    /// <summary>
    /// The lines of iparam.lxp as the logger holds them now.
    /// </summary>
    private static string[] LoggerIparam() => File.ReadAllLines(Loggers.File(LTX1, "iparam.lxp"));

    private static void Ok(FormParameter f) => Ui.Find<Button>(f, "buttonOK").PerformClick();

    [Fact]
    public void ChangedValuesReachTheLogger()
    {
        // unit1 is read inside the answer, after Channel Up, and checked only once the dialog has
        // closed.
        string unit1 = "";
        Ui.Answer<FormParameter>(f =>
        {
            Ui.Find<TextBox>(f, "Device Name").Text = "Tank 3";
            Ui.Find<TextBox>(f, "Measure Period").Text = "900";
            Ui.Find<TextBox>(f, "Unit").Text = "degC";
            Ui.Find<Button>(f, "buttonChannelUp").PerformClick();
            unit1 = Ui.Find<TextBox>(f, "Unit").Text;
            Ui.Find<TextBox>(f, "Alarm High").Text = "90.5";
            Ok(f);
        });
        Ui.Click("buttonParameters");
        // Channel Up shows channel 1, whose unit is %rH; name, period, unit and alarm high
        // changed, so four changes are reported.
        Assert.Equal("%rH", unit1);
        Assert.Contains(string.Format(Ui.L("Parameters changed ({0} Changes)"), 4), Ui.History());
        Assert.Equal(Ui.L("Parameter changed"), Ui.LastLine());
        string[] ip = LoggerIparam();
        // Entries 5, 6, 24 and 43 hold name, period, channel 0 unit and alarm high; blxId keeps
        // the same lines with its dirty flag cleared.
        Assert.Equal(("Tank 3", "900", "degC", "90.5"), (ip[5], ip[6], ip[24], ip[43]));
        Assert.Equal(ip, BlueShellGlobal.BlueBlue.blxId.iparam);
        Assert.False(BlueShellGlobal.BlueBlue.blxId.iparamDirty);
    }

    [Fact]
    public void DirectEditKeepsTypedValuesWhenChannelsAreAdded()
    {
        (string name, int lines) edit = ("", 0);
        Ui.Answer<FormParameter>(f =>
        {
            // The direct-edit button is pressed before OK; the queued FormFactoryEditParam answer
            // then edits the raw lines.
            Ui.Call(f, "ButtonDirectParam_Click", null, EventArgs.Empty);   // Service Mode button
            Ok(f);
        });
        Ui.Answer<FormFactoryEditParam>(e =>
        {
            e.textBoxList[5].Text = "Tank 4";
            Ui.Find<Button>(e, "buttonAddChannel").PerformClick();
            edit = (e.textBoxList[5].Text, e.textBoxList.Count);
            Ui.Find<Button>(e, "buttonOK").PerformClick();
        });
        Ui.Click("buttonParameters");
        // Adding a channel grows the 47 text boxes by 14 and keeps the name typed before.
        Assert.Equal(("Tank 4", 47 + 14), edit);
        Assert.Equal("Tank 4", LoggerIparam()[5]);   // the added channel without action is dropped
    }

    [Fact]
    public void InvalidValueKeepsDialogAndWritesNothing()
    {
        string[] before = LoggerIparam();
        var seen = new List<string>();
        Ui.Answer<FormParameter>(f =>
        {
            // A period of 5 is refused: the dialog stays visible, one message containing (307)
            // appears, and after Cancel the logger and cache files are unchanged.
            Ui.Find<TextBox>(f, "Measure Period").Text = "5";
            Ok(f);
            Assert.True(f.Visible);
            Ui.Find<Button>(f, "buttonCancel").PerformClick();
        });
        Ui.AnswerMessage(seen);
        Ui.Click("buttonParameters");
        Assert.Contains("(307)", Assert.Single(seen));
        Assert.Equal(before, LoggerIparam());
        Assert.Equal(before, File.ReadAllLines(BleTests.Cache("iparam.lxp")));

        // Unchanged fields: nothing to put
        Ui.Answer<FormParameter>(Ok);
        Ui.Click("buttonParameters");
        Assert.Equal(Ui.L("No Parameters changed"), Ui.LastLine());
    }

    [Fact]
    public void TwoPointResultAndDroppedChannelReachTheLogger()
    {
        (string offset, string multi) coef = ("", "");
        Ui.Answer<FormParameter>(f =>
        {
            // The two-point dialog opens from FormParameter; Offset and Multi are read once its
            // answer has closed it.
            Ui.Find<Button>(f, "buttonZweipunkt").PerformClick();
            coef = (Ui.Find<TextBox>(f, "Offset").Text, Ui.Find<TextBox>(f, "Multi").Text);
            // Channel 1 without action is dropped from the end
            Ui.Find<Button>(f, "buttonChannelUp").PerformClick();
            Ui.Find<CheckBox>(f, "Log Channel").Checked = false;
            Ui.Find<CheckBox>(f, "Check Alarms").Checked = false;
            Ok(f);
        });
        Ui.Answer<FormZweipunkt>(z =>
        {
            Ui.Find<TextBox>(z, "textBoxMeasureX1").Text = "4";
            Ui.Find<TextBox>(z, "textBoxMeasureX2").Text = "20";
            Ui.Find<TextBox>(z, "textBoxY1").Text = "0";
            Ui.Find<TextBox>(z, "textBoxY2").Text = "100";
            Ui.Find<Button>(z, "buttonCalculate").PerformClick();
            Ui.Find<Button>(z, "buttonOK").PerformClick();
        });
        Ui.Click("buttonParameters");
        // Points (4,0) and (20,100) give Multi 6.25 = 100/16 and Offset 25, since 4×6.25−25 = 0
        // and 20×6.25−25 = 100.
        Assert.Equal(("25", "6.25"), coef);
        string[] ip = LoggerIparam();
        Assert.Equal(("25", "6.25"), (ip[27], ip[28]));
        // Dropping channel 1 takes its 14 lines off the 47, leaving 33.
        Assert.Equal(33, ip.Length);
    }
}
