/*
 * Keeps a lookup table stored on a TagLookupAction drawing object as an editable DataTable. Load
 * opens the object in a transaction and adds a hidden string column for each new descriptor name,
 * plus integer RowType and RowWeight columns. It fills data rows from a flat row-major string
 * array, then appends an unmatched row, a default-new row and an invertible row. Save flattens the
 * data rows back into that array and copies the unmatched row into the output descriptors.
 * mLookupColumns parallels Columns index for index, and the ColumnChanged and RowDeleted events
 * keep each output column's InvertibleEnabled flag current unless mbUpdating is set.
 */
using System;
using System.Collections;
using System.Data;

using ZwSoft.ZwCAD.Internal.DatabaseServices;
using ZwSoft.ZwCAD.DatabaseServices;

namespace BeltaRex
{
	/// <summary>
	/// Summary description for TagLookupTable.
	/// </summary>
	internal class TagLookupTable : DataTable
	{
		/// <summary>
		/// Leaves the lookup action id and the column list unset and hooks no events.
		/// DataTable.Copy, which Sort uses for its snapshot, builds its copy of this type through
		/// this constructor.
		/// </summary>
		public TagLookupTable()
		{
			mbUpdating = false;
			mnNextDataRowWeight = 1;
		}

		/// <summary>
		/// Prepares an empty table bound to one TagLookupAction; its columns and rows appear only
		/// when Load runs.
		/// </summary>
		public TagLookupTable(ObjectId lookupActionId)
		{
			mLookupActionId = lookupActionId;
			mLookupColumns = new TagLookupColumnCollection();
			mbUpdating = false;
			mnNextDataRowWeight = 1;

			// Any edit outside the invertible row, and any row deletion, reruns the invertibility
			// checks unless mbUpdating is set.
			ColumnChanged += new DataColumnChangeEventHandler(LookupTable_ColumnChanged);
			RowDeleted += new DataRowChangeEventHandler(LookupTable_RowDeleted);
		}

		//
		// Methods
		//

		public void AddColumns(TagLookupColumnCollection lookupColumns)
		{
			AddColumns(lookupColumns, false);
		}

		/// <summary>
		/// Adds a hidden string column for each lookup column whose name, compared without case, is
		/// not yet present, and adds the same entry to mLookupColumns so both lists keep one order.
		/// The first call also appends RowType and RowWeight. bLoading skips the invertibility
		/// update, because during Load no rows exist yet.
		/// </summary>
		private void AddColumns(TagLookupColumnCollection lookupColumns, bool bLoading)
		{
			DataColumn col;

			foreach (TagLookupColumn lc in lookupColumns)
			{
				string sColName = lc.ColumnName;
				if (ContainsColumn(sColName)) continue;

				col = new DataColumn(sColName, typeof(string));
				col.ColumnMapping = MappingType.Hidden;
				Columns.Add(col);

				mLookupColumns.Add(lc);
			}

			// Only RowType is tested, because RowWeight is always added together with it.
			if (!ContainsColumn(ColumnName.RowType))
			{
				col = new DataColumn(ColumnName.RowType, typeof(int));
				Columns.Add(col);
				col.ColumnMapping = MappingType.Hidden;
				mLookupColumns.Add(new TagLookupColumn(ColumnName.RowType));

				col = new DataColumn(ColumnName.RowWeight, typeof(int));
				Columns.Add(col);
				col.ColumnMapping = MappingType.Hidden;
				mLookupColumns.Add(new TagLookupColumn(ColumnName.RowWeight));
			}

			// Once added, the new lookup columns need to be set to default values:
			DataRow dr = GetRow(RowType.Unmatched);
			// Output cells of newly added columns in an existing unmatched row get the
			// OutputUnmatched setting. During Load no unmatched row exists yet, so nothing is
			// written.
			if (dr != null)
			{
				string sOutputUnmatched = Properties.BeltaRex.OutputUnmatched;
				foreach (TagLookupColumn lc in lookupColumns)
				{
					if (lc.TagLookupColumnDescriptor.IsOutputColumn && dr != null)
						dr[lc.ColumnName] = sOutputUnmatched;
				}
			}

			if (!bLoading) UpdateInvertibleEnabled();
		}

		public DataRow AddInvertibleRow(TagLookupColumnDescriptorCollection colDescCol)
		{
			DataRow dr = NewRow();
			dr[ColumnName.RowType] = RowType.Invertible;
			dr[ColumnName.RowWeight] = RowWeight.Invertible;

			Rows.Add(dr);

			return dr;
		}

