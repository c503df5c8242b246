/*
 * Drives the lookup-table dialog through each user job, once as the block dialog (bTag false) and
 * once as the tag dialog (bTag true), checking headers, row types, cell values, menus, keys, mouse
 * drags and what gets saved. Every test but Language opens a fresh Dlg in a using block, so the
 * form is disposed even when an assertion fails. Open writes window and grid sizes under the
 * settings key before the dialog exists, and OkAndCancel reads back what closing with OK stores
 * there. Help and Language change process-wide state (Console.Out, the thread cultures) and
 * restore it in finally blocks, so later tests see English texts and the normal console.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZwSoft.ZwCAD.Internal.DatabaseServices;

namespace BeltaRex.Tests
{
	/// <summary>One test a job of JOBS.md, each over the block dialog and (job 10) the tag dialog.</summary>
	public class JobTests
	{
		/// <summary>
		/// Row types both grids are expected to hold on opening: three data rows, then the entry
		/// row, the unmatched row and the invertible row at the end.
		/// </summary>
		static readonly RowType[] msRows = { RowType.Data, RowType.Data, RowType.Data, RowType.DefaultNew, RowType.Unmatched, RowType.Invertible };

		[Theory, InlineData(false), InlineData(true)]
		public void Open(bool bTag)
		{
			// The settings are written before the Dlg is created because they must reach the form
			// as it opens; the key is closed by its using block first.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Ui.msSettingsKey + "BLookupTableForm"))
			{
				// The rectangle string is left, top, width, height, the same order as the
				// Rectangle asserted below.
				key.SetValue("DialogRectangle", "40,30,800,500");
				key.SetValue("InputGridWidth", 300);
				// One width per grid, for each grid's single column, Distance on one side and Size
				// on the other.
				key.SetValue("InputGridColumnWidths", "120");
				key.SetValue("OutputGridColumnWidths", "90");
			}
			using (Dlg d = new Dlg(bTag))
			{
				Assert.Equal(new[] { "Distance" }, Ui.Headers(d.In));
				Assert.Equal(new[] { "Size" }, Ui.Headers(d.Out));
				Assert.Equal(msRows, Ui.Types(d.In));
				Assert.Equal(msRows, Ui.Types(d.Out));
				// Rows 3 to 5 are the entry, unmatched and invertible rows, so they hold no
				// Distance; on the Size side, row 4 holds the unmatched value Custom.
				Assert.Equal(new[] { "1", "2.5", "4", null, null, null }, Ui.Cells(d.In, Ui.msDistance));
				Assert.Equal(new[] { "Small", "Medium", "Large", null, "Custom", null }, Ui.Cells(d.Out, Ui.msSize));
				// The unmatched row's input cell stores nothing but is shown with the
				// InputUnmatched text.
				Assert.Equal(Properties.BeltaRex.InputUnmatched, Ui.Shown(d.In, Ui.msDistance, 4));
				Assert.Equal("Size lookup", ((TextBox)Ui.Get(d.mForm, "textBox_Name")).Text);
				// The rectangle, grid width and both column width strings come back exactly as
				// written, so the dialog applied every stored setting.
				Assert.Equal(new Rectangle(40, 30, 800, 500), d.mForm.DesktopBounds);
				Assert.Equal(300, d.In.Width);
				Assert.Equal("120", Ui.Call(d.In, "GetColumnWidths"));
				Assert.Equal("90", Ui.Call(d.Out, "GetColumnWidths"));
				// The action's columns are saved as not invertible.
				Assert.Equal(Properties.BeltaRex.OutputNotInvertible, Ui.Shown(d.Out, Ui.msSize, 5));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void EditCells(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				// Typing in the entry row.
				Ui.Put(d.In, Ui.msDistance, 3, "7");
				// Typing in the entry row at index 3 turns it into data and adds a new entry row,
				// so the list grows from six to seven and the entry row on the other side moves to
				// index 4.
				Assert.Equal(new[] { "1", "2.5", "4", "7", null, null, null }, Ui.Cells(d.In, Ui.msDistance));
				Assert.Equal(RowType.Data, Ui.Types(d.In)[3]);
				Assert.Equal(RowType.DefaultNew, Ui.Types(d.Out)[4]);
				Ui.Put(d.Out, Ui.msSize, 3, "Huge");
				Assert.Equal("Huge", Ui.Cells(d.Out, Ui.msSize)[3]);

				// Value sets: a flip's states by label, Distance's values.
				d.AddProperties(false, "Flip state");
				// Flip values are picked by label: choosing Flipped stores 1 while the cell still
				// shows Flipped, and the drop-down lists Not flipped before Flipped.
				Assert.Equal(new[] { "Not flipped", "Flipped" }, Ui.Drop(d.In, Ui.msFlip, 0, "Flipped"));
				Assert.Equal("1", Ui.Cells(d.In, Ui.msFlip)[0]);
				Assert.Equal("Flipped", Ui.Shown(d.In, Ui.msFlip, 0));
				// Distance's drop-down lists 1, 2.5 and 4.
				Assert.Equal(new[] { "1", "2.5", "4" }, Ui.Drop(d.In, Ui.msDistance, 0, null));

				// The invertible row's choice, kept while duplicates grey it and after they are gone.
				LookupColumn size = (LookupColumn)Ui.Get(Ui.Style(d.Out, Ui.msSize), "mLookupColumn");
				// Row 6 is now the invertible row, after the entry row added above; picking
				// OutputInvertible sets IsInvertible on the column's descriptor and picking the
				// other choice clears it.
				Assert.True(size.InvertibleEnabled);
				Assert.Equal(new[] { Properties.BeltaRex.OutputInvertible, Properties.BeltaRex.OutputNotInvertible }, Ui.Drop(d.Out, Ui.msSize, 6, Properties.BeltaRex.OutputInvertible));
				Assert.True(size.LookupColumnDescriptor.IsInvertible);
				Ui.Drop(d.Out, Ui.msSize, 6, Properties.BeltaRex.OutputNotInvertible);
				Assert.False(size.LookupColumnDescriptor.IsInvertible);
				// Setting row 1's Size to Small duplicates row 0 and disables the invertible
				// choice; restoring Medium enables it again, and the not-invertible pick made
				// before survives both changes.
				Ui.Put(d.Out, Ui.msSize, 1, "Small");
				Assert.False(size.InvertibleEnabled);
				Ui.Put(d.Out, Ui.msSize, 1, "Medium");
				Assert.True(size.InvertibleEnabled);
				Assert.Equal(Properties.BeltaRex.OutputNotInvertible, Ui.Shown(d.Out, Ui.msSize, 6));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void AddProperties(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				// The lists returned are every property offered for that side, not only the one
				// added: Angle, Flip state and Count for input, Finish alone for output.
				Assert.Equal(new[] { "Angle", "Flip state", "Count" }, d.AddProperties(false, "Flip state"));
				Assert.Equal(new[] { "Finish" }, d.AddProperties(true, "Finish"));
				Assert.Equal(new[] { "Distance", "Flip state" }, Ui.Headers(d.In));
				Assert.Equal(new[] { "Size", "Finish" }, Ui.Headers(d.Out));
				// A new output column is empty on every row except the unmatched row, which shows
				// the OutputUnmatched text.
				Assert.Equal(new[] { null, null, null, null, Properties.BeltaRex.OutputUnmatched, null }, Ui.Cells(d.Out, Ui.msFinish));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void Audit(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				// check runs the Check button's handler and yields the text Ui.Box returns for it.
				Func<string> check = () => Ui.Box(() => d.Click("button_Check_Click"));
				d.AddProperties(false, "Count");
				// Count starts empty in every row, so data rows 0 to 2 get 1, 2 and 3 before the
				// first audit can pass.
				for (int i = 0; i < 3; i++)
				{
					Ui.Put(d.In, Ui.msCount, i, (i + 1).ToString());
				}
				Assert.Equal(Properties.BeltaRex.AuditNoErrorsFound, check());
				d.Table.Rows[1][Ui.msDistance] = DBNull.Value; // as Clear cell contents leaves it
				Assert.Equal(Properties.BeltaRex.AuditErrorNullInInput, check());
				// A failed audit moves the current cell to the failing cell, here row 1 of the
				// Distance column.
				Assert.Equal(new DataGridCell(1, 0), d.In.CurrentCell);
				Ui.Put(d.In, Ui.msDistance, 1, "2.5");
				Ui.Put(d.In, Ui.msCount, 1, "x");
				Assert.Equal(Properties.BeltaRex.AuditErrorInvalidValueInInput, check());
				// x in Count is invalid input and moves the current cell to row 1, column 1.
				Assert.Equal(new DataGridCell(1, 1), d.In.CurrentCell);
				Ui.Put(d.In, Ui.msCount, 1, "2");
				Ui.Put(d.In, Ui.msCount, 2, "1");
				Ui.Put(d.In, Ui.msDistance, 2, "1");
				// Row 2 now holds Distance 1 and Count 1, the same as row 0, so the audit reports
				// duplicates and selects rows 0 and 2 and no others.
				Assert.Equal(Properties.BeltaRex.AuditErrorDuplicateRowsInInput, check());
				Assert.Equal(new[] { true, false, true, false }, Enumerable.Range(0, 4).Select(d.In.IsSelected));
				// With the Size column removed from the table, the audit reports that the lookup
				// parameter is not defined.
				Ui.Call(d.Table, "DeleteColumn", Ui.msSize);
				Assert.Equal(Properties.BeltaRex.AuditLookupParameterNotDefined, check());
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void OkAndCancel(bool bTag)
		{
			// The saved table flattened row by row, inputs then output; it must stay unchanged
			// whenever the dialog saves nothing.
			string[] original = { "1", "Small", "2.5", "Medium", "4", "Large" };
			LookupColumnDescriptorCollection cols;
			using (Dlg d = new Dlg(bTag))
			{
				Ui.Put(d.Out, Ui.msSize, 0, "Tiny");
				d.mForm.DialogResult = DialogResult.Cancel;
				// Cancel closes without a message box and saves nothing, although Size in row 0
				// was changed.
				Assert.Null(Ui.Box(d.mForm.Close));
				Assert.Equal(original, Ui.Saved(d.mId, out cols));
			}
			using (Dlg d = new Dlg(bTag))
			{
				// OK with the new Count column empty: No keeps the dialog open.
				d.AddProperties(false, "Count");
				Ui.Put(d.Out, Ui.msSize, 0, "Tiny");
				// Row 4 is the unmatched row; None typed there is saved below as the Size
				// descriptor's UnmatchedValue.
				Ui.Put(d.Out, Ui.msSize, 4, "None");
				d.mForm.DialogResult = DialogResult.OK;
				// OK with an empty Count fails the audit; the question joins the error and the
				// close prompt with a newline, and answering No keeps the form open and the saved
				// table unchanged.
				Assert.Equal(Properties.BeltaRex.AuditErrorNullInInput + "\n" + Properties.BeltaRex.AuditErrorCloseDialog, Ui.Box(d.mForm.Close, DialogResult.No));
				Assert.True(d.mForm.Visible);
				Assert.Equal(original, Ui.Saved(d.mId, out cols));

				// Counts 3, 2, 1, sorted by Count, Count moved first.
				for (int i = 0; i < 3; i++)
				{
					// Counts 3, 2, 1 go into rows 0 to 2; one Sort click on column 1 orders them
					// ascending, then MoveColumn puts Count before Distance.
					Ui.Put(d.In, Ui.msCount, i, (3 - i).ToString());
				}
				Ui.Menu(d.In, -1, 1, Properties.BeltaRex.MenuItemSort).PerformClick();
				Ui.Call(d.In, "MoveColumn", 1, 0);
				d.mForm.DialogResult = DialogResult.OK;
				Assert.Null(Ui.Box(d.mForm.Close));
				// Each saved row follows the new column order, Count, Distance, Size, and the
				// sort: count 1 belonged to the row with Distance 4 and Large, count 3 to the row
				// edited to Tiny.
				Assert.Equal(new[] { "1", "4", "Large", "2", "2.5", "Medium", "3", "1", "Tiny" }, Ui.Saved(d.mId, out cols));
				// ConnectableId and ConnectionName joined by a dot must match the test's column
				// names, so the descriptors are saved in the same column order as the cells.
				Assert.Equal(new[] { Ui.msCount, Ui.msDistance, Ui.msSize }, cols.Cast<LookupColumnDescriptor>().Select(c => c.ConnectableId + "." + c.ConnectionName));
				Assert.Equal("None", cols[2].UnmatchedValue);
				// Closing with OK also stores the settings that Open reads: the rectangle as
				// left,top,width,height, the grid width and the column widths.
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Ui.msSettingsKey + "BLookupTableForm"))
				{
					Rectangle r = d.mForm.DesktopBounds;
					Assert.Equal(r.Left + "," + r.Top + "," + r.Width + "," + r.Height, key.GetValue("DialogRectangle"));
					Assert.Equal(d.In.Width, key.GetValue("InputGridWidth"));
					Assert.Equal(Ui.Call(d.Out, "GetColumnWidths"), key.GetValue("OutputGridColumnWidths"));
				}
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void ColumnMenu(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				d.AddProperties(false, "Count");
				// Two Sort clicks on Distance end in descending order, and the Size values move
				// with their rows.
				Ui.Menu(d.In, -1, 0, Properties.BeltaRex.MenuItemSort).PerformClick();
				Ui.Menu(d.In, -1, 0, Properties.BeltaRex.MenuItemSort).PerformClick();
				Assert.Equal(new[] { "4", "2.5", "1", null, null, null }, Ui.Cells(d.In, Ui.msDistance));
				Assert.Equal(new[] { "Large", "Medium", "Small", null, "Custom", null }, Ui.Cells(d.Out, Ui.msSize));

				Ui.Menu(d.In, -1, 0, Properties.BeltaRex.MenuItemSizeColumnsEqually).PerformClick();
				// Size columns equally splits the width left after the row headers between the two
				// columns; integer division drops an odd pixel, so 261 pixels gives 130 each.
				int nEqual = (d.In.Width - d.In.RowHeaderWidth) / 2;
				Assert.Equal(new[] { nEqual, nEqual }, Widths(d.In));
				Ui.Menu(d.In, -1, 0, Properties.BeltaRex.MenuItemMaximizeHeadings).PerformClick();
				// Maximize headings fits each column to its header text; Maximize cells fits Size
				// to Medium, the value Fit is asked to measure.
				Assert.Equal(new[] { Fit(d.In, "Distance"), Fit(d.In, "Count") }, Widths(d.In));
				Ui.Menu(d.Out, -1, 0, Properties.BeltaRex.MenuItemMaximizeCells).PerformClick();
				Assert.Equal(new[] { Fit(d.Out, "Medium") }, Widths(d.Out));

				Ui.Menu(d.In, -1, 0, Properties.BeltaRex.MenuItemDeleteColumnContents).PerformClick();
				// Deleting the column's contents empties every row, the special rows included;
				// deleting the column then leaves only Count.
				Assert.All(Ui.Cells(d.In, Ui.msDistance), Assert.Null);
				Ui.Menu(d.In, -1, 0, Properties.BeltaRex.MenuItemDeleteColumn).PerformClick();
				Assert.Equal(new[] { "Count" }, Ui.Headers(d.In));
				// The Size grid's only column cannot be deleted, so its Delete column item is
				// disabled until Finish is added.
				Assert.False(Ui.Menu(d.Out, -1, 0, Properties.BeltaRex.MenuItemDeleteColumn).Enabled);
				d.AddProperties(true, "Finish");
				Ui.Menu(d.Out, -1, 1, Properties.BeltaRex.MenuItemDeleteColumn).PerformClick();
				Assert.Equal(new[] { "Size" }, Ui.Headers(d.Out));
			}
		}

		/// <summary>
		/// Widths of the first table style's column styles, in their collection order.
		/// </summary>
		static int[] Widths(DataGrid g)
		{
			return g.TableStyles[0].GridColumnStyles.Cast<DataGridColumnStyle>().Select(c => c.Width).ToArray();
		}

		/// <summary>The width that shows the text in the grid's font, with the grid's 10 pixels of padding.</summary>
		static int Fit(DataGrid g, string sText)
		{
			using (Graphics gr = g.CreateGraphics())
			{
				// MeasureString returns a fractional width, rounded up before the padding: 47.2
				// pixels becomes 48, then 58.
				return (int)Math.Ceiling(gr.MeasureString(sText, g.Font).Width) + 10;
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void CellMenu(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				Ui.Menu(d.In, 1, 0, Properties.BeltaRex.MenuItemInsertRow).PerformClick();
				// Insert row at row 1 puts an empty row of type New before 2.5; typing 1.5 turns
				// it into Data, and Delete row removes it again.
				Assert.Equal(new[] { "1", null, "2.5", "4", null, null, null }, Ui.Cells(d.In, Ui.msDistance));
				Assert.Equal(RowType.New, Ui.Types(d.In)[1]);
				Ui.Put(d.In, Ui.msDistance, 1, "1.5");
				Assert.Equal(RowType.Data, Ui.Types(d.In)[1]);
				Ui.Menu(d.In, 1, 0, Properties.BeltaRex.MenuItemDeleteRow).PerformClick();
				Assert.Equal(new[] { "1", "2.5", "4", null, null, null }, Ui.Cells(d.In, Ui.msDistance));
				Ui.Menu(d.In, 0, 0, Properties.BeltaRex.MenuItemMoveRowDown).PerformClick();
				// Moving row 0 down swaps it with row 1 on both sides, so each Size stays with its
				// Distance.
				Assert.Equal(new[] { "2.5", "1", "4", null, null, null }, Ui.Cells(d.In, Ui.msDistance));
				Assert.Equal(new[] { "Medium", "Small", "Large", null, "Custom", null }, Ui.Cells(d.Out, Ui.msSize));
				Ui.Menu(d.In, 2, 0, Properties.BeltaRex.MenuItemMoveRowUp).PerformClick();
				Assert.Equal(new[] { "2.5", "4", "1", null, null, null }, Ui.Cells(d.In, Ui.msDistance));
				// Row 2 is the last data row, so moving it down is disabled even though the entry
				// row follows it.
				Assert.False(Ui.Menu(d.In, 2, 0, Properties.BeltaRex.MenuItemMoveRowDown).Enabled);
				Ui.Menu(d.Out, 4, 0, Properties.BeltaRex.MenuItemDeleteCellContents).PerformClick();
				// Delete cell contents on the unmatched row clears its Custom value.
				Assert.Null(Ui.Cells(d.Out, Ui.msSize)[4]);

				// The Delete key over a data row and the entry, unmatched and invertible rows.
				foreach (int nRow in new[] { 1, 3, 4, 5 })
				{
					d.In.Select(nRow);
				}
				Ui.Key(d.In, Keys.Delete);
				// Of the four selected rows only data row 1 is deleted; the entry, unmatched and
				// invertible rows stay, so six rows become five.
				Assert.Equal(new[] { RowType.Data, RowType.Data, RowType.DefaultNew, RowType.Unmatched, RowType.Invertible }, Ui.Types(d.In));
				Assert.Equal(new[] { "2.5", "1", null, null, null }, Ui.Cells(d.In, Ui.msDistance));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void MouseAndKeys(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				d.AddProperties(false, "Count");
				// Selecting a row on its header, then resizing it.
				Point row = Ui.At(d.In, 1, 0);
				// A press and release at x 2 lands on row 1's header and selects that row in both
				// grids.
				Ui.Call(d.In, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, row.Y, 0));
				Ui.Call(d.In, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 2, row.Y, 0));
				Assert.True(d.In.IsSelected(1));
				Assert.True(d.Out.IsSelected(1));
				Rectangle cell = d.In.GetCellBounds(1, 0);
				Ui.Call(d.In, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, cell.Bottom - 1, 0));
				Ui.Call(d.In, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 2, cell.Bottom + 14, 0));
				Ui.Call(d.In, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 2, cell.Bottom + 14, 0));
				// Dragging from the row's last pixel line (Bottom - 1) to Bottom + 14 grows it by
				// 15 pixels, and the other grid's row gets the same height.
				Assert.Equal(cell.Height + 15, d.In.GetCellBounds(1, 0).Height);
				Assert.Equal(cell.Height + 15, d.Out.GetCellBounds(1, 0).Height);

				// Clicking a header, then dragging the first header onto the second.
				Cursor.Position = d.In.PointToScreen(Ui.At(d.In, -1, 1));
				// OnClick uses the cursor position set above, so it hits the Count header: its
				// style is marked selected and the row selection in d.Out is dropped.
				Ui.Call(d.In, "OnClick", EventArgs.Empty);
				Assert.True((bool)Ui.Get(Ui.Style(d.In, Ui.msCount), "mbSelected"));
				Assert.False(d.Out.IsSelected(1));

				Point from = Ui.At(d.In, -1, 0);
				Point to = Ui.At(d.In, -1, 1);
				Ui.Call(d.In, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
				Ui.Call(d.In, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
				Ui.Call(d.In, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
				// Dragging header 0 onto header 1 swaps the two columns.
				Assert.Equal(new[] { "Count", "Distance" }, Ui.Headers(d.In));

				// The dialog widened, then the left grid's first column dragged past the grid's edge:
				// both grids show their horizontal scroll bars.
				d.mForm.Width += 20;
				// DoEvents lets the pending resize and layout run before the cell bounds are read.
				Application.DoEvents();
				Point border = new Point(d.In.GetCellBounds(0, 0).Right - 1, Ui.At(d.In, -1, 0).Y);
				Ui.Call(d.In, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, border.X, border.Y, 0));
				Ui.Call(d.In, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, border.X + 300, border.Y, 0));
				Ui.Call(d.In, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, border.X + 300, border.Y, 0));
				Assert.True((bool)Ui.Call(d.In, "get_HorizScrollBarVisible"));
				Assert.True((bool)Ui.Call(d.Out, "get_HorizScrollBarVisible"));

				// Tab on the last column.
				d.In.Focus();
				d.In.CurrentCell = new DataGridCell(2, 1);
				Ui.Key(d.In, Keys.Tab);
				// Tab from the last column of row 2 continues in row 2 of d.Out, with its Size
				// text box focused.
				Assert.Equal(new DataGridCell(2, 0), d.Out.CurrentCell);
				Assert.True(((DataGridTextBoxColumn)Ui.Style(d.Out, Ui.msSize)).TextBox.Focused);

				// Escape on a column menu closes the menu alone; once it is closed, the dialog.
				Control button = (Control)Ui.Get(d.mForm, "button_AddProp");
				// The menu is only opened; DialogResult staying None shows the first Escape went
				// to the menu, and OnCollapse marks it closed before the second Escape cancels.
				Ui.Menu(d.In, -1, 0, Properties.BeltaRex.MenuItemSort);
				Ui.Key(button, Keys.Escape);
				Assert.Equal(DialogResult.None, d.mForm.DialogResult);
				Ui.Call(d.In.ContextMenu, "OnCollapse", EventArgs.Empty);
				Ui.Key(button, Keys.Escape);
				Assert.Equal(DialogResult.Cancel, d.mForm.DialogResult);

				// Scrolling the input grid (its scroll bar thumb) by twelve rows.
				for (int i = 0; i < 30; i++)
				{
					// Thirty values typed into the successive entry rows give the grids more rows
					// than they show, so they can scroll.
					Ui.Put(d.Out, Ui.msSize, 3 + i, "S" + i);
				}
				ScrollBar bar = (ScrollBar)Ui.Call(d.In, "get_VertScrollBar");
				bar.Value = 12;
				// The thumb is set to 12 and the ThumbPosition scroll event raised; row 12 must
				// then sit at the same height in d.Out, whose scroll bar also reads 12.
				Ui.Call(bar, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbPosition, 12));
				Assert.Equal(d.In.GetCellBounds(12, 0).Y, d.Out.GetCellBounds(12, 0).Y);
				Assert.Equal(12, ((ScrollBar)Ui.Call(d.Out, "get_VertScrollBar")).Value);
				// Then a value typed in the entry row, and the mouse wheel over the right grid.
				Ui.Put(d.Out, Ui.msSize, 33, "S30");
				Assert.Equal(d.In.GetCellBounds(12, 0).Y, d.Out.GetCellBounds(12, 0).Y);
				Ui.Call(d.Out, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, -120));
				Assert.Equal(d.In.GetCellBounds(12, 0).Y, d.Out.GetCellBounds(12, 0).Y);
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void Help(bool bTag)
		{
			// Help is checked through console output, so Console.Out is redirected to a
			// StringWriter and restored in finally even when an assertion fails.
			string sLine = "Help topic: " + (bTag ? "BLOOKUPTABLE_DIA" : "PropertyLookupTableDialog") + Environment.NewLine;
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				using (Dlg d = new Dlg(bTag))
				{
					d.Click("button_Help_Click");
					Assert.Equal(sLine, output.ToString());
					if (bTag)
					{
						// F1 is checked on the tag dialog only and must print the same topic line
						// a second time.
						Ui.Key(d.In, Keys.F1);
						Assert.Equal(sLine + sLine, output.ToString());
					}
				}
			}
			finally
			{
				Console.SetOut(console);
			}
		}

		[Fact]
		public void Language()
		{
			try
			{
				// The short name de must set the thread's culture, its UI culture and the
				// resources' culture; finally resets them to en for the other tests.
				BeltaRexResUtil.InitCultureWithShortLanguageName("de");
				Assert.Equal("de", Thread.CurrentThread.CurrentCulture.Name);
				Assert.Equal("de", Thread.CurrentThread.CurrentUICulture.Name);
				Assert.Equal("de", Properties.BeltaRex.Culture.Name);
			}
			finally
			{
				BeltaRexResUtil.InitCultureWithShortLanguageName("en");
			}
		}
	}
}
