/*
 * Shows a budget making a round trip through a spreadsheet file. The program builds a 12000 budget
 * over three named rows and sets row 1, month 3 to 500. It writes the budget to a temporary xlsx
 * file, then loads that file into a fresh zero budget and prints both grids.
 */
using System;
using System.IO;
using BudgetEng;

namespace Example
{
    class Program
    {
        static void Main()
        {
            var names = new object[] { "Vendite", "Acquisti", "Personale" };
            var fileName = Path.Combine(Path.GetTempPath(), "budget.xlsx");

            var budget = new Eng(12000, names.Length);
            budget.SetValue(1, 3, 500);
            budget.GenerateXlsxFile(fileName, "Budget 2026", "Conto", names);
            Console.WriteLine("Budget (" + fileName + "):");
            // GetContent ends each row with '\r', so replacing it with '\n' prints one grid row
            // per console line.
            Console.WriteLine(budget.GetContent(false, true).Replace('\r', '\n'));

            var loaded = new Eng(0, names.Length);
            var message = loaded.LoadXlsxFile(fileName, "Budget 2026", "Conto", names);
            // LoadXlsxFile returns an empty string on success; otherwise it returns the reason the
            // file did not fit, which is printed after the colon.
            Console.WriteLine("Caricato dal file" + (message == "" ? ":" : ": " + message));
            Console.WriteLine(loaded.GetContent(false, true).Replace('\r', '\n'));
        }
    }
}
