/*
 * Checks the budget grid of Eng through its public calls. Row 0 and column 0 hold totals, and rows
 * 1..RowCount and months 1..12 hold details. The tests cover how a budget is spread at
 * construction, how edits to details, line totals, the budget total and percentages move the other
 * cells, and row insertion and removal. They also cover undo, the tab-separated content and the
 * errors raised on bad input. Most tests end with AssertBalanced, which every edit must leave
 * true.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BudgetEng;
using Xunit;

// Eng keeps its calculation mode in a static property, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngTests
{
    /// <summary>
    /// Twelve boxed decimal zeros, one monthly share per month, so every share list passed to Eng
    /// has the twelve entries it requires.
    /// </summary>
    static readonly object[] Months = Enumerable.Repeat((object)0m, 12).ToArray();

    /// <summary>
    /// Clones Months so the shared static array is never changed; Shares(0.5m, 0.5m) gives 0.5 for
    /// months 1 and 2 and 0 for the other ten.
    /// </summary>
    static object[] Shares(params decimal[] firstMonths)
    {
        var shares = (object[])Months.Clone();
        for (int i = 0; i < firstMonths.Length; i++) shares[i] = firstMonths[i];
        return shares;
    }

    /// <summary>
    /// Shared with SubBudgetTests to check the invariants every edit must keep: each line agrees
    /// with its total and every cell is a whole number.
    /// </summary>
    internal static void AssertBalanced(Eng eng)
    {
        // The bounds are inclusive because index 0 is the totals row or column, so RowCount + 1
        // rows and ColCount + 1 columns are checked.
        for (int r = 0; r <= eng.RowCount; r++)
            Assert.True(eng.Riga(r).IsBalanced, "riga " + r + ": " + eng.Riga(r).Unbalance);
        for (int c = 0; c <= eng.ColCount; c++)
            Assert.True(eng.Colonna(c).IsBalanced, "colonna " + c + ": " + eng.Colonna(c).Unbalance);
        // A value that equals its own rounding is whole, so this fails on any fractional cell left
        // by a spread.
        for (int r = 0; r <= eng.RowCount; r++)
            for (int c = 0; c <= eng.ColCount; c++)
                Assert.Equal(Math.Round(eng.GetValue(r, c)), eng.GetValue(r, c));
    }

    [Fact]
    public void EvenBudgetIsSpreadInWholeUnits()
    {
        var eng = new Eng(1000, 3);

        Assert.Equal(1000m, eng.GetValue(0, 0));
        Assert.Equal(3, eng.RowCount);
        Assert.Equal(12, eng.ColCount);
        AssertBalanced(eng);

        // A refresh delegate registered by a screen does not change how a budget starts.
        var setRefreshUI = typeof(Eng).GetMethod("SetRefreshUIDelegate", BindingFlags.NonPublic | BindingFlags.Static);
        // SetRefreshUIDelegate is non-public and static, so it is reached by reflection and sets
        // state shared by every Eng in the process.
        setRefreshUI.Invoke(null, new object[] { (Action)(() => { }) });
        try
        {
            Assert.Equal(1000m, new Eng(1000, 3).GetValue(0, 0));
        }
        finally
        {
            // Resets the delegate to null even if the assertion fails, so later tests see no
            // registered refresh delegate.
            setRefreshUI.Invoke(null, new object[] { null });
        }
    }

    [Fact(Timeout = 60000)]
    public async Task MonthlySharesSpreadTheBudget()
    {
        // With shares of 0.5 and 0.5 and none after, 1000 goes 500 to month 1, 500 to month 2 and
        // 0 to month 3. Each of the two rows gets half of a month, so row 2, month 2 is 250.
        var eng = new Eng(1000, 2, Shares(0.5m, 0.5m));

        Assert.Equal(500m, eng.GetValue(0, 1));
        Assert.Equal(500m, eng.GetValue(0, 2));
        Assert.Equal(0m, eng.GetValue(0, 3));
        Assert.Equal(250m, eng.GetValue(2, 2));
        AssertBalanced(eng);

        // The last month with a share takes all that is left, 849, which ends in 9.
        var nine = await Task.Run(() => new Eng(1000, 2, Shares(0.151m, 0.849m)));
        Assert.Equal(849m, nine.GetValue(0, 2));
        AssertBalanced(nine);
    }

    [Fact]
    public void WrongMonthlySharesAreRefused()
    {
        // The three refusals are: a negative share, even though 1.5 and -0.5 add up to 1; only two
        // shares instead of one per month; and shares adding up to 0.5 rather than 100%.
        Assert.Equal("Le percentuali di colonna non possono essere negative",
            Assert.Throws<Exception>(() => new Eng(1000, 2, Shares(1.5m, -0.5m))).Message);
        Assert.Equal("Le percentuli di colonna non sono quante le colonne",
            Assert.Throws<Exception>(() => new Eng(1000, 2, new object[] { 0.5, 0.5 })).Message);
        Assert.Equal("La somma delle percenutali di colonna non fa 100%",
            Assert.Throws<Exception>(() => new Eng(1000, 2, Shares(0.5m))).Message);
    }

    [Fact]
    public void LoadedValuesGetTheirTotals()
    {
        // Each inner array is one detail row of twelve months. The totals are derived: 1+…+12 = 78
        // per row, 156 overall, and month 5 is 5 + 8 = 13.
        var eng = new Eng(new object[,] {
            { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 },
            { 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 } });

        Assert.Equal(156m, eng.GetValue(0, 0));
        Assert.Equal(78m, eng.GetValue(1, 0));
        Assert.Equal(13m, eng.GetValue(0, 5));
        Assert.Equal(5m, eng.GetValue(1, 5));
        AssertBalanced(eng);
    }

    [Fact]
    public void LoadedValuesWithSharesNeedTwelveMonths()
    {
        var eng = new Eng(new object[,] { { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 } }, Shares(1m));
        Assert.Equal(78m, eng.GetValue(0, 0));

        // A grid of three months is refused when shares are given, even with three shares that add
        // up to 1.
        var ex = Assert.Throws<Exception>(() => new Eng(new object[,] { { 1, 2, 3 } }, new object[] { 0.2, 0.3, 0.5 }));
        Assert.Equal("La dimensione dei mesi non ha 12 colonne!", ex.Message);
    }

    [Fact]
    public void DetailEditMovesItsTotals()
    {
        var eng = new Eng(1200, 3);
        var oldCell = eng.GetValue(1, 1);

        Assert.True(eng.SetValue(1, 1, 250));

        // The old detail is whatever the even spread put there, so the expected totals are shifted
        // by the change instead of a fixed number. Row 1 starts at 1200 / 3 = 400 and month 1 at
        // 1200 / 12 = 100.
        var delta = 250m - oldCell;
        Assert.Equal(250m, eng.GetValue(1, 1));
        Assert.Equal(400m + delta, eng.GetValue(1, 0));
        Assert.Equal(100m + delta, eng.GetValue(0, 1));
        Assert.Equal(1200m + delta, eng.GetValue(0, 0));
        AssertBalanced(eng);
    }

    [Fact]
    public void RowTotalEditIsSpreadOverItsMonths()
    {
        var eng = new Eng(1200, 3);

        // A new row total is split across its months in whole units: 100 over 12 gives four months
        // of 9 and eight of 8.
        Assert.True(eng.SetValue(2, 0, 100));

        Assert.Equal(100m, eng.GetValue(2, 0));
        for (int c = 1; c <= 12; c++)
            Assert.InRange(eng.GetValue(2, c), 8m, 9m);
        Assert.Equal(400m, eng.GetValue(1, 0));
        // The other rows keep their 400, so the budget total follows the edited row: 400 + 100 +
        // 400 = 900.
        Assert.Equal(900m, eng.GetValue(0, 0));
        AssertBalanced(eng);
    }

    [Fact(Timeout = 60000)]
    public async Task MonthTotalEditEndsBalanced()
    {
        var eng = new Eng(new object[,] {
            { 1034, 1033, 1033, 1039, 1039, 1034, 1034, 1034, 3207, 1034, 1034, 1034 },
            { 1034, 1035, 1035, 1029, 1035, 1035, 1035, 1035, 9294, 4522, 1035, 1035 },
            { 1035, 1035, 1035, 1035, 1029, 1035, 1035, 1035, 3210, 1035, 1035, 1035 } });

        // The month-11 total drops from 3104 to 95 across three rows whose details vary. Month 12
        // is still 1034 + 1035 + 1035 = 3104 afterwards, and every line must still balance in
        // whole units.
        Assert.True(await Task.Run(() => eng.SetValue(0, 11, 95)));

        Assert.Equal(95m, eng.GetValue(0, 11));
        Assert.Equal(3104m, eng.GetValue(0, 12));
        AssertBalanced(eng);
    }

    [Fact]
    public void NegativeValueIsRefused()
    {
        var eng = new Eng(1200, 3);
        var before = eng.GetContent(true, true);

        // A negative value returns false and leaves the grid unchanged, and it adds no undo step.
        Assert.False(eng.SetValue(1, 1, -1));
        Assert.Equal(before, eng.GetContent(true, true));
        Assert.False(eng.CanUndo);
    }

    [Fact]
    public void BudgetTotalEditScalesTheGrid()
    {
        var eng = new Eng(1200, 3);

        // Doubling the budget total from 1200 to 2400 doubles each line: each month total becomes
        // 200 and row 3 becomes 800.
        Assert.True(eng.SetValue(0, 0, 2400));

        Assert.Equal(2400m, eng.GetValue(0, 0));
        Assert.Equal(200m, eng.GetValue(0, 7));
        Assert.Equal(800m, eng.GetValue(3, 0));
        AssertBalanced(eng);

        // A zero budget total is accepted and empties the month totals and the details alike.
        Assert.True(eng.SetValue(0, 0, 0));
        Assert.Equal(0m, eng.GetValue(0, 3));
        Assert.Equal(0m, eng.GetValue(2, 3));
    }

    [Fact]
    public void PercentageOfADetailKeepsTheBudgetTotal()
    {
        var eng = new Eng(1200, 3);

        // OnRowTotal sets the detail to a share of its row total: 0.5 × 400 = 200. Row 1 and the
        // budget total keep their values.
        eng.SetPercentage(1, 1, 0.5, PercentageKind.OnRowTotal);
        Assert.Equal(0.5, eng.GetPercentage(1, 1, PercentageKind.OnRowTotal));
        Assert.Equal(200m, eng.GetValue(1, 1));

        Assert.Equal(1200m, eng.GetValue(0, 0));
        Assert.Equal(400m, eng.GetValue(1, 0));
        AssertBalanced(eng);

        var other = new Eng(1200, 3);
        // OnColumnTotal uses the month total instead: 0.5 × 100 = 50 in month 3, with the budget
        // total still 1200.
        other.SetPercentage(2, 3, 0.5, PercentageKind.OnColumnTotal);
        Assert.Equal(50m, other.GetValue(2, 3));
        Assert.Equal(1200m, other.GetValue(0, 0));
        AssertBalanced(other);
    }

    [Fact]
    public void PercentageOfALineTotalIsTakenOnTheBudgetTotal()
    {
        var eng = new Eng(1200, 3);

        // For a row total there is no wider row, so the share is taken of the budget total: 0.5 ×
        // 1200 = 600.
        eng.SetPercentage(1, 0, 0.5, PercentageKind.OnRowTotal);
        Assert.Equal(600m, eng.GetValue(1, 0));

        // For a month total the share is also taken of the budget total: 0.25 × 1200 = 300.
        eng.SetPercentage(0, 1, 0.25, PercentageKind.OnColumnTotal);
        Assert.Equal(300m, eng.GetValue(0, 1));

        Assert.Equal(1200m, eng.GetValue(0, 0));
        AssertBalanced(eng);
    }

    [Fact]
    public void WrongPercentagesAreRefused()
    {
        var eng = new Eng(1200, 3);

        Assert.Equal("La % deve essere compresa tra 0% e 100%",
            Assert.Throws<Exception>(() => eng.SetPercentage(1, 1, 1.5, PercentageKind.OnRowTotal)).Message);
        Assert.Equal("Non si può impostare una % sul totale del budget",
            Assert.Throws<Exception>(() => eng.SetPercentage(0, 0, 0.5, PercentageKind.OnBudgetTotal)).Message);
    }

    [Fact]
    public void RowCodeAndDescription()
    {
        var eng = new Eng(1200, 3);

        eng.SetCodice(2, "001");
        eng.SetDescrizione(2, "Vendite");

        Assert.Equal("001", eng.GetCodice(2));
        Assert.Equal("Vendite", eng.GetDescrizione(2));
        Assert.Null(eng.GetCodice(1));
    }

    [Fact]
    public void RowsAreAddedAndRemoved()
    {
        var eng = new Eng(1200, 2);
        eng.SetCodice(2, "B");

        // LineAdd(1, …) inserts the new row just after row 1, so it becomes row 2 and the old row
        // 2 moves to row 3. The new row starts at zero and the budget total stays 1200.
        eng.LineAdd(1, "N", "Nuova");

        Assert.Equal(3, eng.RowCount);
        Assert.Equal("N", eng.GetCodice(2));
        Assert.Equal("Nuova", eng.GetDescrizione(2));
        Assert.Equal("B", eng.GetCodice(3));
        Assert.Equal(0m, eng.GetValue(2, 0));
        Assert.Equal(1200m, eng.GetValue(0, 0));

        // Removing row 1 drops its 600, so the budget total becomes 600, each month 600 / 12 = 50,
        // and row "N" moves up to index 1.
        eng.LineRemove(1);

        Assert.Equal(2, eng.RowCount);
        Assert.Equal("N", eng.GetCodice(1));
        Assert.Equal(600m, eng.GetValue(0, 0));
        Assert.Equal(50m, eng.GetValue(0, 4));
        AssertBalanced(eng);
    }

    [Fact]
    public void TotalsRowAndOnlyRowCannotBeRemoved()
    {
        Assert.Equal("Non si può eliminare la riga dei totali.",
            Assert.Throws<Exception>(() => new Eng(1200, 2).LineRemove(0)).Message);
        Assert.Equal("Non si può eliminare l'unica riga.",
            Assert.Throws<Exception>(() => new Eng(1200, 1).LineRemove(1)).Message);
    }

    [Fact]
    public void UndoRestoresEachEditInTurn()
    {
        var eng = new Eng(1200, 3);
        var original = eng.GetContent(true, true);
        Assert.False(eng.CanUndo);

        eng.SetValue(2, 5, 70);
        var afterFirst = eng.GetContent(true, true);
        eng.SetValue(3, 8, 10);

        int row, col;
        // Undo walks back from the last edit, reports that edit's row and column, and restores the
        // content exactly as it was before the edit.
        Assert.True(eng.Undo(out row, out col));
        Assert.Equal(3, row);
        Assert.Equal(8, col);
        Assert.Equal(afterFirst, eng.GetContent(true, true));

        Assert.True(eng.Undo(out row, out col));
        Assert.Equal(2, row);
        Assert.Equal(5, col);
        Assert.Equal(original, eng.GetContent(true, true));

        Assert.False(eng.CanUndo);
        Assert.False(eng.Undo(out row, out col));
    }

    [Fact]
    public void ContentIsTabSeparatedRows()
    {
        var eng = new Eng(new object[,] { { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12.5 } });

        // Each row is written as its total followed by the twelve months, separated by tabs and
        // ended by '\r'; row 0 comes first. With false as the first argument, 12.5 shows as 12 and
        // the total as 78.
        Assert.Equal("78\t1\t2\t3\t4\t5\t6\t7\t8\t9\t10\t11\t12\r" +
                     "78\t1\t2\t3\t4\t5\t6\t7\t8\t9\t10\t11\t12\r", eng.GetContent(false, true));
        // With true as the first argument, the value is written with its decimals.
        Assert.EndsWith("\t12.5\r", eng.GetContent(true, true));
    }

    [Fact]
    public void LinesReportTheirBalance()
    {
        var eng = new Eng(1200, 3);
        // After a single edit, the row and column that hold it are both reported as balanced, with
        // zero unbalance.
        eng.SetValue(2, 4, 90);

        Assert.Equal(0m, eng.Riga(2).Unbalance);
        Assert.True(eng.Riga(2).IsBalanced);
        Assert.Equal(0m, eng.Colonna(4).Unbalance);
        Assert.True(eng.Colonna(0).IsBalanced);
    }
}
