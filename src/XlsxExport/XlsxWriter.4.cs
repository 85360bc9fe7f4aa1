/*
 * Fills in three parts of an XLSX package for this partial class: the calculation chain for sheet
 * 1, the shared string table, and the package metadata. The chain and the string table both depend
 * on the instance fields matrixRows, caption, dimName and dimNames, so those must be set before
 * either generator runs. Each generator builds its element tree fully and then attaches it to the
 * part passed in.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BudgetEng.XlsxExport
{
    public partial class XlsxWriter
    {
        // Generates content of calculationChainPart1.
        private void GenerateCalculationChainPart1Content(CalculationChainPart calculationChainPart)
        {
            // The order of appends is the order the cells are stored in the chain, and the chain
            // is written in exactly this sequence.
            CalculationChain calculationChain = new CalculationChain();
            // D2 opens a new level (NewLevel), and E2 through N2 are flagged InChildChain, so the
            // eleven cells D2..N2 of row 2 form one child chain.
            calculationChain.Append(new CalculationCell() { CellReference = "D2", SheetId = 1, NewLevel = true });
            calculationChain.Append(new CalculationCell() { CellReference = "E2", SheetId = 1, InChildChain = true });
            calculationChain.Append(new CalculationCell() { CellReference = "F2", SheetId = 1, InChildChain = true });
            calculationChain.Append(new CalculationCell() { CellReference = "G2", SheetId = 1, InChildChain = true });
            calculationChain.Append(new CalculationCell() { CellReference = "H2", SheetId = 1, InChildChain = true });
            calculationChain.Append(new CalculationCell() { CellReference = "I2", SheetId = 1, InChildChain = true });
            calculationChain.Append(new CalculationCell() { CellReference = "J2", SheetId = 1, InChildChain = true });
            calculationChain.Append(new CalculationCell() { CellReference = "K2", SheetId = 1, InChildChain = true });
            calculationChain.Append(new CalculationCell() { CellReference = "L2", SheetId = 1, InChildChain = true });
            calculationChain.Append(new CalculationCell() { CellReference = "M2", SheetId = 1, InChildChain = true });
            calculationChain.Append(new CalculationCell() { CellReference = "N2", SheetId = 1, InChildChain = true });
            // Adds column B for rows 4 onward, one per matrix row after the first; with matrixRows
            // = 3, i runs 0 and 1, giving B4 and B5. With matrixRows of 1 or less, no cell is
            // added.
            for (int i = 0; i < (matrixRows - 1); i++)
            {
                calculationChain.Append(new CalculationCell() { CellReference = String.Format("B{0}", (4 + i)), SheetId = 1 });
            }
            // Row 3 entries have no level flags, and N3 is deliberately listed before M3.
            calculationChain.Append(new CalculationCell() { CellReference = "B3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "C3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "D3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "E3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "F3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "G3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "H3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "I3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "J3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "K3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "L3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "N3", SheetId = 1 });
            calculationChain.Append(new CalculationCell() { CellReference = "M3", SheetId = 1 });

            // Assigning the root element attaches the whole built chain to the part.
            calculationChainPart.CalculationChain = calculationChain;
        }
        // Generates content of sharedStringTablePart1.
        private void GenerateSharedStringTablePart1Content(SharedStringTablePart sharedStringTablePart)
        {
            // Count and UniqueCount are both set to 1 + matrixRows. Shared strings are referenced
            // by position, so caption is index 0, dimName index 1, and the entries of dimNames
            // start at index 2.
            uint count = 1 + matrixRows;
            SharedStringTable sharedStringTable = new SharedStringTable() { Count = count, UniqueCount = count };
            sharedStringTable.Append(new SharedStringItem(new Text(caption)));
            sharedStringTable.Append(new SharedStringItem(new Text(dimName)));

            // One string is added per entry in dimNames, in enumeration order.
            foreach (var _dimName in dimNames)
            {
                sharedStringTable.Append(new SharedStringItem(new Text(_dimName)));
            }

            sharedStringTablePart.SharedStringTable = sharedStringTable;
        }
        private void SetPackageProperties(OpenXmlPackage document)
        {
            document.PackageProperties.Title = "Gestione Budget - Dranotra Evolution";
            document.PackageProperties.LastModifiedBy = "Dranotra Evolution";
            document.PackageProperties.Creator = "Dranotra Evolution";
            // Created and Modified each read the local clock separately, so the two timestamps can
            // differ slightly.
            document.PackageProperties.Created = System.DateTime.Now;
            document.PackageProperties.Modified = System.DateTime.Now;
        }
    }
}
