using System;

namespace PrivaVia.Product.F2.Common.Interfaces
{
	/// <summary>
	/// Contains default last updated properties.
	/// </summary>
	public interface ILastUpdated
	{
		/// <summary>
		/// Date that the object has been últimately updated.
		/// </summary>
		DateTime LastUpdated { get; }
	}
}
