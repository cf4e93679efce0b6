/*
 * Maps one row of the version 2 data object table, which holds the version 1 columns plus
 * clientId, with every setter and data public. The full constructor copies each version 1 field
 * except melsanorObject and never sets clientId, so a row built with it has a null clientId until
 * code assigns one. Each setter assigns only when the value differs.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace EvvoLor.DataContext.Version2
{
	[Table]
	public class MelsanorDataObject
	{
		/// <summary>
		/// LINQ to SQL uses the parameterless constructor to build objects from query rows.
		/// </summary>
		public MelsanorDataObject()
		{
		}

		public MelsanorDataObject(int localId, String creatorId, String type, bool locallyModified, String id, bool deleted, String data, DataModel.ScbeObject melsanorObject)
		{
			this.localId = localId;
			this.creatorId = creatorId;
			this.type = type;
			this.locallyModified = locallyModified;
			this.id = id;
			this.deleted = deleted;
			this.data = data;
		}

		private int _localId;

		/// <summary>
		/// The database generates this identity on insert and ignores the value set here;
		/// AutoSync.OnInsert writes the generated one back.
		/// </summary>
		[Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
		public int localId
		{
			get
			{
				return _localId;
			}
			set
			{
				if (_localId != value)
				{
					_localId = value;
				}
			}
		}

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
			set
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
			set
			{
				if (_id != value)
				{
					_id = value;
				}
			}
		}

		private string _clientId;

		/// <summary>
		/// clientId is the column version 2's Migrate adds through the schema updater, so rows
		/// carried over from version 1 hold null here.
		/// </summary>
		[Column]
		public string clientId
		{
			get
			{
				return _clientId;
			}
			set
			{
				if (_clientId != value)
				{
					_clientId = value;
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
			set
			{
				if (_deleted != value)
				{
					_deleted = value;
				}
			}
		}

		private string _data;

		/// <summary>
		/// data must be non-null whenever the row is submitted because of NOT NULL;
		/// UpdateCheck.Never leaves it out of update conflict checks.
		/// </summary>
		[Column(DbType = "NTEXT NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public string data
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
	}
}
