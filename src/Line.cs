/*
 * Represents one row or column of an Eng grid, where index 0 is the totals line. The constructor
 * stores only indices. Initialize must run afterwards, once the Eng's cell grid and total lines
 * exist, to cache the line's cells, its total cell and the crossing lines. Sums of detail cells
 * are cached and recomputed only after Cell.SetValue marks them dirty. Unbalance and Percentages
 * are computed from those sums and the total cell.
 */
using System.Diagnostics;
using System.Linq;

namespace BudgetEng {
    [DebuggerDisplay("{debuggerDisplay,nq}")]
    public class Line {
        /// <summary>
        /// Both dirty flags start false, so the sums read 0 until setSumsDirty is first called.
        /// </summary>
        private decimal sumOfValues;
        private bool sumOfValuesDirty;
        private decimal sumOfRawValues;
        private bool sumOfRawValuesDirty;

        internal LineDirection Direction { get; }
        private Eng eng { get; }
        internal int IndexAll { get; }                // 0, 1, 2, ..., <specialLinesLength>, <specialLinesLength +1>, <specialLinesLength + regularLinesLength>
                                                      // 0, 1, 2, ..., <linesTotali>-1
        internal Cell[] CellsAll { get; private set; }
        internal int Index { get; }                   // IndexAll - 1
                                                      // -1, 0, 1, ..., <linesTotali>-2
        internal Cell[] CellsDetail { get; private set; }
        internal Cell CellTotal { get; private set; }
        internal Line TotalsLine { get; private set; }
        internal bool IsLineOfTotals { get; }
        internal decimal[] Percentages => getPercentages();
        internal Line[] OrthoLines { get; set; }
        internal Line[] OrthoLinesAll { get; set; }
        internal Line OrthoTotalLine { get; private set; }
        /// <summary>
        /// Sums only the detail cells and excludes the total at index 0. The flag is cleared before
        /// the sum is computed.
        /// </summary>
        internal decimal SumOfValues {
            get {
                if (sumOfValuesDirty) {
                    sumOfValuesDirty = false;
                    sumOfValues = CellsDetail.Sum(e => e.Value);
                }
                return sumOfValues;
            }
        }
        internal decimal SumOfRawValues {
            get {
                if (sumOfRawValuesDirty) {
                    sumOfRawValuesDirty = false;
                    sumOfRawValues = CellsDetail.Sum(e => e.ValueRaw);
                }
                return sumOfRawValues;
            }
        }
        internal void setSumsDirty() {
            sumOfValuesDirty = sumOfRawValuesDirty = true;
        }

        /// <summary>
        /// A total of 100 with details of 30 and 50 gives 20. A positive result means the details
        /// fall short of the total, and IsBalanced requires exactly 0.
        /// </summary>
        public decimal Unbalance => CellTotal.Value - SumOfValues;
        public bool IsBalanced => Unbalance == 0;

        private string debuggerDisplay {
            get {
                return (IsLineOfTotals) ? $"{Direction} Total Line => " + $"Unbalance: {Unbalance} ({CellTotal.Value}/{SumOfValues})" :
                    $"{Direction} Detail Line[{Index}] => Unbalance: {Unbalance} ({CellTotal.Value}/{SumOfValues})";
            }
        }

        internal Line(Eng eng, int index, LineDirection lineDirection) {
            this.eng = eng;
            IndexAll = index;
            Index = index - 1;
            IsLineOfTotals = (IndexAll == 0);
            Direction = lineDirection;
        }

        /// <summary>
        /// A row takes eng.CellsAll[IndexAll, i] across every column, and a column takes [i,
        /// IndexAll] down every row. Element 0 becomes CellTotal.
        /// </summary>
        internal void Initialize() {
            CellsAll = (Direction == LineDirection.Row) ? 
                Enumerable.Range(0, eng.ColAllCount).Select(i => eng.CellsAll[IndexAll, i]).ToArray() :
                Enumerable.Range(0, eng.RowAllCount).Select(i => eng.CellsAll[i, IndexAll]).ToArray();
            CellsDetail = CellsAll.Skip(1).ToArray();
            CellTotal = CellsAll[0];
            TotalsLine = (Direction == LineDirection.Row) ? eng.RowTotal : eng.ColTotal;
            OrthoTotalLine = (Direction == LineDirection.Row) ? eng.ColTotal : eng.RowTotal;
            OrthoLines = (Direction == LineDirection.Row) ? eng.Cols : eng.Rows;
            OrthoLinesAll = (Direction == LineDirection.Row) ? eng.ColsAll : eng.RowsAll;
        }

        internal Line GetOrthoLine(Cell cell) {
            return (Direction == LineDirection.Row) ? cell.Col : cell.Row;
        }

        /// <summary>
        /// A total of 200 with details of 50 and 150 gives 0.25 and 0.75. With a zero total, a
        /// totals line falls back to the Eng's defaults. A detail line asks its totals line, which
        /// ends the recursion because that line has IsLineOfTotals set.
        /// </summary>
        private decimal[] getPercentages() {
            if (CellTotal.Value != 0) {
                return CellsDetail.Select(c => c.Value / CellTotal.Value).ToArray();
            } else if (IsLineOfTotals) {
                return (Direction == LineDirection.Row) ? eng.DefaultColPerc : eng.DefaultRowPerc;
            } else {
                return TotalsLine.getPercentages();
            }
        }
    }
}
