/*
 * Calls the monitor's file-open handler directly with process names, paths and times, without
 * starting a trace session, and collects every reported cell number in a list.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace ObsaTia.Tests;

public class CellMonitorServiceTests
{
    private const string Cells = @"C:\Program Files (x86)\WB_PVZ\data\flutter_assets\assets\sounds\woman\cells\";
    private const string Sounds = @"C:\Program Files (x86)\WB_PVZ\data\flutter_assets\assets\sounds\woman\";
    private static readonly DateTime T0 = new(2026, 1, 1, 12, 0, 0);

    private static (CellMonitorService Monitor, List<int> Cells) Monitor(bool onlyReceipt)
    {
        var monitor = new CellMonitorService("WB_PVZ", @"sounds\woman\cells", onlyReceipt);
        var cells = new List<int>();
        monitor.CellDetected += cells.Add;
        return (monitor, cells);
    }

    [Fact]
    public void CellFileOpenedByWatchedProcessGivesItsNumber()
    {
        var (monitor, cells) = Monitor(onlyReceipt: false);
        // Process names match ignoring case, and the file name without its extension parses to
        // 123.
        monitor.OnFileOpened("wb_pvz", Cells + "123.mp3", T0);
        Assert.Equal(new[] { 123 }, cells);
    }

    [Fact]
    public void OtherProcessOtherFolderAndNonNumberGiveNone()
    {
        var (monitor, cells) = Monitor(onlyReceipt: false);
        monitor.OnFileOpened("explorer", Cells + "123.mp3", T0);
        // This path lacks the cells folder part, so it only counts as another .mp3.
        monitor.OnFileOpened("WB_PVZ", Sounds + "123.mp3", T0);
        monitor.OnFileOpened("WB_PVZ", Cells + "silence.mp3", T0);
        Assert.Empty(cells);
    }

    [Theory]
    [InlineData(true, new[] { 6 })]
    [InlineData(false, new[] { 5, 6 })]
    public void OnlyReceiptDropsCellRightAfterAnotherMp3(bool onlyReceipt, int[] expected)
    {
        var (monitor, cells) = Monitor(onlyReceipt);
        // With onlyReceipt, cell 5 comes 1 s after issue.mp3, within the 2 s window, and is
        // dropped; cell 6 comes 2.5 s after, outside it, and is reported.
        monitor.OnFileOpened("WB_PVZ", Sounds + "issue.mp3", T0);
        monitor.OnFileOpened("WB_PVZ", Cells + "5.mp3", T0.AddSeconds(1));
        monitor.OnFileOpened("WB_PVZ", Cells + "6.mp3", T0.AddSeconds(2.5));
        Assert.Equal(expected, cells);
    }
}
