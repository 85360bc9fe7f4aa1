/*
 * Builds Open XML spreadsheet rows from a decimal matrix. buildDataRow turns one matrix row into
 * fifteen cells across columns A to O, starting at sheet row 3. buildFooterRow adds a styled,
 * empty row at 3 plus matrixRows. Both share the same span, height and descent settings.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BudgetEng.XlsxExport {
    using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;

    public partial class XlsxWriter {
        /// <summary>
        /// data needs at least 13 columns, since indices 0 through 12 are read; fewer throws
        /// IndexOutOfRangeException.
        /// </summary>
        private Row buildDataRow(int r, decimal[,] data) {
            // Array row 0 lands on sheet row 3, e.g. r = 4 gives row 7.
            uint rowIdx = (uint)(r + 3);
            string rs = rowIdx.ToString();
            // Invariant culture keeps '.' as the decimal separator whatever the machine locale, as
            // cell value text requires.
            Func<int, CellValue> cv = c => new CellValue { Text = data[r, c].ToString(System.Globalization.CultureInfo.InvariantCulture) };
            // Span 1:15 matches the cells A through O appended below.
            Row row = new Row { RowIndex = rowIdx, Spans = new ListValue<StringValue> { InnerText = "1:15" }, Height = 15.75, DyDescent = 0.25 };
            // Column A is a shared-string index, not text: 2 + r - 1 equals r + 1, so r = 0 points
            // at shared string 1.
            row.Append(
                new Cell(new CellValue { Text = (2 + r - 1).ToString() }) { CellReference = $"A{rs}", StyleIndex = 8, DataType = CellValues.SharedString }
            );
            // B totals C through N and stores data[r, 0] as the formula's cached result, shown
            // until the sheet recalculates.
            row.Append(
                new Cell(new CellFormula($"SUM(C{rs}:N{rs})") , cv(0)) { CellReference = $"B{rs}", StyleIndex = 3 }
            );
            // C to N take data[r, 1] to data[r, 12], appended in ascending column order as the
            // schema expects within a row.
            row.Append(new Cell(cv(1)) { CellReference = $"C{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(2)) { CellReference = $"D{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(3)) { CellReference = $"E{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(4)) { CellReference = $"F{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(5)) { CellReference = $"G{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(6)) { CellReference = $"H{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(7)) { CellReference = $"I{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(8)) { CellReference = $"J{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(9)) { CellReference = $"K{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(10)) { CellReference = $"L{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(11)) { CellReference = $"M{rs}", StyleIndex = 6 });
            row.Append(new Cell(cv(12)) { CellReference = $"N{rs}", StyleIndex = 6 });
            // O carries only style 9, no value.
            row.Append(new Cell { CellReference = $"O{rs}", StyleIndex = 9 });
            return row;
        }

        private Row buildFooterRow() {
            // If matrixRows counts the data rows, this follows the last one, e.g. 10 rows fill 3
            // to 12 and the footer is row 13.
            uint rowIdx = 3 + matrixRows;
            Row row = new Row { RowIndex = rowIdx, Spans = new ListValue<StringValue> { InnerText = "1:15" }, Height = 15.75, DyDescent = 0.25 };
            // All 15 footer cells are empty and carry only style 9.
            row.Append(
                new Cell { CellReference = $"A{rowIdx}", StyleIndex = 9 }
            );
            row.Append(
                new Cell { CellReference = $"B{rowIdx}", StyleIndex = 9 }
            );
            row.Append(new Cell { CellReference = $"C{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"D{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"E{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"F{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"G{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"H{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"I{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"J{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"K{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"L{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"M{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"N{rowIdx}", StyleIndex = 9 });
            row.Append(new Cell { CellReference = $"O{rowIdx}", StyleIndex = 9 });
            return row;
        }
    }
}
