namespace BudgetEng.XlsxExport
{
    /// <summary>
    /// Cell format indexes of the template's stylesheet that follow the grid's own formats 1 to 10.
    /// </summary>
    internal static class TemplateStyles
    {
        internal const uint FORMULAF_XL = 11;
        internal const uint YELLOW_FILL = 12;
    }

    /// <summary>
    /// The flag written as a number in A1 of the template.
    /// </summary>
    internal enum CellContents
    {
        FormulaFlagNone
    }
}
