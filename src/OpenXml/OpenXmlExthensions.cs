/*
 * Parses A1-style cell references, rectangular ranges and sheet-qualified defined names, and uses
 * them to read cell grids and their text out of a SpreadsheetDocument. CellAddress turns a
 * reference such as $B$3 into 1-based row and column numbers with absolute-reference flags;
 * CellRange pairs two addresses; NamedRange splits a definedName's text into a sheet name and a
 * CellRange. The extension methods look up a defined name, resolve its sheet part to a Worksheet,
 * pick the rows and cells covering the range, and map cells to strings through the shared string
 * table. Rows or cells absent from the sheet come back as null entries, so result arrays keep the
 * range's height and width.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace BudgetEng.OpenXml
{
	using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;

	// Microsoft.OpenXml SDK non offre alcun supporto per le named ranges, che invece sembrano molto importanti.
	// Purtroppo il lavoro associato è il minimo sindacale per utilizzare questa caratteristica.
	// Queste extension, quindi, risolvono i problemi associati

	[DebuggerDisplay("{debuggerDisplay,nq}")]
	class CellAddress
	{
		/// <summary>
		/// Row and column limits of an xlsx worksheet; the last column, XFD, is 16384.
		/// </summary>
		internal const int MaxRows = 1048576;
		internal const int MaxCols = 16384;

		/// <summary>
		/// An optional $ before the letters and before the digits marks an absolute part, and
		/// IgnoreCase lets "b3" parse like "B3".
		/// </summary>
		static Regex rex = new Regex(@"^(?<colFixed>\$?)(?<col>[A-Z]+)(?<rowFixed>\$?)(?<row>\d+)$$", RegexOptions.IgnoreCase);

		/// <summary>
		/// Both indexes are 1-based, so column A is 1 and row 1 is the first row.
		/// </summary>
		internal readonly int Row;
		internal readonly int Col;
		/// <summary>
		/// The fixed flags only affect ToString; equality and hashing ignore them.
		/// </summary>
		internal readonly bool RowIsFixed;
		internal readonly bool ColIsFixed;

		string debuggerDisplay
		{
			get
			{
				return ToString() + String.Format(" ({0},{1})", Col, Row);
			}
		}

		/// <summary>
		/// Addresses built this way are relative, with both fixed flags false.
		/// </summary>
		internal CellAddress(int row, int col)
		{
			Row = row;
			Col = col;
		}

		internal CellAddress(int row, int col, bool rowIsFixed, bool colIsFixed) : this(row, col)
		{
			RowIsFixed = rowIsFixed;
			ColIsFixed = colIsFixed;
		}

		/// <summary>
		/// Example: "$C10" gives ColIsFixed true, Col 3, Row 10 and RowIsFixed false; text such as
		/// "A1:B2" does not match and throws.
		/// </summary>
		internal CellAddress(string address)
		{
			var m = rex.Match(address);
			if (!m.Success)
			{
				throw new Exception("Wrong xlsLocation format");
			}
			var rowDigits = m.Groups["row"].Value;
			var col = m.Groups["col"].Value;
			var fixedRow = m.Groups["rowFixed"].Value;
			var fixedCol = m.Groups["colFixed"].Value;

			Row = Int32.Parse(rowDigits);
			Col = colLettersToIndex(col);
			RowIsFixed = !String.IsNullOrEmpty(fixedRow);
			ColIsFixed = !String.IsNullOrEmpty(fixedCol);
		}

		public override string ToString()
		{
			// Formatting the row with the invariant culture keeps it as plain digits whatever the
			// thread culture is.
			return (ColIsFixed ? "$" : String.Empty) + colIndexToLetters(Col) + (RowIsFixed ? "$" : String.Empty) + Row.ToString(System.Globalization.CultureInfo.InvariantCulture); 
		}

		/// <summary>
		/// Bijective base 26: for 27, mod is 0 giving 'A' and colIndex becomes 1, which gives
		/// another 'A', so "AA"; for 52, mod 25 gives 'Z', then (52-25)/26 = 1 gives 'A', so "AZ".
		/// Zero or negative input yields an empty string.
		/// </summary>
		static string colIndexToLetters(int col)
		{
			var colIndex = col;

			var res = String.Empty;

			while (colIndex > 0)
			{
				int mod = (colIndex - 1) % 26;
				res = ((char)('A' + mod)).ToString() + res;
				colIndex = (colIndex - mod) / 26;
			}

			return res;
		}

		/// <summary>
		/// Example: "AB" gives 0*26+1 = 1, then 1*26+2 = 28; ToUpper lets the lowercase letters
		/// that the regex accepts map to the same index.
		/// </summary>
		static int colLettersToIndex(string col)
		{
			int res = 0;

			var uCol = col.ToUpper();

			for (int i = 0; i < uCol.Length; i++)
			{
				var c = uCol[i];
				res *= 26;
				res += c - 'A' + 1;
			}
			
			return res;
		}

		/// <summary>
		/// Uses only Row and Col, matching Equals, so $A$1 and A1 are equal and hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return Row ^ Col;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is CellAddress))
			{
				return false;
			}

			return Equals((CellAddress)obj);
		}

		public bool Equals(CellAddress obj)
		{
			if (Row != obj.Row) return false;

			return Col == obj.Col;
		}

		public static bool operator ==(CellAddress obj1, CellAddress obj2)
		{
			return obj1.Equals(obj2);
		}

		public static bool operator !=(CellAddress obj1, CellAddress obj2)
		{
			return !obj1.Equals(obj2);
		}
	}

	[DebuggerDisplay("{debuggerDisplay,nq}")]
	class CellRange
	{
		/// <summary>
		/// Each side needs at least two letters, digits, underscores or $ signs; the real check of
		/// each side is left to CellAddress, which throws for text like "1A".
		/// </summary>
		static Regex rex = new Regex(@"^(?<from>(\w|\d|\$){2,}):(?<to>(\w|\d|\$){2,})$", RegexOptions.IgnoreCase);

		internal readonly CellAddress From, To;

		/// <summary>
		/// Inclusive counts: B2:D5 has Height 4 and Width 3, assuming From is the top-left corner.
		/// </summary>
		internal int Height { get { return To.Row - From.Row + 1; } }
		internal int Width { get { return To.Col - From.Col + 1; } }

		internal int Top { get { return From.Row; } }
		internal int Left { get { return From.Col; } }
		internal int Bottom { get { return To.Row; } }
		internal int Right { get { return To.Col; } }

		string debuggerDisplay
		{
			get
			{
				return ToString() + string.Format(" ({0},{1} : {2},{3})", From.Col, From.Row, To.Col, To.Row);
			}
		}

		void checks()
		{
		}

		internal CellRange(string range)
		{
			var m = rex.Match(range);
			if (!m.Success)
			{
				throw new Exception("Wrong range format");
			}
			var from = m.Groups["from"].Value;
			var to = m.Groups["to"].Value;

			From = new CellAddress(from);
			To = new CellAddress(to);

			checks();
		}

		internal CellRange(CellAddress from, CellAddress to)
		{
			From = from;
			To = to;

			checks();
		}

		internal CellRange(int fromRow, int fromCol, int toRow, int toCol)
		{
			From = new CellAddress(fromRow, fromCol);
			To = new CellAddress(toRow, toCol);

			checks();
		}

		/// <summary>
		/// With exactly four arguments the compiler picks the overload above, which has no optional
		/// parameters, so this one is reached only when a flag is passed.
		/// </summary>
		internal CellRange(int fromRow, int fromCol, int toRow, int toCol, bool fromRowFixed = false, bool fromColFixed = false, bool toRowFixed = false, bool toColFixed = false)
		{
			From = new CellAddress(fromRow, fromCol, fromRowFixed, fromColFixed);
			To = new CellAddress(toRow, toCol, toRowFixed, toColFixed);

			checks();
		}

		/// <summary>
		/// row is a 1-based offset inside the range: for B2:D5, row 2 gives B3:D3.
		/// </summary>
		internal CellRange GetRowRange(int row)
		{
			if (row < 1 || row > Height) throw new IndexOutOfRangeException();
			return new CellRange(From.Row + row - 1, From.Col, From.Row + row - 1, To.Col);
		}

		/// <summary>
		/// col is a 1-based offset inside the range: for B2:D5, col 3 gives D2:D5.
		/// </summary>
		internal CellRange GetColRange(int col)
		{
			if (col < 1 || col > Width) throw new IndexOutOfRangeException();
			return new CellRange(From.Row, From.Col + col - 1, To.Row, From.Col + col - 1);
		}

		/// <summary>
		/// The fixed flags are kept, so "$A$1:$B$2" formats back to the same text.
		/// </summary>
		public override string ToString()
		{
			return From + ":" + To;
		}
	}

	[DebuggerDisplay("{debuggerDisplay,nq}")]
	class NamedRange
	{
		/// <summary>
		/// The part before '!' must be letters only, so sheet names with digits, spaces or quotes
		/// don't match; the range part needs at least five characters, as in "A1:B2".
		/// </summary>
		static Regex rexDefName = new Regex(@"^(?<name>[A-Z]+)!(?<range>(\w|\d|\$|:){5,})$", RegexOptions.IgnoreCase);

		internal readonly string Name;
		internal readonly CellRange Range;

		string debuggerDisplay
		{
			get
			{
				return ToString();
			}
		}

		/// <summary>
		/// Parses the element's text, a formula such as "Sheet!$A$1:$N$5", not its name attribute.
		/// </summary>
		internal NamedRange(DefinedName defName) : this (defName.InnerText)
		{
		}

		internal NamedRange (string defName)
		{
			var m = rexDefName.Match(defName);
			if (!m.Success)
			{
				throw new Exception("Wrong definedName format");
			}
			// Name holds the sheet part of the text, which GetRows uses to find the worksheet, not
			// the defined name itself.
			Name = m.Groups["name"].Value;
			var range = m.Groups["range"].Value;
			Range = new CellRange(range);
		}

		/// <summary>
		/// Whether defName reads as "Sheet!range", as the constructor requires.
		/// </summary>
		internal static bool IsNamedRange (string defName)
		{
			// Any exception from the regex or from address parsing counts as "not a named range".
			try
			{
				new NamedRange (defName);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public override string ToString()
		{
			return Name + "!" + Range;
		}
	}

	static class Exthensions
	{
		[DebuggerNonUserCode]
		internal static string GetValue(this Cell cell, SharedStringTable sharedStringTable, string valueForNull = null)
		{
			// Missing cells and cells with no stored value yield valueForNull.
			if (cell?.CellValue == null)
			{
				return valueForNull;
			}

			// InnerXml is the raw text of the value element: the number itself, or an index for
			// shared strings.
			var val = cell.CellValue.InnerXml;

			if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
			{
				// The value is a 0-based index into the shared string table; InnerText joins the
				// text of all runs of a rich-text entry.
				return sharedStringTable.ChildElements[Int32.Parse(val)].InnerText;
			}

			return val;
		}

		[DebuggerNonUserCode]
		internal static string GetValue(this Cell cell, SpreadsheetDocument spreadsheetDocument, string valueForNull = null)
		{
			// A workbook without shared strings has no SharedStringTablePart, and a null table is
			// passed on.
			return GetValue(cell, spreadsheetDocument.WorkbookPart.SharedStringTablePart?.SharedStringTable, valueForNull);
		}

		[DebuggerNonUserCode]
		internal static NamedRange GetDefinedName(this SpreadsheetDocument spreadsheetDocument, string name)
		{
			var dns = spreadsheetDocument.WorkbookPart.Workbook.DefinedNames;

			if (dns == null)
			{
				return null;
			}

			// The match on the name is exact and case-sensitive; the first match is parsed and
			// text that isn't "Sheet!range" throws here, while GetDefinedNames drops such entries.
			// No match, or no DefinedNames element, gives null.
			return dns
				.Cast<DefinedName>()
				.Where(dn => dn.Name.Value == name)
				.Select (dn => new NamedRange (dn.Text))
				.FirstOrDefault();
		}

		[DebuggerNonUserCode]
		internal static Dictionary<string, NamedRange> GetDefinedNames(this SpreadsheetDocument spreadsheetDocument)
		{
			var dns = spreadsheetDocument.WorkbookPart.Workbook.DefinedNames;

			// Entries whose text isn't "Sheet!range" are dropped, and when a name occurs more than
			// once only its first entry is kept, so the dictionary never gets duplicate keys.
			return dns == null ? new Dictionary<string, NamedRange>() :
				dns
					.Cast<DefinedName>()
					.Where (dn => NamedRange.IsNamedRange (dn.Text))
					.GroupBy (dn => dn.Name.Value)
					.ToDictionary (g => g.Key, g => new NamedRange (g.First().Text));

		}

		[DebuggerNonUserCode]
		internal static Worksheet GetWorksheet(this SpreadsheetDocument spreadsheetDocument, string worksheetName)
		{
			//
			// Nella Worksheet troviamo le SheetData
			//

			var sheet = spreadsheetDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().FirstOrDefault(s => s.Name.Value == worksheetName);

			if (sheet == null)
			{
				return null;
			}

			// The Sheet's Id is a relationship id within the workbook part; a part that isn't a
			// WorksheetPart gives null.
			return (spreadsheetDocument.WorkbookPart.GetPartById(sheet.Id.Value) as WorksheetPart)?.Worksheet;
		}

		[DebuggerNonUserCode]
		internal static Row[] GetRows(this SheetData sheetData, CellRange range)
		{
			// Rows are gathered once, then each range row is found by a linear search on RowIndex.
			var rows = sheetData.Descendants<Row>().ToArray ();
			// Example: for A3:C5 the indexes are 3, 4 and 5, giving a three-entry array with null
			// where the sheet has no Row element for that index.
			return Enumerable.Range (range.Top, range.Height)
				.Select (i => rows.FirstOrDefault (row => row.RowIndex.Value == i))
				.ToArray ();
		}

		[DebuggerNonUserCode]
		internal static Row[] GetRows(this SpreadsheetDocument spreadsheetDocument, NamedRange namedRange)
		{
			// The worksheet is found by the sheet part of the named range; a missing sheet throws
			// instead of returning null.
			var ws = GetWorksheet(spreadsheetDocument, namedRange.Name);

			if (ws == null)
			{
				throw new Exception(String.Format("Non trovo il foglio {0}", namedRange.Name));
			}

			return GetRows (ws.GetFirstChild<SheetData>(), namedRange.Range);
		}

		[DebuggerNonUserCode]
		internal static Cell[] GetCells(this Row row)
		{
			return row.Elements<Cell>().ToArray();
		}

		[DebuggerNonUserCode]
		internal static Cell[] GetCells(this Row row, CellRange range)
		{
			var cells = row.GetCells();
			// Each cell's column comes from parsing its CellReference, so every cell in the row
			// must carry a reference; columns with no cell give null entries, Width in all.
			return Enumerable.Range (range.Left, range.Width)
				.Select (i => cells.FirstOrDefault (c => new CellAddress (c.CellReference.Value).Col == i))
				.ToArray ();
		}

		[DebuggerNonUserCode]
		internal static Cell[] GetCells(this Row row, NamedRange namedRange)
		{
			return row.GetCells (namedRange.Range);
		}

		[DebuggerNonUserCode]
		internal static Cell[,] GetCells(this SheetData sheetData, CellRange range)
		{
			var rows = sheetData.GetRows (range);
			var res = new Cell[range.Height, range.Width];

			// rows has Height entries; a null row leaves its line of the result all null.
			for (int r = 0; r < rows.Length; r++)
			{
				var cells = rows[r]?.GetCells (range) ?? new Cell[0];
				for (int c = 0; c < cells.Length; c++)
				{
					res[r, c] = cells[c];
				}
			}

			return res;
		}

		[DebuggerNonUserCode]
		internal static Cell[,] GetCells(this SpreadsheetDocument spreadsheetDocument, NamedRange namedRange)
		{
			var rows = spreadsheetDocument.GetRows (namedRange);
			var res = new Cell[namedRange.Range.Height, namedRange.Range.Width];

			for (int r = 0; r < rows.Length; r++)
			{
				// GetCells with a NamedRange forwards to its Range, so rows and columns line up
				// with the region read above.
				var cells = rows[r]?.GetCells (namedRange) ?? new Cell[0];
				for (int c = 0; c < cells.Length; c++)
				{
					res[r, c] = cells[c];
				}
			}

			return res;
		}

		[DebuggerNonUserCode]
		internal static string[] GetValues (this Cell[] cells, SharedStringTable sharedStringTable)
		{
			// Null cells map to null, the default valueForNull of GetValue.
			return cells
				.Select (c => GetValue (c, sharedStringTable))
				.ToArray ();
		}

		[DebuggerNonUserCode]
		internal static string[] GetValues (this Cell[] cells, SpreadsheetDocument spreadsheetDocument)
		{
			return cells
				.Select (c => GetValue (c, spreadsheetDocument))
				.ToArray ();
		}

		[DebuggerNonUserCode]
		internal static string[,] GetValues(this Cell[,] cells, SharedStringTable sharedStringTable)
		{
			// Each element is mapped through GetValue, so null cells become null strings.
			return cells
				.Select(c => GetValue (c, sharedStringTable))
				;
		}

		[DebuggerNonUserCode]
		internal static string[,] GetValues(this Cell[,] cells, SpreadsheetDocument spreadsheetDocument)
		{
			return cells
				.Select(c => GetValue(c, spreadsheetDocument))
				;
		}

	}

}
