/*
 * Maps one row of the version 0 data object table for LINQ to SQL, which reads and writes every
 * property marked Column, and each setter assigns only when the value differs. Version 1's Migrate
 * reads these rows, keeps those not deleted or deleted but locally modified, and copies their
 * fields into new rows.
 */
using EvvoLor.DataModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace EvvoLor.DataContext.Version0
{
	/// <summary>
	/// Oldest row mapping. melsanorObject has no Column attribute, so it is never stored and is
	/// only an in-memory field.
	/// </summary>
	[Table]
	public class MelsanorDataObject
	{
		private int _localId;

		/// <summary>
		/// The database chooses localId on insert, and AutoSync.OnInsert copies the generated value
		/// back into the object after SubmitChanges.
		/// </summary>
		[Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
		public int localId
		{
			get
			{
				return _localId;
			}
			internal set
			{
				if (_localId != value)
				{
					_localId = value;
				}
			}
		}

		private string _type;

		[Column]
		public string type
		{
			get
			{
				return _type;
			}
			set
			{
				if (_type != value)
				{
					_type = value;
				}
			}
		}

		/// <summary>
		/// The setters of locallyModified, id and deleted are internal, so code outside the
		/// assembly can read these values but not change them.
		/// </summary>
		private bool _locallyModified;

		[Column]
		public bool locallyModified
		{
			get
			{
				return _locallyModified;
			}
			internal set
			{
				if (_locallyModified != value)
				{
					_locallyModified = value;
				}
			}
		}

		private string _id;

		[Column]
		public string id
		{
			get
			{
				return _id;
			}
			internal set
			{
				if (_id != value)
				{
					_id = value;
				}
			}
		}

		private bool _deleted;

		[Column]
		public bool deleted
		{
			get
			{
				return _deleted;
			}
			internal set
			{
				if (_deleted != value)
				{
					_deleted = value;
				}
			}
		}

		private string _data;

		/// <summary>
		/// data is internal but still mapped; unlike later versions it has no explicit DbType.
		/// </summary>
		[Column]
		internal string data
		{
			get
			{
				return _data;
			}
			set
			{
				if (_data != value)
				{
					_data = value;
				}
			}
		}

		private ScbeObject _melsanorObject;

		public ScbeObject melsanorObject
		{
			get
			{
				return _melsanorObject;
			}
			set
			{
				if (_melsanorObject != value)
				{
					_melsanorObject = value;
				}
			}
		}
	}
}
