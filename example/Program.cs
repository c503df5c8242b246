using System;
using System.Collections;
using System.Windows.Forms;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal.DatabaseServices;

namespace BeltaRex.Example
{
	/// <summary>
	/// Does the host's part: builds a small block in the stand-in drawing, opens the lookup table
	/// dialog of its lookup action and prints the action's table as saved.
	/// Usage: LookupExample.exe block|tag [language]
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			bool bTag = args.Length > 0 && args[0] == "tag";
			if (args.Length < 1 || (!bTag && args[0] != "block"))
			{
				Console.Error.WriteLine("usage: LookupExample.exe block|tag [language]");
				return 2;
			}
			BeltaRexResUtil.InitCultureWithShortLanguageName(args.Length > 1 ? args[1] : "en");

			ObjectId actionId = BuildBlock(bTag);
			Form form = bTag ? (Form)new TLookupTableForm(actionId) : new BLookupTableForm(actionId);
			Console.WriteLine("Dialog result: " + ZwSoft.ZwCAD.ApplicationServices.Application.ShowModalDialog(form));
			// Disposed here, as a host does; Mono's finalizer would dispose it once the display is gone.
			form.Dispose();
			Print(actionId);
			return 0;
		}

		/// <summary>
		/// Builds the block's parameters and a lookup action (a TagLookupAction when bTag) with one
		/// input column, one lookup column, three rows and an unmatched value; returns the action.
		/// </summary>
		public static ObjectId BuildBlock(bool bTag)
		{
			Database db = new Database();
			EvalGraph graph = new EvalGraph();
			db.Add(graph);

			uint nDistance = AddParameter(graph, new BlockParameter("Distance1"), "Distance", "UpdatedDistance", DwgDataType.DwgReal, 1.0, 2.5, 4.0);
			AddParameter(graph, new BlockParameter("Angle1"), "Angle", "UpdatedAngle", DwgDataType.DwgReal);
			BlockFlipParameter flip = new BlockFlipParameter("Flip1");
			flip.BaseStateLabel = "Not flipped";
			flip.FlippedStateLabel = "Flipped";
			AddParameter(graph, flip, "Flip state", "UpdatedFlip", DwgDataType.DwgInt16, (short)0, (short)1);
			AddParameter(graph, new BlockParameter("Array1"), "Count", "UpdatedCount", DwgDataType.DwgInt32);
			uint nLookup = AddParameter(graph, new BlockLookupParameter("Lookup1"), "Size", "UpdatedSize", DwgDataType.DwgText);
			AddParameter(graph, new BlockLookupParameter("Lookup2"), "Finish", "UpdatedFinish", DwgDataType.DwgText);

			BlockLookupAction action = bTag ? new TagLookupAction("Size lookup") : new BlockLookupAction("Size lookup");
			graph.AddNode(action);
			LookupColumnDescriptorCollection cols = bTag ? new TagLookupColumnDescriptorCollection() : new LookupColumnDescriptorCollection();
			LookupColumnDescriptor input = bTag ? new TagLookupColumnDescriptor() : new LookupColumnDescriptor();
			input.ConnectableId = nDistance;
			input.ConnectionName = "UpdatedDistance";
			input.PropertyType = (int)DwgDataType.DwgReal;
			LookupColumnDescriptor output = bTag ? new TagLookupColumnDescriptor() : new LookupColumnDescriptor();
			output.ConnectableId = nLookup;
			output.ConnectionName = "UpdatedSize";
			output.PropertyType = (int)DwgDataType.DwgText;
			output.IsOutputColumn = true;
			output.UnmatchedValue = "Custom";
			cols.Add(input);
			cols.Add(output);
			action.SetLookupTable(new object[] { "1", "Small", "2.5", "Medium", "4", "Large" }, cols);
			return action.Id;
		}

		private static uint AddParameter(EvalGraph graph, BlockParameter parameter, string sProperty, string sConnection, DwgDataType type, params object[] valueSet)
		{
			BlockParameterPropertyDescriptor desc = new BlockParameterPropertyDescriptor();
			desc.PropertyName = sProperty;
			desc.ConnectionName = sConnection;
			desc.PropertyType = (int)type;
			desc.ValueSetValues = new ArrayList(valueSet);
			parameter.AddProperty(desc);
			return graph.AddNode(parameter);
		}

		/// <summary>
		/// Prints the action's columns (name, input or output, invertible), rows and unmatched values.
		/// </summary>
		public static void Print(ObjectId actionId)
		{
			using (Transaction tr = actionId.Database.TransactionManager.StartTransaction())
			{
				BlockLookupAction action = (BlockLookupAction)tr.GetObject(actionId, OpenMode.ForRead);
				Array table = null;
				LookupColumnDescriptorCollection cols = null;
				action.GetLookupTable(ref table, ref cols);
				Console.WriteLine("Action: " + action.Name);
				foreach (LookupColumnDescriptor d in cols)
				{
					Console.WriteLine("Column {0}.{1}: {2}, invertible {3}", d.ConnectableId, d.ConnectionName,
						d.IsOutputColumn ? "output" : "input", d.IsInvertible);
				}
				for (int i = 0; i < action.NumberOfRows; i++)
				{
					string[] row = new string[cols.Count];
					Array.Copy(table, i * cols.Count, row, 0, cols.Count);
					Console.WriteLine("Row {0}: {1}", i + 1, string.Join(" | ", row));
				}
				foreach (LookupColumnDescriptor d in cols)
				{
					if (d.IsOutputColumn)
						Console.WriteLine("Unmatched {0}.{1}: {2}", d.ConnectableId, d.ConnectionName, d.UnmatchedValue);
				}
				tr.Commit();
			}
		}
	}
}
