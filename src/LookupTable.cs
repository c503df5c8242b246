/*
 * Holds a block lookup action's lookup table as a DataTable with one string column per input or
 * output property, plus two hidden int columns, __RowType and __RowWeight, that tag each row and
 * order it. Load reads the action's table in a transaction and adds three special rows after the
 * data rows: a default-new entry row, an unmatched row carrying each output's fallback value, and
 * an invertible row. Cell edits and deletions raise ColumnChanged and RowDeleted, which recompute
 * each output column's InvertibleEnabled flag unless mbUpdating is set during loads and sorts.
 * Save and the validation helpers flatten the data rows into a row-major list of strings and pass
 * it with column descriptors to BlockLookupAction.
 */
using System;
using System.Collections;
using System.Data;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal.DatabaseServices;

namespace BeltaRex
{
    /// <summary>
    /// mLookupColumns runs in parallel with Columns: entry i of one must describe entry i of the
    /// other, which DeleteColumn relies on when it uses one index for both.
    /// </summary>
    internal class LookupTable : DataTable
    {
        /// <summary>
        /// DataTable.Copy creates instances of the derived type through a parameterless
        /// constructor, so the copy made in Sort gets this one: no lookup columns and no change
        /// handlers.
        /// </summary>
        public LookupTable()
        {
            mbUpdating = false;
            mnNextDataRowWeight = 1;
        }

        /// <summary>
        /// Change handlers are attached only here, so only tables built from an action keep
        /// InvertibleEnabled current.
        /// </summary>
        public LookupTable(ObjectId lookupActionId)
        {
            mLookupActionId = lookupActionId;
            mLookupColumns = new LookupColumnCollection();
            mbUpdating = false;
            mnNextDataRowWeight = 1;

            ColumnChanged += new DataColumnChangeEventHandler(LookupTable_ColumnChanged);
            RowDeleted += new DataRowChangeEventHandler(LookupTable_RowDeleted);
        }

        public void AddColumns(LookupColumnCollection lookupColumns)
        {
            AddColumns(lookupColumns, false);
        }

        /// <summary>
        /// Columns whose names already exist (compared case-insensitively by GetColumnIndex) are
        /// skipped, so adding the same property twice yields one column; new property columns are
        /// mapped Hidden.
        /// </summary>
        private void AddColumns(LookupColumnCollection lookupColumns, bool bLoading)
        {
            foreach (LookupColumn lc in lookupColumns)
            {
                string sColName = lc.ColumnName;
                if (!ContainsColumn(sColName))
                {
                    DataColumn dc = new DataColumn(sColName, typeof(string));
                    dc.ColumnMapping = MappingType.Hidden;
                    Columns.Add(dc);
                    mLookupColumns.Add(lc);
                }
            }

            // add the hidden columns
            if (!ContainsColumn(ColumnName.RowType))
            {
                // The two hidden int columns are added once, on the first call, after the columns
                // that call added; later calls append property columns after them.
                DataColumn dc = new DataColumn(ColumnName.RowType, typeof(int));
                Columns.Add(dc);
                dc.ColumnMapping = MappingType.Hidden;
                mLookupColumns.Add(new LookupColumn(ColumnName.RowType));

                dc = new DataColumn(ColumnName.RowWeight, typeof(int));
                Columns.Add(dc);
                dc.ColumnMapping = MappingType.Hidden;
                mLookupColumns.Add(new LookupColumn(ColumnName.RowWeight));
            }

            // When properties are added after Load, the unmatched row already exists and each
            // output column from the call gets the localized OutputUnmatched text there; during
            // Load no unmatched row exists yet, so this step does nothing.
            DataRow drUnmatched = GetRow(RowType.Unmatched);
            if (drUnmatched != null) 
            {
                String sOutputUnmatched = BeltaRex.Properties.BeltaRex.OutputUnmatched;

                foreach (LookupColumn lc in lookupColumns)
                {
                    if (lc.LookupColumnDescriptor.IsOutputColumn &&
                        drUnmatched != null)
                    {
                        drUnmatched[lc.ColumnName] = sOutputUnmatched;
                    }
                }
            }

            // During Load the invertibility pass is postponed until all rows exist.
            if (!bLoading)
                UpdateInvertibleEnabled();
        }

        /// <summary>
        /// Uses nothing from colDescCol; the row carries only its type and weight, and
        /// DeleteContents never blanks it.
        /// </summary>
        public DataRow AddInvertibleRow(LookupColumnDescriptorCollection colDescCol)
        {
            DataRow drInvertibleRow = NewRow();

            drInvertibleRow[ColumnName.RowType] = RowType.Invertible;
            drInvertibleRow[ColumnName.RowWeight] = RowWeight.Invertible;
            Rows.Add(drInvertibleRow);
            return drInvertibleRow;
        }

