/*
 * Checks that a first load gives the defaults and that saved values come back on the next load.
 */
using Xunit;

namespace ObsaTia.Tests;

public class AppSettingsTests
{
    [Fact]
    public void LoadGivesDefaultsThenWhatWasSaved()
    {
        // No settings file exists yet, because the test run points the application-data folder at
        // a new empty temporary folder.
        var settings = AppSettings.Load();
        Assert.Equal("", settings.PrinterName);
        Assert.Equal(72, settings.PrintFontSize);
        Assert.False(settings.OnlyReceipt);
        Assert.Equal("WB_PVZ", settings.ProcessName);
        Assert.Equal("sounds\\woman\\cells", settings.CellsPathPart);

        settings.PrinterName = "Label printer";
        settings.PrintFontSize = 120;
        settings.OnlyReceipt = true;
        settings.ProcessName = "Other";
        // Save creates the folder and writes JSON that the following Load reads back.
        settings.Save();

        var loaded = AppSettings.Load();
        Assert.Equal("Label printer", loaded.PrinterName);
        Assert.Equal(120, loaded.PrintFontSize);
        Assert.True(loaded.OnlyReceipt);
        Assert.Equal("Other", loaded.ProcessName);
    }
}
