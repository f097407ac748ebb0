/*
 * Typed readers for an IDataRow column. The reference-type and nullable variants turn DBNull into
 * null, while GetWithCastStruct unboxes directly and throws InvalidCastException on DBNull.
 */
using System;

namespace PrivaVia.Database
{
  public static class IDataRowExtensions
  {
    public static T GetWithCastObj<T>(this IDataRow r, string column) where T : class
    {
      var _result = r[column];
      return _result is DBNull ? default(T) : (T) _result;
    }

    public static T GetWithCastStruct<T>(this IDataRow r, string column) where T : struct
    {
      return (T)r[column];
    }

    public static T? GetWithCastStructNullable<T>(this IDataRow r, string column) where T : struct
    {
      var _result = r[column];
      return _result is DBNull ? default(T?) : (T?) _result;
    }
  }
}
