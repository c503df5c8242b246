namespace BeltaRex
{
	/// <summary>
	/// The Add Parameter Properties dialog for a tag lookup table; its columns are TagLookupColumns.
	/// </summary>
	internal class TagAddPropForm : AddPropForm
	{
		public TagAddPropForm(TagLookupTable lookupTable) : base(null, lookupTable)
		{
		}

		public new TagLookupColumnCollection Columns
		{
			get { return (TagLookupColumnCollection) base.Columns; }
		}
	}
}
