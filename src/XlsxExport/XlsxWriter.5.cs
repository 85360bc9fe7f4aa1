/*
 * Builds the first worksheet row of an exported template as an Open XML Row covering columns A to
 * O. A1 holds a numeric flag and O1 is empty, and both use the same formula-flag style. B1 holds
 * the text "Template", and B1 through N1 share a yellow fill that forms the header band. The
 * method only builds the row, so the caller must insert it into the sheet data.
 */
using System;
using DocumentFormat.OpenXml;
using x = DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using System.Linq;

namespace BudgetEng.XlsxExport
{
    using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;

    public partial class XlsxWriter
    {

        /// <summary>
        /// Each call returns a new detached Row, so it can be inserted into one sheet without
        /// sharing elements with any other sheet.
        /// </summary>
        private x.Row buildHdr1Row()
        {
            // Spans "1:15" matches the fifteen cells A to O appended below. CustomHeight must be
            // true, or the height of 36 points is not applied and the row is sized automatically.
            var hdrRow = new Row() { RowIndex = 1,
                Spans = new ListValue<StringValue>() { InnerText = "1:15" },
                Height = 36,
                CustomHeight = true,
                DyDescent = 0.25
            };
            // Cells are appended in column order, which SpreadsheetML expects within a row. A1 has
            // no DataType, so its text, the integer value of the enum member, is read as a number.
            hdrRow.Append(
                new Cell(
                    new CellValue() { Text = ((int)CellContents.FormulaFlagNone).ToString() })
                {
                    CellReference = "A1", StyleIndex = (UInt32Value)TemplateStyles.FORMULAF_XL
                }
            );

            // The explicit String data type keeps "Template" from being read as a numeric value.
            hdrRow.Append(
                new Cell(
                    new CellValue() { Text = "Template" })
                {
                    CellReference = "B1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL,
                    DataType = CellValues.String
                }
            );

            // C1 through N1 hold no value and exist only to carry the yellow style, so the fill
            // runs unbroken from B to N.
            hdrRow.Append(
                new Cell()
                {
                    CellReference = "C1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );

            hdrRow.Append(
                new Cell()
                {
                    CellReference = "D1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );
            hdrRow.Append(
                new Cell()
                {
                    CellReference = "E1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );

            hdrRow.Append(
                new Cell()
                {
                    CellReference = "F1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );

            hdrRow.Append(
                new Cell()
                {
                    CellReference = "G1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );
            hdrRow.Append(
                new Cell()
                {
                    CellReference = "H1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );
            hdrRow.Append(
                new Cell()
                {
                    CellReference = "I1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );

            hdrRow.Append(
                new Cell()
                {
                    CellReference = "J1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );

            hdrRow.Append(
                new Cell()
                {
                    CellReference = "K1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );

            hdrRow.Append(
                new Cell()
                {
                    CellReference = "L1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );
            hdrRow.Append(
                new Cell()
                {
                    CellReference = "M1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );
            hdrRow.Append(
                new Cell()
                {
                    CellReference = "N1",
                    StyleIndex = (UInt32Value)TemplateStyles.YELLOW_FILL
                }
            );

            // O1 is an empty cell with the same style as A1, so it closes the band at the last
            // column in the span.
            hdrRow.Append(
                new Cell()
                {
                    CellReference = "O1",
                    StyleIndex = (UInt32Value)TemplateStyles.FORMULAF_XL
                }
            );
            return hdrRow;
        }
    }
}
