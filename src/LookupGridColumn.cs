using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace BeltaRex
{
	internal class LookupGridColumn: DataGridTextBoxColumn
	{

		public LookupGridColumn (LookupColumn lc)
			: base ()
		{
			mLookupColumn = lc;
			// -1 means no row is being edited through the combo.
			mnCurrentRow = -1;
			mbSelected = false;
			mbLeavingCombobox = false;

			mComboBox = new LookupComboBox ();
			mComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

			mComboBox.Leave += new System.EventHandler (ComboBox_Leave);

			mInvertibleConstraints = new ArrayList ();
			mInvertibleConstraints.Add (new ConstraintValue (true, BeltaRex.Properties.BeltaRex.OutputInvertible));
			mInvertibleConstraints.Add (new ConstraintValue (false, BeltaRex.Properties.BeltaRex.OutputNotInvertible));
		}

		public void ClearComboboxSelection ()
		{
			if (mComboBox.Visible) {
				mComboBox.SelectedIndex = -1;
			}
		}

		private void ComboBox_Leave (Object sender, EventArgs e)
		{
			// Guards against handling Leave again while this leave is still being processed.
			if (!mbLeavingCombobox) {
				mbLeavingCombobox = true;

				try {
					if (mCM != null && mnCurrentRow >= 0) {

						if (mComboBox.SelectedItem != null) {
							if (mbInvertibleCell) {
								ConstraintValue inVal = (ConstraintValue)(mComboBox.SelectedItem);
								if (inVal != null) {
									// Invertible rows write no cell value; the choice sets the column
									// descriptor's IsInvertible flag.
									mLookupColumn.LookupColumnDescriptor.IsInvertible = (bool)(inVal.Value);
								}
							} else {
								ConstraintValue inVal = (ConstraintValue)(mComboBox.SelectedItem);
								// Only writes when the chosen label differs from the text box's. It
								// passes the display name because SetColumnValueAtRow converts display
								// values back to stored values.
								if (inVal != null && inVal.DisplayName != TextBox.Text) {
									SetColumnValueAtRow (mCM, mnCurrentRow, inVal.DisplayName);
								}
							}

							this.Invalidate ();
						}
					}

					LookupGrid dg = (LookupGrid)(DataGridTableStyle.DataGrid);

					dg.IgnoreLayout = true;

					mComboBox.Hide ();

					dg.IgnoreLayout = false;

					DataGridTableStyle.DataGrid.Scroll -= DataGrid_Scroll;

					// The drop-down was the cell's editor, so the edit ends with it; a text box left
					// open under it would write its old text over the value picked here once clicked.
					if (TextBox.Visible) {
						dg.EndEdit (this, dg.CurrentCell.RowNumber, true);
					}
				} finally {
					mbLeavingCombobox = false;
				}
			}
		}

		// Mono's grid ends a cell's edit through Commit before it moves to another cell; the
		// drop-down's pick is written then too, not once the next cell's editor takes the focus.
		protected override bool Commit (CurrencyManager dataSource, int rowNum)
		{
			HideCombobox ();
			return base.Commit (dataSource, rowNum);
		}

		private void DataGrid_Scroll (Object sender, EventArgs e)
		{
			// Mono leaves the focus in a drop-down it hides, where keys and the wheel would change
			// the pick unseen; the grid takes the focus, and the drop-down's Leave ends its edit.
			if (mComboBox.Focused) {
				DataGridTableStyle.DataGrid.Focus ();
			}
			mComboBox.Hide ();
		}

		protected override void Edit (CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			DataRow r = ((DataRowView)(source.Current)).Row;
			LookupGrid dg = (LookupGrid)(DataGridTableStyle.DataGrid);

			if (mLookupColumn.CanEdit (r)) {

				base.Edit (source, rowNum, bounds, readOnly, instantText, cellIsVisible);

				Control editor = null;

				mbInvertibleCell = LookupTable.IsInvertibleRow (r);

				// && binds tighter than ||, so invertible rows always get the combo; other rows
				// get it only in an input grid whose column constraint has a list.
				Boolean useCombo = mbInvertibleCell || !dg.Output && mLookupColumn.HasConstraint && mLookupColumn.Constraint.HasList;

				if (useCombo) {
					editor = mComboBox;
				}

				if (useCombo) {
					mnCurrentRow = rowNum;
					mCM = source;

					// Removed first, so that one Leave removes it however many edits added it.
					dg.Scroll -= new System.EventHandler (DataGrid_Scroll);
					dg.Scroll += new System.EventHandler (DataGrid_Scroll);

					editor.Parent = TextBox.Parent;

					editor.Location = TextBox.Location;
					editor.Size = new Size (TextBox.Size.Width, TextBox.Size.Height);

					if (useCombo) {
						mComboBox.Items.Clear ();
						ArrayList constraintList;
						if (mbInvertibleCell) {
							constraintList = mInvertibleConstraints;
							mbInvertibleCell = true;
						} else {
							constraintList = mLookupColumn.Constraint.List;
						}

						foreach (ConstraintValue cv in constraintList) {
							mComboBox.Items.Add (cv);
						}

						// With empty text nothing is selected, so Leave writes nothing.
						if (TextBox.Text.Length > 0) {
							mComboBox.Text = TextBox.Text;
						} else {
							mComboBox.SelectedItem = null;
						}
					}

					editor.Show ();
					editor.BringToFront ();
					editor.Focus ();
				}
			}
		}

		protected override object GetColumnValueAtRow (CurrencyManager source, int rowNum)
		{
			object vRet = null;

			try {
				DataView cs = (DataView)(source.List);
				LookupGrid dg = (LookupGrid)(base.DataGridTableStyle.DataGrid);

				DataRow dr = cs [rowNum].Row;

				vRet = base.GetColumnValueAtRow (source, rowNum);

				vRet = mLookupColumn.ValueToDisplayValue (vRet, dr);

				// The first column of the first table style keeps its value; other columns are
				// blanked on unmatched rows, but only in input grids.
				if (this != dg.TableStyles [0].GridColumnStyles [0]) {
					if (!dg.Output) {
						if (LookupTable.IsUnmatchedRow (dr)) {
							vRet = "";
						}
					}
				}

			} catch (Exception) {
				throw;
			}

			return vRet;
		}

		protected override int GetMinimumHeight ()
		{
			return base.GetMinimumHeight ();
		}

		public void HideCombobox ()
		{
			if (mComboBox.Visible) {
				mComboBox.DroppedDown = false;
				// Mono raises no Leave for a drop-down hidden while it has the focus, so the value
				// picked is written now, and none later, when its row may have moved.
				if (mComboBox.Focused) {
					ComboBox_Leave (mComboBox, EventArgs.Empty);
					mComboBox.SelectedIndex = -1;
				}
				mComboBox.Hide ();
			}
		}
		protected override void Paint (Graphics g, Rectangle bounds, CurrencyManager source, Int32 rowNum, Brush backBrush, Brush foreBrush, Boolean alignToRight)
		{
			Brush ownBackBrush = null;
			Brush ownForeBrush = null;
			if (mbSelected) {
				LookupGrid dg = (LookupGrid)(DataGridTableStyle.DataGrid);
				backBrush = ownBackBrush = new SolidBrush (dg.SelectionBackColor);
				foreBrush = ownForeBrush = new SolidBrush (dg.SelectionForeColor);
			} else {
				DataView cs = (DataView)(source.List);
				LookupGrid dg = (LookupGrid)(base.DataGridTableStyle.DataGrid);

				DataRow dr = cs [rowNum].Row;
				// Greyed only in output grids when invertible output is disabled for the column.
				if (dg.Output && !mLookupColumn.InvertibleEnabled && LookupTable.IsInvertibleRow (dr)) {
					foreBrush = SystemBrushes.GrayText;
				}
			}

			base.Paint (g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
			// The brushes made here for this cell are freed once it is painted.
			if (ownBackBrush != null) {
				ownBackBrush.Dispose ();
				ownForeBrush.Dispose ();
			}
		}

		public void Reset ()
		{
			mCM = null;
			mnCurrentRow = -1;
			mComboBox.Hide ();
			mbSelected = false;
		}

		protected override void SetColumnValueAtRow (CurrencyManager source, int rowNum, object value)
		{
			LookupGrid dg = (LookupGrid)(base.DataGridTableStyle.DataGrid);

			try {
				// Scroll handling is suppressed on both grids while the position moves, and
				// re-enabled at the end, even when the write fails.
				dg.IgnoreScroll = true;

				if (dg.BuddyGrid != null) {
					dg.BuddyGrid.IgnoreScroll = true;
				}

				Int32 nPosition = -1;

				// Moves temporarily to rowNum so source.Current is the edited row; the old
				// position is restored once that row has been read.
				if (source.Position != rowNum) {
					nPosition = source.Position;
					source.Position = rowNum;
				}

				//Set column value
				object objValue = mLookupColumn.DisplayValueToValue (value);
				// A null conversion skips the write, but the new-row handling below still runs.
				if (objValue != null) {
					base.SetColumnValueAtRow (source, rowNum, objValue);
				}

				LookupTable t = (LookupTable)(dg.DataSource);
				DataRow dr = ((DataRowView)(source.Current)).Row;

				if (nPosition >= 0) {
					source.Position = nPosition;
				}

				// Editing the default new row adds a fresh one. The grid is unbound while the row
				// is added, so a blank row always trails.
				if (LookupTable.IsDefaultNewRow (dr)) {
					//Add new default new row.
					// Mono's grid, bound again, puts its current cell on the first row.
					DataGridCell theCell = dg.CurrentCell;
					dg.DataSource = null;
					t.AddNewRow ();
					dg.DataSource = t;
					dg.CurrentCell = theCell;
					// Return moves the current cell on to the new entry row.
					dg.ScrollRowIntoView (rowNum + 1);
				} else if (LookupTable.IsNewRow (dr)) {
					// Any other new row becomes an ordinary data row once it is edited.
					dr [ColumnName.RowType] = RowType.Data;
				}

				//Refresh lookup grid if this is an input grid
				if (!dg.Output) {
					if (dg.BuddyGrid != null) {
						dg.BuddyGrid.Invalidate ();
					}
				}

			} catch (Exception) {
				throw;
			} finally {
				dg.IgnoreScroll = false;

				if (dg.BuddyGrid != null) {
					dg.BuddyGrid.IgnoreScroll = false;
				}
			}

		}

		public LookupColumn LookupColumn {
			get {
				return mLookupColumn;
			}
		}

		public bool Selected {
			get {
				return mbSelected;
			}

			set {
				mbSelected = value;
			}
		}

		bool mbInvertibleCell;
		bool mbLeavingCombobox;
		bool mbSelected;
		CurrencyManager mCM;
		private LookupComboBox mComboBox;
		ArrayList mInvertibleConstraints;
		LookupColumn mLookupColumn;
		int mnCurrentRow;
	}
}
