using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace EvvoLor.DataModel
{
	/// <summary>
	/// Each list is omitted from JSON when null; an empty list is still written as [].
	/// </summary>
	[DataContract]
	public class Contacts : MelsanorSubObject
	{
		List<ContactDetail> _phone;
		List<ContactDetail> _email;
		List<ContactDetail> _website;
		List<ContactDetail> _fax;

		/// <summary>
		/// Serializable for the MelsanorServer. Default phone number for party or channel.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public List<ContactDetail> phone
		{
			get
			{
				return _phone;
			}
			set
			{
				// Lists compare by reference: adding to or removing from the current list raises
				// no events; only assigning another list instance does.
				if (_phone != value)
				{
					NotifyPropertyChanging("phone");
					_phone = value;
					NotifyPropertyChanged("phone");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. Default e-mail for party or channel.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public List<ContactDetail> email
		{
			get
			{
				return _email;
			}
			set
			{
				if (_email != value)
				{
					NotifyPropertyChanging("email");
					_email = value;
					NotifyPropertyChanged("email");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. Default website for party or channel.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public List<ContactDetail> website
		{
			get
			{
				return _website;
			}
			set
			{
				if (_website != value)
				{
					NotifyPropertyChanging("website");
					_website = value;
					NotifyPropertyChanged("website");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. Default fax for party or channel.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public List<ContactDetail> fax
		{
			get
			{
				return _fax;
			}
			set
			{
				if (_fax != value)
				{
					NotifyPropertyChanging("fax");
					_fax = value;
					NotifyPropertyChanged("fax");
				}
			}
		}
	}
}
