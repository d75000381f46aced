/*
 * Writes two shelves-log entries for a symbol of its own, one 15 days old and one from today, and
 * reads both back in order. It checks that the older entry makes the file need cleaning, and that
 * rewriting the file with the loaded list drops that entry and clears the flag. The fixture points
 * the global log folder at the collection's temporary folder first.
 */
using System;
using System.Linq;
using Core.Strategy;
using Xunit;

namespace Concord64.Tests
{
    [Collection("ShelvesLog")]
    public class ShelvesLogStorageFileTests
    {
        public ShelvesLogStorageFileTests(ShelvesLogFolder folder)
        {
            folder.Use();
        }

        [Fact]
        public void WrittenLogsReadBackAndObsoleteOnesAreDropped()
        {
            // Other tests write to the same file, so every read is filtered to this symbol.
            string symbol = "T10_" + Guid.NewGuid().ToString("N");
            // Today at 09:30. The entry 15 days earlier is the one counted as obsolete.
            DateTime now = DateTime.Now.Date.AddHours(9.5);
            ShelvesLogStorageFile.Write(ShelvesLogItem.BuildShelvesLog(now.AddDays(-15), symbol, "舊紀錄"));
            ShelvesLogStorageFile.Write(ShelvesLogItem.BuildShelvesLog(now, symbol, "手動啟用規則"));

            var mine = ShelvesLogStorageFile.LoadShelvesLogToList().Where(x => x.StrategySymbol == symbol).ToList();
            Assert.Equal(new[] { "舊紀錄", "手動啟用規則" }, mine.Select(x => x.Msg));
            // The log time reads back exactly as it was written.
            Assert.Equal(now, mine[1].LogTime);
            Assert.True(ShelvesLogStorageFile.CheckNeedDeleteObsoleteShelvesLogInFile());

            // The whole loaded list is passed in, and the rewrite leaves out the obsolete entries.
            ShelvesLogStorageFile.ReWriteShelvesLogFile(ShelvesLogStorageFile.LoadShelvesLogToList());

            mine = ShelvesLogStorageFile.LoadShelvesLogToList().Where(x => x.StrategySymbol == symbol).ToList();
            Assert.Equal(new[] { "手動啟用規則" }, mine.Select(x => x.Msg));
            Assert.False(ShelvesLogStorageFile.CheckNeedDeleteObsoleteShelvesLogInFile());
        }
    }
}
