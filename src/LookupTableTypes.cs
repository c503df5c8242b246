/*
 * Shared types for the lookup table: value-list constraints with display names, the names of the
 * two hidden bookkeeping columns, the row kinds with the fixed weights that keep special rows
 * after data rows, column kinds, and the results returned by LookupTable.Validate.
 */
using System;
using System.Collections ;

using CommonException = ZwSoft.ZwCAD.Runtime.Exception;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal;
using ZwSoft.ZwCAD.Internal.DatabaseServices;
using RXClass = ZwSoft.ZwCAD.Runtime.RXClass;
using ZwSoft.ZwCAD.Geometry;
using System.Data;

namespace BeltaRex
{
    /// <summary>
    /// Counts as a value set only when its list has at least one entry; the list starts empty and
    /// is exposed for callers to fill.
    /// </summary>
    internal class Constraint
    {
        public enum Type
        {
            None,
            ValueSet,
        }
        public Constraint.Type ConstraintType
        { 
            get {
                    if (HasList)
                        return Constraint.Type.ValueSet;
                    return Constraint.Type.None;
                }
        }
        
        public bool HasList
        {
            get 
            {
                return (this.mValueList != null && this.mValueList.Count > 0);
            }
        }
        
        public ArrayList List
        { get{ return this.mValueList; } }
        
        ArrayList mValueList = new ArrayList();
    }

    internal class ConstraintValue
    {
        string msDisplayName;
        object mValue;

        public ConstraintValue()
        {
            this.msDisplayName = "";
        }

        public ConstraintValue(object val, string sDisplayName)
        {
            this.mValue = val;
            this.msDisplayName = sDisplayName;
        }

        /// <summary>
        /// Lists that show these objects display the display name, not the value.
        /// </summary>
        public override string ToString()
        { return this.msDisplayName; }

        public string DisplayName
        {
            set { this.msDisplayName = value; }
            get { return this.msDisplayName; }
        }
        
        public object Value
        {
            set { this.mValue = value; }
            get { return this.mValue; }
        }
    }

    internal class ColumnName
    {
        public static string RowType = "__RowType";
        public static string RowWeight = "__RowWeight";
    }

    /// <summary>
    /// Kind of a lookup table row, stored in the int column __RowType.
    /// </summary>
    internal enum RowType
    {
        Data,
        New,
        DefaultNew,
        Unmatched,
        Invertible,
    }

    /// <summary>
    /// Fixed __RowWeight values of the special rows; data and new rows are numbered from 1, so
    /// sorting by weight keeps the entry, unmatched and invertible rows last, in that order.
    /// </summary>
    internal class RowWeight
    {
        public const int DefaultNew = int.MaxValue - 2;
        public const int Unmatched = int.MaxValue - 1;
        public const int Invertible = int.MaxValue;
    }

    internal enum ColumnType
    {
        Private,
        Lookup,
        Invalid,
    }

    internal enum ValidationError
    {
        /// <summary>
        /// Success is 0, the enum's default value.
        /// </summary>
        Success,
        NoLookupParameter,
        NullsInInputOrOutput,
        InvalidValueInInput,
        DuplicateRowsInInput,
    }
}
