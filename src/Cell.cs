/*
 * Models one cell of a budget grid owned by an Eng, whose row and column are Line objects looked
 * up by index through that Eng, with index 0 on each axis holding totals. Writes go through
 * SetValue, which clamps negatives to zero, stores an unrounded ValueRaw and a rounded Value, then
 * marks both crossing lines' cached sums dirty and asks the Eng to refresh its UI. The balancing
 * properties compare each line's total cell with the sum of its detail cells. A row-total cell can
 * own one drill-down Eng whose total equals its value. The file also holds string and array
 * extension helpers used across the namespace.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace BudgetEng {
    [DebuggerDisplay("{debuggerDisplay,nq}")]
    public class Cell {

        internal string Codice { get; set; }                    //string format {00}    es. 00000000  001         
        internal string Descrizione { get; set; }

        public decimal RowUnbalance => Row.Unbalance;
        public decimal ColUnbalance => Col.Unbalance;

        public bool RowBalanced => Row.IsBalanced;
        public bool ColBalanced => Col.IsBalanced;

        public bool RowUnbalanced => !RowBalanced;
        public bool ColUnbalanced => !ColBalanced;

        public bool RowAndColBalanced => RowBalanced && ColBalanced;
        public bool RowAndColUnbalanced => RowUnbalanced && ColUnbalanced;
        public bool RowOrColUnbalanced => RowUnbalanced || ColUnbalanced;

        /// <summary>
        /// Only the row's unbalance is used here; the column is ignored.
        /// </summary>
        public decimal MaxBalanceable => Row.Unbalance;
        /// <summary>
        /// The smaller of the two unbalances. For example, a row short by 5 and a column short by 3
        /// give 3.
        /// </summary>
        public decimal Unbalance => Math.Min(Row.Unbalance, Col.Unbalance);

        /// <summary>
        /// Whenever the row or column is unbalanced, exactly one of these three is true. With both
        /// unbalances at 5 and Value 10, CanBalance holds. With row 5 and column 3,
        /// CanPartialBalance holds. With Value 2 and both unbalances at -5, the sum 2 - 5 is
        /// negative, so CantBalance holds.
        /// </summary>
        public bool CanBalance => RowOrColUnbalanced && Row.Unbalance == Col.Unbalance && Value + Unbalance >= 0;
        public bool CanPartialBalance => RowOrColUnbalanced && Row.Unbalance != Col.Unbalance && Value + Unbalance >= 0;
        public bool CantBalance => RowOrColUnbalanced && Value + Unbalance < 0;

        private decimal value;
        private Eng drilldownEng;

        private string debuggerDisplay => $"{Type}[{RowAllIndex:00},{ColAllIndex:00}]: {Value:N0} ({ValueRaw:N3})";

        internal Eng eng { get; }

        /// <summary>
        /// The setter writes the back-link ParentBudgetCell on the child Eng.
        /// assertCanHaveDrilldownEng reads that link to stop a drill-down from getting its own
        /// drill-down.
        /// </summary>
        internal Eng DrilldownEng {
            get { return drilldownEng; }
            set {
                drilldownEng = value;
                drilldownEng.ParentBudgetCell = this;
            }
        }
        internal int RowAllIndex { get; }
        internal int ColAllIndex { get; }
        internal CellType Type { get; }

        /// <summary>
        /// Row and Col are null while the Eng has no RowsAll or ColsAll yet.
        /// </summary>
        internal Line Row => eng.RowsAll?[RowAllIndex];
        internal Line Col => eng.ColsAll?[ColAllIndex];
        /// <summary>
        /// Null for detail cells and for the global total, because IsOnLineTotals excludes
        /// GlobalTotal. A RowOfTotals cell maps to eng.RowTotal, and a ColOfTotals cell maps to
        /// eng.ColTotal.
        /// </summary>
        internal Line TotalLine => !IsOnLineTotals ? null :
                                    !IsOnRowOfColTotal ? eng.ColTotal : eng.RowTotal;

        //attenzione, per logica eng.RowTotal = colTotal
        internal Line OrthoTotalLine => !IsOnLineTotals ? null :
                                    !IsOnRowOfColTotal ? eng.RowTotal : eng.ColTotal;
        //attenzione, per logica eng.Row è colonna e eng.cols è riga
        internal Line DetailLine => !IsOnLineTotals ? null :
                                    !IsOnRowOfColTotal ? Row : Col;

        /// <summary>
        /// GlobalTotal is its own type, so the (0,0) cell is neither a row-total nor a column-total
        /// cell here.
        /// </summary>
        internal bool IsOnColOfRowTotal => Type == CellType.ColOfTotals;
        internal bool IsOnRowOfColTotal => Type == CellType.RowOfTotals;
        internal bool IsOnLineTotals => IsOnColOfRowTotal || IsOnRowOfColTotal;
        internal bool IsDetail => Type == CellType.Detail;
        internal bool IsGlobalTotal => Type == CellType.GlobalTotal;

        /// <summary>
        /// Each line's CellTotal is its element 0. RowTotal is therefore this row's ColOfTotals
        /// cell, and ColTotal is this column's RowOfTotals cell.
        /// </summary>
        internal Cell RowTotal => Row.CellTotal;
        internal Cell ColTotal => Col.CellTotal;
        internal Cell BdgTotal => eng.CellTotal;

        internal decimal Value {
            get { return value; }
            set { SetValue(value); }
        }
        internal decimal ValueRaw { get; private set; }

        /// <summary>
        /// eng and the indices are assigned before Value, because SetValue reaches Row and Col
        /// through them.
        /// </summary>
        internal Cell(Eng eng, int row, int col, decimal value) {
            this.eng = eng;
            RowAllIndex = row;
            ColAllIndex = col;
            Value = value;
            // Index 0 on either axis is the totals line: (0,0) is the global total, row 0 is
            // RowOfTotals and column 0 is ColOfTotals.
            Type = (row == 0 && col == 0) ? CellType.GlobalTotal :
                   (row == 0) ? CellType.RowOfTotals :
                   (col == 0) ? CellType.ColOfTotals : CellType.Detail;
        }

        /// <summary>
        /// ValueRaw is assigned after Value, so it replaces the raw value that SetValue just
        /// stored.
        /// </summary>
        internal Cell(Eng eng, int row, int col, decimal value, decimal valueRaw) {
            this.eng = eng;
            RowAllIndex = row;
            ColAllIndex = col;
            Value = value;
            ValueRaw = valueRaw;
            Type = (row == 0 && col == 0) ? CellType.GlobalTotal :
                   (row == 0) ? CellType.RowOfTotals :
                   (col == 0) ? CellType.ColOfTotals : CellType.Detail;
        }

        /// <summary>
        /// The child Eng gets this cell's value as its total and takes the parent's column count
        /// and default column percentages. It is assigned through DrilldownEng so that the
        /// back-link gets set.
        /// </summary>
        internal Eng initSubBudget(int rowCount) {
            assertCanHaveDrilldownEng();
            return DrilldownEng = new Eng(Eng.CalcMode, Value, rowCount, eng.DefaultColPerc.Length, null, eng.DefaultColPerc);
        }

        internal Eng initDrilldownEng(decimal[] defaultRowPerc) {
            assertCanHaveDrilldownEng();
            return DrilldownEng = new Eng(Eng.CalcMode, Value, defaultRowPerc, eng.DefaultColPerc);
        }

        /// <summary>
        /// The grid must sum exactly to Value, since decimals are compared without tolerance. With
        /// Value 100, {{40,60}} is accepted and {{40,50}} throws.
        /// </summary>
        internal Eng initSubBudget(decimal[,] values, decimal[] defaultRowPerc = null) {
            assertCanHaveDrilldownEng();
            if (values.Sum(c => c) != Value) {
                throw new Exception("La somma totale di valori ricevuti non è uguale al valore della cella corrente!");
            }
            return DrilldownEng = new Eng(Eng.CalcMode, values, defaultRowPerc, eng.DefaultColPerc);
        }

        /// <summary>
        /// The checks run in order: the cell must be a row-total cell, it must have no drill-down
        /// yet, and its own Eng must not already be a drill-down.
        /// </summary>
        private void assertCanHaveDrilldownEng() {
            if (!IsOnColOfRowTotal || IsGlobalTotal) {
                throw new Exception("Solo le celle di totale di riga possono avere il Drilldown budget!");
            } else if (DrilldownEng != null) {
                throw new Exception("Drilldown budget già inizializzato");
            } else if (eng.ParentBudgetCell != null) {
                throw new Exception("Un drill-down budget non può a sua volta avere un drill-down (max 1 livello di drill-down)");
            }
        }

        internal void SetValue(decimal value) {
            SetValue(value, false);
        }

        /// <summary>
        /// The clamp in SetValue applies here too. Value 10 with delta -15 ends at 0.
        /// </summary>
        internal void IncValue(decimal deltaValue){
            SetValue(Value + deltaValue, false);
        }

        /// <summary>
        /// ValueRaw is written after SetValue, so the given raw value is what remains.
        /// </summary>
        internal void SetValueAndRawValue(decimal value, decimal valueRaw) {
            SetValue(value, true);
            ValueRaw = valueRaw;
        }

        internal void SetValue(decimal val, bool keepRawValue) {
            keepRawValue = false;
            // A negative input stops an attached debugger and is then stored as 0.
            if (val < 0) {
                if (Debugger.IsAttached) Debugger.Break();
                val = 0;
            }
            if (!keepRawValue) ValueRaw = val; //setto sempre il valore raw
            // Math.Round uses banker's rounding by default. At zero decimals, 2.5 becomes 2 and
            // 3.5 becomes 4.
            value = Math.Round(val, Eng.RoundAt); //e il valore arrotondato
            // While Rows or Cols is null, no sums are invalidated and no UI refresh happens. This
            // lets cells be filled before their lines exist.
            if (eng?.Rows != null && eng?.Cols != null) { //se eng.Rows è null, ancora non è stato inizializzato lo sudoku, e posso lasciare rottura aritmetica
                Row.setSumsDirty();
                Col.setSumsDirty();
                eng.RefreshUI();
            }
        }

        /// <summary>
        /// Returns the total on the crossing line. A Row direction gives the column's total cell,
        /// and any other direction gives the row's total cell.
        /// </summary>
        internal Cell GetTotalCell(LineDirection direction) {
            return (direction == LineDirection.Row) ? Col.CellTotal : Row.CellTotal;
        }
    }

    /// <summary>
    /// Null input goes through value?.Trim() to null, so the result is true. "  " trims to "" and
    /// also gives true.
    /// </summary>
    internal static class StringExthensions {
        [DebuggerNonUserCode]
        internal static bool IsNullOrWhiteSpace(this string value) {
            return string.IsNullOrEmpty(value?.Trim());
        }
    }

    /// <summary>
    /// These helpers mirror LINQ names for 1D and 2D arrays. They are marked DebuggerNonUserCode so
    /// the debugger steps over them. Because they are declared in this namespace, calls on arrays
    /// here find them before the System.Linq versions.
    /// </summary>
    internal static class ArrayExthensions {

        [DebuggerNonUserCode]
        internal static void ForEach<T>(this T[] array, Action<T> action) {
            Array.ForEach(array, action);
        }
        [DebuggerNonUserCode]
        internal static void ForEach<T>(this T[] array, Action<T, int> action) {
            for (int i = 0; i < array.Length; i++) action.Invoke(array[i], i);
        }
        [DebuggerNonUserCode]
        internal static int IndexOf<T>(this T[] array, T element) {
            // Equals is called on each entry, so entries before a match must be non-null. Returns
            // -1 when nothing matches.
            for (int i = 0; i < array.Length; i++) if (array[i].Equals(element)) return i;
            return -1;
        }
        [DebuggerNonUserCode]
        internal static T2[] Select<T1, T2>(this T1[] array, Func<T1, T2> selector) {
            return Enumerable.Select(array, selector).ToArray();
        }
        [DebuggerNonUserCode]
        internal static T[] Skip<T>(this T[] array, int toSkip) {
            return array.SkipTake(toSkip);
        }
        [DebuggerNonUserCode]
        internal static T[] Take<T>(this T[] array, int toKeep) {
            return array.SkipTake(0, toKeep);
        }
        [DebuggerNonUserCode]
        internal static T[] SkipTake<T>(this T[] array, int toSkip, int toKeep = -1) { //get both
            var size = array.Length;
            if (toKeep == -1) toKeep = size - toSkip;
            T[] output = new T[toKeep];
            for (int i = 0; i < toKeep; i++) {
                output[i] = array[i + toSkip];
            }
            return output;
        }
        [DebuggerNonUserCode]
        internal static void ForEach<T>(this T[,] array, Action<T> action) {
            // Visits elements row by row, and left to right within each row.
            for (int i = 0; i < array.RowLength(); i++)
                for (int j = 0; j < array.ColLength(); j++) {
                    action.Invoke(array[i, j]);
                }
        }
        [DebuggerNonUserCode]
        internal static void ForEach<T>(this T[,] array, Action<T, int, int> action) {
            for (int i = 0; i < array.RowLength(); i++)
                for (int j = 0; j < array.ColLength(); j++) {
                    action.Invoke(array[i, j], i, j);
                }
        }
        [DebuggerNonUserCode]
        internal static bool Any<T>(this T[,] array, Func<T, bool> condition) {
            for (int i = 0; i < array.RowLength(); i++)
                for (int j = 0; j < array.ColLength(); j++) {
                    if (condition.Invoke(array[i, j]))
                        return true;
                }
            return false;
        }
        [DebuggerNonUserCode]
        internal static bool All<T>(this T[,] array, Func<T, bool> condition) {
            for (int i = 0; i < array.RowLength(); i++)
                for (int j = 0; j < array.ColLength(); j++) {
                    if (!condition.Invoke(array[i, j]))
                        return false;
                }
            return true;
        }
        [DebuggerNonUserCode]
        internal static decimal Sum<T>(this T[,] source, Func<T, decimal> selector) {
            // Cast<T> flattens the grid in row-major order before summing. initSubBudget uses this
            // to total its input.
            return source.Cast<T>().Sum(selector);
        }
        [DebuggerNonUserCode]
        internal static System.Collections.Generic.IEnumerable<T> Where<T>(this T[,] array, Func<T, bool> condition) {
            // This is lazy: the condition runs only as the result is enumerated.
            for (int i = 0; i < array.RowLength(); i++)
                for (int j = 0; j < array.ColLength(); j++) {
                    T elem = array[i, j];
                    if (condition.Invoke(elem))
                        yield return elem;
                }
        }
        [DebuggerNonUserCode]
        internal static System.Collections.Generic.IEnumerable<T> Where<T>(this T[,] array, Func<T, int, int, bool> condition) {
            for (int i = 0; i < array.RowLength(); i++)
                for (int j = 0; j < array.ColLength(); j++) {
                    T elem = array[i, j];
                    if (condition.Invoke(elem, i, j))
                        yield return elem;
                }
        }
        [DebuggerNonUserCode]
        internal static T2[,] Select<T1, T2>(this T1[,] array, Func<T1, T2> convert) {
            // The output has the same shape as the input, with each element converted.
            T2[,] output = new T2[array.GetUpperBound(0) + 1, array.GetUpperBound(1) + 1];
            for (int i = 0; i < array.RowLength(); i++)
                for (int j = 0; j < array.ColLength(); j++) {
                    output[i, j] = convert(array[i, j]);
                }
            return output;
        }
        [DebuggerNonUserCode]
        internal static T[,] Skip<T>(this T[,] array, int rowsToSkip, int colsToSkip) {
            return array.SkipTake(rowsToSkip, colsToSkip);
        }
        [DebuggerNonUserCode]
        internal static T[,] Take<T>(this T[,] array, int rowsToKeep, int colsToKeep) {
            return array.SkipTake(0, 0, rowsToKeep, colsToKeep);
        }
        [DebuggerNonUserCode]
        internal static T[,] SkipTake<T>(this T[,] array, int rowsToSkip, int colsToSkip, int rowsToKeep = -1, int colsToKeep = -1) {
            var sizeRows = array.RowLength();
            var sizeCols = array.ColLength();
            if (rowsToKeep == -1) rowsToKeep = sizeRows - rowsToSkip;
            if (colsToKeep == -1) colsToKeep = sizeCols - colsToSkip;
            T[,] output = new T[rowsToKeep, colsToKeep];
            for (int finti = 0; finti < rowsToKeep; finti++)
                for (int fintj = 0; fintj < colsToKeep; fintj++) {
                    output[finti, fintj] = array[finti + rowsToSkip, fintj + colsToSkip];
                }
            return output;
        }
        [DebuggerNonUserCode]
        internal static T[] GetRow<T>(this T[,] array, int row) {
            // Returns a new array holding a copy of the row's elements.
            T[] output = new T[array.ColLength()];
            for (int i = 0; i < array.ColLength(); i++) output[i] = array[row, i];
            return output;
        }
        [DebuggerNonUserCode]
        internal static T[] GetCol<T>(this T[,] array, int col) {
            T[] output = new T[array.RowLength()];
            for (int i = 0; i < array.RowLength(); i++) output[i] = array[i, col];
            return output;
        }
        [DebuggerNonUserCode]
        internal static int RowLength<T>(this T[,] array) {
            // For zero-based arrays, the upper bound plus 1 is the dimension's length.
            return array.GetUpperBound(0) + 1;
        }
        [DebuggerNonUserCode]
        internal static int ColLength<T>(this T[,] array) {
            return array.GetUpperBound(1) + 1;
        }
    }
}
