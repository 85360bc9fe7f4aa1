/*
 * Builds row 3 of a worksheet as an Open XML Row: a label cell, thirteen totals cells in B through
 * N, and an empty styled cell in O. Each totals cell stores a cached value taken from one row of a
 * decimal matrix. B3 holds a shared formula that sums its own column, and C3 to N3 join that
 * shared group, so a spreadsheet application fills in the column-shifted SUM for each of them.
 */
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BudgetEng.XlsxExport {
  using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;

  public partial class XlsxWriter {

    /// <summary>
    /// Reads data[r, 0] through data[r, 12], so data needs at least r + 1 rows and 13 columns or
    /// indexing throws. r only selects the source row: the sheet row is fixed at 3.
    /// </summary>
    Row buildTotalsRow(int r, decimal[,] data) {
      // Formats with the invariant culture so the stored XML value always uses a dot as the
      // decimal separator, whatever the thread culture is.
      CellValue buildCellValue(int c) {
        var cv = new CellValue {
          Text = data[r, c].ToString(CultureInfo.InvariantCulture)
        };
        return cv;
      };

      // Every call uses shared index 0, which ties all the cells built with it into one
      // shared-formula group.
      CellFormula buildCellFormula(string t, string @ref) {
        var cf = new CellFormula {
          Text = t,
          FormulaType = CellFormulaValues.Shared,
          SharedIndex = 0,
          Reference = @ref
        };
        return cf;
      };

      // Spans 1:15 covers columns A to O, which are the fifteen cells appended below.
      var row = new Row { RowIndex = 3, Spans = new ListValue<StringValue> { InnerText = "1:15" }, Height = 15.75, DyDescent = .25 };
      row.Append(new OpenXmlElement[] {
        new Cell {
          // The value 1 is an index into the workbook's shared string table, not the literal text
          // shown.
          DataType = CellValues.SharedString,
          CellReference = "A3",
          StyleIndex = 10u,
          CellValue = new CellValue { Text = 1.ToString() }
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          // This is the group's master cell: it carries the formula text and the B3:N3 range. With
          // matrixRows at 10, the text becomes SUM(B4:B12).
          CellReference = "B3",
          StyleIndex = 2u,
          CellFormula = buildCellFormula(string.Format("SUM(B4:B{0})", 2u + matrixRows),"B3:N3"),
          CellValue = buildCellValue(0)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          // Empty text with shared index 0 makes this cell a follower of B3's formula, shifted by
          // column (here SUM(C4:C…)). The cached value comes from matrix column 1.
          CellReference = "C3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(1)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "D3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(2)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "E3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(3)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "F3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(4)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "G3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(5)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "H3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(6)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "I3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(7)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "J3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(8)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "K3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(9)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "L3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(10)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "M3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(11)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          CellReference = "N3",
          StyleIndex = 7U,
          CellFormula = buildCellFormula(string.Empty,string.Empty),
          CellValue = buildCellValue(12)
        }
      });
      row.Append(new OpenXmlElement[] {
        new Cell {
          // Has no value or formula and only carries style 9, so column O in this row is formatted
          // but blank.
          CellReference = "O3",
          StyleIndex = 9U
        }
      });
      return row;
    }

  }
}
