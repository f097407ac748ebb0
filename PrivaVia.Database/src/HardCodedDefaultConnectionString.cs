/*
 * Holds a single connection string in a static field, so every instance shares whichever value was
 * set last, whether it was given as Base64 or clear text.
 */
using PrivaVia.Utility;

namespace PrivaVia.Database
{
	public class HardCodedDefaultConnectionString
	{
		static string _hardCodedConnectionString = null;

		public string ConnectionString
		{
			get { return _hardCodedConnectionString; }
		}

		public void SetConnectionStringByBase64(string base64text)
		{
			SetConnectionStringByClearText(Base64.Decode(base64text, 65001));
		}

		public void SetConnectionStringByClearText(string text)
		{
			_hardCodedConnectionString = text;
		}
	}

}
