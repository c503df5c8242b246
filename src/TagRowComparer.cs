/*
 * Orders two lookup-table rows by one column for Sort. Null cells sort first, real-valued
 * properties compare as numbers, other properties compare as strings, and columns without a
 * descriptor compare by their DataColumn type.
 */
using System;
using System.Collections;
using System.Data;

using ZwSoft.ZwCAD.Internal.DatabaseServices;

namespace BeltaRex
{
	/// <summary>
	/// Summary description for TagRowComparer.
	/// </summary>
	internal class TagRowComparer : IComparer
	{
		public TagRowComparer(TagLookupTable dt, string sSortColumn)
		{
			mLookupTable = dt;
			msSortColumn = sSortColumn;
		}

		/// <summary>
		/// Example: under a real property "9" sorts before "10", while under a string property "10"
		/// sorts first. A real value that fails to parse makes the pair compare equal.
		/// </summary>
		public int Compare(object x, object y)
		{
			try
			{
				DataRow dr1 = (DataRow)x;
				DataRow dr2 = (DataRow)y;

				object obj1 = dr1[msSortColumn];
				object obj2 = dr2[msSortColumn];

				if (Util.IsNull(obj1) && Util.IsNull(obj2)) return 0;
				if (Util.IsNull(obj1)) return -1;
				if (Util.IsNull(obj2)) return 1;

				// The column is found by name in the table's lookup columns, so the compared rows
				// must come from a table with the same column names.
				TagLookupColumn lc = mLookupTable.LookupColumns[msSortColumn];

				if (lc.TagLookupColumnDescriptor != null)
				{
					DwgDataType enPropertyType = (DwgDataType)lc.TagLookupColumnDescriptor.PropertyType;
					string s1 = obj1 as string;
					string s2 = obj2 as string;
					if (s1 == null || s2 == null) return 0;

                    // real
                    if (enPropertyType == DwgDataType.DwgReal)
                    {
                        // An empty string sorts before any non-empty one.
                        if (s1.Length < 1 || s2.Length < 1) return s1.CompareTo(s2);

                        try
                        {
                            double d1 = Convert.ToDouble(s1, System.Globalization.CultureInfo.InvariantCulture);
                            double d2 = Convert.ToDouble(s2, System.Globalization.CultureInfo.InvariantCulture);
                            return d1 < d2 ? -1 : d1 > d2 ? 1 : 0;
                        }
                        catch (FormatException)
                        {
                            return 0;
                        }
                    }
                    // string
                    else
                    {
                        return s1.CompareTo(s2);
                    } 
				}
				else
				{
					// Int columns compare as numbers and string columns as strings; any other type
					// compares equal.
					DataColumn col = mLookupTable.Columns[msSortColumn];

					if (col.DataType == typeof(int))
					{
						int i1 = (int)obj1;
						int i2 = (int)obj2;
						return i1 < i2 ? -1 : i1 > i2 ? 1 : 0;
					}
					else if (col.DataType == typeof(String))
					{
						string s1 = obj1 as string;
						string s2 = obj2 as string;
						return s1.CompareTo(s2);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}

			return 0;
		}


		#region Private data

		private TagLookupTable mLookupTable;
		private String msSortColumn;

		#endregion
	}
}
