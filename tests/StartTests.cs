using BlueShell;

namespace BlueShell.Tests;

[Collection("Program")]
public class StartTests
{
    [Fact]
    public void StartShowsLanguageAndFontOfIniAndScans()
    {
        Assert.Equal("Geräteinformationen", Ui.Get(() => Ui.Find<Button>(Ui.Main, "buttonDeviceInfo").Text));
        Assert.Equal("BLE-Scan Aus/Ein", Ui.Get(() => Ui.Find<Button>(Ui.Main, "buttonBleJob").Text));
        Assert.Equal("DejaVu Serif", Ui.Get(() => Ui.Main.Font.Name));
        Assert.Equal(11f, Ui.Get(() => Ui.Main.Font.Size));
        Assert.StartsWith("*** BlueShell Version 0.9.z0403 ***", ProgramFixture.StartHistory);
        Assert.Equal(ConnectionStatus.Scanning, Ui.Get(() => Ui.Main.constat));
    }
}
