/*
 * Returns the default record for a list field name by way of a memoized function over
 * InfoFieldsDefinition.GetDefaultRecord. The field definitions sit behind a Lazy, so they are read
 * only when a record is first requested.
 */
using PrivaVia.Functional;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers
{
	public class DefaultRecordCache
	{
		private MemoizedFunction<string, IDictionary<string, object>> Cache { get; }

		public IDictionary<string, object> GetAndCacheDefaultRecord(string listFieldName)
			=> Cache.Apply(listFieldName);

		/// <summary>
		/// Wraps an already built definition in a Lazy so that both constructors share one setup
		/// path.
		/// </summary>
		public DefaultRecordCache(InfoFieldsDefinition infoFields)
			: this(new Lazy<InfoFieldsDefinition>(() => infoFields)) { }

		public DefaultRecordCache(Lazy<InfoFieldsDefinition> lazyInfoFields)
			=> Cache = new MemoizedFunction<string, IDictionary<string, object>>(s => InfoFieldsDefinition.GetDefaultRecord(s, lazyInfoFields.Value));

	}
}
