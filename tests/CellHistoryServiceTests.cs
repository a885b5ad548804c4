/*
 * Adds two cells, expects them newest first, then expects an empty history after Clear, all in the
 * test run's temporary data folder.
 */
using System.Linq;
using Xunit;

namespace ObsaTia.Tests;

public class CellHistoryServiceTests
{
    [Fact]
    public void AddedCellsComeBackNewestFirstUntilCleared()
    {
        CellHistoryService.EnsureDb();
        CellHistoryService.Add(17);
        CellHistoryService.Add(342);

        Assert.Equal(new[] { 342, 17 }, CellHistoryService.GetAll().Select(e => e.CellNumber));

        CellHistoryService.Clear();
        Assert.Empty(CellHistoryService.GetAll());
    }
}
