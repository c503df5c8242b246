using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Win32;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal.DatabaseServices;

namespace BeltaRex.Tests
{
	/// <summary>
	/// Reaches the dialogs' private members by name (the block and tag classes share the names),
	/// and answers the modal dialogs they open.
	/// </summary>
	internal static class Ui
	{
		public const string msDistance = "2.UpdatedDistance";
		public const string msAngle = "3.UpdatedAngle";
		public const string msFlip = "4.UpdatedFlip";
		public const string msCount = "5.UpdatedCount";
		public const string msSize = "6.UpdatedSize";
		public const string msFinish = "7.UpdatedFinish";
		public static readonly string msSettingsKey = Util.GetProfileKey() + "\\UserInterfaceSettings\\";
		const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

		public static object Get(object o, string sName)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(sName, Members);
				if (f != null)
				{
					return f.GetValue(o);
				}
			}
			throw new MissingFieldException(sName);
		}

		/// <summary>Calls the method sName whose parameters take args (out and ref ones come back in args).</summary>
		public static object Call(object o, string sName, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Members).Where(m => m.Name == sName && Fits(m.GetParameters(), args)))
				{
					try
					{
						return m.Invoke(o, args);
					}
					catch (TargetInvocationException e)
					{
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
				}
			}
			throw new MissingMethodException(sName);
		}

		static bool Fits(ParameterInfo[] ps, object[] args)
		{
			return ps.Length == args.Length && ps.Select((p, i) => args[i] == null ||
				(p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType).IsInstanceOfType(args[i])).All(b => b);
		}

		/// <summary>Runs act, which opens a modal dialog, and hands that dialog to onShown, which closes it.</summary>
		public static void Modal(Action act, Action<Form> onShown)
		{
			Exception error = null;
			using (Timer timer = new Timer { Interval = 20 })
			{
				timer.Tick += (s, e) =>
				{
					Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
					if (dialog == null)
					{
						return;
					}
					timer.Stop();
					try
					{
						onShown(dialog);
					}
					catch (Exception x)
					{
						error = x;
						dialog.DialogResult = DialogResult.Cancel;
					}
				};
				timer.Start();
				act();
			}
			if (error != null)
			{
				ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		/// <summary>Runs act and answers the message box it shows; returns the box's text (null for no box).</summary>
		public static string Box(Action act, DialogResult answer = DialogResult.OK)
		{
			string sText = null;
			Modal(act, f =>
			{
				sText = (string)Get(f, "msgbox_text");
				f.DialogResult = answer;
			});
			return sText;
		}

		public static DataView View(DataGrid g)
		{
			return (DataView)Cm(g).List;
		}

		public static CurrencyManager Cm(DataGrid g)
		{
			return (CurrencyManager)g.BindingContext[g.DataSource, g.DataMember];
		}

		public static DataGridColumnStyle Style(DataGrid g, string sColumn)
		{
			return g.TableStyles[0].GridColumnStyles[sColumn];
		}

		public static string[] Headers(DataGrid g)
		{
			return g.TableStyles[0].GridColumnStyles.Cast<DataGridColumnStyle>().Select(c => c.HeaderText).ToArray();
		}

		/// <summary>The grid's rows in view order.</summary>
		public static DataRow[] Rows(DataGrid g)
		{
			return View(g).Cast<DataRowView>().Select(v => v.Row).ToArray();
		}

		public static RowType[] Types(DataGrid g)
		{
			return Types(Rows(g));
		}

		public static RowType[] Types(IEnumerable<DataRow> rows)
		{
			return rows.Select(r => (RowType)(int)r[ColumnName.RowType]).ToArray();
		}

		/// <summary>The stored cells of a column (null for empty).</summary>
		public static string[] Cells(DataGrid g, string sColumn)
		{
			return Cells(Rows(g), sColumn);
		}

		public static string[] Cells(IEnumerable<DataRow> rows, string sColumn)
		{
			return rows.Select(r => r[sColumn] as string).ToArray();
		}

		/// <summary>The cell text the grid shows.</summary>
		public static object Shown(DataGrid g, string sColumn, int nRow)
		{
			return Call(Style(g, sColumn), "GetColumnValueAtRow", Cm(g), nRow);
		}

		/// <summary>Writes a typed value into a cell as the grid's column does when an edit is committed.</summary>
		public static void Put(DataGrid g, string sColumn, int nRow, string sValue)
		{
			Call(Style(g, sColumn), "SetColumnValueAtRow", Cm(g), nRow, sValue);
		}

		/// <summary>Opens the cell's drop-down as an edit does, picks the item labelled sLabel and leaves it; returns the labels listed.</summary>
		public static string[] Drop(DataGrid g, string sColumn, int nRow, string sLabel)
		{
			DataGridColumnStyle style = Style(g, sColumn);
			Cm(g).Position = nRow;
			Call(style, "Edit", Cm(g), nRow, g.GetCellBounds(nRow, g.TableStyles[0].GridColumnStyles.IndexOf(style)), false, null, true);
			ComboBox box = (ComboBox)Get(style, "mComboBox");
			string[] labels = box.Items.Cast<object>().Select(o => o.ToString()).ToArray();
			box.SelectedIndex = Array.IndexOf(labels, sLabel);
			Call(style, "ComboBox_Leave", box, EventArgs.Empty);
			return labels;
		}

		/// <summary>A point (client) on a cell, or on the column's header for row -1.</summary>
		public static Point At(DataGrid g, int nRow, int nColumn)
		{
			Rectangle cell = g.GetCellBounds(Math.Max(nRow, 0), nColumn);
			return new Point(cell.X + 4, nRow < 0 ? cell.Y - 4 : cell.Y + cell.Height / 2);
		}

		/// <summary>Right-clicks a cell (or a header for row -1) and returns the item of the menu that pops up.</summary>
		public static MenuItem Menu(DataGrid g, int nRow, int nColumn, string sItem)
		{
			Cursor.Position = g.PointToScreen(At(g, nRow, nColumn));
			Call(g, "ContextMenu_Popup", g.ContextMenu, EventArgs.Empty);
			return g.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == sItem);
		}

		/// <summary>
		/// Presses a key on the control as the message loop of a modal dialog delivers it: preprocessed
		/// (ProcessCmdKey), then dispatched, and a Tab's character then goes to c, where the key came.
		/// Mono's Application.DoEvents dispatches without preprocessing.
		/// </summary>
		public static void Key(Control c, Keys key)
		{
			Message down = Message.Create(c.Handle, 0x100, (IntPtr)key, (IntPtr)1);
			if (c.PreProcessControlMessage(ref down) != PreProcessControlState.MessageProcessed)
			{
				Post(c, 0x100, (int)key, 1);
				if (key == Keys.Tab)
				{
					Post(c, 0x102, '\t', 1);
				}
			}
		}

		/// <summary>Types the text into the control as the keyboard's characters reach it.</summary>
		public static void Type(Control c, string sText)
		{
			foreach (char ch in sText)
			{
				Post(c, 0x102, ch, 1);
			}
		}

		/// <summary>Turns the mouse wheel over the control, up for positive notches.</summary>
		public static void Wheel(Control c, int nNotches)
		{
			Post(c, 0x20A, nNotches * 120 << 16, 0);
		}

		/// <summary>Clicks a point (client) of the control: on the child shown there, if any.</summary>
		public static void Click(Control c, Point p)
		{
			Cursor.Position = c.PointToScreen(p);
			Control child = c.GetChildAtPoint(p, GetChildAtPointSkip.Invisible);
			if (child != null)
			{
				p = child.PointToClient(Cursor.Position);
				c = child;
			}
			Post(c, 0x201, 1, p.Y << 16 | p.X);
			Post(c, 0x202, 0, p.Y << 16 | p.X);
		}

		static void Post(Control c, int nMsg, int wParam, int lParam)
		{
			Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
			MethodInfo post = xplat.GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
			post.Invoke(null, new object[] { c.Handle, Enum.ToObject(msg, nMsg), (IntPtr)wParam, (IntPtr)lParam });
			Application.DoEvents();
		}

		/// <summary>The texts of the cell editors (text boxes, drop-downs) the grid shows.</summary>
		public static string[] Editors(DataGrid g)
		{
			return g.Controls.Cast<Control>().Where(c => c.Visible && (c is TextBox || c is ComboBox)).Select(c => c.Text).ToArray();
		}

		/// <summary>The action's table as saved: row-major cells and the column descriptors.</summary>
		public static string[] Saved(ObjectId id, out LookupColumnDescriptorCollection cols)
		{
			using (Transaction tr = id.Database.TransactionManager.StartTransaction())
			{
				Array table = null;
				cols = null;
				((BlockLookupAction)tr.GetObject(id, OpenMode.ForRead)).GetLookupTable(ref table, ref cols);
				return (string[])table;
			}
		}

		public static void ClearSettings()
		{
			Registry.CurrentUser.DeleteSubKeyTree(msSettingsKey + "BLookupTableForm", false);
			Registry.CurrentUser.DeleteSubKeyTree(msSettingsKey + "AddPropForm", false);
		}
	}

	/// <summary>The host's part: the lookup table dialog, shown (Load has run); disposing it clears the saved settings.</summary>
	internal sealed class Dlg : IDisposable
	{
		public readonly ObjectId mId;
		public readonly Form mForm;

		/// <summary>The dialog over the action id, or over the sample drawing's action.</summary>
		public Dlg(bool bTag, ObjectId id = default(ObjectId))
		{
			mId = id.IsNull ? BeltaRex.Example.Program.BuildBlock(bTag) : id;
			mForm = bTag ? (Form)new TLookupTableForm(mId) : new BLookupTableForm(mId);
			mForm.Show();
			Application.DoEvents();
		}

		public DataGrid In
		{
			get { return (DataGrid)Ui.Get(mForm, "InputGrid"); }
		}

		public DataGrid Out
		{
			get { return (DataGrid)Ui.Get(mForm, "OutputGrid"); }
		}

		public DataTable Table
		{
			get { return (DataTable)Ui.Get(mForm, "mLookupTable"); }
		}

		/// <summary>Clicks a button's handler (button_AddProp_Click, button_Check_Click, ...).</summary>
		public void Click(string sHandler)
		{
			Ui.Call(mForm, sHandler, mForm, EventArgs.Empty);
		}

		/// <summary>Adds properties through Add Properties...: picks the named items of the input or lookup list and presses OK (Cancel for none); returns the list.</summary>
		public string[] AddProperties(bool bLookup, params string[] names)
		{
			string[] listed = null;
			Ui.Modal(() => Click("button_AddProp_Click"), f =>
			{
				((RadioButton)Ui.Get(f, bLookup ? "radioButton_LookupProp" : "radioButton_InputProp")).Checked = true;
				ListView list = (ListView)Ui.Get(f, "listView_Param");
				listed = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
				foreach (ListViewItem item in list.Items)
				{
					item.Selected = names.Contains(item.Text);
				}
				((Button)Ui.Get(f, names.Length > 0 ? "button_OK" : "button_Cancel")).PerformClick();
			});
			return listed;
		}

		public void Dispose()
		{
			mForm.Dispose();
			Ui.ClearSettings();
		}
	}
}
