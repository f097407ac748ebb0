/*
 * Holds one address record as plain get/set properties over private fields, with no validation,
 * formatting or cross-field checks, so every value is stored exactly as assigned. Callers fill it
 * field by field. The nullable postal number and dates let an absent value be told apart from zero
 * or a default date, while the list of foreign-address lines starts out empty.
 */
using System.Collections.Generic;

namespace PrivaVia.CPR
{
	public class CPRAddress
	{
		private string _countryAddress;
		/// <summary>
		/// Defaults to 0 when never set, and nothing keeps it in step with CountryAddress.
		/// </summary>
		private int _countryAddressId;
		private string _coAddress;
		private string _floor;
		private string _streetNo;
		private string _door;
		/// <summary>
		/// Starts as an empty list, so reading ForeignAddress on a new instance gives no null
		/// unless a setter later assigns one.
		/// </summary>
		private List<string> _foreignAddress = new List<string>();
		private string _streetName;
		private string _kommune;
		private string _city;
		private int? _postNo;
		private string _postalCity;
		private System.DateTime? _fromDate;
		private System.DateTime? _toDate;
		public string CountryAddress
		{
			get
			{
				return this._countryAddress;
			}
			set
			{
				this._countryAddress = value;
			}
		}

		public int CountryAddressId
		{
			get
			{
				return this._countryAddressId;
			}
			set
			{
				this._countryAddressId = value;
			}
		}

		public string CoAddress
		{
			get
			{
				return this._coAddress;
			}
			set
			{
				this._coAddress = value;
			}
		}

		public string Floor
		{
			get
			{
				return this._floor;
			}
			set
			{
				this._floor = value;
			}
		}

		public string StreetNo
		{
			get
			{
				return this._streetNo;
			}
			set
			{
				this._streetNo = value;
			}
		}

		public string Door
		{
			get
			{
				return this._door;
			}
			set
			{
				this._door = value;
			}
		}

		public List<string> ForeignAddress
		{
			get
			{
				// Returns the stored list itself, so adding lines to the result changes this
				// address.
				return this._foreignAddress;
			}
			set
			{
				this._foreignAddress = value;
			}
		}

		public string StreetName
		{
			get
			{
				return this._streetName;
			}
			set
			{
				this._streetName = value;
			}
		}

		public string Kommune
		{
			get
			{
				return this._kommune;
			}
			set
			{
				this._kommune = value;
			}
		}

		public string City
		{
			get
			{
				return this._city;
			}
			set
			{
				this._city = value;
			}
		}

		public int? PostNo
		{
			get
			{
				return this._postNo;
			}
			set
			{
				this._postNo = value;
			}
		}

		public string PostalCity
		{
			get
			{
				return this._postalCity;
			}
			set
			{
				this._postalCity = value;
			}
		}

		public System.DateTime? FromDate
		{
			get
			{
				return this._fromDate;
			}
			set
			{
				this._fromDate = value;
			}
		}

		public System.DateTime? ToDate
		{
			get
			{
				return this._toDate;
			}
			set
			{
				this._toDate = value;
			}
		}
	}
}
