using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System.Timers;
using BeltaRex.Properties;

namespace BeltaRex
{
	/// <summary>
	/// Grid column for the tag lookup table, editing constrained values with a combobox.
	/// </summary>
	internal class TagLookupGridColumn : DataGridTextBoxColumn
	{
		#region Privates
		TagLookupColumn mLookupColumn = null;
		LookupComboBox mComboBox = null;
		int mnCurrentRow;
		CurrencyManager mCM;
		bool mbInvertibleCell;
		bool mbLeavingCombobox;
		ArrayList mInvertibleConstraints;
		bool mbSelected;
		#endregion // Privates
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="lc"></param>
		public TagLookupGridColumn(TagLookupColumn lc)
		{
			// init
			mLookupColumn = lc;
			mnCurrentRow = -1;
			mbSelected = false;
			mbLeavingCombobox = false;

			// create combobox
			mComboBox = new LookupComboBox();
			mComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			mComboBox.Leave += new EventHandler(this.ComboBox_Leave);

			// mark invertible constraints
			mInvertibleConstraints = new ArrayList();
			mInvertibleConstraints.Add(new ConstraintValue(true, BeltaRex.Properties.BeltaRex.OutputInvertible));
			mInvertibleConstraints.Add(new ConstraintValue(false, BeltaRex.Properties.BeltaRex.OutputNotInvertible));
		}

		/// <summary>
		/// Clears the combobox selection if it is visible.
		/// </summary>
		public void ClearComboboxSelection()
		{
			if (mComboBox.Visible)
				mComboBox.SelectedIndex = -1;
		}

		/// <summary>
		/// ComboBox leave event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ComboBox_Leave(object sender, EventArgs e)
		{
			// The flag is set before any work and cleared once it is done, so a Leave raised again
			// while the value is written or the combobox is hidden is ignored.
			if (!mbLeavingCombobox)
			{
				mbLeavingCombobox = true;
				try
				{
					if (mCM != null && mnCurrentRow >= 0)
					{
						if (mComboBox.SelectedItem != null)
						{
							ConstraintValue cv;
							if (mbInvertibleCell)
							{
								cv = (ConstraintValue)mComboBox.SelectedItem;
								if (cv != null)
									mLookupColumn.TagLookupColumnDescriptor.IsInvertible = (bool)cv.Value;
							}
							else
							{
								cv = (ConstraintValue)mComboBox.SelectedItem;
								// The display name is written because SetColumnValueAtRow converts
								// display text back to the stored value; a choice whose label is the
								// cell's current text is not written again.
								if (cv != null && cv.DisplayName != this.TextBox.Text)
									this.SetColumnValueAtRow(mCM, mnCurrentRow, cv.DisplayName);
							}

							// Need to invalidate so paint gets called and combobox selection gets shown.
							this.Invalidate();
						}
					}

					// hide ComboBox
                    TagLookupGrid grid = (TagLookupGrid)(DataGridTableStyle.DataGrid);
                    // IgnoreLayout stays true only while the combobox is hidden, so the grid skips
                    // layout work caused by the hide.
                    grid.IgnoreLayout = true;
					mComboBox.Hide();
                    grid.IgnoreLayout = false;

					// disconnect scroll event
					DataGridTableStyle.DataGrid.Scroll -= new EventHandler(DataGrid_Scroll);

					// The drop-down was the cell's editor, so the edit ends with it; a text box left
					// open under it would write its old text over the value picked here once clicked.
					if (this.TextBox.Visible)
						grid.EndEdit(this, grid.CurrentCell.RowNumber, true);
				}
				finally
				{
					mbLeavingCombobox = false;
				}
			}
		}

		// Mono's grid ends a cell's edit through Commit before it moves to another cell; the
		// drop-down's pick is written then too, not once the next cell's editor takes the focus.
		protected override bool Commit(CurrencyManager dataSource, int rowNum)
		{
			HideCombobox();
			return base.Commit(dataSource, rowNum);
		}

		/// <summary>
		/// DataGrid scroll event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DataGrid_Scroll(object sender, EventArgs e)
		{
			// Mono leaves the focus in a drop-down it hides, where keys and the wheel would change
			// the pick unseen; the grid takes the focus, and the drop-down's Leave ends its edit.
			if (mComboBox.Focused)
				DataGridTableStyle.DataGrid.Focus();
			// hide ComboBox
			mComboBox.Hide();
		}
		
