// Stand-in of the CAD host's API: plain, in-memory, for running the plug-in here.
// Block parameters, their properties, the evaluation graph holding them, and lookup column descriptors.

using System.Collections;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;

namespace ZwSoft.ZwCAD.Internal.DatabaseServices
{
	public enum DwgDataType
	{
		DwgReal = 1,
		DwgInt32,
		DwgInt16,
		DwgText,
		DwgDouble = DwgReal
	}

	[System.Flags]
	public enum BlockParameterType
	{
		kInputParameter = 1
	}

	/// <summary>One column of a lookup table.</summary>
	public class LookupColumnDescriptor
	{
		public uint ConnectableId { get; set; }
		public string ConnectionName { get; set; } = "";
		public int PropertyType { get; set; }
		public int PropertyUnits { get; set; }
		public bool IsInvertible { get; set; }
		public bool IsOutputColumn { get; set; }
		public string UnmatchedValue { get; set; } = "";

		internal LookupColumnDescriptor Copy()
		{
			return (LookupColumnDescriptor)MemberwiseClone();
		}
	}

	public class LookupColumnDescriptorCollection : IEnumerable
	{
		private readonly List<LookupColumnDescriptor> mItems = new List<LookupColumnDescriptor>();

		public int Count
		{
			get { return mItems.Count; }
		}

		public LookupColumnDescriptor this[int index]
		{
			get { return mItems[index]; }
		}

		public void Add(LookupColumnDescriptor descriptor)
		{
			mItems.Add(descriptor);
		}

		public IEnumerator GetEnumerator()
		{
			return mItems.GetEnumerator();
		}
	}

	public class TagLookupColumnDescriptor : LookupColumnDescriptor
	{
		/// <summary>A tag descriptor with the same values as d (a copy of it when it is one already).</summary>
		internal static TagLookupColumnDescriptor From(LookupColumnDescriptor d)
		{
			TagLookupColumnDescriptor tag = d as TagLookupColumnDescriptor;
			if (tag != null)
			{
				return (TagLookupColumnDescriptor)tag.Copy();
			}
			tag = new TagLookupColumnDescriptor();
			tag.ConnectableId = d.ConnectableId;
			tag.ConnectionName = d.ConnectionName;
			tag.PropertyType = d.PropertyType;
			tag.PropertyUnits = d.PropertyUnits;
			tag.IsInvertible = d.IsInvertible;
			tag.IsOutputColumn = d.IsOutputColumn;
			tag.UnmatchedValue = d.UnmatchedValue;
			return tag;
		}
	}

	public class TagLookupColumnDescriptorCollection : LookupColumnDescriptorCollection
	{
		public new TagLookupColumnDescriptor this[int index]
		{
			get { return (TagLookupColumnDescriptor)base[index]; }
		}
	}

	/// <summary>A property of a block parameter.</summary>
	public class BlockParameterPropertyDescriptor
	{
		private bool? mbHasValueSet;

		public string PropertyName { get; set; } = "";
		public string ConnectionName { get; set; } = "";

		/// <summary>A DwgDataType value.</summary>
		public int PropertyType { get; set; }
		public int UnitsType { get; set; }

		/// <summary>The allowed values (boxed); empty when any value is allowed.</summary>
		public IEnumerable ValueSetValues { get; set; } = new ArrayList();

		/// <summary>Whether ValueSetValues has items, unless set explicitly.</summary>
		public bool HasValueSet
		{
			get
			{
				if (mbHasValueSet.HasValue)
				{
					return mbHasValueSet.Value;
				}
				return ValueSetValues != null && ValueSetValues.GetEnumerator().MoveNext();
			}
			set { mbHasValueSet = value; }
		}
	}

	public class BlockParameter : DBObject
	{
		private readonly List<BlockParameterPropertyDescriptor> mProperties = new List<BlockParameterPropertyDescriptor>();

		public BlockParameter(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public BlockParameterType ParameterType { get; set; } = BlockParameterType.kInputParameter;

		/// <summary>The BlockParameterPropertyDescriptor of each property.</summary>
		public IEnumerable PropertyDescription
		{
			get { return mProperties.AsReadOnly(); }
		}

		public void AddProperty(BlockParameterPropertyDescriptor property)
		{
			mProperties.Add(property);
		}

		/// <summary>The connection name of the property named propertyName; "" when there is none.</summary>
		public string GetPropertyConnectionName(string propertyName)
		{
			foreach (BlockParameterPropertyDescriptor property in mProperties)
			{
				if (property.PropertyName == propertyName)
				{
					return property.ConnectionName ?? "";
				}
			}
			return "";
		}
	}

	/// <summary>A flip parameter: its property's value set is the boxed shorts 0 (base) and 1 (flipped).</summary>
	public class BlockFlipParameter : BlockParameter
	{
		public BlockFlipParameter(string name)
			: base(name)
		{
		}

		public string FlippedStateLabel { get; set; } = "";
		public string BaseStateLabel { get; set; } = "";
	}

	public class BlockLookupParameter : BlockParameter
	{
		public BlockLookupParameter(string name)
			: base(name)
		{
		}
	}

	public static class EnhanceBlockUtil
	{
		public static BlockParameterType GetBlockParameterType(BlockParameter parameter)
		{
			return parameter.ParameterType;
		}

		/// <summary>Property types here are DwgDataType values already.</summary>
		public static int EvalVariantTypeToDwgDataType(int type)
		{
			return type;
		}
	}

	/// <summary>The evaluation graph of a block: its nodes are objects of the same database.</summary>
	public class EvalGraph : DBObject
	{
		private readonly List<uint> mNodeIds = new List<uint>();

		/// <summary>Adds node to the graph's database (the graph must be in one) and returns its node id.</summary>
		public uint AddNode(DBObject node)
		{
			if (Id.IsNull)
			{
				throw new Runtime.Exception("The graph is not in a database.");
			}
			ObjectId nodeObjectId = Id.Database.Add(node);
			node.OwnerId = Id;
			uint nodeId = (uint)nodeObjectId.Number;
			mNodeIds.Add(nodeId);
			return nodeId;
		}

		/// <summary>The node ids (boxed uint), in the order the nodes were added.</summary>
		public System.Array GetAllNodes()
		{
			return mNodeIds.ToArray();
		}

		public DBObject GetNode(uint nodeId, OpenMode mode, Transaction tr)
		{
			if (!mNodeIds.Contains(nodeId))
			{
				throw new Runtime.Exception("No node " + nodeId + " in the graph.");
			}
			return tr.GetObject(new ObjectId(Id.Database, (int)nodeId), mode);
		}
	}
}
