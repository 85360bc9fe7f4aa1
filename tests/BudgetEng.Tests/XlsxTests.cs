/*
 * Checks writing a budget to an xlsx template with GenerateXlsxFile and reading it back with
 * LoadXlsxFile. Some tests edit the sheet XML inside the zip to imitate files changed by a
 * spreadsheet program. The reader must refuse wrong names and unfit values with a message, and
 * must accept rows and cells that are left out.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using BudgetEng;
using Xunit;

public class XlsxTests : IDisposable
{
    static readonly object[] Names = { "Vendite", "Acquisti", "Personale" };
    /// <summary>
    /// Each test runs on a new instance with its own random file name, so tests never share a file;
    /// Dispose deletes it.
    /// </summary>
    readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

    public void Dispose()
    {
        File.Delete(fileName);
    }

    Eng Exported()
    {
        var eng = new Eng(12000, Names.Length);
        eng.SetValue(2, 3, 1500);
        eng.GenerateXlsxFile(fileName, "Budget 2026", "Conto", Names);
        return eng;
    }

    [Fact]
    public void ExportedTemplateLoadsBackTheSameGrid()
    {
        var eng = Exported();
        var loaded = new Eng(0, Names.Length);

        // Names are matched ignoring case and surrounding spaces, so "conto " and " Personale"
        // still fit.
        Assert.Equal("", loaded.LoadXlsxFile(fileName, "Budget 2026", "conto ", new object[] { "vendite", "Acquisti", " Personale" }));

        Assert.Equal(eng.GetContent(false, true), loaded.GetContent(false, true));
    }

    [Fact]
    public void ReaderRefusesATemplateThatDoesNotFit()
    {
        Exported();
        var loaded = new Eng(0, Names.Length);

        // Each mismatch is returned as a message rather than thrown: a wrong row name, a wrong
        // dimension name, and a row count that differs from the file.
        Assert.Equal("Nome della dimensione 1 errato.\nAtteso: Costi\nLetto: Acquisti",
            loaded.LoadXlsxFile(fileName, "", "Conto", new object[] { "Vendite", "Costi", "Personale" }));
        Assert.Equal("Il nome della dimensione non è corretto.\nAtteso: 'Reparto'\nLetto: 'Conto'",
            loaded.LoadXlsxFile(fileName, "", "Reparto", Names));
        Assert.Equal("Dimensione region Budget errata (attese 2 righe)",
            loaded.LoadXlsxFile(fileName, "", "Conto", new object[] { "Vendite", "Acquisti" }));
        // After only refused loads, the budget keeps its starting zero.
        Assert.Equal(0m, loaded.GetValue(0, 0));
    }

    void SetCellInFile(string cellReference, string value)
    {
        // Replaces the text of the v element that directly follows the opening tag of the cell
        // whose r attribute is cellReference.
        EditSheetInFile(xml => Regex.Replace(xml, "(r=\"" + cellReference + "\"[^>]*><x:v>)[^<]*", "${1}" + value));
    }

    void EditSheetInFile(Func<string, string> edit)
    {
        using (var zip = ZipFile.Open(fileName, ZipArchiveMode.Update))
        {
            var entry = zip.GetEntry("xl/worksheets/sheet1.xml");
            string xml;
            using (var reader = new StreamReader(entry.Open()))
                xml = reader.ReadToEnd();
            xml = edit(xml);
            // The sheet part is read fully before its entry is deleted, and then a new entry with
            // the same name is written with the edited XML.
            entry.Delete();
            using (var writer = new StreamWriter(zip.CreateEntry("xl/worksheets/sheet1.xml").Open()))
                writer.Write(xml);
        }
    }

    [Fact]
    public void ReaderRefusesValuesThatAreNotWholeOrDoNotAddUp()
    {
        Exported();
        var loaded = new Eng(0, Names.Length);

        // A decimal in a detail cell is refused, and the message gives its position as (3,3).
        SetCellInFile("D5", "12.5");
        Assert.Equal("Contenuto della cella (3,3) non intero: '12.5' .", loaded.LoadXlsxFile(fileName, "", "Conto", Names));

        SetCellInFile("D5", "12");
        // A whole but different value passes the first check, but its row no longer adds up to the
        // total stored in the file.
        Assert.StartsWith("Totale della riga 2 non corrispondente: ", loaded.LoadXlsxFile(fileName, "", "Conto", Names));
    }

    [Fact]
    public void ReaderFindsRowsAndCellsByTheirReference()
    {
        var eng = new Eng(12000, Names.Length);
        eng.SetValue(1, 2, 0);
        eng.GenerateXlsxFile(fileName, "Budget 2026", "Conto", Names);
        // A spreadsheet program leaves out the rows and cells that hold nothing.
        EditSheetInFile(xml => Regex.Replace(xml, "<x:row r=\"1\".*?</x:row>|<x:c r=\"D4\"[^>]*>.*?</x:c>", ""));
        var loaded = new Eng(0, Names.Length);

        Assert.Equal("", loaded.LoadXlsxFile(fileName, "", "Conto", Names));
        Assert.Equal(eng.GetContent(false, true), loaded.GetContent(false, true));
    }
}
