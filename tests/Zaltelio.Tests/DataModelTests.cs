using System.Collections.Generic;
using Zaltelio.Data;
using Xunit;

namespace Zaltelio.Tests
{
    public class DataModelTests
    {
        private class Display : IDataSourceDisplay
        {
            public List<int> Scrolled = new List<int>();
            public int Repaints;

            public void UpdateDisplay(int aRowPos, TableDataRow aRow) { Repaints++; }
            /// <summary>
            /// Only row 2 reports a scroll; for any other row the source has to repaint instead.
            /// </summary>
            public bool ScrollToItem(int aRowPos) { Scrolled.Add(aRowPos); return aRowPos == 2; }
            public void CheckScrollOffset() { }
        }

        [Fact]
        public void MovingTheSelectionShowsTheSelectedRow()
        {
            TableDataRow a = new TableDataRow(), b = new TableDataRow(), c = new TableDataRow();
            TableDataSource<TableDataRow> lSource = new TableDataSource<TableDataRow>();
            Display lDisplay = new Display();
            lSource.RegisterInterface(lDisplay);
            lSource.Add(a);
            lSource.Add(b);
            lSource.Add(c);
            lSource.SelectItem(0, true);

            Assert.Same(b, lSource.MoveSelectedDown());
            Assert.Same(c, lSource.MoveSelectedBottom());
            Assert.Same(c, lSource.MoveSelectedDown());    // stays on the last row
            Assert.Same(a, lSource.MoveSelectedTop());
            Assert.True(a.Selected && !b.Selected && !c.Selected);

            // Each move scrolls the display to the row, or repaints it where it did not need to scroll
            Assert.Equal(new[] { 1, 2, 2, 0 }, lDisplay.Scrolled);
            // The moves go to rows 1, 2, 2 and 0. Rows 1 and 0 get false from ScrollToItem, which
            // gives the two repaints.
            Assert.Equal(2, lDisplay.Repaints);
        }
    }
}
