/*
 * Unboxes a database value to T?, mapping DBNull or null to null; a value of any other type throws
 * ApplicationException.
 */
using System;

namespace PrivaVia.Database
{
	public static class DBNullable<T> where T : struct
	{
		public static T? Get(object v)
		{
			if (v == DBNull.Value || v == null)
				return null;
			else if (v is T)
				return (T)v;
			else
				throw new ApplicationException(string.Format("Could not convert {0} to {1} using DBNullable", v.GetType(), typeof(T)));
		}
	}
}
