/*
 * A budget is kept here as a matrix of decimal cells. Row 0 holds the column totals, column 0
 * holds the row totals, and cell [0,0] holds the grand total, so the detail grid is shifted by one
 * in both directions. Every edit goes through ProcessUserInput, which first saves an undo snapshot
 * and then spreads the new value according to the static CalcMode. After that, balancing passes
 * move whole units (Unit) between cells until each row and each column adds up to its total cell.
 * A detail row's total cell can own a sub-budget. Changes flow up through AdjustParentBdgLine and
 * down through AdjustSubBudgetTotalLine, with InAutomatedUpdate set while the other engine is
 * being driven. Values can also be exported to or imported from xlsx, and the whole matrix can be
 * serialized to bytes for undo.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using BudgetEng.XlsxExport;
using System.Text;
using System.Windows.Forms;
using BudgetEng.XlsxImport;

namespace BudgetEng
{
    /// <summary>
    /// Each Cell keeps a rounded Value and an unrounded ValueRaw. The spreading steps compute
    /// ratios from ValueRaw and write rounded results, so proportions survive repeated rounding.
    /// </summary>
    public class Eng
    {
        /// <summary>
        /// AdjustParentBdgLine and AdjustSubBudgetTotalLine set this on the other engine and clear
        /// it afterwards. Inside ProcessUserInput it only stops a parent from re-syncing its
        /// sub-budgets.
        /// </summary>
        internal bool InAutomatedUpdate = false;  // usato da eng-principale che processa righe dei sub-eng

        /// <summary>
        /// Stays false until the main constructor finishes, so RefreshUI does nothing while the
        /// initial value is being spread.
        /// </summary>
        readonly bool initialized = false;
        /// <summary>
        /// Static, so one callback serves every instance; ProcessNewValueForBudgetTotal sets it to
        /// null for a while to avoid repainting inside its loops.
        /// </summary>
        static Action refreshUI;

        #region Public Constructors
        /// <summary>
        /// Crea un budget per x righe, distribuendo l'importo in parti uguali
        /// </summary>
        /// <param name="value">Importo di budget</param>
        /// <param name="rowCount">Righe da inizializzare</param>
        public Eng(object value, int rowCount) 
            : this(CalcMode.ChangeBudgetTotal, Convert.ToDecimal(value), rowCount, 12)
        { }
        /// <summary>
        /// Crea un budget per x righe, con percentuali default diverse da quelle equamente distribuite
        /// </summary>
        /// <param name="value">Importo di budget</param>
        /// <param name="rowCount">Righe da inizializzare</param>
        /// <param name="defaultColPerc">Percentuali di distribuzione mensile</param>
        public Eng(object value, int rowCount, object[] defaultColPerc)
            : this(CalcMode.ChangeBudgetTotal, Convert.ToDecimal(value), rowCount, 12, null, defaultColPerc.Select(Convert.ToDecimal)) { }
        /// <summary>
        /// Crea un budget caricando i valori dati
        /// </summary>
        /// <param name="values">Valori da caricare</param>
        public Eng(object[,] values
            ) : this(CalcMode.ChangeBudgetTotal, 
                        values.Select(Convert.ToDecimal), null, null) { }
        /// <summary>
        /// Crea un budget caricando i valori dati, con percentuali di distribuzione mensile
        /// </summary>
        /// <param name="values">Valori da caricare</param>
        /// <param name="defaultColPerc">Percentuali di distribuzione mensile</param>
        public Eng(object[,] values, object[] defaultColPerc)
            : this(CalcMode.ChangeBudgetTotal,
                        values.Select(Convert.ToDecimal),
                        null, defaultColPerc.Select(Convert.ToDecimal))
        { if (ColCount != 12) throw new Exception("La dimensione dei mesi non ha 12 colonne!"); }
        #endregion Public Constructors

        #region Internal Constructor
        /// <summary>
        /// The row and column counts come from the array lengths, so both percentage arrays must be
        /// non-null on this path.
        /// </summary>
        internal Eng(CalcMode calcMode, decimal value, decimal[] defaultRowPerc, decimal[] defaultColPerc)
            : this(calcMode, value, defaultRowPerc.Length, defaultColPerc.Length, defaultRowPerc, defaultColPerc) { }
        /// <summary>
        /// Passes 0 as the value so nothing is spread; the given values are then written straight
        /// into the cells and the totals are computed from them.
        /// </summary>
        internal Eng(CalcMode calcMode, decimal[,] values, decimal[] defaultRowPerc = null, decimal[] defaultColPerc = null)
            : this(calcMode, 0, values.GetUpperBound(0) + 1, values.GetUpperBound(1) + 1, defaultRowPerc, defaultColPerc)
        {
            // values is indexed by detail position, and CellsDetail maps that position to CellsAll
            // shifted by one, so values[0,0] lands in CellsAll[1,1].
            for (int row = 0; row < values.GetUpperBound(0) + 1; row++)
                for (int col = 0; col < values.GetUpperBound(1) + 1; col++)
                    CellsDetail[row, col].Value = values[row, col];

            foreach (var item in RowsAll.Skip(1))
                item.CellTotal.Value = item.SumOfValues;
            foreach (var item in ColsAll.Skip(1))
                item.CellTotal.Value = item.SumOfValues;

            // RowsAll[0] is the row of column totals just filled, so its sum becomes the grand
            // total.
            CellTotal.Value = RowsAll[0].SumOfValues;
        }
        #endregion

        #region Constructor Builders
        /// <summary>
        /// Main builder that every other constructor reaches. It validates the inputs, fills in
        /// default percentages, creates all the cells at zero, builds the line views and spreads
        /// value when it is not zero.
        /// </summary>
        internal Eng(CalcMode calcMode, decimal value, int rowCount, int colCount,
                decimal[] defaultRowPerc = null, decimal[] defaultColPerc = null)
        {
            #region Validations
            // Zero counts are rejected here because the default percentages below divide by the
            // count.
            if (rowCount == 0)
                throw new Exception("rowCount == 0");
            if (colCount == 0)
                throw new Exception("colCount == 0");
            // Without given shares each row gets 1/rowCount, so 4 rows get 0.25 each.
            if (defaultRowPerc == null)
                defaultRowPerc = Enumerable.Range(0, rowCount).Select(n => 1m / rowCount).ToArray();
            else
            {
                // Given shares must match the count, be non-negative and add up to 1. The 0.00001
                // tolerance accepts decimal results such as three times 1/3, which comes to
                // 0.9999999999999999999999999999.
                if (defaultRowPerc.Length != rowCount)
                    throw new Exception("Le percentuli di riga non sono quante le colonne");
                if (defaultRowPerc.Any(p => p < 0))
                    throw new Exception("Le percentuali di riga non possono essere negative");
                if (Math.Abs(defaultRowPerc.Sum(p => p) - 1) > 0.00001m)
                    throw new Exception("La somma delle percenutali di riga non fa 100%");
            }
            // Same defaults and checks as for rows. For example, 12 columns with no shares give
            // 1/12 each.
            if (defaultColPerc == null)
                defaultColPerc = Enumerable.Range(0, colCount).Select(n => 1m / colCount).ToArray();
            else
            {
                if (defaultColPerc.Length != colCount)
                    throw new Exception("Le percentuli di colonna non sono quante le colonne");
                if (defaultColPerc.Any(p => p < 0))
                    throw new Exception("Le percentuali di colonna non possono essere negative");
                if (Math.Abs(defaultColPerc.Sum(p => p) - 1) > 0.00001m)
                    throw new Exception("La somma delle percenutali di colonna non fa 100%");
            }
            #endregion Validations

            #region Assegnazione proprietà
            // CalcMode is static, so this assignment changes the mode for every Eng instance, not
            // only this one.
            CalcMode = calcMode;
            RowCount = rowCount;
            ColCount = colCount;
            DefaultRowPerc = defaultRowPerc;
            DefaultColPerc = defaultColPerc;
            #endregion

            // The initial spread below calls ProcessNewValueForBudgetTotal directly rather than
            // ProcessUserInput, so a new budget starts with nothing to undo.
            undoQueue = new Stack<UndoPackage>();

            #region Create empty budget structure
            // The matrix has one extra row and one extra column for the totals; every cell starts
            // at 0.
            CellsAll = new Cell[RowAllCount, ColAllCount];
            for (int r = 0; r < RowAllCount; r++)
                for (int c = 0; c < ColAllCount; c++)
                    CellsAll[r, c] = new Cell(this, r, c, 0m);
            // initialize2 must run after CellsAll is filled, because it only wraps the existing
            // Cell objects.
            initialize2();
            #endregion Create empty budget structure

            #region Set budget value to value param, if necessary
            // With value 0 the matrix stays all zero; otherwise the default row and column shares
            // decide how value is spread.
            if (value != 0)
                ProcessNewValueForBudgetTotal(value, CellTotal);
            #endregion Set budget value to value param, if necessary

            initialized = true;
        }
        /// <summary>
        /// Rebuilds CellsDetail and all the line arrays from the current CellsAll. It must be
        /// called again whenever CellsAll is replaced, as lineAdd and lineRemove do, or the views
        /// would still point at the old cells.
        /// </summary>
        void initialize2()
        {
            #region Split CellsAll Matrix to CellsAll and CellsDetail Matrices
            CellsDetail = new Cell[RowCount, ColCount];
            // CellsDetail holds the same Cell objects as CellsAll, not copies, so writing through
            // either array changes the other.
            for (int r = 1; r < RowAllCount; r++)
                for (int c = 1; c < ColAllCount; c++)
                    CellsDetail[r - 1, c - 1] = CellsAll[r, c];
            #endregion Split CellsAll Matrix to CellsAll and CellsDetail Matrices

            #region Create Rows and Cols
            // Index 0 in RowsAll and ColsAll is the totals line; Rows and Cols leave it out, so
            // Rows[i] is detail row i.
            RowsAll = Enumerable.Range(0, RowAllCount).Select(i => new Line(this, i, LineDirection.Row)).ToArray();
            ColsAll = Enumerable.Range(0, ColAllCount).Select(i => new Line(this, i, LineDirection.Column)).ToArray();
            Rows = RowsAll.Skip(1).ToArray();
            Cols = ColsAll.Skip(1).ToArray();

            // Initialize runs only once every row and every column line exists.
            RowsAll.ForEach(r => r.Initialize());
            ColsAll.ForEach(c => c.Initialize());
            #endregion Create Rows and Cols
        }
        #endregion Constructor Builders

        /// <summary>
        /// row is 1-based over detail rows: row 1 maps to ColTotal.CellsDetail[0], the total cell
        /// of the first detail row, and the sub-budget is attached to that cell.
        /// </summary>
        public Eng InitSubBudgetWithDefault(int row, int rowCount)
        {
            var _row = row - 1;
            var drillDownEng = ColTotal.CellsDetail[_row].initSubBudget(rowCount);
            return drillDownEng;
        }
        /// <summary>
        /// The object matrix is converted to decimals before the same row lookup as
        /// InitSubBudgetWithDefault.
        /// </summary>
        public Eng InitSubBudgetWithData(int row, object[,] values)
        {
            var drillDownEng = initSubBudget(row, values.Select(Convert.ToDecimal));
            return drillDownEng;
        }
        /// <summary>
        /// Passes null as the second argument to the cell's initSubBudget.
        /// </summary>
        Eng initSubBudget(int row, decimal[,] values)
        {
            var drillDownEng = ColTotal.CellsDetail[row-1].initSubBudget(values,null);
            return drillDownEng;
        }
        /// <summary>
        /// Same 1-based row mapping; the result is the row total cell's DrilldownEng, so a row
        /// without a sub-budget gives null.
        /// </summary>
        public Eng GetSubBudget(int row)
        {
            var drillDownEng = ColTotal.CellsDetail[row - 1].DrilldownEng;
            return drillDownEng;
        }

        #region Access Eng from outside
        /// <summary>
        /// Both take CellsAll indices, so 0 returns the totals line and 1 returns the first detail
        /// line.
        /// </summary>
        public Line Riga(int row) { return RowsAll[row]; }
        public Line Colonna(int row) { return ColsAll[row]; }

        /// <summary>
        /// Returns the rounded Value, not ValueRaw, at CellsAll coordinates.
        /// </summary>
        public decimal GetValue(int row, int col) { return CellsAll[row, col].Value; }
        /// <summary>
        /// Returns false and leaves the matrix unchanged when IsValueAccettable rejects the value;
        /// otherwise the value goes through the full edit path, including undo and balancing.
        /// </summary>
        public bool SetValue(int row, int col, double value)
        {
            var nValue = new decimal(value);
            if (!IsValueAccettable(row, col, nValue))
                return false;
            ProcessUserInput(row, col, nValue);
            return true;
        }

        /// <summary>
        /// perc is a fraction between 0 and 1, not a number between 0 and 100.
        /// </summary>
        public void SetPercentage(int row, int col, double perc, PercentageKind kind)
        {
            setPercentage(row, col, new decimal(perc), kind);
        }
        /// <summary>
        /// Computes Value divided by the chosen total and returns 0 when that total is 0. For
        /// example, 30 against a row total of 120 gives 0.25.
        /// </summary>
        public double GetPercentage(int row, int col, PercentageKind kind)
        {
            var c = CellsAll[row, col];
            var cellTotal =
                kind == PercentageKind.OnBudgetTotal ? c.BdgTotal :
                kind == PercentageKind.OnRowTotal ? c.Row.CellTotal :
                c.Col.CellTotal;
            if (cellTotal.Value == 0) return 0;
            return Convert.ToDouble(c.Value / cellTotal.Value);
        }

        /// <summary>
        /// Codice and Descrizione are stored on the column-0 cell, the row total cell, of the given
        /// CellsAll row.
        /// </summary>
        public string GetCodice(int row) { return CellsAll[row, 0].Codice; }
        public void SetCodice(int row, string codice) { CellsAll[row, 0].Codice = codice; }

        public string GetDescrizione(int row) { return CellsAll[row, 0].Descrizione; }
        public void SetDescrizione(int row, string descrizione) { CellsAll[row, 0].Descrizione = descrizione; }
        #endregion Access Eng from outside

        /// <summary>
        /// A zero percentage becomes a plain value of 0 in KeepBudgetTotal mode, skipping the range
        /// checks in the other overload; the previous static mode is restored afterwards.
        /// </summary>
        internal void setPercentage(int row, int col, decimal perc, PercentageKind kind)
        {
            if (perc == 0m)
            {
                var oldCalcMode = CalcMode;
                CalcMode = CalcMode.KeepBudgetTotal;
                ProcessUserInput(row, col, 0m);
                CalcMode = oldCalcMode;
                return;
            }
            setPercentage(CellsAll[row, col], perc, kind);
        }
        /// <summary>
        /// The new value is a share of the reference total, and the edit is applied with the grand
        /// total held fixed.
        /// </summary>
        internal void setPercentage(Cell cell, decimal perc, PercentageKind kind)
        {
            if (perc < 0 || perc > 1)
                throw new Exception("La % deve essere compresa tra 0% e 100%");
            // A percentage of the grand total on itself has no meaning, so the [0,0] cell is
            // rejected.
            if (cell.Type == CellType.GlobalTotal)
                throw new Exception("Non si può impostare una % sul totale del budget");
            Cell cellTotal;
            // Cells in the totals row or totals column are always measured against the grand
            // total, whatever kind is passed.
            if (cell.Type == CellType.RowOfTotals || cell.Type == CellType.ColOfTotals)
                cellTotal = CellTotal;
            else
                cellTotal =
                    kind == PercentageKind.OnBudgetTotal ? CellTotal :
                    kind == PercentageKind.OnRowTotal ? cell.Row.CellTotal :
                    cell.Col.CellTotal;
            // The static mode is switched to KeepBudgetTotal only for this call, so the other
            // cells shrink to make room. For example, a grand total of 1200 and perc 0.25 request
            // a value of 300.
            var oldCalcMode = CalcMode;
            CalcMode = CalcMode.KeepBudgetTotal;
            ProcessUserInput(cell, cellTotal.Value * perc);
            CalcMode = oldCalcMode;
        }

        /// <summary>
        /// Exports the rounded values, including the totals row and totals column.
        /// </summary>
        public void GenerateXlsxFile(string fileName, string caption,
            string dimName, object[] nomiDimensioni)
        {
            var values = getMatrixOfValues(false);
            var exporter = new XlsxWriter(caption, dimName, nomiDimensioni.Select(Convert.ToString), values);
            exporter.CreatePackage(fileName);
        }
        /// <summary>
        /// Returns an empty string on success and the exception's message on failure, so callers
        /// must check the text rather than catch. The imported values also become the raw values,
        /// and the import is not recorded for undo.
        /// </summary>
        public string LoadXlsxFile(string fileName, string caption, string dimName, object[] nomiDimensioni)
        {
            try
            {
                var values = XlsxReader.ReadBudget(fileName, dimName, nomiDimensioni.Select(Convert.ToString));
                loadValues(values);
                // After the import a sub-budget pushes its new totals to the parent row, and a
                // top-level budget re-spreads every sub-budget it owns.
                if (IsSubBudget) AdjustParentBdgLine();
                if (!IsSubBudget)
                    for (int r = 0; r < RowCount; r++)
                        if (Rows[r].CellTotal.DrilldownEng != null)
                            AdjustSubBudgetTotalLine(Rows[r]);
                return String.Empty;
            }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>
        /// The new line goes in at CellsAll index row + 1, so row 0 inserts a new first detail row.
        /// It starts at zero, so no total changes.
        /// </summary>
        public void LineAdd(int row, string codice, string descrizione)
        {
            lineAdd(row);
            CellsAll[row + 1, 0].Codice = codice;
            CellsAll[row + 1, 0].Descrizione = descrizione;
        }
        /// <summary>
        /// row is a CellsAll index; the totals row and the last remaining detail row are refused by
        /// lineRemove.
        /// </summary>
        public void LineRemove(int row)
        {
            lineRemove(row);
        }

        #region Constructor's Properties
        /// <summary>
        /// One mode is shared by all instances. KeepBudgetTotal holds the grand total fixed,
        /// ChangeBudgetTotal lets it follow the edit, and None writes values without any spreading.
        /// </summary>
        internal static CalcMode CalcMode { get; set; }
        public int RowCount { get; private set; }
        /// <summary>
        /// Counts include the totals line, so they are always one more than RowCount and ColCount.
        /// </summary>
        internal int RowAllCount { get { return RowCount + 1; } }
        public int ColCount { get; }
        internal int ColAllCount { get { return ColCount + 1; } }
        internal Cell[,] CellsDetail { get; private set; }
        internal Cell[,] CellsAll { get; private set; }
        internal Cell CellTotal { get { return CellsAll[0, 0]; } }
        internal Line[] Rows { get; private set; }
        internal Line[] RowsAll { get; private set; }
        internal Line RowTotal { get { return RowsAll[0]; } }
        /// <summary>
        /// Builds a new array on every read; callers that read it often should keep the result.
        /// </summary>
        internal Line[] RowsUnbalanced { get { return Rows.Where(l => !l.IsBalanced).ToArray(); } }
        internal Line[] Cols { get; private set; }
        internal Line[] ColsAll { get; private set; }
        internal Line ColTotal { get { return ColsAll[0]; } }
        internal Line[] ColsUnbalanced { get { return Cols.Where(l => !l.IsBalanced).ToArray(); } }
        internal decimal[] DefaultRowPerc { get; }
        internal decimal[] DefaultColPerc { get; }

        #endregion Constructor's Properties

        #region Linked Matrices
        /// <summary>
        /// A non-null cell makes this engine a sub-budget; that cell is the parent's row total
        /// cell, and its row receives this budget's totals.
        /// </summary>
        internal Cell ParentBudgetCell { get; set; }
        internal Eng ParentBdg { get { return ParentBudgetCell?.eng; } }
        public bool IsSubBudget { get { return ParentBudgetCell != null; } }
        #endregion Linked Matrices

        /// <summary>
        /// A stack, so Undo always restores the most recent snapshot; the shown code puts no limit
        /// on its size.
        /// </summary>
        readonly Stack<UndoPackage> undoQueue;
        /// <summary>
        /// Keeps both the rounded and the raw matrix so that later ratio calculations after an undo
        /// match the state before the edit.
        /// </summary>
        class UndoPackage
        {
            internal int Row;
            internal int Col;
            internal byte[] Values;
            internal byte[] ValuesRaw;
        }
        /// <summary>
        /// When nothing is left, returns false with row and col set to 0; otherwise returns the
        /// CellsAll position of the edit that was undone.
        /// </summary>
        public bool Undo(out int row, out int col) { return popUndoPackage(out row, out col); }
        public bool CanUndo { get { return canUndo(); } }

        #region UI Helpers
        /// <summary>
        /// Application.DoEvents handles pending window messages so the UI can repaint during long
        /// balancing passes.
        /// </summary>
        internal void RefreshUI()
        {
            if (!initialized) return;
            if (refreshUI == null) return;
            refreshUI();
            Application.DoEvents();
        }
        internal static void SetRefreshUIDelegate(Action action) { refreshUI = action; }
        #endregion UI Helpers

        #region Value Modification Processors
        /// <summary>
        /// Negative values are always refused. In KeepBudgetTotal mode, any cell other than [0,0]
        /// may not exceed the grand total: with a total of 1000, a request for 1200 is refused.
        /// </summary>
        internal bool IsValueAccettable(int row, int col, decimal value)
        {
            if (value < 0)
                return false;
            if (CalcMode == CalcMode.KeepBudgetTotal)
                if (row != 0 || col != 0)
                    if (value > CellTotal.Value)
                        return false;
            return true;
        }
        internal void ProcessUserInput(int row, int col, decimal value)
        { ProcessUserInput(CellsAll[row, col], value); }
        /// <summary>
        /// Entry point for every edit. It saves a snapshot, spreads the change according to the
        /// cell's type, and then syncs linked budgets in the parent or sub-budget direction.
        /// </summary>
        internal void ProcessUserInput(Cell cell, decimal value)
        {
            // An unchanged value returns early, so no undo snapshot is pushed.
            if (value == cell.Value) return;
            // In None mode the value is written without a snapshot, spreading or balancing, so
            // totals can stop matching their details.
            if (CalcMode == CalcMode.None)
            { cell.Value = value; return; }
            if (cell.Value == value) return;
            // The snapshot is taken before any cell changes, so Undo restores the whole matrix as
            // it was.
            pushUndoPackage(cell.RowAllIndex, cell.ColAllIndex);
            // A row total and a column total go through the same routine, which reads the cell's
            // own line to know which direction to spread.
            if (cell.Type == CellType.GlobalTotal)
                ProcessNewValueForBudgetTotal(value, cell);
            else if (cell.Type == CellType.ColOfTotals)
                processNewValueForLineTotal(value, cell);
            else if (cell.Type == CellType.RowOfTotals)
                processNewValueForLineTotal(value, cell);
            else
                processNewValueForDetailCell(value, cell);

            // A sub-budget always copies its new totals row into the parent row that owns it.
            if (IsSubBudget)
                AdjustParentBdgLine();

            // On a parent, an edit in a row that has a sub-budget re-spreads only that sub-budget.
            // Any other edit, including one to the grand total, can move every row, so every
            // sub-budget is re-spread.
            if (!IsSubBudget && !InAutomatedUpdate)
            {
                if(cell.Type != CellType.GlobalTotal && cell.RowTotal.DrilldownEng != null)
                {
                    AdjustSubBudgetTotalLine(cell.Row);
                }
                else
                {
                    for (int r = 0; r < RowCount; r++)
                        if (Rows[r].CellTotal.DrilldownEng != null)
                            AdjustSubBudgetTotalLine(Rows[r]);
                }
            }
        }
        /// <summary>
        /// Writes each column value of the sub-budget's totals row into the matching detail cell of
        /// the parent row. Starting at column 1 lets the row total change through
        /// processNewValueForDetailCell's own updates. No undo snapshot is taken on this path.
        /// </summary>
        internal void ProcessLineFromSubEng(Line sourceTotalRow, Line parentDbgDestRow)
        {
            for (int c = 1; c < ColAllCount; c++)
                processNewValueForDetailCell(sourceTotalRow.CellsAll[c].Value, parentDbgDestRow.CellsAll[c]);
        }
        /// <summary>
        /// A zero row total in the parent clears the whole sub-budget. Otherwise each sub-budget
        /// column total is set from the parent row's cell, with ChangeBudgetTotal forced so the
        /// sub-budget's grand total follows.
        /// </summary>
        internal void ProcessSubEngFromDetails(Line parentRowSource)
        {
            if (parentRowSource.CellTotal.Value == 0)
                ProcessNewValueForBudgetTotal(0, CellTotal);
            else
                for (int c = 1; c < ColAllCount; c++)
                    processNewValueForLineTotal(parentRowSource.CellsAll[c].Value, RowTotal.CellsAll[c], true);
        }
        #endregion Value Modification Processors

        #region Structure Modification Processors
        /// <summary>
        /// RoundAt is the number of decimals kept; with 0, Unit is 10^0 = 1, so balancing moves one
        /// whole unit at a time.
        /// </summary>
        internal static readonly int RoundAt = 0;
        internal static readonly decimal Unit = (decimal)Math.Pow(10, RoundAt);

        /// <summary>
        /// row is a CellsAll index. The Cell objects are rebuilt with their new row positions, so
        /// any reference to the old cells is out of date after this call.
        /// </summary>
        internal void lineRemove(int row)
        {
            if (row > RowCount)
                throw new IndexOutOfRangeException();
            if (row == 0)
                throw new Exception("Non si può eliminare la riga dei totali.");
            if (RowCount == 1)
                throw new Exception("Non si può eliminare l'unica riga.");

            // Each kept row is copied into a matrix one row smaller, with rounded and raw values,
            // code, description and sub-budget link; crow is the row position in the new matrix.
            var oldCells = new Cell[RowAllCount - 1, ColAllCount];
            #region Delete Row
            int crow = 0;
            for (int r = 0; r < RowAllCount; r++)
            {
                if (r == row) continue;
                for (int c = 0; c < ColAllCount; c++)
                    oldCells[crow, c] = new Cell(this, crow, c, CellsAll[r, c].Value, CellsAll[r, c].ValueRaw);
                oldCells[crow, 0].Codice = CellsAll[r, 0].Codice;
                oldCells[crow, 0].Descrizione = CellsAll[r, 0].Descrizione;
                if (CellsAll[r, 0].DrilldownEng != null)
                    oldCells[crow, 0].DrilldownEng = CellsAll[r, 0].DrilldownEng;
                crow++;
            }
            #endregion Delete Row
            Cell curCell; Cell cuRow;
            // The removed row's amounts are taken out of the totals row, both rounded and raw. For
            // example, a column total of 500 with 120 in the removed row becomes 380, and the
            // grand total at column 0 drops the same way.
            for (int c = 0; c < ColAllCount; c++)
            {
                curCell = oldCells[0, c];
                cuRow = CellsAll[row, c];
                curCell.SetValueAndRawValue(curCell.Value - cuRow.Value, curCell.ValueRaw - cuRow.ValueRaw);
            }

            // CellsAll must be replaced and RowCount lowered before initialize2, which builds its
            // views from both.
            CellsAll = oldCells;
            RowCount = RowCount - 1;
            initialize2();
            // Cached sums belong to the old layout, so every line is marked dirty.
            foreach (var r in RowsAll) r.setSumsDirty();
            foreach (var c in ColsAll) c.setSumsDirty();
            // A sub-budget sends its reduced totals to the parent row; a top-level budget does not
            // re-spread its sub-budgets here.
            if (IsSubBudget)
                AdjustParentBdgLine();
        }
        /// <summary>
        /// Inserts a zero row at CellsAll index row + 1, keeping existing values, codes and
        /// sub-budget links; totals do not change because the new row is empty.
        /// </summary>
        internal void lineAdd(int row)
        {
            if (row > RowCount)
                throw new IndexOutOfRangeException();
            var oldCells = CellsAll;
            // RowAllCount is still the old size here, so + 1 gives the new size; RowCount is
            // raised right after, so the copy loop below walks the larger matrix.
            CellsAll = new Cell[RowAllCount + 1, ColAllCount];
            RowCount = RowCount + 1;
            // The old line arrays are cleared until initialize2 builds new ones.
            Rows = null;
            Cols = null;

            #region Add Row
            // rc walks the new matrix and ro walks the old one; ro does not advance on the
            // inserted row, which closes up the index gap.
            for (int rc = 0, ro = 0; rc < RowAllCount; rc++)
                if (rc == row + 1)
                {
                    for (int c = 0; c < ColAllCount; c++)
                        CellsAll[rc, c] = new Cell(this, rc, c, 0m);
                }
                else
                {
                    for (int c = 0; c < ColAllCount; c++)
                        CellsAll[rc, c] = new Cell(this, rc, c, oldCells[ro, c].Value, oldCells[ro, c].ValueRaw);
                    CellsAll[rc, 0].Codice = oldCells[ro, 0].Codice;
                    CellsAll[rc, 0].Descrizione = oldCells[ro, 0].Descrizione;
                    if (oldCells[ro, 0].DrilldownEng != null)
                        CellsAll[rc, 0].DrilldownEng = oldCells[ro, 0].DrilldownEng;
                    ro++;
                }
            #endregion Add Row

            initialize2();
            foreach (var r in RowsAll) r.setSumsDirty();
            foreach (var c in ColsAll) c.setSumsDirty();
        }
        #endregion Structure Modification Processors
        #region Process Helpers
        /// <summary>
        /// Sets the grand total and rescales every other cell, then rounds the totals row and
        /// totals column to whole units and balances the details against them.
        /// </summary>
        internal void ProcessNewValueForBudgetTotal(decimal value, Cell cell2Chg = null)
        {
            if (cell2Chg == null)
                cell2Chg = this.CellTotal;
            // Zero clears every cell, totals included, and returns without rounding or a UI
            // refresh.
            if (value == 0)
            {
                this.CellsAll.ForEach(c => c.Value = 0);
                return;
            }
            // The callback is held back so the per-cell writes and the rounding do not repaint; it
            // is put back and called once at the end.
            var _refreshUI = refreshUI;
            refreshUI = null;
            var oldValue = CellTotal.Value;
            CellTotal.Value = value;
            for (int row = 0; row < RowAllCount; row++)
                for (int col = 0; col < ColAllCount; col++)
                {
                    if (row == 0 && col == 0) continue;
                    var cell = CellsAll[row, col];
                    // An empty budget has no ratios to keep, so the default shares are used. With
                    // value 1200, 12 equal columns and 2 equal rows, each column total is 100,
                    // each row total 600, and each detail 50.
                    if (oldValue == 0)
                    {
                        if (row == 0)
                            cell.Value = value * DefaultColPerc[col - 1];
                        else if (col == 0)
                            cell.Value = value * DefaultRowPerc[row - 1];
                        else
                            cell.Value = value * DefaultRowPerc[row - 1] * DefaultColPerc[col - 1];
                    }
                    else
                        cell.Value = value * cell.ValueRaw / oldValue;
                }

            // arrotondo alle unità
            divideToCellsKeepRatio(RowsAll[0].CellsDetail, CellTotal.Value);
            // Row 0's details are the column totals and column 0's details are the row totals;
            // each set is rounded so it adds up exactly to the grand total before the details are
            // balanced.
            divideToCellsKeepRatio(ColsAll[0].CellsDetail, CellTotal.Value);

            refreshUI = _refreshUI;
            RefreshUI();
            BalanceMatrixDetails();
        }
        /// <summary>
        /// cell is a row or column total cell; the shares of both lines are read before the new
        /// value is written, so they describe the old spread.
        /// </summary>
        void processNewValueForLineTotal(decimal value, Cell cell, bool useChangeBudgetTotalCalcMode = false)
        {
            var detailLine = cell.DetailLine;
            var percentages = detailLine.Percentages;
            var orthoTotPerc = cell.OrthoTotalLine.Percentages;

            cell.Value = value;
            // ChangeBudgetTotal mode, or a forced call from ProcessSubEngFromDetails: the grand
            // total becomes the new sum of the totals line this cell belongs to. The edited line
            // and the crossing totals line are then re-spread by their old shares and rounded.
            if (CalcMode == CalcMode.ChangeBudgetTotal | useChangeBudgetTotalCalcMode)
            {
                CellTotal.Value = cell.TotalLine.SumOfValues;
                detailLine.CellsDetail.ForEach((c, i) => c.Value = detailLine.CellTotal.Value * percentages[i]);
                cell.OrthoTotalLine.CellsDetail.ForEach((c, i) => c.Value = CellTotal.Value * orthoTotPerc[i]);
                balanceTotalLine(cell.OrthoTotalLine);
                BalanceMatrixDetails();
                return;
            }
            // KeepBudgetTotal mode: the edited line's details share the new value, and each
            // crossing line spreads what is left of its fixed total over its other cells.
            divideToCellsKeepRatio(detailLine.CellsDetail, value);
            if (detailLine.Direction == LineDirection.Row)
            {
                var rowIndex = cell.RowAllIndex;
                // For example, a column total of 300 with 120 now in the edited row leaves 180 for
                // that column's other rows; Math.Max stops a negative remainder.
                foreach (var orthoColum in detailLine.OrthoLinesAll)
                    divideToCellsKeepRatio(
                        orthoColum.CellsDetail.Where(c => c.RowAllIndex != rowIndex).ToArray(),
                        Math.Max(orthoColum.CellTotal.Value - orthoColum.CellsDetail[rowIndex - 1].Value, 0));
                // The edited line's index goes in as the skip index, so the rebalancing that
                // follows leaves the cells at that index alone.
                balanceMatrixDetailsWithRowColKeep(-1, detailLine.IndexAll);
            }
            else
            {
                var colIndex = cell.ColAllIndex;
                foreach (var orthoRow in detailLine.OrthoLinesAll)
                    divideToCellsKeepRatio(
                        orthoRow.CellsDetail.Where(c => c.ColAllIndex != colIndex).ToArray(),
                        Math.Max(orthoRow.CellTotal.Value - orthoRow.CellsDetail[colIndex - 1].Value, 0));
                balanceMatrixDetailsWithRowColKeep(detailLine.IndexAll, -1);
            }
        }
        /// <summary>
        /// Sets one detail cell and keeps the rest of the matrix matching, either by moving the
        /// totals or by moving the neighbouring details.
        /// </summary>
        void processNewValueForDetailCell(decimal value, Cell cell)
        {
            // The same difference is added to the row total, column total and grand total. For
            // example, moving a cell from 40 to 55 adds 15 to each.
            if (CalcMode == CalcMode.ChangeBudgetTotal)
            {
                var oldvalue2 = cell.Value;
                cell.Value = value;
                cell.RowTotal.Value = cell.RowTotal.Value + value - oldvalue2;
                cell.ColTotal.Value = cell.ColTotal.Value + value - oldvalue2;
                cell.BdgTotal.Value = cell.BdgTotal.Value + value - oldvalue2;
            }
            else
            {
                // KeepBudgetTotal mode: totals that are now too small are raised, and the row and
                // the column are rebalanced while leaving the edited cell alone.
                cell.Value = value;

                splitDetailOverSibilingDetails(cell.Row, cell.ColAllIndex, true);
                if (!cell.Row.IsBalanced)
                    balanceLineDetails2(cell.Row, cell.ColAllIndex - 1);

                splitDetailOverSibilingDetails(cell.Col, cell.RowAllIndex, true);
                if (!cell.Col.IsBalanced)
                    balanceLineDetails2(cell.Col, cell.RowAllIndex - 1);

                // Raising the row total can leave other columns of the same row short, so each of
                // those columns is checked in turn.
                foreach (var sRow in cell.Row.CellsDetail.Where(r => r.ColAllIndex != cell.ColAllIndex))
                    splitDetailOverSibilingDetails(sRow.Col, sRow.RowAllIndex, false);

                // Rounding in the steps above can leave the totals lines a few units off, so they
                // are balanced before the details.
                if (!RowTotal.IsBalanced)
                    balanceTotalLine(RowsAll[0]);
                if (!ColTotal.IsBalanced)
                    balanceTotalLine(ColsAll[0]);
            }
            BalanceMatrixDetails();
        }
        /// <summary>
        /// cellToKeepNdx is a CellsAll index, so the detail being kept sits at cellToKeepNdx - 1.
        /// The line total minus that cell is shared over the others by their raw values.
        /// </summary>
        void splitLineTotalToDetails(Line line, int cellToKeepNdx)
        {
            var keepValue = line.CellsAll[cellToKeepNdx].Value;
            var restDelta = line.CellTotal.Value - keepValue;
            var splitCells = line.CellsDetail.Where((c, i) => i != cellToKeepNdx - 1).ToArray();
            splitValueToCells(restDelta, splitCells);
        }
        /// <summary>
        /// Acts only when the kept cell is larger than its line's total. It raises that total to
        /// the cell's value and takes the difference back from the other totals. For example, a row
        /// total of 100 with a cell set to 130 becomes 130, and the other row totals drop by 30 in
        /// proportion.
        /// </summary>
        void splitDetailOverSibilingDetails(Line line, int cellToKeepNdx, bool isMainLine)
        {
            if (line.IsBalanced) return;

            var keepValue = line.CellsAll[cellToKeepNdx].Value;
            if (line.CellTotal.Value - keepValue < 0)
            {
                line.CellTotal.Value = keepValue;
                splitLineTotalToDetails(line.OrthoTotalLine, line.IndexAll);
            }
        }
        /// <summary>
        /// Shares newValue by raw weight with no rounding. For example, 90 over raw values 1 and 2
        /// gives 30 and 60; when every raw value is 0, each cell gets an equal share.
        /// </summary>
        static void splitValueToCells(decimal newValue, Cell[] cells)
        {
            var cellsTotal = cells.Sum(c => c.ValueRaw);
            var percs = cells.Select(c => cellsTotal == 0 ? 1m / cells.Length : c.ValueRaw / cellsTotal).ToArray();
            cells.ForEach((t, i) => cells[i].Value = newValue * percs[i]);
        }

        /// <summary>
        /// Moves one Unit at a time toward the line's total, going round the crossing lines in
        /// sorted order. It skips the kept line and any cell that would drop below zero, and stops
        /// only when the unbalance is exactly zero.
        /// </summary>
        void balanceTotalLine(Line line, int orthoLineToKeepNdx = -1)
        {
            var unbalance = line.Unbalance;
            if (unbalance == 0) return;
            var ordBySing = unbalance > 0 ? 1 : -1;
            var inc = Unit * Math.Sign(unbalance);
            // Crossing lines whose own unbalance points the other way come first; ties go to the
            // higher index and then to the larger sum.
            var orthoLinesOrdUnbal = line.OrthoLines.OrderBy(l => l.Unbalance * ordBySing).ThenBy(l => -l.Index).ThenByDescending(l => l.SumOfValues).Select(l=>l.Index).ToArray();
            int curLine = 0;
            while (unbalance != 0)
            {
                if (orthoLineToKeepNdx != orthoLinesOrdUnbal[curLine])
                {
                    var cell = line.CellsDetail[orthoLinesOrdUnbal[curLine]];
                    if (cell.Value + inc >= 0)
                    {
                        cell.IncValue(inc);
                        unbalance -= inc;
                    }
                }
                curLine = (curLine + 1) % line.CellsDetail.Length;
            }
        }
        /// <summary>
        /// Runs at most |unbalance| / Unit passes. Each pass walks the details from last to first
        /// and moves one Unit into every cell that stays non-negative. For example, an unbalance of
        /// 3 over 5 cells puts one unit into each of the last three cells.
        /// </summary>
        void balanceLineDetails2(Line line, int cellToKeepNdx)
        {
            if (line.Unbalance == 0) return;
            var unbalance = line.Unbalance;
            if (unbalance == 0) return;

            var sign = Math.Sign(unbalance);
            var inc = Unit * sign;
            var passes = (int)(Math.Abs(unbalance) / Unit);
            for (int p = 0; unbalance != 0 && p < passes; p++)
                for (int c = line.CellsDetail.Length - 1; unbalance != 0 && c >= 0; c--)
                {
                    // cellToKeepNdx is a detail index here, unlike in splitLineTotalToDetails; -1
                    // means no cell is kept.
                    if (c == cellToKeepNdx) continue;
                    Cell cell = line.CellsDetail[c];
                    if (cell.Value + inc >= 0)
                    {
                        cell.IncValue(inc);
                        unbalance -= inc;
                    }
                }
        }
        /// <summary>
        /// Moves amounts between a line that is over and a line that is under, at the same position
        /// in both, so the crossing lines keep their sums. It repeats until both sets are balanced.
        /// </summary>
        void balanceLineDetails3(Line[] linesToFixP, Line[] linesToFixN)
        {
            while (true)
            {
                var lineP = linesToFixP.FirstOrDefault(l => l.Unbalance != 0);
                var lineN = linesToFixN.FirstOrDefault(l => l.Unbalance != 0);
                if (lineN == null && lineP == null) return;
                // Only one side left means no opposite line can absorb the move, so it breaks into
                // the debugger and gives up.
                if (lineN != null && lineP == null)
                {
                    Debugger.Break();
                    return;
                }
                if (lineN == null && lineP != null)
                {
                    Debugger.Break();
                    return;
                }
                var inc = Math.Min(lineP.Unbalance, -lineN.Unbalance);
                // Starts with the largest possible move and shrinks it by 1 until some position
                // keeps both cells non-negative; only one move is made before the lines are picked
                // again.
                for (var inc2 = inc; inc2 > 0; inc2--)
                {
                    for (int r = 0; r < lineP.CellsDetail.Length; r++)
                    {
                        var pCell = lineP.CellsDetail[r];
                        var nCell = lineN.CellsDetail[r];
                        if (pCell.Value + inc2 >= 0 && nCell.Value - inc2 >= 0)
                        {
                            pCell.IncValue(inc2);
                            nCell.IncValue(-inc2);
                            inc2 = 0;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Repeats balanceMatrixDetails1 until it reports 0 (balanced). 1 means something changed
        /// and 2 means no strategy applied; a 2 calls Debugger.Break and the loop goes on.
        /// </summary>
        internal void BalanceMatrixDetails()
        {
            while (true)
            {
                int result = balanceMatrixDetails1();
                if (result == 0) return;
                if (result == 2)
                    Debugger.Break();
            }
        }
        /// <summary>
        /// Makes one balancing step. It tries several strategies in a fixed order, returns 1 after
        /// any change so the caller can rerun it, 0 when nothing is unbalanced, and 2 when no
        /// strategy applied.
        /// </summary>
        internal int balanceMatrixDetails1()
        {
            Line[] rowsToFix = null; int r2f = 0;
            Line[] colsToFix = null; int c2f = 0;
            Line[] rowsToFixP = null; int r2fp = 0;
            Line[] rowsToFixN = null; int r2fn = 0;
            Line[] colsToFixP = null; int c2fp = 0;
            Line[] colsToFixN = null; int c2fn = 0;
            // Rebuilds the lists of unbalanced rows and columns. Each list is split at 0.1 into a
            // positive group and a group holding the negative and small positive values. It
            // returns true when nothing is unbalanced.
            Func<bool> refreshSettings = () =>
            {
                rowsToFix = RowsUnbalanced; r2f = rowsToFix.Length;
                colsToFix = ColsUnbalanced; c2f = colsToFix.Length;
                rowsToFixP = rowsToFix.Where(l => l.Unbalance > 0.1m).ToArray(); r2fp = rowsToFixP.Length;
                rowsToFixN = rowsToFix.Where(l => l.Unbalance < 0.1m).ToArray(); r2fn = rowsToFixN.Length;
                colsToFixP = colsToFix.Where(l => l.Unbalance > 0.1m).ToArray(); c2fp = colsToFixP.Length;
                colsToFixN = colsToFix.Where(l => l.Unbalance < 0.1m).ToArray(); c2fn = colsToFixN.Length;
                return r2f == 0 && c2f == 0;
            };

            if (refreshSettings()) return 0;

            // Rows and columns that are over in the same direction are fixed first by changing
            // their crossing cells, then the same is done for those that are under.
            if (balanceMatrixDetails1(rowsToFixP, colsToFixP, 1))
                return refreshSettings() ? 0 : 1;
            if (balanceMatrixDetails1(rowsToFixN, colsToFixN, -1))
                return refreshSettings() ? 0 : 1;

            // risolvo caso in cui rimane alta una sola colonna con una sola negativa nell'incrocio con una alta
            if (r2fn > 0 && c2fn > 0)
            {
                // Takes the first positive cell of the first short column and lowers it by the
                // smaller of its value and the shortfall. For example, a cell of 5 in a column
                // short by 3 loses 3.
                var cell = colsToFixN[0].CellsDetail.FirstOrDefault(e => e.Value > 0);
                if (cell == null) Debugger.Break();
                cell.IncValue(-Math.Min(cell.Value, -colsToFixN[0].Unbalance));
                return 1;
            }

            // verifico se rimane alto fuori da incroci che non vanno toccati
            if (r2fp > 0 && c2fp > 0) Debugger.Break();
            if (r2fn > 0 && c2fn > 0) Debugger.Break();
            if (r2f > 0)
            {
                // When only one dimension has the positive excess, each of those lines is balanced
                // along its own cells.
                if (r2fp > 0 && c2fp == 0 && c2fn > 0)
                {
                    rowsToFixP.ForEach(c => { balanceLineDetails2(c, -1); });
                    return refreshSettings() ? 0 : 1;
                }
                if (r2fn > 0 && c2fn == 0 && c2fp > 0)
                {
                    rowsToFixN.ForEach(c => { balanceLineDetails2(c, -1); });
                    return refreshSettings() ? 0 : 1;
                }
                // With no columns unbalanced, moves between rows at matching positions keep every
                // column sum as it is.
                if (r2fp > 0 && r2fn > 0 && c2f == 0)
                {
                    balanceLineDetails3(rowsToFixP, rowsToFixN);
                    return refreshSettings() ? 0 : 1;
                }
            }
            if (c2f > 0)
            {
                if (c2fp > 0 && r2fp == 0 && r2fn > 0)
                {
                    colsToFixP.ForEach(c => { balanceLineDetails2(c, -1); });
                    return refreshSettings() ? 0 : 1;
                }
                if (c2fn > 0 && r2fn == 0 && r2fp > 0)
                {
                    colsToFixN.ForEach(c => { balanceLineDetails2(c, -1); });
                    return refreshSettings() ? 0 : 1;
                }
                if (c2fp > 0 && c2fn > 0 && r2f == 0)
                {
                    balanceLineDetails3(colsToFixP, colsToFixN);
                    return refreshSettings() ? 0 : 1;
                }
            }

            // Walks pairs of an unbalanced row and an unbalanced column. When both lean the same
            // way, the crossing cell moves one step, which fixes both lines a little at once.
            if (r2f > 0 && c2f > 0)
            {
                var r = 0;
                var c = 0;
                while (true)
                {
                    var row = rowsToFix[r];
                    var col = colsToFix[c];
                    var cell = row.CellsDetail[col.Index];
                    if (Math.Sign(row.Unbalance) == Math.Sign(col.Unbalance))
                    {
                        decimal inc = Math.Sign(row.Unbalance);
                        if (cell.Value + inc >= 0) // questo controllo diventa importante nei casi in cui viene completata 
                                                   //riga di grossse dimensioni e non rimane neppure un euro per la colonna
                        {
                            cell.IncValue(inc);
                            // Returns 1 even once everything is balanced; the caller's next call
                            // then returns 0.
                            if (refreshSettings()) return 1;
                            // Once one dimension is balanced, the loop hands over to the
                            // one-dimension cases below.
                            if (r2f == 0 || c2f == 0) break;
                            if (row.Unbalance == 0) r = 0;
                            c++;
                        }
                        else
                        {
                            // With a single row left and no usable crossing cell in any unbalanced
                            // column, the walk cannot go on, so it stops in the debugger.
                            if (r2f == 1 && c2f > 1 && !rowsToFix[0].CellsDetail.Any(cell1 =>
                                colsToFix.Select(c2 => c2.IndexAll).Contains(cell1.ColAllIndex) && cell1.Value + Math.Sign(row.Unbalance) >= 0))
                            {
                                Debugger.Break();
                                break;
                            }
                            c++;
                            if (c >= colsToFix.Length) { c = 0; r++; }
                        }
                    }
                    else
                    {
                        c++;
                        if (c >= colsToFix.Length) { c = 0; r++; }
                    }
                    if (r >= rowsToFix.Length) r = 0;
                    if (c >= colsToFix.Length) c = 0;
                }
            }
            if (r2f == 0 && c2f == 0) return 0;
            // Only columns are unbalanced. It prefers one row whose cells can take every column's
            // unbalance and stay non-negative; if there is none, any row that fixes some of the
            // columns is used.
            if (r2f == 0)
            {
                foreach (var row in Rows)
                    if (colsToFix.All(col => col.CellsDetail[row.Index].Value + col.Unbalance >= 0))
                    {
                        colsToFix.ForEach(col => col.CellsDetail[row.Index].IncValue(col.Unbalance));
                        return 1;
                    }
                foreach (var row in Rows)
                {
                    var fixableCols = colsToFix.Where(col => col.CellsDetail[row.Index].Value + col.Unbalance >= 0).ToArray();
                    if (fixableCols.Length != 0)
                    {
                        fixableCols.ForEach(col => col.CellsDetail[row.Index].IncValue(col.Unbalance));
                        return 1;
                    }
                }

                return 2;
            }
            // Only rows are unbalanced: in each column, every row whose cell there can take its
            // full unbalance gets it.
            if (c2f == 0)
            {
                bool res = false;
                foreach (var col in Cols)
                {
                    var rowsFixed = rowsToFix.Where(row => row.CellsDetail[col.Index].Value + row.Unbalance >= 0).ToArray();
                    rowsFixed.ForEach(row => row.CellsDetail[col.Index].IncValue(row.Unbalance));
                    res = res || rowsFixed.Length != 0;
                }
                if (res) return 1;
            }
            return 2;
        }
        /// <summary>
        /// Sorts both sets by largest unbalance in the sign's direction, ties to the higher index.
        /// The column index runs on from row to row, so each row starts at a different column.
        /// </summary>
        bool balanceMatrixDetails1(Line[] rowsToFix, Line[] colsToFix, int sign)
        {
            if (rowsToFix.Length == 0 || colsToFix.Length == 0) return false;

            rowsToFix = rowsToFix
                .OrderByDescending(l => l.Unbalance * sign)
                .ThenByDescending(l => l.Index)
                .ToArray();
            colsToFix = colsToFix
                .OrderByDescending(l => l.Unbalance * sign)
                .ThenByDescending(l => l.Index)
                .ToArray();

            bool result = false;
            int index = 0;
            foreach (var row in rowsToFix)
            {
                for (int max = index + colsToFix.Length; index < max; index++)
                {
                    var i = index % colsToFix.Length;
                    var col = colsToFix[i];
                    var cell = row.CellsDetail[col.Index];
                    // Upward moves are one Unit. Downward moves take the row's whole shortfall at
                    // once, limited so the cell stops at zero: a row short by 4 with a cell of 3
                    // moves by -3.
                    var inc = sign > 0 ? Unit : Math.Max(row.Unbalance, -cell.Value);
                    if (inc == 0) continue;
                    cell.IncValue(inc);
                    result = true;

                    if (row.IsBalanced) break;
                }
                index++;
            }

            return result;
        }
        /// <summary>
        /// Rounds toDivide to whole units and hands it out in proportion, so the cells always add
        /// up exactly to the rounded amount. For example, cells of 20, 30 and 50 given 200 get 40
        /// (20/100), then 60 (30/80), and the last cell takes the remaining 100.
        /// </summary>
        void divideToCellsKeepRatio(Cell[] cells, decimal toDivide)
        {
            var residualValue = Math.Round(toDivide, RoundAt);
            if (residualValue == 0m)
            {
                cells.ForEach(c => (c).SetValue(0, true));
                return;
            }
            for (int i = 0; i < cells.Length; i++)
            {
                var item = cells[i];
                // The rest of the cells includes the current one, so the current cell's raw value
                // is divided by the rounded sum of itself and the cells after it.
                var remainItems = cells.Skip(i);
                if (i == cells.Length - 1)
                {
                    item.SetValue(residualValue);
                }
                else
                {
                    var total = remainItems.Sum(c => c.Value);
                    // If the remaining cells sum to zero, an even share of the cells left is used
                    // as the ratio instead of dividing by zero.
                    var ratio = total > 0m ? item.ValueRaw / total : 1m / (cells.Length - i);
                    var newValueD = Math.Round(residualValue * ratio, RoundAt);
                    if (newValueD > residualValue)
                        newValueD = residualValue;
                    // With totals over 100, a share ending in 9 is bumped by one unit, e.g. 149
                    // becomes 150, unless it already takes the whole residual. The difference
                    // moves to the last cell, which still takes the exact residual.
                    if ((newValueD % 10) == 9 && toDivide > 100 && newValueD < residualValue)
                        newValueD += 1m;
                    residualValue -= newValueD;
                    item.SetValue(newValueD);
                }
                // Row or Col can be null; the null check keeps such a cell from failing, while the
                // others mark their lines' cached sums as out of date.
                item.Row?.setSumsDirty();
                item.Col?.setSumsDirty();

                // Once the residual reaches zero the later cells are set to zero and the loop
                // stops.
                if (residualValue == 0) { cells.Skip(i + 1).ToArray().ForEach(c => c.SetValue(0)); break; }
            }
            // Called once after the loop; the zero-amount path returns before it.
            RefreshUI();
        }
        /// <summary>
        /// Balances the detail cells other than those at the skipped row and column indices. It
        /// fixes single cells first, then pairs of rows and columns, then whatever is left in one
        /// dimension.
        /// </summary>
        void balanceMatrixDetailsWithRowColKeep(int rowToSkip = -1, int colToSkip = -1)
        {
            var cells = CellsDetail
                .Where(c => c.RowAllIndex != rowToSkip)
                .Where(c => c.ColAllIndex != colToSkip)
                .ToArray();

            // Each cell that can balance gets its row's whole unbalance; the list is searched
            // again after every change until no cell qualifies.
            for (var cell = cells.Where(c1 => c1.CanBalance).FirstOrDefault();
                cell != null;
                cell = cells.Where(c1 => c1.CanBalance).FirstOrDefault())
            {
                cell.IncValue(cell.Row.Unbalance);
            }
            var rowsToFix = Rows.Where(r => !r.IsBalanced).ToArray();
            var colsToFix = Cols.Where(r => !r.IsBalanced).ToArray();
            if (rowsToFix.Length > 0 && colsToFix.Length > 0)
                balanceRowsOverColumns(rowsToFix, colsToFix, rowToSkip, colToSkip);
            rowsToFix = Rows.Where(r => !r.IsBalanced).ToArray();
            colsToFix = Cols.Where(r => !r.IsBalanced).ToArray();
            // When only rows are left, the skipped column index is passed, and when only columns
            // are left, the skipped row index; each tells balanceLinesOnOneDimension which
            // position to leave alone.
            if (rowsToFix.Length > 0 && colsToFix.Length == 0)
                balanceLinesOnOneDimension(rowsToFix, colToSkip);
            else if (rowsToFix.Length == 0 && colsToFix.Length > 0)
                balanceLinesOnOneDimension(colsToFix, rowToSkip);
        }
        /// <summary>
        /// Pairs the first line that is over with the first line that is under and moves an amount
        /// between them at one position, so the crossing lines do not change.
        /// </summary>
        void balanceLinesOnOneDimension(Line[] lines, int toSkipIndex)
        {
            var pLine = lines.FirstOrDefault(l => l.Unbalance > 0);
            var nLine = lines.FirstOrDefault(l => l.Unbalance < 0);
            // The smallest detail of the first line that is over is read once, before the loop,
            // and limits each move when it is above zero.
            var minDetails = pLine.CellsDetail.Min(c => c.Value);
            while (pLine != null && nLine != null)
            {
                var inc = Math.Min(pLine.Unbalance, -nLine.Unbalance);
                if (inc > minDetails && minDetails > 0)
                    inc = minDetails;
                // Among positions that are not skipped (toSkipIndex is a CellsAll index, hence i +
                // 1) and where the line that is under stays non-negative, it picks the one where
                // the two cells drift least from their raw values. For example, moving 2 where raw
                // values are 10 and 20 and current values 9 and 21 gives drifts of 1 and 1.
                var target = Enumerable.Range(0, pLine.CellsDetail.Length)
                    .Where(i => i + 1 != toSkipIndex)
                    .Select(i => new { i, pCell = pLine.CellsDetail[i], nCell = nLine.CellsDetail[i] })
                    .Select(a => new { a.i, a.pCell, a.nCell, pNewValue = a.pCell.Value + inc, nNewValue = a.nCell.Value - inc })
                    .Where(a => a.nNewValue >= 0)
                    .Select(a =>
                    new { a.i, a.pCell, a.nCell, a.pNewValue, a.nNewValue, pDelta = a.pNewValue - a.pCell.ValueRaw, nDelta = a.nNewValue - a.nCell.ValueRaw })
                    .Select(a => new { a.i, a.pCell, a.nCell, a.pNewValue, a.nNewValue, a.pDelta, a.nDelta,
                        minDelta = Math.Max(Math.Abs(a.pDelta), Math.Abs(a.nDelta)) })
                    .OrderBy(a => a.minDelta)
                    .Select(a => a.i)
                    .ToArray();
                if (target.Length == 0)
                    Debugger.Break();
                pLine.CellsDetail[target[0]].IncValue(inc);
                nLine.CellsDetail[target[0]].IncValue(-inc);
                pLine = lines.FirstOrDefault(l => l.Unbalance > 0);
                nLine = lines.FirstOrDefault(l => l.Unbalance < 0);
            }
        }
        /// <summary>
        /// Short lines are fixed before lines that are over. The second helper in each phase runs
        /// only when a column is kept, because it uses that column to absorb what it moves.
        /// </summary>
        void balanceRowsOverColumns(Line[] rows, Line[] cols, int rowToSkip, int colToSkip)
        {
            rows = rows.Where(l => l.IndexAll != rowToSkip).ToArray();
            cols = cols.Where(l => l.IndexAll != colToSkip).ToArray();

            var negRows = rows.Where(l => l.Unbalance < 0).ToArray();
            var negCols = cols.Where(l => l.Unbalance < 0).ToArray();

            if (negRows.Length > 0 && negCols.Length > 0)
            {
                balanceNegativeRowsOverColumns1(negRows, negCols);

                negRows = rows.Where(l => l.Unbalance < 0).ToArray();
                negCols = cols.Where(l => l.Unbalance < 0).ToArray();
                if (negRows.Length > 0 && negCols.Length > 0 && colToSkip != -1)
                    balanceNegativeRowsOverColumns2(negRows, negCols, ColsAll[colToSkip]);
            }

            var posRows = rows.Where(l => l.Unbalance > 0).ToArray();
            var posCols = cols.Where(l => l.Unbalance > 0).ToArray();

            if (posRows.Length > 0 && posCols.Length > 0)
            {
                balancePositiveRowsOverColumns1(posRows, posCols);

                negRows = rows.Where(l => l.Unbalance < 0).ToArray();
                negCols = cols.Where(l => l.Unbalance < 0).ToArray();

                if (negRows.Length > 0 && negCols.Length > 0 && colToSkip != -1)
                    balancePositiveRowsOverColumns2(negRows, negCols, ColsAll[colToSkip]);
            }
        }
        /// <summary>
        /// Raises cells in the given columns by 1 until the row is balanced. Columns with the
        /// largest unbalance come first, then cells whose new value stays closest to their raw
        /// value.
        /// </summary>
        void balancePositiveRowsOverColumns1(Line[] rows, Line[] cols)
        {
            var colsNdx = cols.Select(c => c.IndexAll).ToArray();
            foreach (var row in rows)
            {
                bool goOn = true;
                while (goOn)
                {
                    var cells = row.CellsDetail
                        .Where(c => colsNdx.Contains(c.ColAllIndex))
                        .Select(c => new { c, delta = c.Value + decimal.One - c.ValueRaw })
                        .OrderByDescending(a => a.c.Col.Unbalance)
                        .ThenBy(a => a.delta)
                        .Select(a => a.c)
                        .ToArray();
                    if (!cells.Any()) break;
                    foreach (var c in cells)
                    {
                        c.IncValue(1);
                        if (row.IsBalanced)
                        {
                            goOn = false;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// First the kept column absorbs each short row's whole unbalance. Then each short column
        /// lowers its cells, never below zero, smallest drift first, and the kept column takes the
        /// opposite amount in the same row so the rows stay as they are.
        /// </summary>
        void balancePositiveRowsOverColumns2(Line[] negRows, Line[] negCols, Line colToChg)
        {
            var negRowsNdx = negRows.Select(r => r.IndexAll).ToArray();
            colToChg.CellsDetail.Where(c => negRowsNdx.Contains(c.RowAllIndex)).ToList()
                .ForEach(c => c.IncValue(c.Row.Unbalance));
            foreach (var col in negCols)
            {
                foreach (var i in col.CellsDetail
                    .Select(c => new { c, inc = Math.Max(col.Unbalance, -c.Value) })
                    .Where(a => a.inc != 0)
                    .Select(a => new { a.c, a.inc, newValue = a.c.Value + a.inc })
                    .Select(a => new { a.c, a.inc, delta = a.newValue - a.c.ValueRaw })
                    .OrderBy(a => a.delta)
                    .Select(a => new { Cell = a.c, Inc = a.inc })
                    .ToArray())
                {
                    i.Cell.IncValue(i.Inc);
                    // Cell.RowAllIndex - 1 turns the CellsAll row into the detail index of the
                    // kept column's cell in the same row.
                    colToChg.CellsDetail[i.Cell.RowAllIndex - 1].IncValue(-i.Inc);
                    if (col.IsBalanced) break;
                }
            }
        }
        /// <summary>
        /// Each short row lowers cells by 1, only in the given columns and only where the cell is
        /// above zero. Columns that are most short come first, then the smallest drift from raw.
        /// There is one pass per row, stopping once the row is balanced.
        /// </summary>
        void balanceNegativeRowsOverColumns1(Line[] rows, Line[] cols)
        {
            var colsNdx = cols.Select(c => c.IndexAll).ToArray();
            foreach (var row in rows)
            {
                foreach (var col2Fix in row.CellsDetail
                    .Where(c => colsNdx.Contains(c.ColAllIndex) && c.Value > 0)
                    .Select(c => new { c, delta = c.Value - 1 - c.ValueRaw })
                    .OrderBy(a => a.c.Col.Unbalance)
                    .ThenBy(a => a.delta)
                    .Select(a => a.c)
                    .ToArray())
                {
                    col2Fix.IncValue(-1);
                    if (row.IsBalanced) break;
                }
            }
        }
        /// <summary>
        /// Makes the same transfer as balancePositiveRowsOverColumns2: the kept column absorbs the
        /// short rows, then trades with each short column so the rows stay as they are.
        /// </summary>
        void balanceNegativeRowsOverColumns2(Line[] negRows, Line[] negCols, Line colToChg)
        {
            var negRowsNdx = negRows.Select(r => r.IndexAll).ToArray();
            colToChg.CellsDetail.Where(c => negRowsNdx.Contains(c.RowAllIndex)).ToList()
                .ForEach(c => c.IncValue(c.Row.Unbalance));
            foreach (var col in negCols)
            {
                foreach (var i in col.CellsDetail
                    .Select(c => new { c, inc = Math.Max(col.Unbalance, -c.Value) })
                    .Where(a => a.inc != 0)
                    .Select(a => new { a.c, a.inc, newValue = a.c.Value + a.inc })
                    .Select(a => new { a.c, a.inc, delta = a.newValue - a.c.ValueRaw })
                    .OrderBy(a => a.delta)
                    .Select(a => new { Cell = a.c, Inc = a.inc })
                    .ToArray())
                {
                    i.Cell.IncValue(i.Inc);
                    colToChg.CellsDetail[i.Cell.RowAllIndex - 1].IncValue(-i.Inc);
                    if (col.IsBalanced) break;
                }
            }
        }
        /// <summary>
        /// Builds every total from its details. The grand total is taken from the totals row after
        /// the column totals are set, so this order is required.
        /// </summary>
        internal void RecalcTotals()
        {
            foreach (var r in Rows)
                r.CellTotal.Value = r.SumOfValues;
            foreach (var c in Cols)
                c.CellTotal.Value = c.SumOfValues;
            CellTotal.Value = RowTotal.SumOfValues;
        }
        /// <summary>
        /// When the two totals lines disagree, it returns false with both sums set and changes
        /// nothing. Otherwise each detail becomes grand total × its column's share × its row's
        /// share, then the matrix is balanced.
        /// </summary>
        internal bool RecalcDetails(out decimal rowTotal, out decimal colTotal)
        {
            rowTotal = RowTotal.SumOfValues;
            colTotal = ColTotal.SumOfValues;
            if (rowTotal != colTotal)
            { return false; }
            CellTotal.Value = rowTotal;
            var rowsP = RowTotal.Percentages;
            var colsP = ColTotal.Percentages;
            foreach (var r in Rows)
                foreach (var c in Cols)
                    CellsDetail[r.Index, c.Index].Value = CellTotal.Value * rowsP[c.Index] * colsP[r.Index];

            BalanceMatrixDetails();
            return true;
        }
        #endregion Process Helpers

        /// <summary>
        /// Tab-separated text of the whole matrix, totals included. Each row ends with a carriage
        /// return only, and the culture decides the decimal separator.
        /// </summary>
        public string GetContent(bool useRawVersion, bool invariantCulture = false)
        {
            var sb = new StringBuilder();
            for (int rc = 0; rc < RowAllCount; rc++)
            {
                for (int cc = 0; cc < ColAllCount; cc++)
                {
                    var _value = useRawVersion ? CellsAll[rc, cc].ValueRaw : CellsAll[rc, cc].Value;
                    var value = _value.ToString(invariantCulture ? System.Globalization.CultureInfo.InvariantCulture : System.Globalization.CultureInfo.CurrentCulture);
                    sb.AppendFormat("{0}{1}", value, cc < ColAllCount - 1 ? '\t' : '\r');
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// The parent's flag is set around the call and cleared after it; the parent row is
        /// rewritten column by column from this budget's totals row.
        /// </summary>
        internal void AdjustParentBdgLine()
        {
            ParentBdg.InAutomatedUpdate = true;
            ParentBdg.ProcessLineFromSubEng(RowTotal, ParentBudgetCell.Row);
            ParentBdg.InAutomatedUpdate = false;
        }
        /// <summary>
        /// parentRowSource's total cell must own a sub-budget, since its DrilldownEng is used
        /// without a null check.
        /// </summary>
        internal void AdjustSubBudgetTotalLine(Line parentRowSource)
        {
            var subEng = parentRowSource.CellTotal.DrilldownEng;
            subEng.InAutomatedUpdate = true;
            subEng.ProcessSubEngFromDetails(parentRowSource);
            subEng.InAutomatedUpdate = false;
        }
        #region Undo/Redo

        /// <summary>
        /// A snapshot costs 8 header bytes plus 16 bytes per cell for each of the two matrices.
        /// </summary>
        private void pushUndoPackage(int row, int col)
        {
            var package = new UndoPackage
            {
                Row = row,
                Col = col,
                Values = serializeMatrix(getMatrixOfValues(false)),
                ValuesRaw = serializeMatrix(getMatrixOfValues(true))
            };
            undoQueue.Push(package);
        }
        /// <summary>
        /// row and col are set to 0 before the check, so the out values are defined even when
        /// nothing is left to undo.
        /// </summary>
        private bool popUndoPackage(out int row, out int col)
        {
            row = col = 0;
            if (!canUndo()) return false;
            var package = undoQueue.Pop();
            row = package.Row;
            col = package.Col;
            var values = deserializeMatrix(package.Values);
            var valuesRaw = deserializeMatrix(package.ValuesRaw);
            loadValues(values, valuesRaw);
            return true;
        }
        /// <summary>
        /// With no raw matrix, the rounded values also become the raw values. Both matrices are
        /// read with the current row and column counts, so they must be at least that large. No
        /// rebalancing or linked-budget sync happens here.
        /// </summary>
        private void loadValues(decimal[,] values, decimal[,] valuesRaw = null)
        {
            if (valuesRaw == null)
                valuesRaw = values;
            for (int rc = 0; rc < RowAllCount; rc++)
                for (int cc = 0; cc < ColAllCount; cc++)
                    CellsAll[rc, cc].SetValueAndRawValue(values[rc, cc], valuesRaw[rc, cc]);
            foreach (var r in RowsAll) r.setSumsDirty();
            foreach (var c in ColsAll) c.setSumsDirty();

            RefreshUI();
        }
        private bool canUndo()
        {
            return undoQueue.Any();
        }
        /// <summary>
        /// Copies Value or ValueRaw for every cell, totals included, into a new array at CellsAll
        /// coordinates.
        /// </summary>
        private decimal[,] getMatrixOfValues(bool useRawVersion)
        {
            var result = new decimal[RowAllCount, ColAllCount];
            for (int rc = 0; rc < RowAllCount; rc++)
                for (int cc = 0; cc < ColAllCount; cc++)
                    result[rc, cc] = useRawVersion ? CellsAll[rc, cc].ValueRaw : CellsAll[rc, cc].Value;
            return result;
        }
        /// <summary>
        /// The layout is rowCount, then colCount as 4-byte ints, then each decimal as the four ints
        /// from Decimal.GetBits, in row order. For example, 3 rows and 13 columns take 8 + 39 × 16
        /// = 632 bytes.
        /// </summary>
        private static byte[] serializeMatrix(decimal[,] values)
        {
            var rowCount = values.GetUpperBound(0) + 1;
            var colCount = values.GetUpperBound(1) + 1;

            // pos starts at -4 so the first pos += 4 writes at offset 0.
            var pos = -0 - 4;
            var bytes = new byte[8 + rowCount * colCount * 4 * 4];
            Array.Copy(BitConverter.GetBytes(rowCount), 0, bytes, pos += 4, 4);
            Array.Copy(BitConverter.GetBytes(colCount), 0, bytes, pos += 4, 4);
            for (int row = 0; row < rowCount; row++)
                for (int col = 0; col < colCount; col++)
                {
                    var b1 = Decimal.GetBits(values[row, col]);
                    for (int i = 0; i < 4; i++)
                        Array.Copy(BitConverter.GetBytes(b1[i]), 0, bytes, pos += 4, 4);
                }
            return bytes;
        }
        /// <summary>
        /// Reads the layout written by serializeMatrix. BitConverter uses the machine's byte order
        /// on both sides, so the bytes are meant to be read back on the same kind of machine.
        /// </summary>
        private static decimal[,] deserializeMatrix(byte[] bytes)
        {
            var pos = -0 - 4;
            var rowCount = BitConverter.ToInt32(bytes, pos += 4);
            var colCount = BitConverter.ToInt32(bytes, pos += 4);
            var matrix = new decimal[rowCount, colCount];
            var b2R = new int[4];
            for (int row = 0; row < rowCount; row++)
                for (int col = 0; col < colCount; col++)
                {
                    for (int i = 0; i < 4; i++)
                        b2R[i] = BitConverter.ToInt32(bytes, pos += 4);
                    // The decimal(int[]) constructor rebuilds the exact value, scale included,
                    // from the four parts written by serializeMatrix.
                    matrix[row, col] = new decimal(b2R);
                }
            return matrix;
        }
        #endregion Undo/Redo

        #region Debugging Methods
        /// <summary>
        /// Debug dump: one line per row, separated by tabs, or as a C# array initializer with an m
        /// suffix on each value.
        /// </summary>
        string getDataAsString(bool useRawValues = false, bool cSharpFormat = false)
        {
            var logString = cSharpFormat ? "var x = new[] {\r" : String.Empty;
            Func<Cell, decimal> getter;
            if (useRawValues)
                getter = c => c.ValueRaw;
            else
                getter = c => c.Value;
            Func<Cell, string> getValues;
            if (cSharpFormat)
                getValues = c => getter(c) + "m";
            else
                getValues = c => getter(c) + "";
            Func<string, string, string> transform;
            if (cSharpFormat)
                transform = (a, b) => a + ", " + b;
            else
                transform = (a, b) => a + "\t" + b;
            for (int r = 0; r < RowAllCount; r++)
            {
                // Keeps the cells of row r and joins them with the chosen separator.
                var rStr = CellsAll.Where((i, r1, c1) => r1 == r)
                    .Select(getValues).Aggregate(transform);
                if (cSharpFormat)
                    rStr = "{" + rStr + "},";
                logString += rStr + "\r";
            }
            return logString + (cSharpFormat ? "\r};" : String.Empty);
        }
        /// <summary>
        /// Copies the rounded values to the clipboard, with tabs between columns and \n between
        /// rows but none after the last row.
        /// </summary>
        void toClipboard(bool cSharpFormat = false)
        {
            var rowCount = CellsAll.GetUpperBound(0) + 1;
            var colCount = CellsAll.GetUpperBound(1) + 1;
            var sb = new StringBuilder();
            for (int r = 0; r < rowCount; r++)
                for (int c = 0; c < colCount; c++)
                {
                    sb.Append(CellsAll[r, c].Value);
                    sb.Append(c < colCount - 1 ? "\t" : r < rowCount - 1 ? "\n" : "");
                }
            Clipboard.SetText(sb.ToString());
        }
        #endregion Debugging Methods
    }
}
