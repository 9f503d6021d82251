/*
 * Holds a named URL as a mutable value type; its TypeConverter attribute hands conversion to
 * FavoriteSiteConverter.
 */
using System.ComponentModel;

namespace FTM.Research
{
	[TypeConverter(typeof(FavoriteSiteConverter))]
	public struct FavoriteSite
	{
		private string _url;
		private string _name;

		/// <summary>
		/// Arguments come name first, then URL.
		/// </summary>
		public FavoriteSite(string name, string url)
		{
			_url = url;
			_name = name;
		}

		public string URL
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
	}
}
