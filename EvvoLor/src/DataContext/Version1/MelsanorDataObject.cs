/*
 * Maps one row of the version 1 data object table, which adds a creatorId column to the version 0
 * row and stores data as NTEXT NOT NULL. Version 1's Migrate builds each copied row through the
 * full constructor. Each setter assigns only when the value differs. Version 2 does not copy this
 * table; it adds clientId to it in place.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using EvvoLor.DataModel;

namespace EvvoLor.DataContext.Version1
{
    [Table]
	public class MelsanorDataObject
	{
		/// <summary>
		/// LINQ to SQL calls the parameterless constructor when it builds objects from query rows.
		/// </summary>
		public MelsanorDataObject()
		{
		}

		/// <summary>
		/// Unlike versions 2 and 3, this constructor stores melsanorObject on the instance.
		/// </summary>
		public MelsanorDataObject(int localId, String creatorId, String type, bool locallyModified, String id, bool deleted, String data, ScbeObject melsanorObject)
		{
			this.localId = localId; 
			this.creatorId = creatorId;
			this.type = type;
			this.locallyModified = locallyModified;
			this.id = id;
			this.deleted = deleted;
			this.data = data;
			this.melsanorObject = melsanorObject;
		}

		private int _localId;

		/// <summary>
		/// The database generates the value on insert, so the localId passed to the constructor is
		/// not what gets stored; AutoSync.OnInsert reads the generated value back.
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

		/// <summary>
		/// creatorId is new in version 1, and Migrate fills it with an empty string for every
		/// copied row.
		/// </summary>
		private string _creatorId;

		[Column]
		public string creatorId
		{
			get
			{
				return _creatorId;
			}
			set
			{
				if (_creatorId != value)
				{
					_creatorId = value;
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
		/// Because of NOT NULL, data must be non-null when the row is submitted; UpdateCheck.Never
		/// leaves this text out of the conflict check on updates.
		/// </summary>
		[Column(DbType = "NTEXT NOT NULL", UpdateCheck = UpdateCheck.Never)]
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

		/// <summary>
		/// melsanorObject has no Column attribute, so it lives only in memory and is absent once a
		/// row is reloaded from the database.
		/// </summary>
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
