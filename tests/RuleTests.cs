/*
 * Checks the rules beneath the dialog by calling the table's own methods (AddNewRow, InsertNewRow,
 * MoveRows, Sort, DeleteContents, DeleteRows, Save, Validate) and reading its rows and lookup
 * columns directly, mostly for both dialog kinds. Row weights keep the table ordered: data rows
 * count up from 1, while the entry, unmatched and invertible rows hold the three largest int
 * values and stay last. Culture-dependent checks run under de through InCulture, which restores en
 * afterward. Drawing builds an in-memory database and graph of parameters and lookup actions for
 * AddPropertiesFilter.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal.DatabaseServices;

namespace BeltaRex.Tests
{
	/// <summary>The rules the jobs rest on: row order, sorting, deleting, saving, validating, inverting, converting, listing.</summary>
	public class RuleTests
	{
		/// <summary>
		/// The invertible row's weight; the unmatched and entry rows hold mnMax - 1 and mnMax - 2.
		/// </summary>
		const int mnMax = int.MaxValue;

		/// <summary>
		/// RowWeight of each row, in the order t.Rows holds them, unboxed as int.
		/// </summary>
		static int[] Weights(DataTable t)
		{
			return t.Rows.Cast<DataRow>().Select(r => (int)r[ColumnName.RowWeight]).ToArray();
		}

		/// <summary>
		/// Deleted rows stay in t.Rows until changes are accepted and their values cannot be read,
		/// so the cell and type checks go through this filter.
		/// </summary>
		static DataRow[] Live(DataTable t)
		{
			return t.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToArray();
		}

		static LookupColumn Column(DataTable t, string sColumn)
		{
			// Looks the column up by name through the indexer of the table's mLookupColumns.
			return (LookupColumn)Ui.Call(Ui.Get(t, "mLookupColumns"), "get_Item", sColumn);
		}

		/// <summary>
		/// Validate reports the failure through an out parameter, read back from args after the
		/// call: an ArrayList holding the row first and its LookupColumn second.
		/// </summary>
		static ValidationError Validate(DataTable t, out ArrayList failed)
		{
			object[] args = { null };
			ValidationError error = (ValidationError)Ui.Call(t, "Validate", args);
			failed = (ArrayList)args[0];
			return error;
		}

		/// <summary>
		/// Switches the culture for act alone and restores en in finally, even when act throws.
		/// </summary>
		static void InCulture(string sLanguage, Action act)
		{
			BeltaRexResUtil.InitCultureWithShortLanguageName(sLanguage);
			try
			{
				act();
			}
			finally
			{
				BeltaRexResUtil.InitCultureWithShortLanguageName("en");
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void RowWeights(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				DataTable t = d.Table;
				// Three data rows weigh 1 to 3; the special rows sit at the top of the int range,
				// so rows added later never pass them.
				Assert.Equal(new[] { 1, 2, 3, mnMax - 2, mnMax - 1, mnMax }, Weights(t));
				Ui.Call(t, "AddNewRow");
				Assert.Equal(new[] { RowType.Data, RowType.Data, RowType.Data, RowType.Data, RowType.DefaultNew, RowType.Unmatched, RowType.Invertible }, Ui.Types(Live(t)));
				// AddNewRow appends a Data row at weight 4 and leaves the special rows' weights
				// alone.
				Assert.Equal(new[] { 1, 2, 3, 4, mnMax - 2, mnMax - 1, mnMax }, Weights(t));
				Ui.Call(t, "InsertNewRow", t.Rows[1]);
				Assert.Equal(RowType.New, Ui.Types(Live(t))[1]);
				// InsertNewRow before row 1 adds a New row there, and the data weights are
				// renumbered to stay 1 to 5 with no gap.
				Assert.Equal(new[] { 1, 2, 3, 4, 5, mnMax - 2, mnMax - 1, mnMax }, Weights(t));
				Ui.Call(t, "MoveRows", new ArrayList { t.Rows[0] }, t.Rows[3]);
				// MoveRows puts row 0 just before row 3: the order 1, New, 2.5, 4 becomes New,
				// 2.5, 1, 4, and the weights stay 1 to 5.
				Assert.Equal(new[] { null, "2.5", "1", "4", null, null, null, null }, Ui.Cells(Live(t), Ui.msDistance));
				Assert.Equal(new[] { RowType.New, RowType.Data, RowType.Data, RowType.Data, RowType.Data, RowType.DefaultNew, RowType.Unmatched, RowType.Invertible }, Ui.Types(Live(t)));
				Assert.Equal(new[] { 1, 2, 3, 4, 5, mnMax - 2, mnMax - 1, mnMax }, Weights(t));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void Sort(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				DataTable t = d.Table;
				t.Rows[0][Ui.msDistance] = "10";
				t.Rows[2][Ui.msDistance] = "9";
				Ui.Call(t, "AddNewRow");
				Ui.Call(t, "Sort", Ui.msDistance, true);
				// Values sort as numbers, not strings, so 10 follows 9; the empty added row sorts
				// first ascending, and the Size values keep their rows.
				Assert.Equal(new[] { null, "2.5", "9", "10", null, null, null }, Ui.Cells(Live(t), Ui.msDistance));
				Assert.Equal(new[] { null, "Medium", "Large", "Small", null, "Custom", null }, Ui.Cells(Live(t), Ui.msSize));
				Assert.Equal(new[] { RowType.Data, RowType.Data, RowType.Data, RowType.Data, RowType.DefaultNew, RowType.Unmatched, RowType.Invertible }, Ui.Types(Live(t)));
				Ui.Call(t, "Sort", Ui.msDistance, false);
				// Descending puts the empty row last among the data rows, still before the three
				// special rows.
				Assert.Equal(new[] { "10", "9", "2.5", null, null, null, null }, Ui.Cells(Live(t), Ui.msDistance));
				// Under de the stored 2.5 still sorts before 9; read with a comma separator it
				// would become 25 and sort last.
				InCulture("de", () => Ui.Call(t, "Sort", Ui.msDistance, true));
				Assert.Equal(new[] { null, "2.5", "9", "10", null, null, null }, Ui.Cells(Live(t), Ui.msDistance));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void DeleteRowsAndContents(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				DataTable t = d.Table;
				// DeleteContents with a column name empties that column in every row, including
				// the unmatched row's Custom.
				Ui.Call(t, "DeleteContents", Ui.msSize);
				Assert.All(Ui.Cells(Live(t), Ui.msSize), Assert.Null);
				t.Rows[4][Ui.msSize] = "Custom";
				// Given a row list, it empties every cell of those rows: Distance of row 0 and
				// Size of the unmatched row.
				Ui.Call(t, "DeleteContents", new ArrayList(new[] { t.Rows[0], t.Rows[4] }));
				Assert.Equal(new[] { null, "2.5", "4", null, null, null }, Ui.Cells(Live(t), Ui.msDistance));
				Assert.Null(t.Rows[4][Ui.msSize] as string);
				Ui.Call(t, "DeleteRows", new ArrayList(t.Rows));
				// Deleting all rows leaves only the three special rows.
				Assert.Equal(new[] { RowType.DefaultNew, RowType.Unmatched, RowType.Invertible }, Ui.Types(Live(t)));
				Ui.Call(t, "Sort", Ui.msDistance, true);
				Ui.Call(t, "AddNewRow");
				// Sorting the empty table and then adding a row still yields Data before the
				// special rows.
				Assert.Equal(new[] { RowType.Data, RowType.DefaultNew, RowType.Unmatched, RowType.Invertible }, Ui.Types(Live(t)));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void Save(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				DataTable t = d.Table;
				DataRow[] rows = t.Rows.Cast<DataRow>().ToArray();
				// The rows array was taken before the insert, so its indices keep naming the
				// original rows: rows[1] is the 2.5 row and rows[4] the unmatched row.
				Ui.Call(t, "InsertNewRow", rows[0]);
				rows[1][Ui.msSize] = DBNull.Value;
				rows[4][Ui.msSize] = "None";
				ArrayList columns = new ArrayList { Column(t, Ui.msSize) };
				Assert.True((bool)Ui.Call(t, "Save", new ArrayList { rows[2], rows[0] }, columns));
				LookupColumnDescriptorCollection cols;
				// The listed rows come first in the given order, the remaining 2.5 row follows,
				// the empty inserted row is left out, and its null Size is saved as an empty
				// string.
				Assert.Equal(new[] { "Large", "4", "Small", "1", "", "2.5" }, Ui.Saved(d.mId, out cols));
				Assert.Equal(new[] { Ui.msSize, Ui.msDistance }, cols.Cast<LookupColumnDescriptor>().Select(c => c.ConnectableId + "." + c.ConnectionName));
				// Size, listed in columns, is saved before Distance, keeps its output side, and
				// takes the unmatched row's None as UnmatchedValue.
				Assert.Equal(new[] { true, false }, cols.Cast<LookupColumnDescriptor>().Select(c => c.IsOutputColumn));
				Assert.Equal("None", cols[0].UnmatchedValue);
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void Validation(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				d.AddProperties(false, "Flip state", "Count");
				DataTable t = d.Table;
				DataRow row = t.Rows[1];
				// Flip state and Count start empty, so rows 0 to 2 get valid values first; each
				// check then meets only the value it plants.
				foreach (DataRow r in t.Rows.Cast<DataRow>().Take(3))
				{
					r[Ui.msFlip] = "0";
					r[Ui.msCount] = "1";
				}
				ArrayList failed;

				// check plants one value in row 1, expects the given error with row 1 and the
				// named column as the failure, then restores the old value so the checks stay
				// independent.
				Action<string, string, ValidationError, string> check = (sColumn, sValue, error, sFailedColumn) =>
				{
					object old = row[sColumn];
					row[sColumn] = (object)sValue ?? DBNull.Value;
					Assert.Equal(error, Validate(t, out failed));
					Assert.Same(row, failed[0]);
					Assert.Equal(sFailedColumn, ((LookupColumn)failed[1]).ColumnName);
					row[sColumn] = old;
				};
				// A null output is NullsInInputOrOutput; x fails Distance and the flip, and
				// 99999999999 is too large for Count.
				check(Ui.msSize, null, ValidationError.NullsInInputOrOutput, Ui.msSize);
				check(Ui.msDistance, "x", ValidationError.InvalidValueInInput, Ui.msDistance);
				check(Ui.msFlip, "x", ValidationError.InvalidValueInInput, Ui.msFlip);
				check(Ui.msCount, "99999999999", ValidationError.InvalidValueInInput, Ui.msCount);
				// With every value restored, the table validates under de as well, so stored
				// dotted numbers are not read with the comma separator.
				InCulture("de", () => Assert.Equal(ValidationError.Success, Validate(t, out failed)));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void Invertible(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				DataTable t = d.Table;
				LookupColumn size = Column(t, Ui.msSize);
				// check breaks one cell, expects the invertible choice disabled, then restores the
				// cell and expects it enabled again.
				Action<int, string, string> check = (nRow, sColumn, sValue) =>
				{
					object old = t.Rows[nRow][sColumn];
					t.Rows[nRow][sColumn] = (object)sValue ?? DBNull.Value;
					Assert.False(size.InvertibleEnabled);
					t.Rows[nRow][sColumn] = old;
					Assert.True(size.InvertibleEnabled);
				};
				Assert.True(size.InvertibleEnabled);
				// A null Size, an empty unmatched value and the Distance 2..3 each disable
				// inverting.
				check(1, Ui.msSize, null);
				check(4, Ui.msSize, "");
				check(1, Ui.msDistance, "2..3");
				Ui.Call(t, "DeleteRows", new ArrayList(t.Rows));
				// With no data rows left, inverting is disabled as well.
				Assert.False(size.InvertibleEnabled);
			}
		}

		[Fact]
		public void Conversion()
		{
			using (Dlg d = new Dlg(false))
			{
				d.AddProperties(false, "Flip state", "Angle");
				DataTable t = d.Table;
				LookupColumn distance = Column(t, Ui.msDistance);
				LookupColumn flip = Column(t, Ui.msFlip);
				LookupColumn angle = Column(t, "3.UpdatedAngle");
				LookupColumn size = Column(t, Ui.msSize);
				DataRow data = t.Rows[0];

				// An unknown flip label converts to null.
				Assert.Null(flip.DisplayValueToValue("Upside down"));
				// Numbers are normalized both ways, so 2.50 shows and stores as 2.5, and
				// surrounding spaces are trimmed.
				Assert.Equal("2.5", distance.ValueToDisplayValue("2.50", data));
				Assert.Equal("2.5", distance.DisplayValueToValue("2.50"));
				Assert.Equal("1.5", angle.DisplayValueToValue(" 1.50 "));
				// Text that is no number gives null, while DBNull passes through unchanged.
				Assert.Null(angle.DisplayValueToValue("wide"));
				Assert.Equal(DBNull.Value, angle.DisplayValueToValue(DBNull.Value));
				// Size values are text and convert as they stand, the unmatched row's Custom
				// included.
				Assert.Equal("any text", size.DisplayValueToValue("any text"));
				Assert.Equal("Custom", size.ValueToDisplayValue("Custom", t.Rows[4]));
			}
			InCulture("de", () =>
			{
				using (Dlg d = new Dlg(false))
				{
					d.AddProperties(false, "Angle");
					LookupColumn distance = Column(d.Table, Ui.msDistance);
					LookupColumn angle = Column(d.Table, "3.UpdatedAngle");
					// Under de, 1.5 shows as 1,5 and 1,5 stores as 1.5; each Distance constraint
					// value must come back from its display name.
					Assert.Equal("1,5", angle.ValueToDisplayValue("1.5", d.Table.Rows[0]));
					Assert.Equal("1.5", angle.DisplayValueToValue("1,5"));
					Assert.All(distance.Constraint.List.Cast<ConstraintValue>(), v => Assert.Equal(v.Value, distance.DisplayValueToValue(v.DisplayName)));
				}
			});
		}

		[Fact]
		public void CanEdit()
		{
			using (Dlg d = new Dlg(false))
			{
				DataTable t = d.Table;
				LookupColumn distance = Column(t, Ui.msDistance);
				LookupColumn size = Column(t, Ui.msSize);
				DataRow[] rows = t.Rows.Cast<DataRow>().ToArray();
				// Distance is editable in the data and entry rows but not in the unmatched and
				// invertible rows; Size is editable in all six.
				Assert.Equal(new[] { true, true, true, true, false, false }, rows.Select(distance.CanEdit));
				Assert.Equal(new[] { true, true, true, true, true, true }, rows.Select(size.CanEdit));
				// The row type column is not editable in a data row.
				Assert.False(Column(t, ColumnName.RowType).CanEdit(rows[0]));
				rows[1][Ui.msSize] = "Small";
				// A duplicate Size makes the invertible row read-only, matching the disabled
				// invertible choice.
				Assert.False(size.CanEdit(rows[5]));
			}
		}

		/// <summary>
		/// A drawing whose action has the input Width (P1) and the lookup Size (L1); P1 also has Depth, Name, a
		/// property of no supported type and one with no connection; P2 is no input parameter; the flip's
		/// property is an input too; L3 feeds another lookup action; L2 is free.
		/// </summary>
		static ObjectId Drawing(bool bTag)
		{
			Database db = new Database();
			EvalGraph graph = new EvalGraph();
			db.Add(graph);
			// add registers a parameter's properties and returns its graph node id, used below as
			// ConnectableId.
			Func<BlockParameter, string[], uint> add = (p, names) =>
			{
				foreach (string sName in names)
				{
					// Each string is name:connection:type; Hidden has an empty connection part.
					string[] parts = sName.Split(':');
					p.AddProperty(new BlockParameterPropertyDescriptor { PropertyName = parts[0], ConnectionName = parts[1], PropertyType = int.Parse(parts[2]) });
				}
				return graph.AddNode(p);
			};
			uint nP1 = add(new BlockParameter("P1"), new[] { "Width:W:1", "Depth:D:3", "Name:N:4", "Odd:O:0", "Hidden::1" });
			add(new BlockParameter("P2") { ParameterType = 0 }, new[] { "Height:H:1" });
			add(new BlockFlipParameter("F1"), new[] { "Flip state:F:3" });
			uint nL1 = add(new BlockLookupParameter("L1"), new[] { "Size:S:4" });
			add(new BlockLookupParameter("L2"), new[] { "Finish:E:4" });
			uint nL3 = add(new BlockLookupParameter("L3"), new[] { "Color:C:4" });
			// col builds a descriptor of the dialog kind, PropertyType 4 for outputs and 1 for
			// inputs.
			Func<uint, string, bool, LookupColumnDescriptor> col = (nNode, sConnection, bOutput) =>
			{
				LookupColumnDescriptor c = bTag ? new TagLookupColumnDescriptor() : new LookupColumnDescriptor();
				c.ConnectableId = nNode;
				c.ConnectionName = sConnection;
				c.PropertyType = bOutput ? 4 : 1;
				c.IsOutputColumn = bOutput;
				return c;
			};
			BlockLookupAction other = new BlockLookupAction("Other");
			graph.AddNode(other);
			LookupColumnDescriptorCollection otherCols = new LookupColumnDescriptorCollection();
			otherCols.Add(col(nL3, "C", true));
			other.SetLookupTable(new object[0], otherCols);
			BlockLookupAction action = bTag ? new TagLookupAction("Filtered") : new BlockLookupAction("Filtered");
			graph.AddNode(action);
			LookupColumnDescriptorCollection cols = bTag ? new TagLookupColumnDescriptorCollection() : new LookupColumnDescriptorCollection();
			cols.Add(col(nP1, "W", false));
			cols.Add(col(nL1, "S", true));
			// The action's table is one row, 1 and A, over Width and Size.
			action.SetLookupTable(new object[] { "1", "A" }, cols);
			return action.Id;
		}

		[Theory, InlineData(false), InlineData(true)]
		public void AddPropertiesFilter(bool bTag)
		{
			using (Dlg d = new Dlg(bTag, Drawing(bTag)))
			{
				// Depth, Name and Flip state are the only inputs offered; Finish of L2 is the only
				// output.
				Assert.Equal(new[] { "Depth", "Name", "Flip state" }, d.AddProperties(false));
				Assert.Equal(new[] { "Finish" }, d.AddProperties(true));
			}
		}

		[Theory, InlineData(false), InlineData(true)]
		public void CellMenuEnabling(bool bTag)
		{
			using (Dlg d = new Dlg(bTag))
			{
				Func<DataGrid, int, string, bool> enabled = (g, nRow, sItem) => Ui.Menu(g, nRow, 0, sItem).Enabled;
				// On data row 0 every item but Move row up is enabled, since there is no row above
				// it.
				Assert.Equal(new[] { true, true, true, false, true }, new[]
				{
					enabled(d.In, 0, Properties.BeltaRex.MenuItemInsertRow), enabled(d.In, 0, Properties.BeltaRex.MenuItemDeleteRow),
					enabled(d.In, 0, Properties.BeltaRex.MenuItemDeleteCellContents), enabled(d.In, 0, Properties.BeltaRex.MenuItemMoveRowUp),
					enabled(d.In, 0, Properties.BeltaRex.MenuItemMoveRowDown)
				});
				// None of these items is enabled on row 3 of d.In or row 5 of d.Out.
				foreach (string sItem in new[] { Properties.BeltaRex.MenuItemInsertRow, Properties.BeltaRex.MenuItemDeleteRow, Properties.BeltaRex.MenuItemDeleteCellContents, Properties.BeltaRex.MenuItemMoveRowUp })
				{
					Assert.False(enabled(d.In, 3, sItem));
					Assert.False(enabled(d.Out, 5, sItem));
				}
				// On row 4, contents can be cleared in d.Out but not in d.In, and the row cannot
				// be deleted.
				Assert.False(enabled(d.In, 4, Properties.BeltaRex.MenuItemDeleteCellContents));
				Assert.True(enabled(d.Out, 4, Properties.BeltaRex.MenuItemDeleteCellContents));
				Assert.False(enabled(d.Out, 4, Properties.BeltaRex.MenuItemDeleteRow));
				// With a single column in d.Out, Size columns equally is disabled.
				Assert.False(Ui.Menu(d.Out, -1, 0, Properties.BeltaRex.MenuItemSizeColumnsEqually).Enabled);
			}
		}
	}
}
