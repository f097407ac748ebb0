/*
 * Turns one exception into another exception that is returned.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility
{
	public interface IExceptionConverter
	{
		Exception ConvertException(Exception ex);
	}
}