		/// <summary>
		/// Promotes the current default-new row to a data row with the next weight, then adds a
		/// fresh default-new row just before the unmatched row. Example: with data weights 1 and 2
		/// and mnNextDataRowWeight 3, the rows Data, Data, DefaultNew, Unmatched, Invertible become
		/// Data 1, Data 2, Data 3, DefaultNew, Unmatched, Invertible, and the next weight is 4.
		/// </summary>
		public DataRow AddNewRow()
		{
			DataRow dr = GetRow(RowType.DefaultNew);
			if (dr != null)
			{
				dr[ColumnName.RowType] = RowType.Data;
				dr[ColumnName.RowWeight] = mnNextDataRowWeight++;
			}

			dr = NewRow();
			dr[ColumnName.RowType] = RowType.DefaultNew;
			dr[ColumnName.RowWeight] = RowWeight.DefaultNew;

			// To ensure the new row is located after all data rows and before the unmatched row:
			int nUnmatchedRowIndex = GetRowIndex(RowType.Unmatched);
			if (nUnmatchedRowIndex >= 0) Rows.InsertAt(dr, nUnmatchedRowIndex);
			else Rows.Add(dr);

			UpdateInvertibleEnabled();

			return dr;
		}

		/// <summary>
		/// Each output column of the unmatched row starts with its descriptor's UnmatchedValue, and
		/// input cells stay empty. The columns must already exist, since cells are addressed by the
		/// formatted column name.
		/// </summary>
		public DataRow AddUnmatchedRow(TagLookupColumnDescriptorCollection colDescCol)
		{
			DataRow dr = NewRow();

			int n = colDescCol.Count;
			for (int i = 0; i < n; i++)
			{
				TagLookupColumnDescriptor desc = colDescCol[i];
				if (!desc.IsOutputColumn) continue;

				string sColName = TagLookupColumn.FormatColumnName(desc);
				dr[sColName] = desc.UnmatchedValue;
			}

			dr[ColumnName.RowType] = RowType.Unmatched;
			dr[ColumnName.RowWeight] = RowWeight.Unmatched;
			Rows.Add(dr);

			return dr;
		}

		public bool ContainsColumn(string sColName)
		{
			return (GetColumnIndex(sColName) >= 0);
		}

		/// <summary>
		/// Builds the name with the same formatting that LoadRows and SaveRows use to address
		/// cells, then looks it up without case.
		/// </summary>
		public bool ContainsColumn(uint connectableId, string sConnectionName)
		{
			string sColName = TagLookupColumn.FormatColumnName(connectableId, sConnectionName);
			return (GetColumnIndex(sColName) >= 0);
		}

		/// <summary>
		/// Removes the same index from both mLookupColumns and Columns, which relies on the two
		/// sharing one order; the name must exist.
		/// </summary>
		public void DeleteColumn(string sColumnName)
		{
			int nIndex = GetColumnIndex(sColumnName);
			mLookupColumns.RemoveAt(nIndex);
			Columns.RemoveAt(nIndex);

			UpdateInvertibleEnabled();
		}

		/// <summary>
		/// Clears every lookup-type cell in the given rows except in the invertible row, then
		/// accepts the changes so each row's state becomes unchanged.
		/// </summary>
		public void DeleteContents(ArrayList rows)
		{
			foreach (DataRow dr in rows)
			{
				foreach (TagLookupColumn lc in mLookupColumns)
				{
					if (lc.ColumnType == ColumnType.Lookup && !IsInvertibleRow(dr))
						dr[lc.ColumnName] = null;
				}
				dr.AcceptChanges();
			}
		}

		/// <summary>
		/// Clears one column in every live row, the special rows included; deleted rows are skipped
		/// because their values cannot be written.
		/// </summary>
		public void DeleteContents(string sColumnName)
		{
			foreach (DataRow dr in Rows)
			{
				if (dr.RowState != DataRowState.Deleted)
					dr[sColumnName] = null;
			}
		}

		/// <summary>
		/// Deletes only data and new rows, so the default-new, unmatched and invertible rows
		/// survive. Each deletion raises RowDeleted, so the invertibility flags are refreshed once
		/// per row.
		/// </summary>
		public void DeleteRows(ArrayList rows)
		{
			foreach (DataRow dr in rows)
			{
				if (!IsDefaultNewRow(dr) && !IsUnmatchedRow(dr) && !IsInvertibleRow(dr))
				{
					dr.Delete();
					// A row whose changes were accepted stays in Rows as deleted; this removes it.
					if (dr.RowState == DataRowState.Deleted) dr.AcceptChanges();
				}
			}
		}

		/// <summary>
		/// Maps a name, matched without case, to its lookup column through the index shared by both
		/// lists.
		/// </summary>
		private TagLookupColumn GetColumn(string sColName)
		{
			int nIndex = GetColumnIndex(sColName);

			return mLookupColumns[nIndex];
		}

