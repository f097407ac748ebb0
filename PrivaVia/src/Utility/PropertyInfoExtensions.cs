/*
 * Reads a property by reflection and wraps it in Maybe, with the as-cast turning mistyped values
 * into null.
 */
namespace PrivaVia.Utility
{
	using System.Reflection;
	using Functional;

	public static class PropertyInfoExtensions
	{
		public static Maybe<TValue> GetValue<TValue>(this PropertyInfo propertyInfo, object source)
			where TValue : class
		{
			return (Maybe<TValue>)(propertyInfo.GetValue(source) as TValue);
		}
	}
}
