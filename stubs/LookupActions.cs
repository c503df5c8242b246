// Stand-in of the CAD host's API: plain, in-memory, for running the plug-in here.
// Lookup actions (a table of strings and its column descriptors, with the table checks) and the range parser.

using System;
using System.Collections.Generic;
using System.Globalization;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZwSoft.ZwCAD.Internal.DatabaseServices
{
	/// <summary>
	/// A lookup table: row-major string cells, one descriptor per column. Getting and setting
	/// the table hands copies, so edits reach the action only through SetLookupTable.
	/// </summary>
	public class BlockLookupAction : DBObject
	{
		private string[] mCells = new string[0];
		private List<LookupColumnDescriptor> mColumns = new List<LookupColumnDescriptor>();

		public BlockLookupAction(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public int NumberOfRows
		{
			get { return mColumns.Count == 0 ? 0 : mCells.Length / mColumns.Count; }
		}

		public int NumberOfInputColumns
		{
			get { return mColumns.FindAll(c => !c.IsOutputColumn).Count; }
		}

		public int NumberOfOutputColumns
		{
			get { return mColumns.FindAll(c => c.IsOutputColumn).Count; }
		}

		public void GetLookupTable(ref Array table, ref LookupColumnDescriptorCollection cols)
		{
			LookupColumnDescriptorCollection copies = new LookupColumnDescriptorCollection();
			foreach (LookupColumnDescriptor column in mColumns)
			{
				copies.Add(column.Copy());
			}
			table = (string[])mCells.Clone();
			cols = copies;
		}

		public void SetLookupTable(Array table, LookupColumnDescriptorCollection cols)
		{
			int nCount = (table == null ? 0 : table.Length);
			int nColumns = (cols == null ? 0 : cols.Count);
			if ((nColumns == 0 && nCount > 0) || (nColumns > 0 && nCount % nColumns != 0))
			{
				throw new Runtime.Exception("The table does not hold whole rows of the columns given.");
			}
			string[] cells = new string[nCount];
			for (int i = 0; i < nCount; i++)
			{
				cells[i] = CellText(table, i);
			}
			List<LookupColumnDescriptor> columns = new List<LookupColumnDescriptor>();
			for (int i = 0; i < nColumns; i++)
			{
				columns.Add(StoredCopy(cols[i]));
			}
			mCells = cells;
			mColumns = columns;
		}

		/// <summary>The copy of a descriptor this action keeps.</summary>
		internal virtual LookupColumnDescriptor StoredCopy(LookupColumnDescriptor descriptor)
		{
			return descriptor.Copy();
		}

		internal List<LookupColumnDescriptor> StoredColumns
		{
			get { return mColumns; }
		}

		internal string[] StoredCells
		{
			get { return mCells; }
		}

		// Checks. Each works on the table and columns handed in: rows = table.Length / cols.Count,
		// cell (r, c) = table[r * cols.Count + c]. failed is set only when the check returns true.

		/// <summary>Two rows with equal cells (trimmed, ordinal) in column: failed = {row1, row2}.</summary>
		public static bool DuplicateCellsInLookupColumn(Array table, LookupColumnDescriptorCollection cols, int column, ref Array failed)
		{
			int nColumns = ColumnCount(cols);
			if (column < 0 || column >= nColumns)
			{
				return false;
			}
			int nRows = RowCount(table, cols);
			for (int r1 = 0; r1 < nRows; r1++)
			{
				string s1 = Trimmed(table, r1 * nColumns + column);
				for (int r2 = r1 + 1; r2 < nRows; r2++)
				{
					if (string.Equals(s1, Trimmed(table, r2 * nColumns + column), StringComparison.Ordinal))
					{
						failed = new int[] { r1, r2 };
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>The first null (empty or blank) cell in any column: failed = {row, column}.</summary>
		public static bool NullsInInputColumns(Array table, LookupColumnDescriptorCollection cols, ref Array failed)
		{
			return FirstCell(table, cols, (c, sCell) => IsNullCell(sCell), ref failed);
		}

		/// <summary>An input cell holding a range whose ends differ: failed = {row, column}.</summary>
		public static bool NonSingletonRangeInInputColumns(Array table, LookupColumnDescriptorCollection cols, ref Array failed)
		{
			return FirstCell(table, cols, (c, sCell) =>
			{
				double low, high;
				bool bRange;
				return !cols[c].IsOutputColumn &&
					RangeParser.TryParse(sCell, CultureInfo.InvariantCulture, out low, out high, out bRange) && bRange && low != high;
			}, ref failed);
		}

		/// <summary>Two rows equal (trimmed, ordinal) over all input columns: failed = {row1, row2}.</summary>
		public static bool DuplicateRowsOverInputColumns(Array table, LookupColumnDescriptorCollection cols, ref Array failed)
		{
			int nColumns = ColumnCount(cols);
			int nRows = RowCount(table, cols);
			List<int> inputs = new List<int>();
			for (int c = 0; c < nColumns; c++)
			{
				if (!cols[c].IsOutputColumn)
				{
					inputs.Add(c);
				}
			}
			if (inputs.Count == 0)
			{
				return false;
			}
			for (int r1 = 0; r1 < nRows; r1++)
			{
				for (int r2 = r1 + 1; r2 < nRows; r2++)
				{
					bool bEqual = true;
					foreach (int c in inputs)
					{
						if (!string.Equals(Trimmed(table, r1 * nColumns + c), Trimmed(table, r2 * nColumns + c), StringComparison.Ordinal))
						{
							bEqual = false;
							break;
						}
					}
					if (bEqual)
					{
						failed = new int[] { r1, r2 };
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>The first cell, row by row, for which test(column, text) holds: failed = {row, column}.</summary>
		private static bool FirstCell(Array table, LookupColumnDescriptorCollection cols, Func<int, string, bool> test, ref Array failed)
		{
			int nColumns = ColumnCount(cols);
			int nRows = RowCount(table, cols);
			for (int r = 0; r < nRows; r++)
			{
				for (int c = 0; c < nColumns; c++)
				{
					if (test(c, CellText(table, r * nColumns + c)))
					{
						failed = new int[] { r, c };
						return true;
					}
				}
			}
			return false;
		}

		private static int ColumnCount(LookupColumnDescriptorCollection cols)
		{
			return cols == null ? 0 : cols.Count;
		}

		private static int RowCount(Array table, LookupColumnDescriptorCollection cols)
		{
			int nColumns = ColumnCount(cols);
			return (table == null || nColumns == 0) ? 0 : table.Length / nColumns;
		}

		private static string CellText(Array table, int index)
		{
			object value = table.GetValue(index);
			return value == null ? null : value.ToString();
		}

		/// <summary>The trimmed cell; a null cell reads as "".</summary>
		private static string Trimmed(Array table, int index)
		{
			string s = CellText(table, index);
			return s == null ? "" : s.Trim();
		}

		private static bool IsNullCell(string s)
		{
			return s == null || s.Trim().Length == 0;
		}
	}

	/// <summary>A lookup action whose column descriptors are tag descriptors.</summary>
	public class TagLookupAction : BlockLookupAction
	{
		public TagLookupAction(string name)
			: base(name)
		{
		}

		public void GetLookupTable(ref Array table, ref TagLookupColumnDescriptorCollection cols)
		{
			TagLookupColumnDescriptorCollection copies = new TagLookupColumnDescriptorCollection();
			foreach (LookupColumnDescriptor column in StoredColumns)
			{
				copies.Add(TagLookupColumnDescriptor.From(column));
			}
			table = (string[])StoredCells.Clone();
			cols = copies;
		}

		public void SetLookupTable(Array table, TagLookupColumnDescriptorCollection cols)
		{
			base.SetLookupTable(table, cols);
		}

		internal override LookupColumnDescriptor StoredCopy(LookupColumnDescriptor descriptor)
		{
			return TagLookupColumnDescriptor.From(descriptor);
		}
	}

	/// <summary>
	/// Converts between display text (current culture) and canonical text (invariant culture) of a
	/// number or a range "low..high". Units are ignored: values are plain numbers.
	/// </summary>
	public static class RangeParser
	{
		private const string RangeSeparator = "..";

		/// <summary>canonical = the invariant form of display (current-culture or canonical text); "" when it does not parse.</summary>
		public static void SystemRangeToCanonical(int units, string display, ref string canonical)
		{
			double low, high;
			bool bRange;
			if (TryParse(display, CultureInfo.CurrentCulture, out low, out high, out bRange) ||
				TryParse(display, CultureInfo.InvariantCulture, out low, out high, out bRange))
			{
				canonical = Format(low, high, CultureInfo.InvariantCulture);
			}
			else
			{
				canonical = "";
			}
		}

		/// <summary>display = the current-culture form of canonical; "" when blank, canonical itself when it does not parse.</summary>
		public static void CanonicalToSystemRange(int units, string canonical, ref string display)
		{
			double low, high;
			bool bRange;
			if (canonical == null || canonical.Trim().Length == 0)
			{
				display = "";
			}
			else if (TryParse(canonical, CultureInfo.InvariantCulture, out low, out high, out bRange))
			{
				display = Format(low, high, CultureInfo.CurrentCulture);
			}
			else
			{
				display = canonical;
			}
		}

		/// <summary>Parses "number" or "low..high" (ends put in order); bRange tells which was written.</summary>
		internal static bool TryParse(string text, IFormatProvider culture, out double low, out double high, out bool bRange)
		{
			low = high = 0;
			bRange = false;
			if (text == null)
			{
				return false;
			}
			int nAt = text.IndexOf(RangeSeparator, StringComparison.Ordinal);
			if (nAt < 0)
			{
				if (!TryParseNumber(text, culture, out low))
				{
					return false;
				}
				high = low;
				return true;
			}
			bRange = true;
			if (!TryParseNumber(text.Substring(0, nAt), culture, out low) ||
				!TryParseNumber(text.Substring(nAt + RangeSeparator.Length), culture, out high))
			{
				return false;
			}
			if (low > high)
			{
				double swap = low;
				low = high;
				high = swap;
			}
			return true;
		}

		private static bool TryParseNumber(string text, IFormatProvider culture, out double value)
		{
			return double.TryParse(text, NumberStyles.Float, culture, out value) &&
				!double.IsNaN(value) && !double.IsInfinity(value);
		}

		private static string Format(double low, double high, IFormatProvider culture)
		{
			if (low == high)
			{
				return low.ToString("R", culture);
			}
			return low.ToString("R", culture) + RangeSeparator + high.ToString("R", culture);
		}
	}
}
