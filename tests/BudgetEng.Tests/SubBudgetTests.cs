/*
 * Checks drill-down budgets: a budget of its own that details one row of a parent Eng. The
 * sub-budget's totals row must always equal that row, month by month. Edits are followed both
 * ways: from the sub-budget to the parent row, and from the parent row to the sub-budget. Opening
 * a sub-budget twice on one row, or inside another sub-budget, is refused.
 */
using System;
using BudgetEng;
using Xunit;

public class SubBudgetTests
{
    /// <summary>
    /// Compares the sub-budget's totals row with the parent row for the total column and all twelve
    /// months, then checks that both grids still balance.
    /// </summary>
    static void AssertSubBudgetMatchesRow(Eng eng, int row, Eng subBudget)
    {
        for (int c = 0; c <= 12; c++)
            Assert.Equal(eng.GetValue(row, c), subBudget.GetValue(0, c));
        EngTests.AssertBalanced(eng);
        EngTests.AssertBalanced(subBudget);
    }

    [Fact]
    public void DefaultSubBudgetSpreadsTheRow()
    {
        var eng = new Eng(1200, 3);

        // Opens a sub-budget of 2 rows on row 2. Its budget total is that row's 400 (1200 / 3),
        // and GetSubBudget returns this same instance.
        var subBudget = eng.InitSubBudgetWithDefault(2, 2);

        Assert.True(subBudget.IsSubBudget);
        Assert.False(eng.IsSubBudget);
        Assert.Same(subBudget, eng.GetSubBudget(2));
        Assert.Null(eng.GetSubBudget(1));
        Assert.Equal(2, subBudget.RowCount);
        Assert.Equal(400m, subBudget.GetValue(0, 0));
        EngTests.AssertBalanced(subBudget);
    }

    [Fact]
    public void SubBudgetWithDataMustAddUpToTheRow()
    {
        var eng = new Eng(1200, 1);
        var fifties = new object[,] {
            { 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50 },
            { 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50 } };

        // With a single budget row, row 1 holds all 1200. One row of twelve 50s adds up to only
        // 600, so it is refused, while two such rows make 1200 and are accepted.
        var ex = Assert.Throws<Exception>(() => eng.InitSubBudgetWithData(1, new object[,] { { 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50 } }));
        Assert.Equal("La somma totale di valori ricevuti non è uguale al valore della cella corrente!", ex.Message);

        var subBudget = eng.InitSubBudgetWithData(1, fifties);

        // Row 2 of the sub-budget gets its total from its data: 12 × 50 = 600.
        Assert.Equal(600m, subBudget.GetValue(2, 0));
        AssertSubBudgetMatchesRow(eng, 1, subBudget);
    }

    [Fact]
    public void EditsFlowBetweenRowAndSubBudget()
    {
        var eng = new Eng(1200, 3);
        var subBudget = eng.InitSubBudgetWithDefault(2, 2);

        subBudget.SetValue(1, 1, 100);
        Assert.Equal(subBudget.GetValue(0, 0), eng.GetValue(2, 0));
        AssertSubBudgetMatchesRow(eng, 2, subBudget);

        // A change to the parent row's month 3 reaches the sub-budget's totals row as the same 10.
        eng.SetValue(2, 3, 10);
        Assert.Equal(10m, subBudget.GetValue(0, 3));
        AssertSubBudgetMatchesRow(eng, 2, subBudget);

        // A new row total on the parent becomes the sub-budget's budget total, so the sub-budget
        // must spread 1000 over its own grid.
        eng.SetValue(2, 0, 1000);
        Assert.Equal(1000m, subBudget.GetValue(0, 0));
        AssertSubBudgetMatchesRow(eng, 2, subBudget);
    }

    [Fact]
    public void SubBudgetOpensOnceAndOnlyOnOneLevel()
    {
        var eng = new Eng(1200, 2);
        var subBudget = eng.InitSubBudgetWithDefault(1, 2);

        // Only one sub-budget can be opened per row, and a sub-budget cannot open one of its own.
        Assert.Equal("Drilldown budget già inizializzato",
            Assert.Throws<Exception>(() => eng.InitSubBudgetWithDefault(1, 3)).Message);
        Assert.Equal("Un drill-down budget non può a sua volta avere un drill-down (max 1 livello di drill-down)",
            Assert.Throws<Exception>(() => subBudget.InitSubBudgetWithDefault(1, 2)).Message);
    }
}