		/// <summary>
		/// Counts only lookup-type columns: output ones when bOutput is true, input ones otherwise.
		/// </summary>
		public int GetColumnCount(bool bOutput)
		{
			int nCount = 0;
			foreach (TagLookupColumn c in mLookupColumns)
			{
				if (c.ColumnType == ColumnType.Lookup)
				{
					if ((bOutput && c.TagLookupColumnDescriptor.IsOutputColumn) || (!bOutput && !c.TagLookupColumnDescriptor.IsOutputColumn))
						nCount++;
				}
			}

			return nCount;
		}

		/// <summary>
		/// Maps an index among lookup-type columns, in mLookupColumns order, back to the column.
		/// This is the order SaveColumns produces without colOrder, so column indexes reported by
		/// TagLookupAction map back here. Returns null past the end.
		/// </summary>
		private TagLookupColumn GetColumnFromLookupIndex(int nIndex)
		{
			int nLookupIndex = 0;
			foreach (TagLookupColumn c in mLookupColumns)
			{
				if (c.ColumnType == ColumnType.Lookup)
				{
					if (nLookupIndex++ == nIndex)
						return c;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the position in mLookupColumns, or -1; callers also use this position as the
		/// index into Columns.
		/// </summary>
		private int GetColumnIndex(string sColName)
		{
			int nIndex = 0;
			foreach (TagLookupColumn c in mLookupColumns)
			{
				if (String.Compare(sColName, c.ColumnName, true) == 0)
					return nIndex;

				nIndex++;
			}

			return -1;
		}

		/// <summary>
		/// Counts live rows of type Data only; new, default-new and special rows are left out.
		/// </summary>
		private int GetDataRowCount()
		{
			int n = 0;
			foreach (DataRow dr in Rows)
			{
				if (dr.RowState != DataRowState.Deleted && (RowType)dr[ColumnName.RowType] == RowType.Data) n++;
			}

			return n;
		}

		public int GetInputColumnCount()
		{
			return GetColumnCount(false);
		}

		public int GetOutputColumnCount()
		{
			return GetColumnCount(true);
		}

		/// <summary>
		/// Returns the first live row of the given type, or null. With no columns the RowType
		/// column does not exist yet, so the search is skipped; deleted rows are skipped because
		/// reading their fields throws.
		/// </summary>
		private DataRow GetRow(RowType rowType)
		{
			if (Columns.Count < 1) return null;

			foreach (DataRow dr in Rows)
			{
				if (dr.RowState == DataRowState.Deleted) continue;

				if ((RowType)dr[ColumnName.RowType] == rowType) return dr;
			}

			return null;
		}

		/// <summary>
		/// Index among live data rows in Rows order, the same order SaveRows writes when no
		/// rowOrder is given, so a row index reported by TagLookupAction maps back to its DataRow.
		/// </summary>
		private DataRow GetRowFromLookupIndex(int nIndex)
		{
			int nLookupIndex = 0;
			foreach (DataRow dr in Rows)
			{
				if (dr.RowState != DataRowState.Deleted && (RowType)dr[ColumnName.RowType] == RowType.Data)
				{
					if (nLookupIndex++ == nIndex) return dr;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the Rows position of the first live row of the type, with deleted rows still
		/// counted in positions, or -1. AddNewRow inserts at this position.
		/// </summary>
		private int GetRowIndex(RowType rowType)
		{
			if (Columns.Count < 1) return -1;

			int nRows = Rows.Count;
			for (int i = 0; i < nRows; i++)
			{
				DataRow dr = Rows[i];
				if (dr.RowState == DataRowState.Deleted) continue;

				if ((RowType)dr[ColumnName.RowType] == rowType) return i;
			}

			return -1;
		}

		/// <summary>
		/// Position of the row in Rows, or -1 when the row is absent or deleted.
		/// </summary>
		private int GetRowIndex(DataRow drToFind)
		{
			int n = Rows.Count;
			for (int i = 0; i < n; i++)
			{
				DataRow dr = Rows[i];
				if (dr.RowState == DataRowState.Deleted) continue;

				if (dr == drToFind) return i;
			}

			return -1;
		}

		/// <summary>
		/// Builds a one-column snapshot of this output column's data rows and asks TagLookupAction
		/// whether any cell repeats; index 0 is that single column. Input and non-lookup columns
		/// report false.
		/// </summary>
		private bool HasDuplicatesInLookupColumn(TagLookupColumn lc)
		{
			if (lc.ColumnType != ColumnType.Lookup || !lc.TagLookupColumnDescriptor.IsOutputColumn) return false;

			Array arFailedIndexes = null;

			ArrayList rows = new ArrayList();
			TagLookupColumnDescriptorCollection colDescCol = new TagLookupColumnDescriptorCollection();
			SaveColumns(colDescCol, null, lc.ColumnName);
			SaveRows(rows, colDescCol, null);

			return TagLookupAction.DuplicateCellsInLookupColumn(rows.ToArray(typeof(object)), colDescCol, 0, ref arFailedIndexes);
		}

		private bool HasDuplicatesInLookupColumn(string sColName)
		{
			return HasDuplicatesInLookupColumn(GetColumn(sColName));
		}

		/// <summary>
		/// Uses the same one-column snapshot to look for null cells. The column also counts as
		/// having nulls when its unmatched cell is null or empty, because SaveRows stores that cell
		/// as the column's UnmatchedValue.
		/// </summary>
		private bool HasNullsInLookupColumn(TagLookupColumn lc)
		{
			if (lc.ColumnType != ColumnType.Lookup || !lc.TagLookupColumnDescriptor.IsOutputColumn) return false;

			Array arFailedIndexes = null;

			ArrayList rows = new ArrayList();
			TagLookupColumnDescriptorCollection colDescCol = new TagLookupColumnDescriptorCollection();
			SaveColumns(colDescCol, null, lc.ColumnName);
			SaveRows(rows, colDescCol, null);

			bool bNulls = TagLookupAction.NullsInInputColumns(rows.ToArray(typeof(object)), colDescCol, ref arFailedIndexes);
			if (!bNulls)
			{
				DataRow dr = GetRow(RowType.Unmatched);
				if (dr != null)
				{
					object cell = dr[lc.ColumnName];
					bNulls = Util.IsNull(cell) || ((string)cell).Length < 1;
				}
			}

			return bNulls;
		}

		private bool HasNullsInLookupColumn(string sColName)
		{
			return HasNullsInLookupColumn(GetColumn(sColName));
		}

		private bool HasRanges()
		{
			// Using anything other than TagLookupTable.HasRanges to find out if an input column has
			// a range value causes incorrect detection if the range value is the only item in a lookup column.

			if (GetColumnCount(false) < 1) return false;

			// The snapshot holds only the input lookup columns, in mLookupColumns order, and only
			// live data rows.
			Array arFailedIndexes = null;

			ArrayList rows = new ArrayList();
			TagLookupColumnDescriptorCollection colDescCol = new TagLookupColumnDescriptorCollection();
			SaveColumns(colDescCol, false);
			SaveRows(rows, colDescCol, null);

			return TagLookupAction.NonSingletonRangeInInputColumns(rows.ToArray(typeof(object)), colDescCol, ref arFailedIndexes);
		}

		/// <summary>
		/// Inserts a row of type New just before drInsertAt, then renumbers all data and new rows
		/// in table order. Returns null and inserts nothing when drInsertAt is not a live row of
		/// this table.
		/// </summary>
		public DataRow InsertNewRow(DataRow drInsertAt)
		{
			DataRow dr = NewRow();
			dr[ColumnName.RowType] = RowType.New;

			int nIndex = GetRowIndex(drInsertAt);
			if (nIndex < 0) return null;

			Rows.InsertAt(dr, nIndex);

			OrderRowWeights();

			UpdateInvertibleEnabled();

			return dr;
		}

		/// <summary>
		/// These type tests read the RowType column, so they need a live row of a table that has
		/// been loaded.
		/// </summary>
		public static bool IsDataRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.Data);
		}

		public static bool IsDefaultNewRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.DefaultNew);
		}

		public static bool IsInvertibleRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.Invertible);
		}