        /// <summary>
        /// The DefaultNew row is the empty entry row. Once it has been used it becomes a Data row
        /// with the next weight, and a fresh entry row is created: with data weights 1 to 3 and a
        /// counter of 4, the old entry row gets weight 4 and the counter moves to 5.
        /// </summary>
        public DataRow AddNewRow()
        {
            // Reset RowType of current DefaultNew
            DataRow drDefaultNew = GetRow(RowType.DefaultNew);

            if (drDefaultNew != null) 
            {
                drDefaultNew[ColumnName.RowType] = RowType.Data;
                drDefaultNew[ColumnName.RowWeight] = mnNextDataRowWeight++;
            }

            // Insert new DefaultNew just above Unmatched.
            DataRow drNewDefaultNew = NewRow();

            drNewDefaultNew[ColumnName.RowType] = RowType.DefaultNew;
            drNewDefaultNew[ColumnName.RowWeight] = RowWeight.DefaultNew;

            // Without an unmatched row, the new entry row is appended at the end.
            int nRow = GetRowIndex(RowType.Unmatched);
            if (nRow >= 0)
                Rows.InsertAt(drNewDefaultNew, nRow);
            else
                Rows.Add(drNewDefaultNew);

            UpdateInvertibleEnabled();

            return drNewDefaultNew;
        }

        /// <summary>
        /// Seeds each output column with its descriptor's UnmatchedValue; SaveRows later copies the
        /// edited values back into the descriptors.
        /// </summary>
        public DataRow AddUnmatchedRow(LookupColumnDescriptorCollection colDescCol)
        {
            DataRow drUnmatched = NewRow();
            int colCount = colDescCol.Count;

            for (int i = 0; i < colCount; i++)
            {
                LookupColumnDescriptor d = colDescCol[i];
                if (d.IsOutputColumn)
                {
                    string sColName = LookupColumn.FormatColumnName(d);
                    drUnmatched[sColName] = d.UnmatchedValue;
                }
            }

            drUnmatched[ColumnName.RowType] = RowType.Unmatched;
            drUnmatched[ColumnName.RowWeight] = RowWeight.Unmatched;
            Rows.Add(drUnmatched);
            return drUnmatched;
        }

        public bool ContainsColumn(string sColName)
        {
            return GetColumnIndex(sColName) >= 0;
        }

        /// <summary>
        /// Builds the column name from a connectable id and a connection name through
        /// LookupColumn.FormatColumnName, then matches it case-insensitively.
        /// </summary>
        public bool ContainsColumn(uint connectableId, string sConnectionName)
        {
            string sColName = LookupColumn.FormatColumnName(connectableId, sConnectionName);
            return GetColumnIndex(sColName) >= 0;
        }

        /// <summary>
        /// The index found in mLookupColumns is also used on Columns, which relies on both lists
        /// staying in step.
        /// </summary>
        public void DeleteColumn(string sColumnName)
        {
            int nCol = GetColumnIndex(sColumnName);
            mLookupColumns.RemoveAt(nCol);
            Columns.RemoveAt(nCol);

            UpdateInvertibleEnabled();
        }

        /// <summary>
        /// Blanks every lookup cell of the given rows except those in the invertible row, then
        /// commits each row with AcceptChanges.
        /// </summary>
        public void DeleteContents(ArrayList rows)
        {
            foreach (DataRow dr in rows)
            {
                foreach (LookupColumn lc in mLookupColumns) 
                {                    
                    if (lc.ColumnType == ColumnType.Lookup)
                    {
                        if (!IsInvertibleRow(dr))
                        {
                            dr[lc.ColumnName] = null;
                        }
                    }
                }

                dr.AcceptChanges();
            }
        }

