/*
 * Pairs a lookup column with a tag descriptor: each constructor passes its arguments to
 * LookupColumn, and the property reads the base descriptor back as the tag type.
 */
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Internal.DatabaseServices;

namespace BeltaRex
{
	/// <summary>
	/// A column of a tag lookup table: a LookupColumn over a TagLookupColumnDescriptor.
	/// </summary>
	internal class TagLookupColumn : LookupColumn
	{
		public TagLookupColumn (string sColName) : base(sColName)
		{
		}

		public TagLookupColumn (TagLookupColumnDescriptor colDesc, ObjectId lookupActionId) : base(colDesc, lookupActionId)
		{
		}

		internal TagLookupColumn (uint connectableId, BlockParameterPropertyDescriptor propDesc, bool bOutput, ObjectId lookupActionId)
			: base(new TagLookupColumnDescriptor(), connectableId, propDesc, bOutput, lookupActionId)
		{
		}

		public TagLookupColumnDescriptor TagLookupColumnDescriptor
		{
			// The cast throws InvalidCastException when the base holds a plain
			// LookupColumnDescriptor, and yields null when it holds none.
			get { return (TagLookupColumnDescriptor)LookupColumnDescriptor; }
		}
	}
}
