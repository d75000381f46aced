/*
 * Checks that DiffDataSnapshot, given the current rows and then the earlier ones keyed by idx,
 * reports rows with new keys as added, rows whose data differ as modified, and keys that are gone
 * as deleted.
 */
using DiffSnapshotLib;
using Xunit;

namespace Concord64.Tests
{
    public class DiffDataSnapshotTests
    {
        private class Row : IDiffSnapshotable<string>
        {
            public string idx { get; set; }
            public int Qty { get; set; }
            /// <summary>
            /// Rows count as the same when Qty matches, so B going from 2 to 5 is a modification.
            /// </summary>
            public bool IsDataSame(IDiffSnapshotable<string> other) => ((Row)other).Qty == Qty;
        }

        [Fact]
        public void ReportsAddedChangedAndDeletedRows()
        {
            var old = new[] { new Row { idx = "A", Qty = 1 }, new Row { idx = "B", Qty = 2 }, new Row { idx = "C", Qty = 3 } };
            var now = new[] { new Row { idx = "A", Qty = 1 }, new Row { idx = "B", Qty = 5 }, new Row { idx = "D", Qty = 4 } };

            // The current rows come first and the earlier rows second.
            var diff = new DiffDataSnapshot<string, Row>(now, old);

            Assert.Equal("D", Assert.Single(diff.Add).idx);
            Assert.Equal(5, Assert.Single(diff.Mod).Qty);
            // Deleted entries are keys, not rows.
            Assert.Equal("C", Assert.Single(diff.Del));
            Assert.False(diff.IsClear);
            // Comparing a set with itself leaves nothing to report.
            Assert.True(new DiffDataSnapshot<string, Row>(old, old).IsClear);
        }
    }
}
