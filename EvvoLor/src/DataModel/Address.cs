using System;
using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
	/// <summary>
	/// Represents an address of a Party, Channel object or its Location property.
	/// </summary>
	[DataContract]
	public class Address : MelsanorSubObject
	{
		/// <summary>
		/// All twelve parts are independent strings. Setting street, city or any other part never
		/// updates text, and text is never split into parts. Each is left out of the JSON when
		/// null.
		/// </summary>
		private string _text;
		/// <summary>
		/// countryCode is stored as given; nothing here checks its length, its case or that it is a
		/// listed code.
		/// </summary>
		private string _countryCode;
		private string _country;
		private string _state;
		private string _county;
		private string _city;
		private string _district;
		private string _street;
		/// <summary>
		/// Values such as "12a" fit because house is a string.
		/// </summary>
		private string _house;
		/// <summary>
		/// Kept as a string, so a code such as "01234" keeps its leading zero.
		/// </summary>
		private string _postalCode;
		private string _floor;
		private string _suite;

		/// <summary>
		/// Serializable for the MelsanorServer. Combined display name that contains all pieces of the address.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string text
		{
			get
			{
				return _text;
			}
			set
			{
				// Equal strings raise no events; null to "" counts as a change and fires both.
				if (_text != value)
				{
					// The notification name and the JSON member name both follow the property
					// name, so renaming a property changes the key the server receives and must be
					// matched in these string literals.
					NotifyPropertyChanging("text");
					_text = value;
					NotifyPropertyChanged("text");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. ISO 3166-1 alpha-2 two-letter country code of residence. For example, 'NL' for Netherlands, 'GB' for the United Kingdom and 'US' for the United States.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string countryCode
		{
			get
			{
				return _countryCode;
			}
			set
			{
				if (_countryCode != value)
				{
					NotifyPropertyChanging("countryCode");
					_countryCode = value;
					NotifyPropertyChanged("countryCode");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. A territory of residence in English (examples: 'Netherlands', 'United Kingdom', 'United States').
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string country
		{
			get
			{
				return _country;
			}
			set
			{
				if (_country != value)
				{
					NotifyPropertyChanging("country");
					_country = value;
					NotifyPropertyChanged("country");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. A subdivision, a state or other administrative area (for example, a Dutch province, a UK county of use, a US state).
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string state
		{
			get
			{
				return _state;
			}
			set
			{
				if (_state != value)
				{
					NotifyPropertyChanging("state");
					_state = value;
					NotifyPropertyChanged("state");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. The name in English of an intermediate administrative division of a country within a native country, state or other administrative area.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string county
		{
			get
			{
				return _county;
			}
			set
			{
				if (_county != value)
				{
					NotifyPropertyChanging("county");
					_county = value;
					NotifyPropertyChanged("county");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. A native level city, town district or locality. It can be a city for large localities, an area within a locality, a smaller village or a hamlet.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string city
		{
			get
			{
				return _city;
			}
			set
			{
				if (_city != value)
				{
					NotifyPropertyChanging("city");
					_city = value;
					NotifyPropertyChanged("city");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. A name of a section of a city. The district is contained within locality level and is smaller than city. It is optional and absent in very small localities.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string district
		{
			get
			{
				return _district;
			}
			set
			{
				if (_district != value)
				{
					NotifyPropertyChanging("district");
					_district = value;
					NotifyPropertyChanged("district");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. Contains the name of a street in the language of the locality.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string street
		{
			get
			{
				return _street;
			}
			set
			{
				if (_street != value)
				{
					NotifyPropertyChanging("street");
					_street = value;
					NotifyPropertyChanged("street");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. The house number (alphanumeric in some locations). Most parsers are capable of handling street names and numbers together from a geocode.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string house
		{
			get
			{
				return _house;
			}
			set
			{
				if (_house != value)
				{
					NotifyPropertyChanging("house");
					_house = value;
					NotifyPropertyChanged("house");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. The so-called area code, Zip code or Post code. It might be used in the queries but does not affect authoring Address structures.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string postalCode
		{
			get
			{
				return _postalCode;
			}
			set
			{
				if (_postalCode != value)
				{
					NotifyPropertyChanging("postalCode");
					_postalCode = value;
					NotifyPropertyChanged("postalCode");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer. For example “5 a Floor”.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string floor
		{
			get
			{
				return _floor;
			}
			set
			{
				if (_floor != value)
				{
					NotifyPropertyChanging("floor");
					_floor = value;
					NotifyPropertyChanged("floor");
				}
			}
		}

		/// <summary>
		/// Serializable for the MelsanorServer.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string suite
		{
			get
			{
				return _suite;
			}
			set
			{
				if (_suite != value)
				{
					NotifyPropertyChanging("suite");
					_suite = value;
					NotifyPropertyChanged("suite");
				}
			}
		}
	}
}