		public static bool IsNewRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.New);
		}

		public static bool IsUnmatchedRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.Unmatched);
		}

		/// <summary>
		/// Builds the table in bulk with mbUpdating set, so the per-cell events do not rerun the
		/// invertibility checks; the checks run once at the end. Columns come first because rows
		/// are addressed by column name. The unmatched row is added before AddNewRow, so the
		/// default-new row lands just before it.
		/// </summary>
		public void Load()
		{
			mbUpdating = true;

			Array arStr = null;
			TagLookupColumnDescriptorCollection colDescCol = null;
			int nRows = 0;
			int nCols = 0;

			// The action is opened for read, and only its table, descriptors and counts are
			// fetched.
			using (Transaction trans = mLookupActionId.Database.TransactionManager.StartTransaction())
			{
                TagLookupAction action = (TagLookupAction)trans.GetObject(mLookupActionId, OpenMode.ForRead);
				action.GetLookupTable(ref arStr, ref colDescCol);
				nRows = action.NumberOfRows;
				nCols = action.NumberOfInputColumns + action.NumberOfOutputColumns;
				trans.Commit();
			}

			LoadColumns(colDescCol);
			LoadRows(arStr, colDescCol, nRows, nCols);
			AddUnmatchedRow(colDescCol);
			AddNewRow();
			AddInvertibleRow(colDescCol);
			UpdateInvertibleEnabled();

			mbUpdating = false;
		}

		private void LoadColumns(TagLookupColumnDescriptorCollection colDescCol)
		{
			TagLookupColumnCollection lookupColumns = new TagLookupColumnCollection();

			foreach (TagLookupColumnDescriptor colDesc in colDescCol)
			{
                TagLookupColumn lc = new TagLookupColumn(colDesc, mLookupActionId);
				lookupColumns.Add(lc);
			}

			AddColumns(lookupColumns, true);
		}

		/// <summary>
		/// The table is flat and row-major, so cell (row, col) sits at row*nCols + col; with 3
		/// columns, row 2 column 1 is element 7. colDescCol must list the columns in that same
		/// order. The data rows get weights 1 to nRows.
		/// </summary>
		private void LoadRows(Array table, TagLookupColumnDescriptorCollection colDescCol, int nRows, int nCols)
		{
			mnNextDataRowWeight = 1;

			for (int row = 0; row < nRows; row++)
			{
				DataRow dr = NewRow();

				for (int col = 0; col < nCols; col++)
				{
					TagLookupColumnDescriptor desc = colDescCol[col];
					string sColName = TagLookupColumn.FormatColumnName(desc);

					string sElement = (string)table.GetValue(row*nCols + col);

					dr[sColName] = sElement;
				}

				dr[ColumnName.RowType] = RowType.Data;
				dr[ColumnName.RowWeight] = mnNextDataRowWeight++;

				Rows.Add(dr);
			}
		}

		/// <summary>
		/// Edits in the invertible row are ignored because no check reads that row.
		/// </summary>
		private void LookupTable_ColumnChanged(object sender, System.Data.DataColumnChangeEventArgs e)
		{
			if (!mbUpdating && !IsInvertibleRow(e.Row)) UpdateInvertibleEnabled();
		}

		private void LookupTable_RowDeleted(object sender, System.Data.DataRowChangeEventArgs e)
		{
			if (!mbUpdating) UpdateInvertibleEnabled();
		}

		/// <summary>
		/// Puts the moved rows, in rowsToMove order, just before drMoveTo, renumbers data and new
		/// rows in the new order, and sorts by weight to apply it. Example: data rows A, B, C, D
		/// weighted 1 to 4; moving D to B gives A 1, D 2, B 3, C 4.
		/// </summary>
		public void MoveRows(ArrayList rowsToMove, DataRow drMoveTo)
		{
			if (rowsToMove.Count < 1) return;

			ArrayList rowOrder = new ArrayList();
			foreach (DataRow dr in Rows)
			{
				// If found drMoveTo, insert all the rows being moved at that position
				if (dr == drMoveTo) rowOrder.AddRange(rowsToMove);

				// Don't add rows being moved yet. They are moved when drMoveTo is found
				bool bFound = false;
				foreach (DataRow dr0 in rowsToMove)
				{
					if (dr == dr0)
					{
						bFound = true;
						break;
					}
				}
				if (!bFound) rowOrder.Add(dr);
			}

			int nRowWeight = 1;
			foreach (DataRow dr in rowOrder)
			{
				if (!IsDataRow(dr) && !IsNewRow(dr)) continue;

				dr[ColumnName.RowWeight] = nRowWeight++;
			}

			Sort(ColumnName.RowWeight, true);
		}

		/// <summary>
		/// Numbers data and new rows 1, 2, 3 and so on in Rows order, leaving mnNextDataRowWeight
		/// one past the last.
		/// </summary>
		private void OrderRowWeights()
		{
			mnNextDataRowWeight = 1;

			foreach (DataRow dr in Rows)
			{
				if (!IsDataRow(dr) && !IsNewRow(dr)) continue;
				dr[ColumnName.RowWeight] = mnNextDataRowWeight++;
			}
		}

		public bool Save()
		{
			return Save(null, null);
		}

		/// <summary>
		/// Writes the table back to the action, opened for write. rowOrder and colOrder only set
		/// the saved order, and anything they omit follows in table order. Only data rows are
		/// written, so new and default-new rows are not saved. Returns true unless an exception is
		/// thrown.
		/// </summary>
		public bool Save(ArrayList rowOrder, ArrayList colOrder)
		{
			ArrayList rows = new ArrayList();
			TagLookupColumnDescriptorCollection colDescCol = new TagLookupColumnDescriptorCollection();
			SaveColumns(colDescCol, colOrder);
			SaveRows(rows, colDescCol, rowOrder);

			using (Transaction trans = mLookupActionId.Database.TransactionManager.StartTransaction())
			{
                TagLookupAction action = (TagLookupAction)trans.GetObject(mLookupActionId, OpenMode.ForWrite);
				action.SetLookupTable(rows.ToArray(typeof(object)), colDescCol);
				trans.Commit();
			}

			return true;
		}

		private void SaveColumns(TagLookupColumnDescriptorCollection colDescCol)
		{
			SaveColumns(colDescCol, null, null, -1);
		}

		private void SaveColumns(TagLookupColumnDescriptorCollection colDescCol, bool bOutput)
		{
			SaveColumns(colDescCol, null, null, bOutput ? 1 : 0);
		}

		private void SaveColumns(TagLookupColumnDescriptorCollection colDescCol, ArrayList colOrder)
		{
			SaveColumns(colDescCol, colOrder, null, -1);
		}

		private void SaveColumns(TagLookupColumnDescriptorCollection colDescCol, ArrayList colOrder, string sColName)
		{
			SaveColumns(colDescCol, null, sColName, -1);
		}

		/// <summary>
		/// Fills colDescCol with the colOrder descriptors first, filtered only by name, then with
		/// the remaining lookup-type columns of mLookupColumns. When sColName is set, only that
		/// column is kept, matched with exact case. nInputOrOutput 0 keeps inputs, 1 keeps outputs
		/// and -1 keeps both. Descriptors are checked for duplicates, by reference, only when
		/// colOrder is given.
		/// </summary>
		private void SaveColumns(TagLookupColumnDescriptorCollection colDescCol, ArrayList colOrder, string sColName, int nInputOrOutput)
		{
			// First, save columns in the order suggested by the colOrder parameter:
			if (colOrder != null)
			{
				foreach (TagLookupColumn lc in colOrder)
				{
					if (sColName == null || sColName == "" || sColName == lc.ColumnName)
						colDescCol.Add(lc.TagLookupColumnDescriptor);
				}
			}

			// Save remaining columns in the order found within the mLookupColumns:
			foreach (TagLookupColumn lc in mLookupColumns)
			{
				if (lc.ColumnType != ColumnType.Lookup) continue;

				if (sColName != null && sColName != "" && sColName != lc.ColumnName) continue;

				int nOutput = lc.TagLookupColumnDescriptor.IsOutputColumn ? 1 : 0;
				if (nInputOrOutput >= 0 && nInputOrOutput != nOutput) continue;

				bool bFound = false;

				if (colOrder != null)
				{
					foreach (TagLookupColumnDescriptor desc in colDescCol)
					{
						if (desc == lc.TagLookupColumnDescriptor)
						{
							bFound = true;
							break;
						}
					}
				}

				if (!bFound)
					colDescCol.Add(lc.TagLookupColumnDescriptor);
			}
		}

		/// <summary>
		/// Appends the string form of each live data row's cells, in colDescCol order, to table,
		/// giving the flat row-major layout LoadRows reads; DBNull cells become empty strings.
		/// Example: two rows and the descriptors In, Out give r1In, r1Out, r2In, r2Out.
		/// </summary>
		private void SaveRows(ArrayList table, TagLookupColumnDescriptorCollection colDescCol, ArrayList rowOrder)
		{
            // Create an array of DataRow objects to save, starting with
            // those ordered by the input rowOrder parameter:
            ArrayList rows = new ArrayList();
			if (rowOrder != null)
			{
				rows.AddRange(rowOrder);

				// And appending all remaining rows that are not already in rowOrder:
				foreach (DataRow dr in Rows)
				{
			        if (dr.RowState == DataRowState.Deleted) continue;

					bool bFound = false;
					foreach (DataRow dr0 in rows)
					{
						if (dr == dr0)
						{
							bFound = true;
							break;
						}
					}

					if (!bFound) rows.Add(dr);
				}
			}
            // When rowOrder isn't specified, save rows in the main Rows 
            // collection of this DataTable:
            else
			{
				rows.AddRange(Rows);
			}

			DataRow drUnmatched = null;
			int nCols = colDescCol.Count;

			foreach (DataRow dr in rows)
			{
		        if (dr.RowState == DataRowState.Deleted) continue;

				// Non-data rows add no cells; the unmatched row is only remembered for the
				// descriptor pass below.
				if ((RowType)dr[ColumnName.RowType] != RowType.Data)
				{
					if ((RowType)dr[ColumnName.RowType] == RowType.Unmatched)
					{
						drUnmatched = dr;
					}
					else if ((RowType)dr[ColumnName.RowType] == RowType.Invertible)
					{
						continue;
					}

					continue;
				}

				foreach (TagLookupColumnDescriptor desc in colDescCol)
				{
					string sColName = TagLookupColumn.FormatColumnName(desc);
					object objCell = dr[sColName];

					table.Add(objCell.ToString());
				}
			}

            // Each output descriptor takes its UnmatchedValue from the unmatched row, with an
            // empty string for a null or non-string cell. Without an unmatched row the descriptors
            // keep their current values.
            foreach (TagLookupColumnDescriptor desc in colDescCol)
			{
				if (!desc.IsOutputColumn) continue;

				string sColName = TagLookupColumn.FormatColumnName(desc);

				if (drUnmatched != null)
				{
					string sValue = "";
					object objValue = drUnmatched[sColName];
					if (objValue != null && objValue != DBNull.Value)
					{
						string s = objValue as string;
						if (s != null) sValue = s;
					}
					desc.UnmatchedValue = sValue;
				}
			}
		}

		/// <summary>
		/// Sorts data and new rows by one column and keeps the default-new, unmatched and
		/// invertible rows last, in their current order. Comparisons read a copy, because the
		/// sorted values are then written cell by cell into the existing Rows positions. Weights
		/// are renumbered in the new order, and mbUpdating stops each written cell from rerunning
		/// the invertibility checks.
		/// </summary>
		public void Sort(string sSortColumn, bool bAscending)
		{
			try
			{
				if (sSortColumn.Length < 1) return;
				if (Columns.Count < 1) return;

				TagLookupTable dt = (TagLookupTable)Copy();

				mbUpdating = true;

				ArrayList dlist = new ArrayList();
				ArrayList unsorted = new ArrayList();

				foreach (DataRow dr in dt.Rows)
				{
					RowType type = (RowType)dr[ColumnName.RowType];

					if (type == RowType.Data || type == RowType.New) dlist.Add(dr);
					else unsorted.Add(dr);
				}

				TagRowComparer tagRowComp = new TagRowComparer(this, sSortColumn);
				dlist.Sort(tagRowComp);

				// The special rows are appended after the reversal, so they stay last in both
				// directions.
				if (!bAscending) dlist.Reverse();

				foreach (DataRow dr in unsorted) dlist.Add(dr);
				mnNextDataRowWeight = 1;
				for (int i = 0; i < Rows.Count; i++)
				{
					DataRow dr0 = (DataRow)dlist[i];

					DataRow row = Rows[i];
					foreach (DataColumn dc in Columns) row[dc.ColumnName] = dr0[dc.ColumnName];

					if (IsDataRow(row) || IsNewRow(row))
						row[ColumnName.RowWeight] = mnNextDataRowWeight++;
				}
			}
			finally
			{
				// the invertibility checks come back on, after a failed sort as well
				mbUpdating = false;
			}
		}

		/// <summary>
		/// A non-singleton range in any input column disables invertibility for every column;
		/// otherwise each output lookup column is judged on its own.
		/// </summary>
		private void UpdateInvertibleEnabled()
		{
			bool bHasRanges = HasRanges();

			foreach (TagLookupColumn lc in mLookupColumns)
			{
				if (bHasRanges) lc.InvertibleEnabled = false;
				else UpdateInvertibleEnabled(lc);
			}
		}

		/// <summary>
		/// An output lookup column is invertible only when at least one data row exists and the
		/// column has no repeated and no null values, its unmatched cell included.
		/// </summary>
		private void UpdateInvertibleEnabled(TagLookupColumn lc)
		{
			if (lc.ColumnType != ColumnType.Lookup || !lc.TagLookupColumnDescriptor.IsOutputColumn) return;

			int nDataRows = GetDataRowCount();

			if (nDataRows < 1 || HasDuplicatesInLookupColumn(lc) || HasNullsInLookupColumn(lc))
				lc.InvertibleEnabled = false;
			else
				lc.InvertibleEnabled = true;
		}

		/// <summary>
		/// Checks, in order, for at least one output column, then each input cell of each live data
		/// row for a value and its type, then nulls and duplicate input rows across the whole
		/// table. The first failure returns with failedObjs holding the row and column, or the two
		/// clashing rows for duplicates; on success failedObjs stays null.
		/// </summary>
		public ValidationError Validate(out ArrayList failedObjs)
		{
			failedObjs = null;

			// There must be at least 1 output column. A limitation of TagLookupAction?
			if (GetOutputColumnCount() < 1) 
			{
				return ValidationError.NoLookupParameter;
			}

			ValidationError iErr = ValidationError.Success;

			// This is a temporary fix - a call back to detect nulls for invalid parameters:
			foreach (DataRow dr in Rows)
			{
				if (dr.RowState == DataRowState.Deleted || (RowType)dr[ColumnName.RowType] != RowType.Data) continue;

				foreach (TagLookupColumn lc in mLookupColumns)
				{
					if (lc.ColumnType != ColumnType.Lookup || lc.TagLookupColumnDescriptor.IsOutputColumn) continue;

					object cell = dr[lc.ColumnName];
					if (cell != null && cell != DBNull.Value)
					{
						string sPropertyValue = (string)cell;
						DwgDataType enPropertyType = (DwgDataType)lc.TagLookupColumnDescriptor.PropertyType;
						// A real value must yield a non-empty canonical range in the column's
						// units.
						if (enPropertyType == DwgDataType.DwgReal)
						{
							string sCanonical = null;
							RangeParser.SystemRangeToCanonical(lc.TagLookupColumnDescriptor.PropertyUnits, sPropertyValue, ref sCanonical);
							if (sCanonical.Trim().Length < 1) 
							{
								iErr = ValidationError.InvalidValueInInput;
							}
						}
						else
						{
						    // Only 32-bit and 16-bit integer properties are parsed; other types
						    // pass as long as the cell is not null.
						    try
						    {
							    switch (enPropertyType)
							    {
								    case DwgDataType.DwgInt32:
								    {
									    // The result is thrown away; only whether the text parses
									    // within range matters.
									    Convert.ToInt32(sPropertyValue);
									    break;
								    }
								    case DwgDataType.DwgInt16:
								    {
									    Convert.ToInt16(sPropertyValue);
								        break;
							        }
						        }
						    }
						    catch (Exception e) when (e is FormatException || e is OverflowException)
						    {
							    iErr = ValidationError.InvalidValueInInput;
						    }
						}
					}
					else
					{
						iErr = ValidationError.NullsInInputOrOutput;
					}

					if (iErr != ValidationError.Success)
					{
						failedObjs = new ArrayList();
						failedObjs.Add(dr);
						failedObjs.Add(lc);
						return iErr;
					}
				}
			}

			// The snapshot holds every lookup column in mLookupColumns order and the data rows in
			// Rows order, so the reported indexes map back through the lookup-index helpers. The
			// null check reports a row then a column, and the duplicate check reports two row
			// indexes.
			Array arFailedIndexes = null;

			ArrayList rows = new ArrayList();
			TagLookupColumnDescriptorCollection colDescCol = new TagLookupColumnDescriptorCollection();
			SaveColumns(colDescCol, null);
			SaveRows(rows, colDescCol, null);

			if (TagLookupAction.NullsInInputColumns(rows.ToArray(typeof(object)), colDescCol, ref arFailedIndexes))
			{
				failedObjs = new ArrayList();
				failedObjs.Add(GetRowFromLookupIndex((int)arFailedIndexes.GetValue(0)));
				failedObjs.Add(GetColumnFromLookupIndex((int)arFailedIndexes.GetValue(1)));
				return ValidationError.NullsInInputOrOutput;
			}

			if (TagLookupAction.DuplicateRowsOverInputColumns(rows.ToArray(typeof(object)), colDescCol, ref arFailedIndexes))
			{
				failedObjs = new ArrayList();
				failedObjs.Add(GetRowFromLookupIndex((int)arFailedIndexes.GetValue(0)));
				failedObjs.Add(GetRowFromLookupIndex((int)arFailedIndexes.GetValue(1)));
				iErr = ValidationError.DuplicateRowsInInput;
			}

			return iErr;
		}


		//
		// Properties
		//

		public ObjectId LookupActionId
		{
			get { return mLookupActionId; }
		}

		public TagLookupColumnCollection LookupColumns
		{
			get { return mLookupColumns; }
		}


		#region Private data

		// Need to restore duplicates check if/when lookup table can handle lookups from multiple DWG entities.
		// Fornow we are doing a global "find blocks" on the whole drawing from the lookup table's harness,
		// which is done by entity type and not by entity (block). 

		private bool mbUpdating;
		/// <summary>
		/// Identifies the TagLookupAction whose table Load reads and Save writes.
		/// </summary>
		private ObjectId mLookupActionId;
		/// <summary>
		/// Holds one entry per DataColumn, in the same order, so a position from GetColumnIndex
		/// also indexes Columns.
		/// </summary>
		private TagLookupColumnCollection mLookupColumns;

		/// <summary>
		/// Weight for the next row that becomes a data row; LoadRows, OrderRowWeights and Sort
		/// reset it.
		/// </summary>
		private int mnNextDataRowWeight;

		#endregion
	}
}
