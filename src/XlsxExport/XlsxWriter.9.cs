/*
 * Fills three parts of the exported workbook: the workbook with its one sheet and a named range,
 * the stylesheet, and the printer settings. Each method gets its part from the caller, builds the
 * content and either assigns the root element or feeds raw bytes into the part. The named range is
 * computed from the class field matrixRows, so that field must already hold its final value when
 * the workbook content is generated. Cells pick a format from the stylesheet by its position in
 * the cell format list, so the order of the entries built here matters.
 */
using System;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BudgetEng.XlsxExport
{
    public partial class XlsxWriter
    {
        // Generates content of workbookPart1.
        private void GenerateWorkbookPart1Content(WorkbookPart workbookPart1)
        {
            Workbook workbook1 = new Workbook();
            // Declares the "r" prefix so the relationship id on the Sheet element is written as
            // r:id under the relationships namespace.
            workbook1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

            Sheets sheets1 = new Sheets();
            // "rId1" is the id the worksheet part is added under in CreateParts.
            Sheet sheet1 = new Sheet() { Name = "Budget", SheetId = (UInt32Value)1U, Id = "rId1" };

            sheets1.Append(sheet1);

            DefinedNames definedNames1 = new DefinedNames();
            // The totals row (sheet row 3) and one row per dimension name, columns A to N: the
            // region the reader checks.
            DefinedName definedName1 = new DefinedName() { Name = "Budget" };
            // With matrixRows = 5 the text is "Budget!$A$3:$N$7", a block five rows tall.
            definedName1.Text = String.Format("Budget!$A$3:$N${0}", 2U + matrixRows);

            definedNames1.Append(definedName1);

            // Sheets must come before DefinedNames: the schema fixes this child order.
            workbook1.Append(sheets1);
            workbook1.Append(definedNames1);

            workbookPart1.Workbook = workbook1;
        }

        // Generates content of workbookStylesPart1.
        private void GenerateWorkbookStylesPart1Content(WorkbookStylesPart workbookStylesPart1)
        {
            Stylesheet stylesheet1 = new Stylesheet();

            // Font 0 is regular Calibri 11 and font 1 is the bold version; FontId in the formats
            // below is an index into this list, and each Count matches the number of children
            // appended after it.
            Fonts fonts1 = new Fonts() { Count = (UInt32Value)2U };
            fonts1.Append(new Font(new FontSize() { Val = 11D }, new FontName() { Val = "Calibri" }));
            fonts1.Append(new Font(new Bold(), new FontSize() { Val = 11D }, new FontName() { Val = "Calibri" }));

            // The first two fills are the ones the format reserves: none and gray125.
            Fills fills1 = new Fills() { Count = (UInt32Value)3U };
            fills1.Append(new Fill(new PatternFill() { PatternType = PatternValues.None }));
            fills1.Append(new Fill(new PatternFill() { PatternType = PatternValues.Gray125 }));
            // Fill 2 is solid with ARGB foreground FFFFFF00, opaque yellow; only the last cell
            // format uses it.
            fills1.Append(new Fill(new PatternFill(new ForegroundColor() { Rgb = "FFFFFF00" }) { PatternType = PatternValues.Solid }));

            Borders borders1 = new Borders() { Count = (UInt32Value)1U };
            // A single border with no sides set, index 0, which every format refers to.
            borders1.Append(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder()));

            CellStyleFormats cellStyleFormats1 = new CellStyleFormats() { Count = (UInt32Value)1U };
            // The one master format that every FormatId = 0 below points to.
            cellStyleFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U });

            // Number format 3 is the built-in "#,##0", 17 the built-in "mmm-yy" of the month
            // header. Every cell is locked unless its format says otherwise, and the sheet is
            // protected: format 6, the monthly detail cells, is the only one left open.
            CellFormats cellFormats1 = new CellFormats() { Count = (UInt32Value)13U };
            // Entries are indexed from 0 in append order, so inserting one shifts every later
            // index, including 6 (unlocked) and 11 and 12.
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)17U, FontId = (UInt32Value)1U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyNumberFormat = true, ApplyFont = true });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)3U, FontId = (UInt32Value)1U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyNumberFormat = true, ApplyFont = true });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)3U, FontId = (UInt32Value)1U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyNumberFormat = true, ApplyFont = true });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)1U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyFont = true });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U });
            cellFormats1.Append(new CellFormat(new Protection() { Locked = false }) { NumberFormatId = (UInt32Value)3U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyNumberFormat = true, ApplyProtection = true });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)3U, FontId = (UInt32Value)1U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyNumberFormat = true, ApplyFont = true });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)1U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyFont = true });
            // TemplateStyles.FORMULAF_XL and TemplateStyles.YELLOW_FILL.
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U });
            cellFormats1.Append(new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)1U, FillId = (UInt32Value)2U, BorderId = (UInt32Value)0U, FormatId = (UInt32Value)0U, ApplyFont = true, ApplyFill = true });

            CellStyles cellStyles1 = new CellStyles() { Count = (UInt32Value)1U };
            // BuiltinId 0 marks this as the built-in Normal style, whatever display name it is
            // given.
            cellStyles1.Append(new CellStyle() { Name = "Normale", FormatId = (UInt32Value)0U, BuiltinId = (UInt32Value)0U });

            // Appended in the order the schema requires: fonts, fills, borders, cell style
            // formats, cell formats, cell styles; a different order gives an invalid stylesheet.
            stylesheet1.Append(fonts1);
            stylesheet1.Append(fills1);
            stylesheet1.Append(borders1);
            stylesheet1.Append(cellStyleFormats1);
            stylesheet1.Append(cellFormats1);
            stylesheet1.Append(cellStyles1);

            workbookStylesPart1.Stylesheet = stylesheet1;
        }

        // Generates content of spreadsheetPrinterSettingsPart1.
        private void GenerateSpreadsheetPrinterSettingsPart1Content(SpreadsheetPrinterSettingsPart spreadsheetPrinterSettingsPart1)
        {
            // A bare 220-byte DEVMODEW with no device name, holding only what the page setup says:
            // dmFields marks orientation and paper size, landscape (2) on A4 (9).
            byte[] devMode = new byte[220];
            // BitConverter writes in the machine's byte order; each short fills two bytes.
            BitConverter.GetBytes((ushort)0x0401).CopyTo(devMode, 64);
            // The size field holds 220, the length of the whole buffer.
            BitConverter.GetBytes((ushort)220).CopyTo(devMode, 68);
            // The literal 0x3 is an int, so this writes four bytes, offsets 72 to 75.
            BitConverter.GetBytes(0x3).CopyTo(devMode, 72);
            BitConverter.GetBytes((short)2).CopyTo(devMode, 76);
            BitConverter.GetBytes((short)9).CopyTo(devMode, 78);

            using (Stream data = new MemoryStream(devMode))
            {
                // FeedData copies the stream's bytes into the part; the using block then disposes
                // the MemoryStream.
                spreadsheetPrinterSettingsPart1.FeedData(data);
            }
        }
    }
}
