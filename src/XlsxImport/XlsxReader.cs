/*
 * Loads a budget grid from the workbook's "Budget" defined name and validates it before returning
 * it as decimals. The region must have one header row plus one row per expected dimension name,
 * and 14 columns; its top-left cell names the dimension and the first column lists the dimension
 * names in the given order. The remaining cells must be non-negative integers where the first
 * column holds each row's total and the first row each column's total, and any mismatch throws
 * with an Italian message.
 */
using System;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using BudgetEng.OpenXml;

namespace BudgetEng.XlsxImport
{
	class XlsxReader
	{
		internal static decimal[,] ReadBudget(string fileName, string dimName, string[] dimNames)
		{
			// opens as read only
			using (var spreadsheetDocument = SpreadsheetDocument.Open(fileName, false))
			{
				return ReadBudget(spreadsheetDocument, dimName, dimNames);
			}
		}

		internal static decimal[,] ReadBudget (SpreadsheetDocument spreadsheetDocument, string dimName, string[] dimNames)
		{
			// Only unsigned digits with an optional fractional part match, so negative values and
			// exponent notation are rejected as non-numeric. An empty string also matches, and is
			// rejected below.
			Regex rex = new Regex(@"^\d*(?<decimals>\.\d*)?$");

			var budgetRegion = spreadsheetDocument.GetDefinedName("Budget");

			if (budgetRegion == null) throw new Exception("Non trovo la region Budget");

			// Absent cells read as "0", so gaps in the sheet count as zero instead of failing the
			// numeric check.
			var data = spreadsheetDocument.GetCells(budgetRegion).Select(c => c.GetValue (spreadsheetDocument, "0"));

			if (data.RowLength() != dimNames.Length + 1)
			{
				throw new Exception(String.Format("Dimensione region Budget errata (attese {0} righe)", dimNames.Length));
			}

			if (data.ColLength() != 14)
			{
				throw new Exception(String.Format("Dimensione region Budget errata (le colonne devono essere 14)"));
			}

			var name = data[0, 0];

			// Names are compared after trimming and ignoring case, so " Area " matches "area".
			if (String.Compare(dimName.Trim(), name.Trim(), StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				throw new Exception(String.Format("Il nome della dimensione non è corretto.\nAtteso: '{0}'\nLetto: '{1}'", dimName, name));
			}

			var hdr = data.GetCol(0).Skip(1);

			for (int i = 0; i < hdr.Length; i++)
			{
				if (String.Compare(dimNames[i].Trim(), hdr[i].Trim(), StringComparison.InvariantCultureIgnoreCase) != 0)
				{
					throw new Exception(String.Format("Nome della dimensione {0} errato.\nAtteso: {1}\nLetto: {2}", i, dimNames[i], hdr[i]));
				}
			}

			var matrix = data.Skip(0, 1);

			matrix.ForEach((t, r, c) =>
			{
				var m = rex.Match(t);
				if (!m.Success || t == String.Empty)
				{
					throw new Exception(String.Format("Contenuto della cella ({0},{1}) non numerico: '{2}' .", r + 1, c + 1, t));
				}
				// A trailing point still fills the decimals group, so "12." is rejected as
				// non-integer while "12" passes.
				if (m.Groups["decimals"].Value != String.Empty)
				{
					throw new Exception(String.Format("Contenuto della cella ({0},{1}) non intero: '{2}' .", r + 1, c + 1, t));
				}
			});

			// Only plain digit strings reach this conversion, so the current culture's number
			// format cannot change the result.
			decimal[,] res = matrix.Select(v => Convert.ToDecimal (v)); 

			for (int r = 0; r < res.RowLength (); r++)
			{
				// Column 0 must equal the sum of columns 1 onward in the same row.
				var rowSum = res.Where((d, _r, _c) => _r == r && _c > 0).Sum();
				if (res[r, 0] != rowSum)
				{
					throw new Exception(String.Format("Totale della riga {0} non corrispondente: {1} {2}", r, res[r, 0], rowSum));
				}
			}

			for (int c = 0; c < res.ColLength (); c++)
			{
				var vals = res.Where((d, _r, _c) => _r > 0 && _c == c).ToArray();
				var colSum = res.Where((d, _r, _c) => _r > 0 && _c == c).Sum();
				// Row 0 must equal the sum of the rows below it, corner included, so the grand
				// total is checked against both the row and the column totals.
				if (res[0, c] != colSum)
				{
					throw new Exception(String.Format("Totale della colonna {0} non corrispondente: {1} {2}", c, res[0, c], colSum));
				}
			}


			return res;
		}
	}
}
