/*
 * Keeps an ordered, list-backed set of lookup table columns, which can be read by position or by
 * column name and walked with a private enumerator. The enumerator holds the collection itself and
 * steps through it by index. Adding, removing, clearing and copying all go straight through to the
 * one list field, so every member sees the same live contents.
 */
using System;
using System.Collections;

namespace BeltaRex
{
	/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/doc/*' />
	internal class LookupColumnCollection : ICollection
	{
		// CONSTRUCTION

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/constructor[position="0"]/doc/*' />
		public LookupColumnCollection ()
		{
		}

		// HELPERS

		private class Enumerator : System.Collections.IEnumerator
		{
			/// <summary>
			/// The collection is kept by reference, not copied, so MoveNext and Current read
			/// whatever the list holds at that moment.
			/// </summary>
			public Enumerator (LookupColumnCollection rcc)
			{
				mCollection = rcc;
			}
			public bool MoveNext ()
			{
				// Position starts at -1. With three columns, MoveNext moves to 0, 1 and 2 and then
				// returns false because 2 < 2 fails. On an empty list, -1 < -1 fails, so the first
				// call returns false.
				if (mnPosition < mCollection.mArray.Count-1)
				{
					mnPosition++;
					return true;
				}
				return false;
			}

			public void Reset ()
			{
				mnPosition = -1;
			}

			public object Current
			{
				get
				{
					// Reading Current before the first MoveNext or after Reset uses index -1, and
					// the list indexer throws.
					return mCollection.mArray[mnPosition];
				}
			}

			private LookupColumnCollection mCollection;
			private int mnPosition = -1;
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/method[position="1"]/doc/*' />
		public void Add (LookupColumn child)
		{
			mArray.Add(child);
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/method[position="8"]/doc/*' />
		public void Clear ( )
		{
			mArray.Clear();
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/method[position="9"]/doc/*' />
		public void CopyTo (System.Array ary,int nIndex)
		{
			mArray.CopyTo(ary, nIndex);
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/method[position="8"]/doc/*' />
		public bool Exists(LookupColumn lc)
		{
			foreach(object obj in mArray)
			{
				// Both sides are typed as object here, so this compares references. Another column
				// with the same ColumnName does not count as a match.
				if(obj == lc)
				{
					// There should be only one.
					return true;
				}
			}
			return false;
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/method[position="11"]/doc/*' />
		public IEnumerator GetEnumerator ()
		{
			return new Enumerator(this);
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/method[position="15"]/doc/*' />
		public void Remove (LookupColumn child)
		{
			// Only the first matching reference is removed, and a column not in the list is
			// ignored.
			mArray.Remove(child);
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/method[position="16"]/doc/*' />
		public void RemoveAt (int nIndex)
		{
			mArray.RemoveAt(nIndex);
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/method[position="17"]/doc/*' />
		protected void Reset ( )
		{
			Clear();
		}

		// PROPERTIES

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/property[position="0"]/doc/*' />
		public int Count
		{
			get { return mArray.Count; }
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/property[position="1"]/doc/*' />
		public bool IsSynchronized
		{
			get { return mArray.IsSynchronized; }
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/property[position="2"]/doc/*' />
		public LookupColumn this[int nIndex]
		{
			// An index outside 0 to Count-1 throws from the list indexer.
			get { return (LookupColumn) mArray[nIndex]; }
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/property[position="2"]/doc/*' />
		public LookupColumn this[string sColName]
		{
			get
			{
				// The scan is linear and the first match wins. For a column built from a
				// descriptor, ColumnName is "connectableId.connectionName", for example
				// "7.Distance"; otherwise it is the name given to the constructor.
				foreach(LookupColumn lc in mArray)
				{
					if(lc.ColumnName == sColName)
					{
						return lc;
					}
				}
				// A missing name throws instead of returning null, so callers must be sure the
				// name is present.
				throw new ArgumentException();
			}
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/property[position="3"]/doc/*' />
		public LookupColumn Last
		{
			get
			{
				// On an empty collection the index is -1, so this throws.
				return (LookupColumn) mArray[mArray.Count-1];
			}
		}

		/// <include file='cspud_doc.xml' path='blockspud/membertypes[@category="9"]/membertype[@membertype="class"]/class[@class="LookupColumnCollection"]/property[position="4"]/doc/*' />
		public object SyncRoot
		{
			get { return mArray.SyncRoot; }
		}

		/// <summary>
		/// The list is created with the object and never replaced, so it is never null.
		/// </summary>
		private ArrayList mArray = new ArrayList();
	}
}
