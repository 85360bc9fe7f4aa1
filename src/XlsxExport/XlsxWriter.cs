/*
 * Writes an .xlsx workbook package to a file from a caption, a dimension name, a list of dimension
 * labels and a decimal grid. The constructor only captures these inputs and caches the grid's row
 * and column counts. CreatePackage then opens a new package and passes it to CreateParts, which
 * adds each part in a fixed order, fills each one through its Generate method, and sets the
 * package properties last. The extended-properties method builds its XML tree detached in memory
 * and attaches it to the part as its root in one step.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace BudgetEng.XlsxExport
{
    public partial class XlsxWriter
    {
        private readonly string caption;
        private readonly string dimName;
        private readonly string[] dimNames;
        /// <summary>
        /// The array is held by reference, not copied, so changes the caller makes to it before
        /// CreatePackage runs show up here.
        /// </summary>
        private readonly decimal[,] matrix;
        /// <summary>
        /// Cached from GetLength(0) and GetLength(1); a grid declared as new decimal[3,4] gives 3
        /// rows and 4 columns.
        /// </summary>
        private readonly uint matrixRows;
        private readonly uint matrixCols;

        private const int SsTitolo = 0;
        private const int SsNomeDimensione = 1;
        private const int SsPrimaDimensione = 2;

        /// <summary>
        /// matrix is the whole grid, totals row and column included.
        /// </summary>
        public XlsxWriter(string caption, string dimName, string[] dimNames, decimal[,] matrix)
        {
            this.caption = caption;
            this.dimName = dimName;
            this.dimNames = dimNames;
            this.matrix = matrix;
            // GetLength throws NullReferenceException when matrix is null, so a null grid fails
            // here; the other arguments are stored without checks.
            this.matrixRows = (uint)matrix.GetLength(0);
            this.matrixCols = (uint)matrix.GetLength(1);
        }

        // Creates an SpreadsheetDocument.
        public void CreatePackage(string filePath)
        {
            // Disposing the package at the end of this block closes it and writes all parts to
            // filePath, so every part has to be added inside it.
            using (SpreadsheetDocument package = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook))
            {
                CreateParts(package);
            }
        }

        // Adds child parts and generates content of the specified part.
        private void CreateParts(SpreadsheetDocument document)
        {
            // Relationship ids are scoped to the part that owns them, so "rId3" on the package
            // does not clash with "rId3" on the workbook part below.
            ExtendedFilePropertiesPart extendedFilePropertiesPart1 = document.AddNewPart<ExtendedFilePropertiesPart>("rId3");
            GenerateExtendedFilePropertiesPart1Content(extendedFilePropertiesPart1);

            // The workbook part must exist before the styles, theme, worksheet, calculation chain
            // and shared string parts, because they are all added to it. Within it the ids rId1 to
            // rId5 are each used once and must stay distinct.
            WorkbookPart workbookPart1 = document.AddWorkbookPart();
            GenerateWorkbookPart1Content(workbookPart1);

            WorkbookStylesPart workbookStylesPart1 = workbookPart1.AddNewPart<WorkbookStylesPart>("rId3");
            GenerateWorkbookStylesPart1Content(workbookStylesPart1);

            ThemePart themePart1 = workbookPart1.AddNewPart<ThemePart>("rId2");
            GenerateThemePart1Content(themePart1);

            WorksheetPart worksheetPart1 = workbookPart1.AddNewPart<WorksheetPart>("rId1");
            GenerateWorksheetPart1Content(worksheetPart1);

            SpreadsheetPrinterSettingsPart spreadsheetPrinterSettingsPart1 = worksheetPart1.AddNewPart<SpreadsheetPrinterSettingsPart>("rId1");
            GenerateSpreadsheetPrinterSettingsPart1Content(spreadsheetPrinterSettingsPart1);

            CalculationChainPart calculationChainPart1 = workbookPart1.AddNewPart<CalculationChainPart>("rId5");
            GenerateCalculationChainPart1Content(calculationChainPart1);

            SharedStringTablePart shareStringPart = workbookPart1.AddNewPart<SharedStringTablePart>("rId4");
            GenerateSharedStringTablePart1Content(shareStringPart);

            // Runs after every part has been added to the package.
            SetPackageProperties(document);
        }

        // Generates content of extendedFilePropertiesPart1.
        private void GenerateExtendedFilePropertiesPart1Content(ExtendedFilePropertiesPart extendedFilePropertiesPart1)
        {
            DocumentFormat.OpenXml.ExtendedProperties.Properties properties1 = new DocumentFormat.OpenXml.ExtendedProperties.Properties();
            // Declares the vt prefix once on the root, so the variant-type elements below can use
            // it.
            properties1.AddNamespaceDeclaration("vt", "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");
            DocumentFormat.OpenXml.ExtendedProperties.Application application1 = new DocumentFormat.OpenXml.ExtendedProperties.Application();
            application1.Text = "Microsoft Excel";
            DocumentFormat.OpenXml.ExtendedProperties.DocumentSecurity documentSecurity1 = new DocumentFormat.OpenXml.ExtendedProperties.DocumentSecurity();
            documentSecurity1.Text = "0";
            DocumentFormat.OpenXml.ExtendedProperties.ScaleCrop scaleCrop1 = new DocumentFormat.OpenXml.ExtendedProperties.ScaleCrop();
            scaleCrop1.Text = "false";

            DocumentFormat.OpenXml.ExtendedProperties.HeadingPairs headingPairs1 = new DocumentFormat.OpenXml.ExtendedProperties.HeadingPairs();

            DocumentFormat.OpenXml.VariantTypes.VTVector vtVector1 = new DocumentFormat.OpenXml.VariantTypes.VTVector() { BaseType = DocumentFormat.OpenXml.VariantTypes.VectorBaseValues.Variant, Size = (UInt32Value)4U };

            DocumentFormat.OpenXml.VariantTypes.Variant variant1 = new DocumentFormat.OpenXml.VariantTypes.Variant();
            DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR1 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
            vTLPSTR1.Text = "Fogli di lavoro";

            variant1.Append(vTLPSTR1);

            DocumentFormat.OpenXml.VariantTypes.Variant variant2 = new DocumentFormat.OpenXml.VariantTypes.Variant();
            DocumentFormat.OpenXml.VariantTypes.VTInt32 vTInt321 = new DocumentFormat.OpenXml.VariantTypes.VTInt32();
            vTInt321.Text = "1";

            variant2.Append(vTInt321);

            DocumentFormat.OpenXml.VariantTypes.Variant variant3 = new DocumentFormat.OpenXml.VariantTypes.Variant();
            DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR2 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
            vTLPSTR2.Text = "Intervalli denominati";

            variant3.Append(vTLPSTR2);

            DocumentFormat.OpenXml.VariantTypes.Variant variant4 = new DocumentFormat.OpenXml.VariantTypes.Variant();
            DocumentFormat.OpenXml.VariantTypes.VTInt32 vTInt322 = new DocumentFormat.OpenXml.VariantTypes.VTInt32();
            vTInt322.Text = "1";

            variant4.Append(vTInt322);

            vtVector1.Append(variant1);
            vtVector1.Append(variant2);
            vtVector1.Append(variant3);
            vtVector1.Append(variant4);

            headingPairs1.Append(vtVector1);

            DocumentFormat.OpenXml.ExtendedProperties.TitlesOfParts titlesOfParts1 = new DocumentFormat.OpenXml.ExtendedProperties.TitlesOfParts();

            // Size must equal the number of strings appended below, which is two. Both titles use
            // the same text.
            DocumentFormat.OpenXml.VariantTypes.VTVector vtVector2 = new DocumentFormat.OpenXml.VariantTypes.VTVector() { BaseType = DocumentFormat.OpenXml.VariantTypes.VectorBaseValues.Lpstr, Size = (UInt32Value)2U };
            DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR3 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
            vTLPSTR3.Text = "Budget";
            DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR4 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
            vTLPSTR4.Text = "Budget";

            vtVector2.Append(vTLPSTR3);
            vtVector2.Append(vTLPSTR4);

            titlesOfParts1.Append(vtVector2);
            DocumentFormat.OpenXml.ExtendedProperties.Company company1 = new DocumentFormat.OpenXml.ExtendedProperties.Company();
            company1.Text = "Example Company";
            DocumentFormat.OpenXml.ExtendedProperties.LinksUpToDate linksUpToDate1 = new DocumentFormat.OpenXml.ExtendedProperties.LinksUpToDate();
            linksUpToDate1.Text = "false";
            DocumentFormat.OpenXml.ExtendedProperties.SharedDocument sharedDocument1 = new DocumentFormat.OpenXml.ExtendedProperties.SharedDocument();
            sharedDocument1.Text = "false";
            DocumentFormat.OpenXml.ExtendedProperties.HyperlinksChanged hyperlinksChanged1 = new DocumentFormat.OpenXml.ExtendedProperties.HyperlinksChanged();
            hyperlinksChanged1.Text = "false";
            DocumentFormat.OpenXml.ExtendedProperties.ApplicationVersion applicationVersion1 = new DocumentFormat.OpenXml.ExtendedProperties.ApplicationVersion();
            applicationVersion1.Text = "16.0300";

            // The elements above are built unattached and linked to the root only here; the order
            // of these calls sets their order in the saved XML.
            properties1.Append(application1);
            properties1.Append(documentSecurity1);
            properties1.Append(scaleCrop1);
            properties1.Append(headingPairs1);
            properties1.Append(titlesOfParts1);
            properties1.Append(company1);
            properties1.Append(linksUpToDate1);
            properties1.Append(sharedDocument1);
            properties1.Append(hyperlinksChanged1);
            properties1.Append(applicationVersion1);

            // Setting the root makes this tree the part's content; it is saved when CreatePackage
            // disposes the package.
            extendedFilePropertiesPart1.Properties = properties1;
        }

    }
}
