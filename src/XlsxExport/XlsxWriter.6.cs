/*
 * Builds the second worksheet row as a styled header across columns A to O. C2 holds a fixed
 * value, D2 applies EDATE to C2, and E2 through N2 share one formula so that each cell takes EDATE
 * of its left neighbour, giving a chain of one-month steps. Every formula cell also stores a
 * cached value, so the sheet shows figures before Excel recalculates.
 */
using System;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BudgetEng.XlsxExport
{
    using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;

    public partial class XlsxWriter
    {
        /// <summary>
        /// Returns a new Row on each call; every cell reference and the RowIndex are fixed to row
        /// 2, so the row is only valid placed at that position in SheetData.
        /// </summary>
        private Row buildHdr2Row()
        {
            // Shortens the CellValue wrapping used for each cached value below.
            Func<string, CellValue> d = (v) => new CellValue(v);
            // E2 is the master of shared formula 1 over E2:N2, and F2 to N2 carry only the shared
            // index with no formula text. Excel shifts EDATE(D2,1) relative to each cell, so F2
            // evaluates EDATE(E2,1). Every cell uses style 1, and A2, B2 and O2 stay empty but
            // styled.
            return new Row(
                new Cell() { CellReference = "A2", StyleIndex = (UInt32Value)1U },
                new Cell() { CellReference = "B2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { d("42370") }) { CellReference = "C2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula("EDATE(C2,1)"), d("42401") }) { CellReference = "D2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula("EDATE(D2,1)") { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U, Reference = "E2:N2" }, d("42430") }) { CellReference = "E2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula() { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U }, d("42461") }) { CellReference = "F2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula() { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U }, d("42491") }) { CellReference = "G2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula() { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U }, d("42522") }) { CellReference = "H2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula() { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U }, d("42552") }) { CellReference = "I2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula() { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U }, d("42583") }) { CellReference = "J2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula() { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U }, d("42614") }) { CellReference = "K2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula() { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U }, d("42644") }) { CellReference = "L2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula() { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U }, d("42675") }) { CellReference = "M2", StyleIndex = (UInt32Value)1U },
                new Cell(new OpenXmlElement[] { new CellFormula() { FormulaType = CellFormulaValues.Shared, SharedIndex = (UInt32Value)1U }, d("42705") }) { CellReference = "N2", StyleIndex = (UInt32Value)1U },
                new Cell() { CellReference = "O2", StyleIndex = (UInt32Value)1U }
            )
            {
                // Spans 1:15 matches the A to O cells above. Row style 4 with CustomFormat applies
                // to cells outside those, and CustomHeight keeps the 26.1 point height from being
                // auto-fitted.
                RowIndex = (UInt32Value)2U,
                Spans = new ListValue<StringValue>() { InnerText = "1:15" },
                StyleIndex = (UInt32Value)4U,
                CustomFormat = true,
                Height = 26.1D,
                CustomHeight = true,
                DyDescent = 0.25D
            };
        }
    }
}
