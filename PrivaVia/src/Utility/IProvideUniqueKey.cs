/*
 * Produces a unique key whose type T is a value type.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility
{
	public interface IProvideUniqueKey<T> where T : struct
	{
		T GetUniqueKey();
	}
}