        /// <summary>
        /// Clears one column in every live row, the special rows included.
        /// </summary>
        public void DeleteContents(string sColumnName)
        {
            foreach (DataRow dr in Rows) 
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    dr[sColumnName] = null;
                }
            }
        }

        /// <summary>
        /// Entry, unmatched and invertible rows are left in place without notice. A row added since
        /// the last AcceptChanges is removed by Delete at once and never reaches the deleted state.
        /// </summary>
        public void DeleteRows(ArrayList rows)
        {
            foreach (DataRow dr in rows)
            {
                if (!IsDefaultNewRow(dr) && 
                    !IsUnmatchedRow(dr) &&
                    !IsInvertibleRow(dr))
                {
                    dr.Delete();
                    // A row whose changes were accepted stays in Rows as deleted; this removes it.
                    if (dr.RowState == DataRowState.Deleted)
                        dr.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Name lookup is case-insensitive through GetColumnIndex.
        /// </summary>
        private LookupColumn GetColumn(string sColName)
        {
            int nCol = GetColumnIndex(sColName);
            return mLookupColumns[nCol];
        }

        /// <summary>
        /// Counts Lookup-type columns whose descriptor's output flag equals bOutput.
        /// </summary>
        public int GetColumnCount(bool bOutput)
        {
            int nColCount = 0;
            foreach (LookupColumn lc in mLookupColumns)
            {
                if (lc.ColumnType == ColumnType.Lookup)
                {
                    if ((bOutput && lc.LookupColumnDescriptor.IsOutputColumn) ||
                         (!bOutput && !lc.LookupColumnDescriptor.IsOutputColumn)) 
                    {
                        nColCount++;
                    }
                }
            }

            return nColCount;
        }

        /// <summary>
        /// nIndex counts only Lookup-type columns in mLookupColumns order, which matches the
        /// descriptor positions SaveColumns produces when given no order; returns null past the
        /// end.
        /// </summary>
        private LookupColumn GetColumnFromLookupIndex(int nIndex)
        {
            int nColIndex = 0;
            foreach (LookupColumn lc in mLookupColumns)
            {
                if (lc.ColumnType == ColumnType.Lookup)
                {
                    if (nColIndex++ == nIndex)
                    {
                        return lc;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Case-insensitive position in mLookupColumns, or -1 if absent.
        /// </summary>
        private int GetColumnIndex(string sColName)
        {
            int nIndex = 0;
            foreach (LookupColumn lc in mLookupColumns)
            {
                if (String.Compare(sColName, lc.ColumnName, true) == 0)
                    return nIndex;
                nIndex++;
            }

            return -1;
        }

        private int GetDataRowCount()
        {
            int i = 0;
            foreach (DataRow dr in Rows)
            {
                if (dr.RowState != DataRowState.Deleted &&
                   (RowType)dr[ColumnName.RowType] == RowType.Data)
                {

                    i++;
                }
            }

            return i;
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
        /// The Columns.Count check avoids reading __RowType while the table has no columns; returns
        /// the first live row of the type, or null.
        /// </summary>
        private DataRow GetRow(RowType rowType)
        {
            if (Columns.Count >= 1)
            {
                foreach (DataRow dr in Rows)
                {
                    if (dr.RowState != DataRowState.Deleted &&
                       (RowType)dr[ColumnName.RowType] == rowType)
                    {
                        return dr;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// nIndex counts live data rows in Rows order, the order in which SaveRows writes them when
        /// no row order is given, so indexes reported by BlockLookupAction map back to rows.
        /// </summary>
        private DataRow GetRowFromLookupIndex(int nIndex)
        {
            int nRowIndex = 0;
            foreach (DataRow dr in Rows)
            {
                if (dr.RowState != DataRowState.Deleted &&
                    (RowType)dr[ColumnName.RowType] == RowType.Data)
                {
                    if (nRowIndex++ == nIndex)
                    {
                        return dr;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a position in Rows with deleted rows counted, so the result can be passed
        /// straight to Rows.InsertAt.
        /// </summary>
        private int GetRowIndex(RowType rowType)
        {
            if (Columns.Count >= 1)
            {
                int nRows = Rows.Count;
                for (int i = 0; i < nRows; i++)
                {
                    DataRow dr = Rows[i];
                    if (dr.RowState != DataRowState.Deleted &&
                       (RowType)dr[ColumnName.RowType] == rowType)
                    {
                        return i;
                    }
                }

            }

            return -1;
        }

        private int GetRowIndex(DataRow drToFind)
        {
            int nRows = Rows.Count;
            for (int i = 0; i < nRows; i++)
            {
                DataRow dr = Rows[i];
                if (dr.RowState != DataRowState.Deleted &&
                   dr == drToFind)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Builds a one-column descriptor list for lc with the data rows' values and asks
        /// BlockLookupAction whether any cells repeat; input columns and non-Lookup columns report
        /// false.
        /// </summary>
        private bool HasDuplicatesInLookupColumn(LookupColumn lc)
        {
            // Checks if output column is invertible

            //
            // Note about invertibility:
            //
            // Inverting an expression requires that the
            // mapping from an output to input be one-to-one.
            // This means that we must have no duplicates
            // in the output column, no nulls in the input side,
            // and no repeated input expressions.
            //

            if (lc.ColumnType != ColumnType.Lookup ||
                !lc.LookupColumnDescriptor.IsOutputColumn)
            {
                return false;
            }

            // Now run the validation command on the LT
            Array failedIndexes = null;
            ArrayList table = new ArrayList();
            LookupColumnDescriptorCollection colDescCol = new LookupColumnDescriptorCollection();

            SaveColumns(colDescCol, null/*colOrder*/, lc.ColumnName);
            SaveRows(table, colDescCol, null/*rowOrder*/);
            bool bHasDuplicates = BlockLookupAction.DuplicateCellsInLookupColumn(table.ToArray(typeof(object)), colDescCol, 0, ref failedIndexes);

            return (bHasDuplicates);
        }

        private bool HasDuplicatesInLookupColumn(string sColName)
        {
            LookupColumn lc = GetColumn(sColName);

            return HasDuplicatesInLookupColumn(lc);
        }

        /// <summary>
        /// Uses the same one-column extraction as the duplicate check; in the unmatched row a
        /// zero-length string counts as a null too, so an unmatched value of "" marks the column.
        /// </summary>
        private bool HasNullsInLookupColumn(LookupColumn lc)
        {
            if (lc.ColumnType != ColumnType.Lookup ||
                !lc.LookupColumnDescriptor.IsOutputColumn)
            {
                return false;
            }

            // Now run the validation command on the LT
            Array failedIndexes = null;
            ArrayList table = new ArrayList();
            LookupColumnDescriptorCollection colDescCol = new LookupColumnDescriptorCollection();

            SaveColumns(colDescCol, null/*colOrder*/, lc.ColumnName);
            SaveRows(table, colDescCol, null/*rowOrder*/);
            bool bHasNulls = BlockLookupAction.NullsInInputColumns(table.ToArray(typeof(object)), colDescCol, ref failedIndexes);

            if (!bHasNulls)
            {
                // A null in the unmatched row also counts
                DataRow dr = GetRow(RowType.Unmatched);
                if (dr != null)
                {
                    object vObj = dr[lc.ColumnName];
                    bHasNulls = (Util.IsNull(vObj) || ((string)vObj).Length < 1);
                }
            }

            return (bHasNulls);
        }

        private bool HasNullsInLookupColumn(string sColName)
        {
            LookupColumn lc = GetColumn(sColName);

            return HasNullsInLookupColumn(lc);
        }

        /// <summary>
        /// With no input columns there are no ranges. Otherwise every input column is flattened and
        /// BlockLookupAction checks for non-singleton ranges; if any are found,
        /// UpdateInvertibleEnabled turns inversion off for every column.
        /// </summary>
        private bool HasRanges()
        {
            if (GetColumnCount(false) < 1)
                return false;

            // Run the validation command on the LT
            Array failedIndexes = null;
            ArrayList table = new ArrayList();
            LookupColumnDescriptorCollection colDescCol = new LookupColumnDescriptorCollection();

            SaveColumns(colDescCol, false);
            SaveRows(table, colDescCol, null/*rowOrder*/);
            bool bHasRanges = BlockLookupAction.NonSingletonRangeInInputColumns(table.ToArray(typeof(object)), colDescCol, ref failedIndexes);

            return (bHasRanges);
        }


        /// <summary>
        /// The new row is tagged New and placed just before drInsertAt, and the weights of all data
        /// and new rows are then renumbered from 1 in table order. Returns null without inserting
        /// when drInsertAt is not a live row of this table.
        /// </summary>
        public DataRow InsertNewRow(DataRow drInsertAt)
        {
            DataRow dr = NewRow();

            // Insert new row, marked as new
            //
            dr[ColumnName.RowType] = RowType.New;

            int nRowAt = GetRowIndex(drInsertAt);
            if (nRowAt < 0)
                return null;

            Rows.InsertAt(dr, nRowAt);
            OrderRowWeights();
            UpdateInvertibleEnabled();
            return dr;
        }

        /// <summary>
        /// These checks require __RowType to hold a value; unboxing a DBNull there throws
        /// InvalidCastException.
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
        /// mbUpdating suppresses per-change invertibility checks while rows are added, and the
        /// single call at the end covers everything. Since AddNewRow inserts before the unmatched
        /// row, the final order is data rows, default-new, unmatched, then invertible.
        /// </summary>
        public void Load()
        {
            mbUpdating = true;
            Array table = null;
            LookupColumnDescriptorCollection colDescCol = null;
            int nRows = 0, nCols = 0; // in/out

            // Load the lookup table and in/out column descriptors from the action
            //
            using (Transaction t = mLookupActionId.Database.TransactionManager.StartTransaction())
            {
                // GetLookupTable fills table with a flat row-major array of strings and colDescCol
                // with the input and output descriptors, in the order LoadRows reads them.
                BlockLookupAction action = (BlockLookupAction)t.GetObject(mLookupActionId, OpenMode.ForRead, false);
                action.GetLookupTable(ref table, ref colDescCol);

                nRows = action.NumberOfRows;
                nCols = action.NumberOfInputColumns + action.NumberOfOutputColumns;
                t.Commit();
            }

            LoadColumns(colDescCol);
            LoadRows(table, colDescCol, nRows, nCols);
            AddUnmatchedRow(colDescCol);
            AddNewRow();
            AddInvertibleRow(colDescCol);

            UpdateInvertibleEnabled();

            mbUpdating = false;
        }

        private void LoadColumns(LookupColumnDescriptorCollection colDescCol)
        {
            LookupColumnCollection lookupColumns = new LookupColumnCollection();
            foreach (LookupColumnDescriptor dc in colDescCol)
            {
                LookupColumn lc = new LookupColumn(dc, mLookupActionId);
                lookupColumns.Add(lc);
            }

            AddColumns(lookupColumns, true);
        }

        /// <summary>
        /// table is read row-major: cell (r, c) is element r*nCols + c, so with 3 columns, row 2
        /// column 1 is element 7. colDescCol must hold at least nCols descriptors; weights restart
        /// at 1.
        /// </summary>
        private void LoadRows(Array table, LookupColumnDescriptorCollection colDescCol, int nRows, int nCols)
        {
            mnNextDataRowWeight = 1;
            for (int nRow = 0; nRow < nRows; nRow++)
            {
                DataRow dr = NewRow();
                for (int nCol = 0; nCol < nCols; nCol++)
                {
                    LookupColumnDescriptor colDesc = colDescCol[nCol];
                    string sColName = LookupColumn.FormatColumnName(colDesc);
                    dr[sColName] = (string)table.GetValue(nRow * nCols + nCol);
                }

                dr[ColumnName.RowType] = RowType.Data;
                dr[ColumnName.RowWeight] = mnNextDataRowWeight++;
                Rows.Add(dr);
            }
        }

        /// <summary>
        /// Edits to the invertible row do not trigger a recheck; any other cell edit rechecks all
        /// columns.
        /// </summary>
        private void LookupTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (!mbUpdating && !IsInvertibleRow(e.Row))
                UpdateInvertibleEnabled();
        }

        private void LookupTable_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            if (!mbUpdating)
                UpdateInvertibleEnabled();
        }

        /// <summary>
        /// Builds the new order by walking Rows and inserting rowsToMove as a block just before
        /// drMoveTo, skipping their old places. Only data and new rows are weighted 1..n in that
        /// order, and Sort then copies values between rows by position, so row objects stay put
        /// while their contents move. Example: A,B,C,D with [D] moved to B gives A,D,B,C.
        /// </summary>
        public void MoveRows(ArrayList rowsToMove, DataRow drMoveTo)
        {
            if (rowsToMove.Count < 1)
                return;

            // Build new row order
            //
            ArrayList table = new ArrayList();
            foreach (DataRow dr in Rows)
            {
                if (dr == drMoveTo)
                    table.AddRange(rowsToMove);

                bool bSkip = false;
                foreach (DataRow drMove in rowsToMove)
                {
                    if (dr == drMove)
                    {
                        bSkip = true;
                        break;
                    }
                }

                if (!bSkip)
                    table.Add(dr);
            }


            // Re-order things
            //
            int nWeight = 1;
            foreach (DataRow dr in table)
            {
                if (IsDataRow(dr) || IsNewRow(dr))
                    dr[ColumnName.RowWeight] = nWeight++;
            }

            Sort(ColumnName.RowWeight, true);
        }

        /// <summary>
        /// Renumbers data and new rows from 1 in current Rows order, leaving mnNextDataRowWeight
        /// one past the last weight given.
        /// </summary>
        private void OrderRowWeights()
        {
            mnNextDataRowWeight = 1;
            foreach (DataRow dr in Rows)
            {
                if (IsDataRow(dr) || IsNewRow(dr))
                    dr[ColumnName.RowWeight] = mnNextDataRowWeight++;
            }
        }

        public bool Save()
        {
            return Save(null, null);
        }

        /// <summary>
        /// Columns: the given ones first, then any other lookup columns; rows: the given ones
        /// first, then the remaining live rows. Only data rows are written, unmatched values go
        /// into the output descriptors, and all of it is passed to SetLookupTable in a write
        /// transaction. Always returns true; failures surface as exceptions.
        /// </summary>
        public bool Save(ArrayList rowOrder, ArrayList colOrder)
        {
            // Create the colDescCol from the DELT based on the column order.
            //
            ArrayList table = new ArrayList();
            LookupColumnDescriptorCollection colDescCol = new LookupColumnDescriptorCollection();

            SaveColumns(colDescCol, colOrder);
            SaveRows(table, colDescCol, rowOrder);

            // Write the contents of the DELT back to the table.
            //
            using (Transaction t = mLookupActionId.Database.TransactionManager.StartTransaction())
            {
                BlockLookupAction action = (BlockLookupAction)t.GetObject(mLookupActionId, OpenMode.ForWrite, false);
                action.SetLookupTable(table.ToArray(typeof(object)), colDescCol);
                t.Commit();
            }

            return true;
        }

        private void SaveColumns(LookupColumnDescriptorCollection colDescCol)
        {
            SaveColumns(colDescCol, null, null, -1);
        }

        private void SaveColumns(LookupColumnDescriptorCollection colDescCol, bool bOutput)
        {
            SaveColumns(colDescCol, null, null, (bOutput ? 1 : 0));
        }

        private void SaveColumns(LookupColumnDescriptorCollection colDescCol, ArrayList colOrder)
        {
            SaveColumns(colDescCol, colOrder, null, -1);
        }

        private void SaveColumns(LookupColumnDescriptorCollection colDescCol, ArrayList colOrder, string sColName)
        {
            SaveColumns(colDescCol, null, sColName, -1);
        }

        /// <summary>
        /// colOrder entries are added first, filtered by name only; then each remaining Lookup-type
        /// column in mLookupColumns order that passes both the name filter and the side filter is
        /// added. Duplicates are detected by descriptor reference.
        /// </summary>
        private void SaveColumns(LookupColumnDescriptorCollection colDescCol, 
                                 ArrayList colOrder, 
                                 string sColName, 
                                 int nInputOrOutput) // 0 -> input, 1 -> output, -1 -> both
        {
            if (colOrder != null)
            {
                // Since colOrder contains the columns in the order we want them to
                // appear in, we have to add the column descriptors to the collection
                // BEFORE we do the normal save below so that they'll appear in the 
                // order that we want.
                //
                foreach (LookupColumn lc in colOrder)
                {
                    if (sColName == null ||
                        sColName == "" ||
                        sColName == lc.ColumnName)
                    {
                        colDescCol.Add(lc.LookupColumnDescriptor);
                    }
                }
            }

            foreach (LookupColumn lc in mLookupColumns)
            {
                if (lc.ColumnType == ColumnType.Lookup)
                {
                    if (sColName == null ||
                        sColName == "" ||
                        sColName == lc.ColumnName)
                    {
                        int inOut = (lc.LookupColumnDescriptor.IsOutputColumn ? 1 : 0);
                        if (nInputOrOutput < 0 ||
                            nInputOrOutput == inOut)
                        {
                            // See if we already added it above
                            //
                            bool bAlreadyAdded = false;
                            if (colOrder != null)
                            {
                                foreach (LookupColumnDescriptor dc in colDescCol)
                                {
                                    if (dc == lc.LookupColumnDescriptor)
                                    {
                                        bAlreadyAdded = true;
                                        break;
                                    }
                                }
                            }

                            // Now add it to the collection
                            //
                            if (!bAlreadyAdded)
                                colDescCol.Add( lc.LookupColumnDescriptor );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each data row, the ToString of each cell in colDescCol order is appended to table (a
        /// DBNull cell gives ""), producing the row-major layout the BlockLookupAction calls read.
        /// colDescCol holds the columns' own descriptor objects, so copying the unmatched values
        /// updates them even during validation.
        /// </summary>
        private void SaveRows(ArrayList table, LookupColumnDescriptorCollection colDescCol, ArrayList rowOrder)
        {
            // Default to the rows in the given order
            //
            ArrayList rows = new ArrayList();
            if (rowOrder != null)
            {
                // Create a list of all the DataRows, with the given ones at the
                // beginning, so that they will be written out first.
                //
                rows.AddRange(rowOrder);
                foreach (DataRow dr in Rows)
                {
                    if (dr.RowState != DataRowState.Deleted)
                    {
                        bool bSkip = false;
                        foreach (DataRow drOrdered in rows)
                        {
                            if (dr == drOrdered)
                            {
                                bSkip = true;
                                break;
                            }
                        }

                        if (!bSkip)
                            rows.Add(dr);
                    }
                }
            }
            else
            {
                // Without a row order, Rows is copied as it stands, deleted rows included; the
                // loop below skips them.
                rows.AddRange(Rows);
            }


            DataRow drUnmatched = null;

            foreach (DataRow dr in rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                    continue;

                if ((RowType)dr[ColumnName.RowType] == RowType.Data)
                {
                    foreach (LookupColumnDescriptor dc in colDescCol)
                    {
                        string sColName = LookupColumn.FormatColumnName(dc);

                        object vObj = dr[sColName];
                        table.Add(vObj.ToString());
                    }
                }
                else if ((RowType)dr[ColumnName.RowType] == RowType.Unmatched)
                {
                    drUnmatched = dr;
                }
                else
                {
                    // else skip the default new row or invertible row
                }
            }

            // Now get the Unmatched row, and put them in the LookupColumnDescriptor's
            foreach (LookupColumnDescriptor dc in colDescCol)
            {
                if (dc.IsOutputColumn)
                {
                    string sColName = LookupColumn.FormatColumnName(dc);

                    if (drUnmatched != null)
                    {
                        // A null, DBNull or non-string unmatched cell stores an empty string.
                        string sUnmatchedValue = "";
                        object vObj = drUnmatched[sColName];
                        if (vObj != null && vObj != DBNull.Value)
                        {
                            string sVal = vObj as string;
                            if (sVal != null)
                            {
                                sUnmatchedValue = sVal;
                            }
                        }
                        dc.UnmatchedValue = sUnmatchedValue;
                    }
                }
            }
        }

        /// <summary>
        /// Works on a copy: data and new rows are sorted with RowComparer and reversed for
        /// descending order, the special rows follow in their existing order, and each row's values
        /// are then copied by position back into Rows, renumbering data and new rows from 1. An
        /// empty column name or a table without columns leaves everything unchanged.
        /// </summary>
        public void Sort(string sSortColumn, bool bAscending)
        {
            try
            {
                if (sSortColumn.Length >= 1 &&
                    Columns.Count >= 1)
                {
                    // Create table with only the data rows
                    LookupTable ltTemp = (LookupTable)Copy();

                    // Set after the copy and cleared in finally, so the value writes below do not
                    // each trigger UpdateInvertibleEnabled.
                    mbUpdating = true;

                    ArrayList dataRows = new ArrayList();
                    ArrayList table = new ArrayList();
                    foreach (DataRow dr in ltTemp.Rows)
                    {
                        RowType r = (RowType)dr[ColumnName.RowType];
                        if (r == RowType.Data || r == RowType.New)
                            dataRows.Add(dr);
                        else
                            table.Add(dr);
                    }

                    // Sort all the data rows
                    //
                    RowComparer rc = new RowComparer(this, sSortColumn);
                    // ArrayList.Sort is not stable, so rows with equal keys can change their
                    // relative order.
                    dataRows.Sort(rc);
                    if (!bAscending)
                        dataRows.Reverse();

                    // Recombine the tables
                    //
                    foreach (DataRow dr in table)
                        dataRows.Add(dr);

                    // Save the sorted row values into actual table
                    //
                    mnNextDataRowWeight = 1;
                    for (int row = 0; row < Rows.Count; row++)
                    {
                        DataRow drSorted = (DataRow)dataRows[row];
                        DataRow dr = Rows[row];

                        foreach (DataColumn dc in Columns)
                            dr[dc.ColumnName] = drSorted[dc.ColumnName];

                        // Renumber the row weights of the data rows
                        //
                        if (IsDataRow(dr) || IsNewRow(dr))
                            dr[ColumnName.RowWeight] = mnNextDataRowWeight++;
                    }
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debug.WriteLine(exc.Message);
                throw;
            }
            finally
            {
                // The invertibility checks come back on, after a failed sort as well.
                mbUpdating = false;
            }
        }

        /// <summary>
        /// A range in any input column disables inversion for every column; otherwise each output
        /// column is checked on its own, and other columns keep their flag.
        /// </summary>
        private void UpdateInvertibleEnabled()
        {
            bool bHasRanges = HasRanges();
            foreach (LookupColumn lc in mLookupColumns)
            {
                if (bHasRanges)
                    lc.InvertibleEnabled = false;
                else
                    UpdateInvertibleEnabled(lc);
            }
        }

        /// <summary>
        /// An output column is invertible only when at least one data row exists and its cells,
        /// including the unmatched one, contain no duplicates and no nulls; each call extracts the
        /// column twice, so the cost grows with columns times rows.
        /// </summary>
        private void UpdateInvertibleEnabled(LookupColumn lc)
        {
            // Only worry about validation on ouput columns
            if (lc.ColumnType == ColumnType.Lookup &&
                lc.LookupColumnDescriptor.IsOutputColumn)
            {
                int nDataRows = GetDataRowCount();

                // Validate to see if column is invertible for passing
                // to dimension.
                //
                lc.InvertibleEnabled = (
                    nDataRows > 0 &&
                    !HasDuplicatesInLookupColumn(lc) &&
                    !HasNullsInLookupColumn(lc));
            }
        }

        /// <summary>
        /// Checks in order and stops at the first failure: no output columns; then each input cell
        /// of each data row for null and for parseability by its property type; then
        /// BlockLookupAction's null and duplicate-row checks. failedObjs is null on success or with
        /// no outputs, holds a row and a column for cell errors, and two rows for duplicates.
        /// </summary>
        public ValidationError Validate(out ArrayList failedObjs)
        {
            Array failedIndexes = null;
            string strCanonical = null;

            failedObjs = null;
            if (GetOutputColumnCount() < 1)
                return ValidationError.NoLookupParameter;

            ValidationError verr = ValidationError.Success;

            // Check the cells to see if they are valid in their current format.
            //
            foreach (DataRow dr in Rows)
            {
                if (dr.RowState != DataRowState.Deleted &&
                    (RowType)dr[ColumnName.RowType] == RowType.Data)
                {
                    foreach (LookupColumn lc in mLookupColumns)
                    {
                        if (lc.ColumnType == ColumnType.Lookup &&
                           !lc.LookupColumnDescriptor.IsOutputColumn)
                        {
                            object vObj = dr[lc.ColumnName];
                            if (vObj != null && vObj != DBNull.Value)
                            {
                                string sVal = (string)vObj;
                                DwgDataType dataType = (DwgDataType)lc.LookupColumnDescriptor.PropertyType;
                                if (dataType == DwgDataType.DwgReal)
                                {
                                    // Real inputs are converted through RangeParser using the
                                    // column's units; an empty canonical result marks the text as
                                    // invalid.
                                    RangeParser.SystemRangeToCanonical(lc.LookupColumnDescriptor.PropertyUnits, sVal, ref strCanonical);
                                    if (strCanonical.Trim().Length < 1)
                                    {
                                        verr = ValidationError.InvalidValueInInput;
                                    }
                                }
                                else
                                {
                                    // Only Int32 and Int16 are parsed; text that is not a number or
                                    // is out of range is invalid, and other types are not checked.
                                    try
                                    {
                                        // For example "1e3" in an Int32 column raises
                                        // FormatException, and "40000" in an Int16 column raises
                                        // OverflowException; both mark the cell invalid.
                                        switch (dataType)
                                        {
                                            case DwgDataType.DwgInt32:
                                                {
                                                    Convert.ToInt32(sVal);
                                                    break;
                                                }
                                            case DwgDataType.DwgInt16:
                                                {
                                                    Convert.ToInt16(sVal);
                                                    break;
                                                }
                                        }
                                    }
                                    catch (Exception e) when (e is FormatException || e is OverflowException)
                                    {
                                        verr = ValidationError.InvalidValueInInput;
                                    }
                                }
                            }
                            else
                            {
                                verr = ValidationError.NullsInInputOrOutput;
                            }

                            if (verr != ValidationError.Success)
                            {
                                failedObjs = new ArrayList();
                                failedObjs.Add(dr);
                                failedObjs.Add(lc);

                                return verr;
                            }
                        }
                    }
                }
            }

            // Now run the validation command on the LT
            ArrayList table = new ArrayList();
            LookupColumnDescriptorCollection colDescCol = new LookupColumnDescriptorCollection();

            SaveColumns(colDescCol, null);
            SaveRows(table, colDescCol, null);
            if (BlockLookupAction.NullsInInputColumns(table.ToArray(typeof(object)), colDescCol, ref failedIndexes))
            {
                failedObjs = new ArrayList();
                // failedIndexes holds a row and a column as lookup indexes, which map back
                // correctly because the table was built with no row or column order.
                failedObjs.Add(GetRowFromLookupIndex((int)failedIndexes.GetValue(0)));
                failedObjs.Add(GetColumnFromLookupIndex((int)failedIndexes.GetValue(1)));

                return ValidationError.NullsInInputOrOutput;
            }
            else if (BlockLookupAction.DuplicateRowsOverInputColumns(table.ToArray(typeof(object)), colDescCol, ref failedIndexes))
            {
                // Here both indexes are rows: the two data rows whose inputs match.
                failedObjs = new ArrayList();
                failedObjs.Add(GetRowFromLookupIndex((int)failedIndexes.GetValue(0)));
                failedObjs.Add(GetRowFromLookupIndex((int)failedIndexes.GetValue(1)));

                verr = ValidationError.DuplicateRowsInInput;
            }

            return verr;
        }

        public ObjectId LookupActionId
        {
            get 
            {
                return mLookupActionId;
            }
        }

        public LookupColumnCollection LookupColumns
        {
            get
            {
                return mLookupColumns;
            }
        }

        /// <summary>
        /// When true, ColumnChanged and RowDeleted skip the invertibility recheck.
        /// </summary>
        bool mbUpdating;
        ObjectId mLookupActionId;
        LookupColumnCollection mLookupColumns;
        /// <summary>
        /// Next weight for a data row; reset by LoadRows, OrderRowWeights and Sort.
        /// </summary>
        int mnNextDataRowWeight;
    }

    /// <summary>
    /// Value names under the dialog's registry key; Dialogs is the subkey between the profile key
    /// and the form's own key.
    /// </summary>
    internal class RegistryKeys
    {
        public static string ColumnWidths = "ColumnWidths";
        public static string InputGridColumnWidths = "InputGridColumnWidths";
        public static string InputGridWidth = "InputGridWidth";
        public static string OutputGridColumnWidths = "OutputGridColumnWidths";
        public static string DialogRectangle = "DialogRectangle";
        public static string Dialogs = "UserInterfaceSettings";
    }

    /// <summary>
    /// Orders rows by one column: nulls first; property columns as numbers (real type) or by
    /// culture-sensitive CompareTo; other columns by their int or string value.
    /// </summary>
    internal class RowComparer : IComparer
    {
        public RowComparer(LookupTable dt, string sSortColumn)
        {
            mLookupTable = dt;
            msSortColumn = sSortColumn;
        }

        // IComparer Members
        public int Compare(object x, object y)
        {
            try
            {
                DataRow drx = (DataRow)x;
                DataRow dry = (DataRow)y;

                object vObjx = drx[msSortColumn];
                object vObjy = dry[msSortColumn];

                // Do nulls
                //
                if (Util.IsNull(vObjx) && Util.IsNull(vObjy))
                {
                    return 0;
                }
                else if (Util.IsNull(vObjx))
                {
                    return -1;
                }
                else if (Util.IsNull(vObjy))
                {
                    return 1;
                }

                // Do lookupcolumn cells
                //
                LookupColumn lc = mLookupTable.LookupColumns[msSortColumn];
                // A column with a descriptor is treated as a property column; one without falls
                // through to the DataColumn type checks below.
                if (lc.LookupColumnDescriptor != null)
                {
                    DwgDataType dataType = (DwgDataType)lc.LookupColumnDescriptor.PropertyType;

                    string sx = vObjx as string;
                    string sy = vObjy as string;

                    if (sx == null || sy == null)
                    {
                        return 0;
                    }

                    // For example "10" against "9.5" compares as 10 > 9.5, where string order
                    // would put "10" first; text that is not a number makes the pair compare as
                    // equal.
                    if (dataType == DwgDataType.DwgReal)
                    {
                        //
                        // Handle numbers somewhat specially to get the
                        // sort in the correct order since 0.0010 is
                        // greater than 0.0009 as strings.
                        //
                        // With the symbol table dropdown list in effect,
                        // we can now expect many combinations:
                        //
                        // <nothing in either>
                        // <value>
                        // <distributed string>
                        //
                        if (sx.Length < 1 ||
                            sy.Length < 1)
                        {
                            return (sx.CompareTo(sy));
                        }
                        try
                        {
                            double d1 = Convert.ToDouble(sx, System.Globalization.CultureInfo.InvariantCulture);
                            double d2 = Convert.ToDouble(sy, System.Globalization.CultureInfo.InvariantCulture);

                            return (d1 < d2 ? -1 : (d1 > d2 ? 1 : 0));
                        }
                        catch (FormatException)
                        {
                            return 0;
                        }
                    }

                    return (sx.CompareTo(sy));
                }

                // Do normal columns
                //
                DataColumn dc = mLookupTable.Columns[msSortColumn];
                // Int32 columns compare numerically.
                if (dc.DataType == typeof(System.Int32))
                {
                    Int32 n1 = (Int32)vObjx;
                    Int32 n2 = (Int32)vObjy;

                    return (n1 < n2 ? -1 : (n1 > n2 ? 1 : 0));
                }
                else if (dc.DataType == typeof(string))
                {
                    string s1 = vObjx as string;
                    string s2 = vObjy as string;

                    return (s1.CompareTo(s2));
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debug.WriteLine(exc.Message);
                throw;
            }

            // Columns of any other type compare as equal.
            return 0; // default
        }

        LookupTable mLookupTable;
        string msSortColumn;
    }

    /// <summary>
    /// Reads and sets a DataGrid row's height through reflection, using DataGrid's non-public
    /// DataGridRows getter and the Height property of the returned row object.
    /// </summary>
    internal class RowHeightSetter
    {
        public RowHeightSetter(System.Windows.Forms.DataGrid grid)
        {
            mGrid = grid;
        }

        /// <summary>
        /// Searches all of DataGrid's methods for the getter by name on each call; the row argument
        /// indexes the returned array.
        /// </summary>
        private object GetRowObject(int row)
        {
            System.Reflection.MethodInfo[] colMethods = typeof(System.Windows.Forms.DataGrid).GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.IgnoreCase);
            // properties are also methods behind the scenes
            System.Reflection.MethodInfo rowsProp = null;
            foreach (System.Reflection.MethodInfo mi in colMethods)
            {
                if (mi.Name == "get_DataGridRows")
                {
                    rowsProp = mi;
                    break;
                }
            }
            Array arr = (System.Array)rowsProp.Invoke(mGrid, null);
            return (arr.GetValue(row));
        }

        public int this[int row]
        {
            get
            {
                // Any failure, whether an out-of-range row or a missing member, is reported as
                // ArgumentException.
                try
                {
                    object dgr = GetRowObject(row);
                    System.Reflection.PropertyInfo info = dgr.GetType().GetProperty("Height");
                    return (int)info.GetValue(dgr, null);
                }
                catch 
                { 
                    throw new ArgumentException("Invalid row index"); 
                }
            }

            set
            {
                try
                {
                    object dgr = GetRowObject(row);
                    dgr.GetType().GetProperty("Height").SetValue(dgr, value, null);
                }
                catch 
                {
                    throw new ArgumentException("Invalid row index"); 
                }
            }
        }

        System.Windows.Forms.DataGrid mGrid;
    }
}
