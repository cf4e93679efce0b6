/*
 * Maps one row of the version 0 sync record table, a type paired with its last sync time. Version
 * 1's Migrate copies every one of these rows but takes only type and lastSyncTime from each, not
 * id.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace EvvoLor.DataContext.Version0
{
	[Table]
	public class MelsanorSyncRecord
	{
		public MelsanorSyncRecord()
		{
		}

		private int _id;

		/// <summary>
		/// The database generates id on insert, and AutoSync.OnInsert reads the value back after
		/// SubmitChanges.
		/// </summary>
		[Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
		public int id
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

		private string _type;

		[Column(CanBeNull = true)]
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

		private long _lastSyncTime;

		[Column(CanBeNull = true)]
		public long lastSyncTime
		{
			get
			{
				return _lastSyncTime;
			}
			set
			{
				if (_lastSyncTime != value)
				{
					_lastSyncTime = value;
				}
			}
		}
	}
}