		/// <summary>
		/// Invoked when cell is put in edit mode.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <param name="bounds"></param>
		/// <param name="readOnly"></param>
		/// <param name="instantText"></param>
		/// <param name="cellIsVisible"></param>
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			DataRow row = ((DataRowView)source.Current).Row;
			TagLookupGrid grid = (TagLookupGrid)(DataGridTableStyle.DataGrid);

			// checkguard: if row is allowed to be edited
			if (mLookupColumn.CanEdit(row))
			{
				// base class edit
				base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);

				// determine edit control
				Control ctl = null;
				mbInvertibleCell = TagLookupTable.IsInvertibleRow(row);
				// A combobox is used for invertible rows, or on the non-output grid when the
				// column's constraint has a list.
				bool bLookupCell = mbInvertibleCell || (!grid.Output && mLookupColumn.HasConstraint && (mLookupColumn.Constraint.HasList));
				if (bLookupCell)
					ctl = mComboBox;

				// if this is a lookup cell
				if (bLookupCell)
				{
					// hook up scroll event
					mnCurrentRow = rowNum;
					mCM = source;
					// removed first, so that one Leave removes it however many edits added it
					grid.Scroll -= new EventHandler(DataGrid_Scroll);
					grid.Scroll += new EventHandler(DataGrid_Scroll);
					
					// hookup to TextBox parent on this frame.
					ctl.Parent = this.TextBox.Parent;
					
					// calc and set location
					grid.GetCurrentCellBounds();
					// The combobox takes the text box's parent, position and size, so it covers
					// the cell editor exactly.
					ctl.Location = this.TextBox.Location;
					ctl.Size = new Size(TextBox.Size.Width, TextBox.Size.Height);
					
					// set text
					if (bLookupCell)
					{
						// Items are rebuilt on every edit because the choices depend on whether
						// the row is invertible.
						mComboBox.Items.Clear();
						ArrayList lookupList;
						if (mbInvertibleCell)
						{
							// add to choices
							lookupList = mInvertibleConstraints;
							mbInvertibleCell = true;
						}
						else
						{
							// add to choices
							lookupList = this.mLookupColumn.Constraint.List;
						}
						foreach (ConstraintValue ci in lookupList)
							mComboBox.Items.Add(ci);
						// In DropDownList mode, setting Text selects the matching item; an empty
						// cell starts with nothing selected.
						if (this.TextBox.Text.Length > 0)
							mComboBox.Text = this.TextBox.Text;
						else
							mComboBox.SelectedItem = null;
					}
					
					// show
					ctl.Show();
					ctl.BringToFront();

					// Set focus
					ctl.Focus();
				}
			}
		}
		
		/// <summary>
		/// Called to retrieve current value.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <returns></returns>
		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
			object oRetVal = null;
			try
			{
				DataView dv = (DataView)source.List;
				TagLookupGrid grid = (TagLookupGrid)(DataGridTableStyle.DataGrid);
				DataRow row = dv[rowNum].Row;

				oRetVal = base.GetColumnValueAtRow(source, rowNum);
				
				// lookup value from Value to Display
				oRetVal = mLookupColumn.ValueToDisplayValue(oRetVal, row);

				// blank all but the first column of unmatched rows on the non-output grid
				if ((this != grid.TableStyles[0].GridColumnStyles[0]) && !grid.Output && TagLookupTable.IsUnmatchedRow(row))
					oRetVal = "";
			}
			catch (Exception)
			{
				throw;
			}

			return oRetVal;
		}

		protected override int GetMinimumHeight()
		{
			return base.GetMinimumHeight();
		}
		
		/// <summary>
		/// Hides ComboBox.
		/// </summary>
		public void HideCombobox()
		{
			if (mComboBox.Visible)
			{
				mComboBox.DroppedDown = false;
				// Mono raises no Leave for a drop-down hidden while it has the focus, so the value
				// picked is written now, and none later, when its row may have moved.
				if (mComboBox.Focused)
				{
					ComboBox_Leave(mComboBox, EventArgs.Empty);
					mComboBox.SelectedIndex = -1;
				}
				mComboBox.Hide();
			}
		}
		
		/// <summary>
		/// Overridden to allow for selection colors and gray text for invertible rows.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="bounds"></param>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <param name="backBrush"></param>
		/// <param name="foreBrush"></param>
		/// <param name="alignToRight"></param>
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			Brush ownBackBrush = null;
			Brush ownForeBrush = null;
			if (mbSelected)
			{
				// normalize selected value
				TagLookupGrid grid = (TagLookupGrid)(DataGridTableStyle.DataGrid);
				// A selected column is painted in the grid's selection colours whatever the row
				// holds.
				backBrush = ownBackBrush = new SolidBrush(grid.SelectionBackColor);
				foreBrush = ownForeBrush = new SolidBrush(grid.SelectionForeColor);
			}
			else
			{
				// gray out invertible
				DataView dv = (DataView)source.List;
				TagLookupGrid grid = (TagLookupGrid)(DataGridTableStyle.DataGrid);
				DataRow row = dv[rowNum].Row;

				// On the output grid, invertible rows are greyed when the column does not allow
				// inversion.
				if (grid.Output && !mLookupColumn.InvertibleEnabled && TagLookupTable.IsInvertibleRow(row))
					foreBrush = System.Drawing.SystemBrushes.GrayText;
				else if (!(grid.Output) && !(grid.IsSelected(rowNum)))
				{
					bool bUnmatched = TagLookupTable.IsUnmatchedRow(row);
					if (!bUnmatched)
						TagLookupTable.IsInvertibleRow(row);
				}
			}

			// call base
			base.Paint (g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
			// free the brushes made for this cell
			if (ownBackBrush != null)
			{
				ownBackBrush.Dispose();
				ownForeBrush.Dispose();
			}
		}
		
		/// <summary>
		/// Invoked by grid for autorepair.
		/// </summary>
		public void Reset()
		{
			// With no currency manager, a later Leave skips writing a value and only hides the
			// combobox.
			mCM = null;
			mnCurrentRow = -1;
			mComboBox.Hide();
			mbSelected = false;
		}

		/// <summary>
		/// Invoked when new value is entered.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="rowNum"></param>
		/// <param name="value"></param>
		protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
		{
            TagLookupGrid myGrid = (TagLookupGrid)(DataGridTableStyle.DataGrid);
			try
			{
                // Scroll handling is suppressed on both grids while the position and data change,
                // and comes back on even when the write fails.
                myGrid.IgnoreScroll = true;
                if (myGrid.BuddyGrid != null)
                    myGrid.BuddyGrid.IgnoreScroll = true;

                // check to see of active row is set to the one we're editing, if not, 
				//  then temporarily assign it to the current row.
				int nOldCurrentRow = -1;
				// Current must be the edited row for the new-row checks below; e.g. editing row 3
				// at position 1 moves to 3, reads the row, then returns to 1.
				if (source.Position != rowNum)
				{
					nOldCurrentRow = source.Position;
					source.Position = rowNum;
				}

				// first, set column's value to proper value.
				object oRealValue = mLookupColumn.DisplayValueToValue(value);
				// A display value with no stored match is not written, but the new-row checks
				// still run.
				if (oRealValue != null)
					base.SetColumnValueAtRow(source, rowNum, oRealValue);

                // now, check for new row
                TagLookupTable lookup = (TagLookupTable)myGrid.DataSource;
				DataRow row = ((DataRowView)(source.Current)).Row;

				// go to old row
				if (nOldCurrentRow >= 0)
					source.Position = nOldCurrentRow;

				// set new type to data
				if (TagLookupTable.IsDefaultNewRow(row))
				{
                    // The data source is detached while a row is added and then reattached, so the
                    // grid shows the next blank new row.
                    // Mono's grid, bound again, puts its current cell on the first row.
                    DataGridCell cell = myGrid.CurrentCell;
                    myGrid.DataSource = null;
				    lookup.AddNewRow();

                    myGrid.DataSource = lookup;
                    myGrid.CurrentCell = cell;
                    // Return moves the current cell on to the new entry row.
                    myGrid.ScrollRowIntoView(rowNum + 1);
                }
                else if (TagLookupTable.IsNewRow(row))
					row[ColumnName.RowType] = RowType.Data;
                
                // if this is the source grid, refresh the buddy grid
				if (!myGrid.Output && (myGrid.BuddyGrid != null))
					myGrid.BuddyGrid.Invalidate();
            }
			catch (Exception)
			{
				throw;
			}
			finally
			{
				myGrid.IgnoreScroll = false;
                if (myGrid.BuddyGrid != null)
                    myGrid.BuddyGrid.IgnoreScroll = false;
			}
		}
		#region Property Accessors
		public TagLookupColumn LookupColumn
		{
			get { return mLookupColumn; }
		}
		public bool Selected
		{
			get { return mbSelected; }
			set { mbSelected = value; }
		}
		#endregion // Property Accessors
	}
}
