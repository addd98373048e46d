/*
 * Checks what the program shows right after start with the German blueshell.ini, the LocLanguage
 * lookup, key-value ini reading and writing, FormSetup and FormAbout. The tests share the running
 * program and its BlueShellGlobal state, so the globals they change, Language and UseUTCTime, are
 * set back before they end.
 */
using BlueShell;

namespace BlueShell.Tests;

/// <summary>
/// Jobs 1, 11, 12, 17 and the rules under them: language lookup, ini file.
/// </summary>
[Collection("Program")]
public class StartTests
{
    [Fact]
    public void StartShowsLanguageAndFontOfIniAndScans()
    {
        // The German button and group texts and the font come from blueshell.ini; StartHistory was
        // taken once when the fixture started.
        Assert.Equal("Geräteinformationen", Ui.Get(() => Ui.Find<Button>(Ui.Main, "buttonDeviceInfo").Text));
        Assert.Equal("BLE-Scan Aus/Ein", Ui.Get(() => Ui.Find<Button>(Ui.Main, "buttonBleJob").Text));
        Assert.Equal("Verlauf", Ui.Get(() => Ui.Find<GroupBox>(Ui.Main, "groupBoxMemo").Text));
        Assert.Equal("DejaVu Serif", Ui.Get(() => Ui.Main.Font.Name));
        Assert.Equal(11f, Ui.Get(() => Ui.Main.Font.Size));
        Assert.StartsWith("*** BlueShell Version 0.9.z0403 ***", ProgramFixture.StartHistory);
        Assert.Equal(ConnectionStatus.Scanning, Ui.Get(() => Ui.Main.constat));
    }

    [Fact]
    public void LanguageLookupFallsBackToTheKey()
    {
        var ll = new LocLanguage();
        // Before ReadTranstab the key itself is returned; after it the German text, with unknown
        // keys still falling back to the key.
        Assert.Equal("Device cleared", ll["Device cleared"]);   // before ReadTranstab: English
        ll.ReadTranstab();
        Assert.Equal("Gerät gelöscht", ll["Device cleared"]);
        Assert.Equal("Not a key", ll["Not a key"]);
        // Back to English (Setup): the German table is dropped
        BlueShellGlobal.BlueGlobals["Language"] = "English";
        ll.ReadTranstab();
        BlueShellGlobal.BlueGlobals["Language"] = "German";
        Assert.Equal("Device cleared", ll["Device cleared"]);
        // Every translation table, and llsrc, must hold LLSIZE entries.
        foreach (string[] lang in new[] { LocLanguage.ll_german, ll.ll_dutch, ll.ll_chinese, ll.ll_french, ll.ll_italian })
            Assert.Equal(LocLanguage.LLSIZE, lang.Length);
        Assert.Equal(LocLanguage.LLSIZE, LocLanguage.llsrc.Length);
    }

    [Fact]
    public void IniFileReadWriteAndDefaults()
    {
        string ini = Path.Combine(Loggers.Dir, "test.ini");
        var d = new Dictionary<string, string> { ["Font"] = "DejaVu Sans 10", ["DataPath"] = "/x y/data" };
        Assert.True(BlueShellGlobal.WriteKeyValueFile(ini, ref d));
        // The appended lines test parsing: no TAB and an empty key are skipped, and a third field
        // is dropped; the Old entry vanishes, so reading replaces the dictionary's contents.
        File.AppendAllLines(ini, ["no separator", "\tempty key", "Extra\tvalue\tdropped"]);
        var back = new Dictionary<string, string> { ["Old"] = "gone" };
        Assert.True(BlueShellGlobal.ReadKeyValueFile(ini, ref back));
        Assert.Equal(new Dictionary<string, string> { ["Font"] = "DejaVu Sans 10", ["DataPath"] = "/x y/data", ["Extra"] = "value" }, back);

        // Missing file: entries kept; without error handling it throws
        Assert.Throws<FileNotFoundException>(() => BlueShellGlobal.ReadKeyValueFile(ini + ".none", ref back, false));
        Assert.Equal(3, back.Count);

        // Defaults beside the values of blueshell.ini
        Assert.Equal("German", BlueShellGlobal.BlueGlobals["Language"]);
        // Keys absent from blueshell.ini get their defaults.
        Assert.Equal("0", BlueShellGlobal.BlueGlobals["ServiceMode"]);
        Assert.Equal("", BlueShellGlobal.BlueGlobals["Activation"]);
        Assert.Equal("1", BlueShellGlobal.BlueGlobals["WriteLog"]);
    }

    [Fact]
    public void SetupChangesSettingAndExitWritesIni()
    {
        // Ticking Force UTC sets UseUTCTime and marks the ini for writing; WriteGlobals then
        // writes it to the ini in Root, and the value is reset afterwards.
        Ui.Answer<FormSetup>(f => { Ui.Find<CheckBox>(f, "checkBoxForceUTCTime").Checked = true; Ui.Find<Button>(f, "buttonClose").PerformClick(); });
        Ui.Click("buttonSetup");
        Assert.Equal("1", BlueShellGlobal.BlueGlobals["UseUTCTime"]);
        Assert.True(BlueShellGlobal.doWriteInifile);
        Ui.Do(BlueShellGlobal.WriteGlobals);   // as FormMain_FormClosing
        Assert.Contains("UseUTCTime\t1", File.ReadAllLines(Path.Combine(ProgramFixture.Root, "blueshell.ini")));
        BlueShellGlobal.BlueGlobals["UseUTCTime"] = "0";
    }

    [Fact]
    public void InfoShowsVersionAndLinks()
    {
        string text = "";
        Ui.Answer<FormAbout>(f => { text = Ui.Find<Label>(f, "labelAbout").Text; Ui.Find<Button>(f, "buttonOk").PerformClick(); });
        Ui.Click("buttonInfo");
        // The about text holds the version, the help and home page links and the executable path.
        Assert.Contains("BlueShell Version 0.9.z0403", text);
        Assert.Contains(BlueShellGlobal.HELPANDSUPPORT, text);
        Assert.Contains(BlueShellGlobal.HOMEPAGE, text);
        Assert.Contains(Application.ExecutablePath, text);
    }
}
