namespace BeltaRex
{
	/// <summary>
	/// The columns of a tag lookup table: a LookupColumnCollection that hands out TagLookupColumns.
	/// </summary>
	internal class TagLookupColumnCollection : LookupColumnCollection
	{
		public new TagLookupColumn this[int nIndex]
		{
			get { return (TagLookupColumn) base[nIndex]; }
		}

		public new TagLookupColumn this[string sColName]
		{
			get { return (TagLookupColumn) base[sColName]; }
		}
	}
}
