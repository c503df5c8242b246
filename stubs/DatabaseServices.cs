// Stand-in of the CAD host's API: plain, in-memory, for running the plug-in here.
// An in-memory drawing: objects kept by id, opened through transactions.

using System;
using System.Collections.Generic;

namespace ZwSoft.ZwCAD.DatabaseServices
{
	public enum OpenMode
	{
		ForRead,
		ForWrite
	}

	/// <summary>Names an object of a Database; default(ObjectId) is the null id.</summary>
	public struct ObjectId : IEquatable<ObjectId>
	{
		private readonly Database mDatabase;
		private readonly int mnNumber;

		internal ObjectId(Database database, int number)
		{
			mDatabase = database;
			mnNumber = number;
		}

		/// <summary>The id number, unique within its database (0 for the null id).</summary>
		internal int Number
		{
			get { return mnNumber; }
		}

		public Database Database
		{
			get { return mDatabase; }
		}

		public bool IsNull
		{
			get { return mnNumber == 0; }
		}

		/// <summary>The object, while a transaction of its database is open.</summary>
		public DBObject GetObject(OpenMode mode)
		{
			if (mDatabase == null || mnNumber == 0)
			{
				throw new Runtime.Exception("The object id is null.");
			}
			if (mDatabase.OpenTransactionCount == 0)
			{
				throw new Runtime.Exception("No transaction is open in the object's database.");
			}
			return mDatabase.Find(this);
		}

		public bool Equals(ObjectId other)
		{
			return mnNumber == other.mnNumber && ReferenceEquals(mDatabase, other.mDatabase);
		}

		public override bool Equals(object obj)
		{
			return obj is ObjectId && Equals((ObjectId)obj);
		}

		public override int GetHashCode()
		{
			return mnNumber;
		}

		public static bool operator ==(ObjectId a, ObjectId b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(ObjectId a, ObjectId b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return "(" + mnNumber + ")";
		}
	}

	/// <summary>An object of a drawing. Dispose does nothing: the object stays in its drawing.</summary>
	public class DBObject : IDisposable
	{
		private ObjectId mId;
		private ObjectId mOwnerId;

		public ObjectId Id
		{
			get { return mId; }
			internal set { mId = value; }
		}

		public ObjectId OwnerId
		{
			get { return mOwnerId; }
			internal set { mOwnerId = value; }
		}

		public void Dispose()
		{
		}
	}

	/// <summary>A drawing: the objects added to it, by id.</summary>
	public class Database
	{
		private readonly Dictionary<int, DBObject> mObjects = new Dictionary<int, DBObject>();
		private readonly TransactionManager mTransactionManager;
		private int mnNextNumber = 1;
		private int mnOpenTransactions;

		public Database()
		{
			mTransactionManager = new TransactionManager(this);
		}

		public TransactionManager TransactionManager
		{
			get { return mTransactionManager; }
		}

		/// <summary>Stores obj under the next id (ids start at 1) and returns that id.</summary>
		public ObjectId Add(DBObject obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			if (!obj.Id.IsNull)
			{
				throw new Runtime.Exception("The object is already in a database.");
			}
			ObjectId id = new ObjectId(this, mnNextNumber++);
			mObjects.Add(id.Number, obj);
			obj.Id = id;
			return id;
		}

		internal int OpenTransactionCount
		{
			get { return mnOpenTransactions; }
			set { mnOpenTransactions = value; }
		}

		internal DBObject Find(ObjectId id)
		{
			DBObject obj;
			if (id.Database != this || !mObjects.TryGetValue(id.Number, out obj))
			{
				throw new Runtime.Exception("Unknown object id " + id + ".");
			}
			return obj;
		}
	}

	public class TransactionManager
	{
		private readonly Database mDatabase;

		internal TransactionManager(Database database)
		{
			mDatabase = database;
		}

		public Transaction StartTransaction()
		{
			return new Transaction(mDatabase);
		}
	}

	/// <summary>Opens objects of its database until disposed.</summary>
	public class Transaction : IDisposable
	{
		private readonly Database mDatabase;
		private bool mbDisposed;

		internal Transaction(Database database)
		{
			mDatabase = database;
			mDatabase.OpenTransactionCount++;
		}

		public DBObject GetObject(ObjectId id, OpenMode mode)
		{
			if (mbDisposed)
			{
				throw new Runtime.Exception("The transaction has ended.");
			}
			return mDatabase.Find(id);
		}

		public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
		{
			return GetObject(id, mode);
		}

		/// <summary>Objects are changed in place, so there is nothing to write back.</summary>
		public void Commit()
		{
			if (mbDisposed)
			{
				throw new Runtime.Exception("The transaction has ended.");
			}
		}

		public void Dispose()
		{
			if (!mbDisposed)
			{
				mbDisposed = true;
				mDatabase.OpenTransactionCount--;
			}
		}
	}

	public class HostApplicationServices
	{
		private static readonly HostApplicationServices mCurrent = new HostApplicationServices();

		private HostApplicationServices()
		{
		}

		public static HostApplicationServices Current
		{
			get { return mCurrent; }
		}

		public string Product
		{
			get { return "CAD host stand-in"; }
		}

		/// <summary>The product's key under HKEY_CURRENT_USER.</summary>
		public string UserRegistryProductRootKey
		{
			get { return "Software\\HostStandIn\\R1"; }
		}
	}

	public enum CellType
	{
		Int32,
		Real,
		Text,
		Logical
	}

	/// <summary>One table cell value.</summary>
	public class DataCell
	{
		private object mValue;

		public object Value
		{
			get { return mValue; }
		}

		public void SetInteger(int value)
		{
			mValue = value;
		}

		public void SetString(string value)
		{
			mValue = value;
		}

		public void SetDouble(double value)
		{
			mValue = value;
		}
	}
}
