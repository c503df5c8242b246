using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BeltaRex.Tests
{
	/// <summary>
	/// The grids under Mono: the cell edit in progress ends before the dialog's own code changes rows
	/// or columns, and both grids then show the table as it is.
	/// </summary>
	public class GridTests
	{
		static TextBox Box(DataGrid g, string sColumn)
		{
			return ((DataGridTextBoxColumn)Ui.Style(g, sColumn)).TextBox;
		}

		static Control Focused(Control c)
		{
			return c.Focused ? c : c.Controls.Cast<Control>().Select(Focused).FirstOrDefault(f => f != null);
		}

		[Theory, InlineData(false), InlineData(true)]
		public void TableChangesEndTheEdit(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				// A column deleted while a value is typed in it, then another cell clicked.
				d.AddProperties(true, "Finish");
				d.Out.Focus();
				d.Out.CurrentCell = new DataGridCell(0, 1);
				Box(d.Out, Ui.msFinish).Text = "Matte";
				Ui.Menu(d.Out, -1, 1, Properties.BeltaRex.MenuItemDeleteColumn).PerformClick();
				Assert.Empty(Ui.Editors(d.Out));
				d.Out.CurrentCell = new DataGridCell(1, 0);

				// A value typed on the right, then the left grid sorted twice.
				d.Out.CurrentCell = new DataGridCell(0, 0);
				Box(d.Out, Ui.msSize).Text = "Tiny";
				Ui.Menu(d.In, -1, 0, Properties.BeltaRex.MenuItemSort).PerformClick();
				Ui.Menu(d.In, -1, 0, Properties.BeltaRex.MenuItemSort).PerformClick();
				d.In.Focus();
				Assert.Equal(new[] { "Large", "Medium", "Tiny", null, "Custom", null }, Ui.Cells(d.Out, Ui.msSize));

				// A row moved down with a value picked in its open drop-down; the other grid repaints.
				d.In.CurrentCell = new DataGridCell(0, 0);
				ComboBox box = (ComboBox)Ui.Get(Ui.Style(d.In, Ui.msDistance), "mComboBox");
				box.SelectedIndex = 0;
				MenuItem down = Ui.Menu(d.In, 0, 0, Properties.BeltaRex.MenuItemMoveRowDown);
				int nRepainted = 0;
				d.Out.Invalidated += delegate { nRepainted++; };
				down.PerformClick();
				Assert.Empty(Ui.Editors(d.In));
				Assert.NotEqual(0, nRepainted);
				d.Out.Focus();
				Assert.Equal(new[] { "2.5", "1", "1", null, null, null }, Ui.Cells(d.In, Ui.msDistance));

				// A column dragged with a drop-down open: the grid repaints in the new order, and the
				// current cell's editor opens in the column now shown there.
				d.AddProperties(false, "Count");
				d.In.CurrentCell = new DataGridCell(1, 0);
				box.DroppedDown = true;
				bool bRepainted = false;
				d.In.TableStyles[0].GridColumnStyles.CollectionChanged += delegate { bRepainted = false; };
				d.In.Invalidated += (s, e) => bRepainted |= e.InvalidRect.Contains(d.In.ClientRectangle);
				Ui.Call(d.In, "MoveColumn", 0, 1);
				Assert.True(bRepainted);
				Assert.Single(Ui.Editors(d.In));
				Assert.True(Box(d.In, Ui.msCount).Visible);
				Assert.False(box.DroppedDown);
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void TabFromTheFilledEntryRowStaysOnIt(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				d.AddProperties(false, "Angle");
				// A value picked in the entry row's drop-down, then Tab to the next column.
				d.In.Focus();
				d.In.CurrentCell = new DataGridCell(3, 0);
				ComboBox box = (ComboBox)Ui.Get(Ui.Style(d.In, Ui.msDistance), "mComboBox");
				box.SelectedIndex = 0;
				Ui.Key(box, Keys.Tab);
				Assert.Equal(new DataGridCell(3, 1), d.In.CurrentCell);
				Box(d.In, Ui.msAngle).Text = "45";

				// A value typed in the next entry row's last column, then Tab into the other grid.
				d.In.CurrentCell = new DataGridCell(4, 1);
				Box(d.In, Ui.msAngle).Text = "30";
				Ui.Key(Box(d.In, Ui.msAngle), Keys.Tab);
				Assert.Equal(new DataGridCell(4, 1), d.In.CurrentCell);
				Assert.Equal(new DataGridCell(4, 0), d.Out.CurrentCell);
				Box(d.Out, Ui.msSize).Text = "Huge";
				d.In.Focus();
				Assert.Equal(new[] { "1", "2.5", "4", "1", null, null, null, null }, Ui.Cells(d.In, Ui.msDistance));
				Assert.Equal(new[] { null, null, null, "45", "30", null, null, null }, Ui.Cells(d.In, Ui.msAngle));
				Assert.Equal(new[] { "Small", "Medium", "Large", null, "Huge", null, "Custom", null }, Ui.Cells(d.Out, Ui.msSize));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void TabLeavesTheNextEditInItsColumnAlone(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				// A value typed in Size, Tab to Finish, a value typed there, then the Size cell of row 3.
				d.AddProperties(true, "Finish");
				d.Out.Focus();
				Ui.Click(d.Out, Ui.At(d.Out, 0, 0));
				Box(d.Out, Ui.msSize).Text = "Big";
				Ui.Key(Box(d.Out, Ui.msSize), Keys.Tab);
				Box(d.Out, Ui.msFinish).Text = "Matte";
				Ui.Click(d.Out, Ui.At(d.Out, 2, 0));
				Assert.Equal("Large", Box(d.Out, Ui.msSize).Text);
				Ui.Click(d.Out, Ui.At(d.Out, 1, 1));
				Assert.Equal(new[] { "Big", "Medium", "Large" }, Ui.Cells(d.Out, Ui.msSize).Take(3));
				Assert.Equal(new[] { "Matte", null, null }, Ui.Cells(d.Out, Ui.msFinish).Take(3));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void ReturnShowsTheNewEntryRow(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				// 20 values typed into the entry row, each ended by Return: the editor of the new
				// entry row lies within the grid, and both grids show the same rows.
				d.Out.Focus();
				Ui.Click(d.Out, Ui.At(d.Out, 3, 0));
				for (int i = 0; i < 20; i++)
				{
					Ui.Type(Box(d.Out, Ui.msSize), "S" + i);
					Ui.Key(Box(d.Out, Ui.msSize), Keys.Return);
					Assert.Equal(new DataGridCell(4 + i, 0), d.Out.CurrentCell);
					Assert.True(Box(d.Out, Ui.msSize).Visible);
					Assert.InRange(Box(d.Out, Ui.msSize).Bottom, 0, d.Out.ClientSize.Height);
					Assert.Equal(((ScrollBar)Ui.Call(d.Out, "get_VertScrollBar")).Value, ((ScrollBar)Ui.Call(d.In, "get_VertScrollBar")).Value);
				}
				Assert.Equal(Enumerable.Range(0, 20).Select(i => "S" + i), Ui.Cells(d.Out, Ui.msSize).Skip(3).Take(20));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void ScrollLeavesTheKeysToNoHiddenEditor(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				// 15 rows added, the Size cell of row 8 clicked, a wheel notch up, then 4 typed where
				// the focus is, and the focus moved on.
				for (int i = 0; i < 15; i++)
				{
					Ui.Put(d.Out, Ui.msSize, 3 + i, "S" + i);
				}
				d.Out.Focus();
				Ui.Click(d.Out, Ui.At(d.Out, 8, 0));
				Ui.Wheel(d.Out, 1);
				Control focused = Focused(d.mForm);
				Assert.True(focused.Visible);
				Ui.Type(focused, "4");
				d.mForm.SelectNextControl(focused, true, true, true, true);
				Assert.Null(Ui.Cells(d.In, Ui.msDistance)[8]);
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void WidenedLastColumnScrollsNothing(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				// A value typed in Angle, widened to the grid's edge, then Down.
				d.AddProperties(false, "Angle");
				Ui.Click(d.In, Ui.At(d.In, 0, 1));
				Box(d.In, Ui.msAngle).Text = "30";
				Ui.Key(Box(d.In, Ui.msAngle), Keys.Down);
				Assert.Equal(0, d.In.FirstVisibleColumn);
				Assert.False(((ScrollBar)Ui.Call(d.In, "get_HorizScrollBar")).Visible);
				Assert.Equal("30", Ui.Cells(d.In, Ui.msAngle)[0]);
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void DeleteKeyDeletesTheSelectedRows(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				// Rows 1 to the invertible row selected from the first row header, the last clicked.
				d.In.Focus();
				d.In.CurrentCell = new DataGridCell(5, 0);
				for (int i = 0; i < 6; i++)
				{
					d.In.Select(i);
				}
				Ui.Key(d.In, Keys.Delete);
				d.Out.CurrentCell = new DataGridCell(1, 0);
				Assert.Equal(new[] { RowType.DefaultNew, RowType.Unmatched, RowType.Invertible }, Ui.Types(d.In));
				Assert.Equal(new[] { null, "Custom", null }, Ui.Cells(d.Out, Ui.msSize));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void AuditedCellKeepsThePick(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				d.Table.Rows[1][Ui.msDistance] = DBNull.Value;
				Assert.Equal(Properties.BeltaRex.AuditErrorNullInInput, Ui.Box(() => d.Click("button_Check_Click")));
				Ui.Click(d.In, Ui.At(d.In, 1, 0));
				Ui.Drop(d.In, Ui.msDistance, 1, "2.5");
				d.Out.Focus();
				Assert.Equal("2.5", Ui.Cells(d.In, Ui.msDistance)[1]);
			}
		}
	}
}
