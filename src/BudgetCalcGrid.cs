/*
 * Enumerations for the budget grid: cell kinds, balancing flags, calculation modes and the total a
 * percentage is taken on.
 */
using System;
using System.Windows.Forms;


namespace BudgetEng
{
    enum CellType
    {
        Detail,
        ColOfTotals,
        RowOfTotals,
        GlobalTotal,
    }

    [FlagsAttribute]
    enum BalanceOpt
    {
        Row=1,
        Col=2,
        /// <summary>
        /// Marked with FlagsAttribute so values combine bitwise: RowNCol is Row | Col, 1 | 2 = 3.
        /// </summary>
        RowNCol=3,
        Balance=16,
        UnBalanceable = 256,
    }

    enum CalcMode
    {
        None,
        ChangeBudgetTotal,
        KeepBudgetTotal
    }

    public enum PercentageKind
    {
        OnRowTotal,
        OnColumnTotal,
        OnBudgetTotal
    }
}
