/*
 * Converts between CAD cell types, .NET types and DataCell values for lookup-table data. Also
 * supplies small shared helpers for null checks, tolerant double comparison and the registry path
 * of the active profile.
 */
using System;
using System.Data;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Internal.DatabaseServices;

namespace BeltaRex
{
	internal sealed class Util
	{
		/// <summary>
		/// Maps exactly four cell types to int, double, string and bool; any other value throws
		/// ArgumentException. TypeToCellType is the inverse for the same four.
		/// </summary>
		public static Type CellTypeToType(CellType ct)
		{
			switch (ct) 
			{
				case CellType.Int32:
					return typeof(int);

				case CellType.Real:
					return typeof(double);

				case CellType.Text:
					return typeof(String);

				case CellType.Logical:
					return typeof(bool);
				
				default:
					throw new ArgumentException("Unsupported cell datatype " + ct);
			}
		}

		/// <summary>
		/// Uses an absolute, inclusive tolerance of 0.000001; for example, 1.0 and 1.0000005
		/// compare equal, while 1.0 and 1.00001 do not.
		/// </summary>
		public static bool FuzzEqual(double fVal1, double fVal2)
		{
			return (Math.Abs(fVal1 - fVal2) <= FUZZTOL);
		}

		public static string GetProfileKey()
		{
			// Combines the product's user root key with the CPROFILE system variable, giving
			// root\Profiles\<profile name>.
			string strRootKey = HostApplicationServices.Current.UserRegistryProductRootKey;
			
			// Get the current active profile name
			string strProfile = (string) Application.GetSystemVariable("CPROFILE");
			
			return strRootKey + "\\Profiles\\" + strProfile;
		}

		public static bool IsNull(object obj)
		{
			// Treats both null and DBNull as empty, since a DataRow cell can hold either.
			return (obj == null || obj == System.DBNull.Value);
		}

		public static DataCell ObjectToDataCell(object obj)
		{
			// A null argument makes GetType throw, so callers must rule out null with IsNull
			// first.
			Type type = obj.GetType();
			DataCell dc = new DataCell();

			if (type == typeof(bool))
			{
				// A bool is stored as the integer 1 or 0 rather than as a logical value.
				dc.SetInteger((bool) obj ? 1 : 0);
				return dc;
			}
			else if (type == typeof(string))
			{
				dc.SetString((string) obj);
				return dc;
			}
			else if (type == typeof(double))
			{
				dc.SetDouble((double) obj);
				return dc;
			}
			else if (type == typeof(int))
			{
				dc.SetInteger((int) obj);
				return dc;
			}
			else
				throw new ArgumentException("Unsupported cell datatype " + type);
		}

		public static void Print(LookupColumnDescriptor lc)
		{
		}

		public static void Print(LookupColumnDescriptorCollection col)
		{
			foreach (LookupColumnDescriptor lc in col)
				Print(lc);
		}

		public static void Print(DataRow dr)
		{
			bool first = true;
			string rowString = "";
			// Builds one comma-separated line, writing "null" for null, "DBNull" for DBNull and
			// ToString for anything else.
			foreach(object obj in dr.ItemArray)
			{
				if (!first)
					rowString += ",";

				if (obj == null) rowString += "null";
				else if (obj == System.DBNull.Value) rowString += "DBNull";
				else rowString += obj.ToString();
				
				first = false;
			}
		}

		/// <summary>
		/// Inverse of CellTypeToType for the same four types; any other type throws
		/// ArgumentException.
		/// </summary>
		public static CellType TypeToCellType(Type type)
		{
			if (type == typeof(bool))
				return CellType.Logical;
			else if (type == typeof(string))
				return CellType.Text;
			else if (type == typeof(double))
				return CellType.Real;
			else if (type == typeof(int))
				return CellType.Int32;
			else
				throw new ArgumentException("Unsupported cell datatype " + type);
		}

		// Private members
		private static double FUZZTOL = 0.000001;
	}
}
