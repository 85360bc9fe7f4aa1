/*
 * Names the two directions a grid line runs in: row or column.
 */
using System.Windows.Forms;

namespace BudgetEng
{
    enum LineDirection
    {
        Row,
        Column,

    }
}
