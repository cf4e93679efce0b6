using System;
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
	/// <summary>
	/// Both strings are omitted from JSON when null; an empty string is still written.
	/// </summary>
	[DataContract]
	public class ContactDetail : MelsanorSubObject
	{
		private string _label;
		private string _value;

		/// <summary>
		/// Serializable for the MelsanorServer. For example if MelsanorContact.type is set to 'homePhone' the label should be set to 'home'.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string label
		{
			get
			{
				return _label;
			}
			set
			{
				// String != compares content, so assigning an equal string raises no change
				// events.
				if (_label != value)
				{
					NotifyPropertyChanging("label");
					_label = value;
					NotifyPropertyChanged("label");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. Actual number in case of phone (homePhone, workPhone or fax), e-mail address in case of email and URL in case of website.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string value
		{
			get
			{
				return _value;
			}
			set
			{
				if (_value != value)
				{
					NotifyPropertyChanging("value");
					_value = value;
					NotifyPropertyChanged("value");
				}
			}
		}
	}
}
