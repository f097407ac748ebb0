/*
 * Holds a pair of strings that compares by content, so two instances with equal Key and Value
 * count as equal.
 */
namespace PrivaVia.Product.F2.Common
{
	public class StringsKeyValuePair 
	{
		public string Key { get; set; }
		public string Value { get; set; }

		public StringsKeyValuePair()
		{
		}

		public StringsKeyValuePair(string key, string value)
		{
			this.Key = key;
			this.Value = value;
		}

		public override int GetHashCode()
		{
			// Hashes the joined strings, so equal pairs hash alike; ("ab","c") and ("a","bc")
			// share a hash, but Equals still tells them apart.
			return (this.Key + this.Value).GetHashCode();
		}

		public override bool Equals(object obj)
		{
			StringsKeyValuePair other = obj as StringsKeyValuePair;
			if (other == null)
			{
				return false;
			}

			return other.Key == this.Key && other.Value == this.Value;
		}

		public override string ToString()
		{
			return Key + ": " + Value;
		}
	}
}
