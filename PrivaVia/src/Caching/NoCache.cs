/*
 * A cache that stores nothing: Get returns null and ContainsKey returns false, yet Add, Put,
 * Remove and Clear still raise their events, so subscribers see every call.
 */
using System;

namespace PrivaVia.Caching
{
	public class NoCache : CacheBase
	{
		public NoCache(string name) : base(name)
		{
		}

		public override void Clear()
		{
			OnCacheCleared();
		}

		public override bool Add(string key, object value, TimeSpan timeout)
		{
			OnItemAdded(value, key);
			return true;
		}

		public override void Put(string key, object value, TimeSpan timeout)
		{
			OnItemAdded(value, key);
		}

		public override object Get(string key)
		{
			return default;
		}

		public override bool ContainsKey(string key)
		{
			return false;
		}

		public override void Remove(string key)
		{
			OnItemRemoved(null, key);
		}
	}
}
