using System;
using System.Data;
using System.Threading;
using System.Globalization;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;

namespace BeltaRex
{
	/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/doc/*' />
	internal class LookupColumn
	{
		// CONSTRUCTION

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/constructor[position="1"]/doc/*' />
		/// <internalonly/>
		public LookupColumn (string sColName)
		{
			msParameterName = String.Empty;
			msColumnName = sColName;
			mnColumnType = ColumnType.Private;
			mbVisible = false;
			mbInvertibleEnabled = true;
			// A private column has no value set.
			mConstraint = new Constraint();
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/constructor[position="3"]/doc/*' />
		/// <internalonly/>
		public LookupColumn (LookupColumnDescriptor colDesc, ObjectId lookupActionId)
		{
			Initialize(colDesc,lookupActionId);
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/constructor[position="3"]/doc/*' />
		/// <internalonly/>
		// This constructor is for creating lookup table columns from a set of action mappings that
		// are not part of a lookup action.  This is used by the group action's lookup table.
		internal LookupColumn (uint connectableId, BlockParameterPropertyDescriptor propDesc,bool bOutput,ObjectId lookupActionId)
			: this(new LookupColumnDescriptor(), connectableId, propDesc, bOutput, lookupActionId)
		{
		}

		// Fills the descriptor handed in, so that a tag lookup table's column gets its own kind.
		protected LookupColumn (LookupColumnDescriptor cd, uint connectableId, BlockParameterPropertyDescriptor propDesc,bool bOutput,ObjectId lookupActionId)
		{
			cd.ConnectableId = connectableId;
			cd.ConnectionName = propDesc.ConnectionName;
			cd.PropertyType = propDesc.PropertyType;
			cd.PropertyUnits = propDesc.UnitsType;
			cd.IsInvertible = false;
			cd.IsOutputColumn = bOutput;

			Initialize (cd,lookupActionId);
		}

		// HELPERS

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/method[position="1"]/doc/*' />
		public bool CanEdit (DataRow dr)
		{
			// Editing rules: output cells are editable unless the row is invertible and inverting
			// is turned off; input cells are editable except on unmatched or invertible rows.
			// Columns without a descriptor are never editable.
			bool bCanEdit = false;
			// There is no column descriptor for parameter color, location, name, 
			// and group actions' parameters
			if (mColumnDesc != null)
			{
				if (mColumnDesc.IsOutputColumn && LookupTable.IsInvertibleRow(dr) && InvertibleEnabled == false)
				{
					bCanEdit = false;
				}
				else
				{
					if (mColumnDesc.IsOutputColumn)
					{
						bCanEdit = true;
					}
					else
					{
						if (LookupTable.IsUnmatchedRow(dr) || LookupTable.IsInvertibleRow(dr))
						{
							bCanEdit = false;
						}
						else
						{
							bCanEdit = true;
						}
					}
				}
			}
			return bCanEdit;
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/method[position="2"]/doc/*' />
		public object DisplayValueToValue (object displayVal)
		{
			object objVal;
			string sDisplayVal;
			string sSystemRange = null;

			// Null and DBNull pass through unchanged so an empty cell stays empty rather than
			// becoming text.
			if(displayVal == null || displayVal == System.DBNull.Value)
			{
				return displayVal;
			}
			sDisplayVal = (string)displayVal;
			objVal = null;
			// If the column's type is range and the value is a systemvariable,
			// get the canonical value objVal.  Otherwise objVal is
			// set to choice value or text value, depending on whether 
			// choice list is empty or not.

			if ((DwgDataType)LookupColumnDescriptor.PropertyType == DwgDataType.DwgReal)
			{
				RangeParser.SystemRangeToCanonical(LookupColumnDescriptor.PropertyUnits, sDisplayVal, ref sSystemRange);
				// sSystemRange is assumed non-null after the parse call; text that parses to blank
				// leaves objVal null.
				if (sSystemRange.Trim().Length > 0)
				{
					objVal = sSystemRange;
				}
			}
			else if (HasConstraint == true && mConstraint.HasList == true)
			{
				// No break, so if several entries share a display name the last one wins. Text
				// matching no entry returns null.
				foreach (ConstraintValue cv in mConstraint.List)
				{
					if (cv.DisplayName == sDisplayVal)
					{
						objVal = cv.Value;
					}
				}
			}
			else
			{
				objVal = sDisplayVal;
			}

			return objVal;
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/method[position="3"]/doc/*' />
		/// <internalonly/>
		// Columns for values bound to block parameter properties are the property name slot.  
		// if the property name for a parameter property is not defined, they're the connection name. 
		internal static string FormatColumnDisplayName(BlockParameterPropertyDescriptor desc)
		{
			// An empty property name falls back to the connection name, so the header is never
			// blank when a connection name exists.
			string sName = desc.PropertyName;
			if(sName.Length < 1)
			{
				sName = desc.ConnectionName;
			}
			return sName;
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/method[position="4"]/doc/*' />
		/// <internalonly/>
		// Columns names for lookupcolumns have to be unique.
		internal static string FormatColumnName(LookupColumnDescriptor colDesc)
		{
			return FormatColumnName(colDesc.ConnectableId,colDesc.ConnectionName);
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/method[position="5"]/doc/*' />
		/// <internalonly/>
		// see Initialize
		internal static string FormatColumnName(uint connectableId, string sConnectionName)
		{
			// Connectable id 12 with connection "Angle" gives "12.Angle". The id keeps names
			// unique when two parameters share a connection name.
			return String.Format("{0}.{1}",connectableId.ToString(),sConnectionName);
		}

		/// <summary>
		/// Sets up a column bound to a lookup action: resolves the parameter and property
		/// descriptor through the action's owning graph and builds the display list. On a CAD
		/// exception the column is marked Invalid and hidden.
		/// </summary>
		private void Initialize(LookupColumnDescriptor colDesc, ObjectId lookupActionId)
		{
			msParameterName = String.Empty;
			mColumnDesc = colDesc;
			// The same formula as ColumnName, so the DataTable column and this object stay matched
			// by name.
			msColumnName = FormatColumnName(colDesc.ConnectableId,colDesc.ConnectionName);
			mnColumnType = ColumnType.Lookup;
			mbVisible = true;
			mbInvertibleEnabled = true;

			// Initialize constraint list
			mConstraint = new Constraint();
			BlockLookupAction blu;
			BlockParameter bp;
			string sConnectionName;
			BlockFlipParameter bf;

            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
			string sStateLabel = String.Empty;

			try
			{
				using (Transaction tr = lookupActionId.Database.TransactionManager.StartTransaction())
				{
					blu = (BlockLookupAction)tr.GetObject(lookupActionId,OpenMode.ForRead);
					EvalGraph g = (EvalGraph) tr.GetObject(blu.OwnerId, OpenMode.ForRead);
                    using (DBObject dbo = g.GetNode(colDesc.ConnectableId, OpenMode.ForRead, tr))
                    {
                        bp = dbo as BlockParameter; 
                        if (bp != null)
                        {
                            msParameterName = bp.Name;
                            foreach (BlockParameterPropertyDescriptor bpd in bp.PropertyDescription)
                            {
                                sConnectionName = bp.GetPropertyConnectionName(bpd.PropertyName);
                                if (colDesc.ConnectionName == sConnectionName)
                                {
                                    mPropertyDesc = bpd;
                                    break;
                                }
                            }
                            // mPropertyDesc stays null when no property's connection name matches;
                            // ColumnDisplayName then falls back to the raw column name.
                            if (mPropertyDesc != null)
                            {
                                // Only input columns get a choice list; output cells keep free
                                // values.
                                if (!mColumnDesc.IsOutputColumn && mPropertyDesc.HasValueSet)
                                {
                                    bf = bp as BlockFlipParameter;
                                    // Value-set entries are turned to text under the invariant
                                    // culture so the stored strings use "." decimals whatever the
                                    // user's locale. The old culture is restored after the loop,
                                    // and below when the loop fails.
                                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                                    foreach (object obj in mPropertyDesc.ValueSetValues)
                                    {
                                        String s = obj.ToString(); // the value of the enum
                                        if (bf != null) // flip
                                        {
                                            // Flip states are short values; 1 shows the flipped
                                            // label, anything else the base label.
                                            if ((short)obj == 1)
                                            {
                                                sStateLabel = bf.FlippedStateLabel;
                                            }
                                            else
                                            {
                                                sStateLabel = bf.BaseStateLabel;
                                            }
                                            mConstraint.List.Add(new ConstraintValue(s, sStateLabel));
                                        }
                                        else
                                        {
                                            if ((DwgDataType)LookupColumnDescriptor.PropertyType == DwgDataType.DwgReal)
                                            {
                                                RangeParser.CanonicalToSystemRange(LookupColumnDescriptor.PropertyUnits, s, ref sStateLabel);
                                            }
                                            else
                                            {
                                                sStateLabel = s;
                                            }

                                            mConstraint.List.Add(new ConstraintValue(s, sStateLabel));
                                        }
                                    }
                                    Thread.CurrentThread.CurrentCulture = oldCulture;
                                }
                            }
                        }
                    }
					// Nothing is modified; the commit only ends the read-only transaction.
					tr.Commit();
				}
			}
			catch (ZwSoft.ZwCAD.Runtime.Exception)
			{
				// An exception can be caused when loading the grid but not committing the action because a new connectable
				// is being connected. Ignore it.
				mnColumnType = ColumnType.Invalid;
				mbVisible = false;
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = oldCulture;
			}
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/method[position="6"]/doc/*' />
		public object ValueToDisplayValue (object obj, DataRow dr)
		{
			System.Globalization.CultureInfo oldCulture;
			string sFormattedNumber;
			// Status rows show a fixed label instead of the stored value: unmatched input rows,
			// and invertible output rows labelled by whether inversion is on.
			if(mColumnDesc != null && mColumnDesc.IsOutputColumn == false && LookupTable.IsUnmatchedRow(dr))
			{
				obj = BeltaRex.Properties.BeltaRex.InputUnmatched;
			}
			else if(mColumnDesc != null && mColumnDesc.IsOutputColumn && LookupTable.IsInvertibleRow(dr))
			{
				if(mColumnDesc.IsInvertible == true)
				{
					obj = Properties.BeltaRex.OutputInvertible;
				}
				else
				{
					obj = Properties.BeltaRex.OutputNotInvertible;
				}
			}
			else
			{
				if (obj != null && obj != System.DBNull.Value)
				{
					if (HasConstraint == true && mConstraint.HasList == true)
					{
						// Invariant culture must be active while both sides are converted, because
						// list values were written as invariant text in Initialize; every return
						// path restores the old culture.
						oldCulture = Thread.CurrentThread.CurrentCulture;
						Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
						foreach (ConstraintValue cv in mConstraint.List)
						{
							if ((DwgDataType)mColumnDesc.PropertyType == DwgDataType.DwgReal)
							{
								sFormattedNumber = (string)obj;

								// If obj isn't a string, then let it error.

								if (sFormattedNumber.Length > 0)
								{
									// Measured values compare as numbers with a tolerance, so
									// "1.0" matches a list entry stored as "1".
									if (Util.FuzzEqual(System.Convert.ToDouble(sFormattedNumber), System.Convert.ToDouble(cv.Value)))
									{
										Thread.CurrentThread.CurrentCulture = oldCulture;
										return cv.DisplayName;
									}
								}
							}
							else
							{
								if (obj.Equals(cv.Value))
								{
									Thread.CurrentThread.CurrentCulture = oldCulture;
									return cv.DisplayName;
								}
							}
						}
						Thread.CurrentThread.CurrentCulture = oldCulture;
					}
					// Measured values not in the list are still converted to the locale's display
					// form; other types come back unchanged.
					if (mColumnDesc != null)
					{
						if ((DwgDataType)mColumnDesc.PropertyType == DwgDataType.DwgReal)
						{
							string formattedNumber = null;
							RangeParser.CanonicalToSystemRange(mColumnDesc.PropertyUnits, (string)obj, ref formattedNumber);
							obj = formattedNumber;
						}
					}
				}
			}

			return obj;
		}

		// PROPERTIES

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/property[position="1"]/doc/*' />
		public BlockParameterPropertyDescriptor BlockParameterPropertyDescriptor
		{
			get { return mPropertyDesc; }
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/property[position="2"]/doc/*' />
		public string ColumnDisplayName
		{
			get
			{
				if (mPropertyDesc == null)
				{
					return msColumnName;
				}
				return FormatColumnDisplayName(mPropertyDesc);
			}
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/property[position="3"]/doc/*' />
		public string ColumnName
		{
			get
			{
				if (mColumnDesc == null)
				{
					return msColumnName;
				}
				return FormatColumnName(mColumnDesc.ConnectableId,mColumnDesc.ConnectionName);
			}
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/property[position="4"]/doc/*' />
		public ColumnType ColumnType
		{
			get { return mnColumnType; }
			set { mnColumnType = value; }
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/property[position="5"]/doc/*' />
		public Constraint Constraint
		{
			get { return mConstraint; }
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/property[position="6"]/doc/*' />
		public bool HasConstraint
		{
			get { return (mConstraint.ConstraintType != Constraint.Type.None); }
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/property[position="7"]/doc/*' />
		public bool InvertibleEnabled
		{
			// A column that cannot be inverted is saved as not invertible; otherwise the user's
			// choice in the invertible row stays.
			set
			{
				mbInvertibleEnabled = value;
				if (mColumnDesc != null && !mbInvertibleEnabled)
				{
					mColumnDesc.IsInvertible = mbInvertibleEnabled;
				}
			}
			get { return mbInvertibleEnabled; }
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/property[position="8"]/doc/*' />
		public LookupColumnDescriptor LookupColumnDescriptor
		{
			get { return mColumnDesc; }
			set { mColumnDesc = value; }
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumn"]/property[position="9"]/doc/*' />
		public bool Visible
		{
			get { return mbVisible; }
		}

		// member datum
		private bool mbInvertibleEnabled;
		private bool mbVisible;
		private LookupColumnDescriptor mColumnDesc;
		private Constraint mConstraint;
		private ColumnType mnColumnType;
		private BlockParameterPropertyDescriptor mPropertyDesc;
		private string msColumnName;
		private string msParameterName;
	}
}
