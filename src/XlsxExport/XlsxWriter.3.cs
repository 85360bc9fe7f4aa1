/*
 * Builds the single budget worksheet as Open XML elements and attaches them to the given worksheet
 * part. Header, totals, data and footer rows come from the class's row builders, driven by the
 * shared matrix and its row count matrixRows. Both matrixRows and the fixed layout determine the
 * sheet dimension and the data-validation range, so those ranges must be kept in step with the row
 * order. The sheet is password-protected while still allowing rows and columns to be formatted,
 * inserted and deleted.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BudgetEng.XlsxExport
{
    public partial class XlsxWriter
    {
        /// <summary>
        /// Replaces any existing Worksheet on the part, so calling it twice rebuilds the sheet
        /// rather than adding to it.
        /// </summary>
        private void GenerateWorksheetPart1Content(WorksheetPart worksheetPart)
        {
            // Column widths are fixed: A is the label column, B a wider column, C–N a block of
            // twelve equal columns, and O a narrow spacer. Every range uses style index 5 in the
            // workbook stylesheet.
            Columns columns = new Columns(new OpenXmlElement[5]
            {
        (OpenXmlElement) new Column()
        {
          Min = (UInt32Value) 1U,
          Max = (UInt32Value) 1U,
          Width = (DoubleValue) 31.0,
          Style = (UInt32Value) 5U,
          CustomWidth = (BooleanValue) true
        },
        (OpenXmlElement) new Column()
        {
          Min = (UInt32Value) 2U,
          Max = (UInt32Value) 2U,
          Width = (DoubleValue) 12.0,
          Style = (UInt32Value) 5U,
          CustomWidth = (BooleanValue) true
        },
        (OpenXmlElement) new Column()
        {
          Min = (UInt32Value) 3U,
          Max = (UInt32Value) 14U,
          Width = (DoubleValue) 11.0,
          Style = (UInt32Value) 5U,
          CustomWidth = (BooleanValue) true
        },
        (OpenXmlElement) new Column()
        {
          Min = (UInt32Value) 15U,
          Max = (UInt32Value) 15U,
          Width = (DoubleValue) 3.0,
          Style = (UInt32Value) 5U,
          CustomWidth = (BooleanValue) true
        },
        (OpenXmlElement) new Column()
        {
          // Covers the rest of the grid up to the last possible column (16384) so unused columns
          // share the same style. Without CustomWidth, the width of 9 is not flagged as user-set.
          Min = (UInt32Value) 16U,
          Max = (UInt32Value) 16384U,
          Width = (DoubleValue) 9.0,
          Style = (UInt32Value) 5U
        }
            });
            // Row order fixes the cell addresses used below: two header rows (1–2), totals in row
            // 3, data from row 4, then one footer row.
            SheetData sheetData = new SheetData();
            sheetData.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) buildHdr1Row()
            });
            sheetData.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) buildHdr2Row()
            });
            // Matrix row 0 becomes the totals row, which is why the data loop starts at 1.
            sheetData.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) buildTotalsRow(0, this.matrix)
            });
            // The int counter is widened to long so it can be compared with the unsigned row
            // count. For example, with matrixRows = 10, matrix rows 1–9 land on sheet rows 4–12.
            for (int rowNum = 1; (long)rowNum < (long)this.matrixRows; ++rowNum)
                sheetData.Append((OpenXmlElement[])new OpenXmlElement[1]
                {
          (OpenXmlElement) buildDataRow(rowNum, this.matrix)
                });
            // The footer follows the last data row. With matrixRows = 10 that is row 13.
            sheetData.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) buildFooterRow()
            });
            SheetProperties sheetProperties = new SheetProperties()
            {
                CodeName = (StringValue)"Budget"
            };
            // The sheet has 3 + matrixRows rows, because 2 headers, 1 totals row, matrixRows − 1
            // data rows and 1 footer add up to that count. With matrixRows = 10 the dimension is
            // A1:O13.
            SheetDimension sheetDimension = new SheetDimension()
            {
                Reference = (StringValue)string.Format("A1:O{0}", (object)(3U + this.matrixRows))
            };
            SheetViews sheetViews = new SheetViews(new OpenXmlElement[1]
            {
        (OpenXmlElement) new SheetView(new OpenXmlElement[1]
        {
          (OpenXmlElement) new Selection()
          {
            // Opens with the cursor on C4, the first editable data cell.
            ActiveCell = (StringValue) "C4",
            SequenceOfReferences = new ListValue<StringValue>()
            {
              InnerText = "C4"
            }
          }
        })
        {
          TabSelected = (BooleanValue) true,
          ZoomScaleNormal = (UInt32Value) 100U,
          WorkbookViewId = (UInt32Value) 0U
        }
            });
            SheetFormatProperties sheetFormatProperties = new SheetFormatProperties()
            {
                DefaultRowHeight = (DoubleValue)15.0,
                DyDescent = (DoubleValue)0.25
            };
            // A false flag removes the restriction, so users of the protected sheet may still
            // format, insert and delete rows and columns and select locked cells. The password is
            // stored only as a salted SHA-512 hash with 100000 iterations.
            SheetProtection sheetProtection = new SheetProtection()
            {
                Sheet = (BooleanValue)true,
                FormatColumns = (BooleanValue)false,
                FormatRows = (BooleanValue)false,
                InsertColumns = (BooleanValue)false,
                InsertRows = (BooleanValue)false,
                DeleteColumns = (BooleanValue)false,
                DeleteRows = (BooleanValue)false,
                SelectLockedCells = (BooleanValue)false,
                AlgorithmName = (StringValue)"SHA-512",
                HashValue = (Base64BinaryValue)"TccLZLs+nBKt0wwKVS2/q8H8kPZHFqAx0wGEgKJVxe/yz2qIFRb6jU1oxp3mtO80HeKrvVCt8+dTUnLgNwCh5A==",
                SaltValue = (Base64BinaryValue)"jr9TEaMrdwgIWfpSxPHRSg==",
                SpinCount = (UInt32Value)100000U
            };
            // Lets the first header row's title span columns B through N.
            MergeCells mergeCells = new MergeCells(new OpenXmlElement[1]
            {
        (OpenXmlElement) new MergeCell()
        {
          Reference = (StringValue) "B1:N1"
        }
            })
            {
                Count = (UInt32Value)1U
            };
            // The range C4:N{2 + matrixRows} covers only the data rows, excluding totals and
            // footer. With matrixRows = 10 it is C4:N12.
            DataValidations dataValidations = new DataValidations(new OpenXmlElement[1]
            {
        (OpenXmlElement) new DataValidation(new OpenXmlElement[1]
        {
          (OpenXmlElement) new Formula1()
          {
            // The formula is written for C4 and is applied relative to each cell in the range.
            // Each entry must be a number that is zero or more, while blank cells are allowed by
            // AllowBlank.
            Text = "AND(ISNUMBER(C4),N(C4) >= 0)"
          }
        })
        {
          Type = (EnumValue<DataValidationValues>) DataValidationValues.Custom,
          AllowBlank = (BooleanValue) true,
          ShowInputMessage = (BooleanValue) true,
          ShowErrorMessage = (BooleanValue) true,
          SequenceOfReferences = new ListValue<StringValue>()
          {
            InnerText = string.Format("C4:N{0}", (object) (2U + this.matrixRows))
          }
        }
            })
            {
                Count = (UInt32Value)1U
            };
            PageMargins pageMargins = new PageMargins()
            {
                Left = (DoubleValue)0.7,
                Right = (DoubleValue)0.7,
                Top = (DoubleValue)0.75,
                Bottom = (DoubleValue)0.75,
                Header = (DoubleValue)0.3,
                Footer = (DoubleValue)0.3
            };
            // Prints in landscape orientation. Id points at the rId1 relationship of this
            // worksheet part.
            PageSetup pageSetup = new PageSetup()
            {
                PaperSize = (UInt32Value)9U,
                Orientation = (EnumValue<OrientationValues>)OrientationValues.Landscape,
                VerticalDpi = (UInt32Value)0U,
                Id = (StringValue)"rId1"
            };
            // Declaring x14ac as Ignorable lets readers that don't know that namespace skip
            // attributes such as DyDescent on the sheet format properties.
            worksheetPart.Worksheet = new Worksheet()
            {
                MCAttributes = new MarkupCompatibilityAttributes()
                {
                    Ignorable = (StringValue)"x14ac"
                }
            };
            worksheetPart.Worksheet.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            worksheetPart.Worksheet.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            worksheetPart.Worksheet.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");
            // SpreadsheetML requires worksheet children in a fixed sequence: sheetPr, dimension,
            // sheetViews, sheetFormatPr, cols, sheetData, sheetProtection, mergeCells,
            // dataValidations, pageMargins, pageSetup. Appending them in a different order
            // produces a file that fails schema validation.
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) sheetProperties
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) sheetDimension
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) sheetViews
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) sheetFormatProperties
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) columns
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) sheetData
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) sheetProtection
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) mergeCells
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) dataValidations
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) pageMargins
            });
            worksheetPart.Worksheet.Append((OpenXmlElement[])new OpenXmlElement[1]
            {
        (OpenXmlElement) pageSetup
            });
        }
    }
}
