/*
 * Applies a SortKeyList to a sequence as a multi-key sort and optionally pages the result, in
 * parallel IEnumerable and IQueryable versions. The IEnumerable one compiles each key expression
 * to a delegate, while the IQueryable one hands the expression trees to the query provider. The
 * first key starts a fresh OrderBy and each later key adds a ThenBy, so list order sets key
 * priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace PrivaVia.Linq
{
	public static class SortKeyListExtensions
	{
		#region IEnumerable
        public static IEnumerable<TSource> OrderBy<TSource>(this IEnumerable<TSource> query, string sortKey)
        {
            return query.OrderBy(SortKeyList<TSource>.CreateKeyList(sortKey));
        }

		public static IEnumerable<TSource> OrderBy<TSource>(this IEnumerable<TSource> query, SortKeyList<TSource> sortKeys)
		{
			// A null or empty list leaves the sequence and its order as they were.
			if (sortKeys != null && sortKeys.Count > 0)
			{
				IOrderedEnumerable<TSource> ordered;
				// First order by the first sort key assuming that it has not yet been sorted.
				SortKey<TSource> sort = sortKeys[0];
				if (sort.Direction == SortKeyDirection.Ascending)
					ordered = query.OrderBy(GetDelegateFromExpression(sort.Key));
				else
					ordered = query.OrderByDescending(GetDelegateFromExpression(sort.Key));

				// Second order by any subsequent sort keys
				for (int i = 1; i < sortKeys.Count; i++)
				{
					sort = sortKeys[i];
					if (sort.Direction == SortKeyDirection.Ascending)
						ordered = ordered.ThenBy(GetDelegateFromExpression(sort.Key));
					else
						ordered = ordered.ThenByDescending(GetDelegateFromExpression(sort.Key));
				}

				query = ordered;
			}

			return query;
		}

		/// <summary>
		/// Zero-based: pageIndex 2 with pageSize 10 skips 20 items and takes up to 10.
		/// </summary>
		public static IEnumerable<TSource> GetPaged<TSource>(this IEnumerable<TSource> query, int pageIndex, int pageSize)
		{
			return query.Skip(pageIndex * pageSize).Take(pageSize);
		}

		/// <summary>
		/// Sorting happens before Skip and Take so the page comes from the sorted order; with no
		/// keys it pages in source order.
		/// </summary>
		public static IEnumerable<TSource> OrderByPaged<TSource>(this IEnumerable<TSource> query, int pageIndex, int pageSize, SortKeyList<TSource> sortKeys)
		{
			return query.OrderBy(sortKeys).Skip(pageIndex * pageSize).Take(pageSize);
		}

		/// <summary>
		/// Compiled afresh on each call, once per key per sort.
		/// </summary>
		private static Func<TSource, object> GetDelegateFromExpression<TSource>(Expression<Func<TSource, object>> expr)
		{
			return expr.Compile();
		}
		#endregion

		#region IQueryable
		/// <summary>
		/// Passing Key as an expression lets the provider translate the ordering rather than
		/// running it in memory.
		/// </summary>
		public static IQueryable<TSource> OrderBy<TSource>(this IQueryable<TSource> query, SortKeyList<TSource> sortKeys)
		{
			if (sortKeys != null && sortKeys.Count > 0)
			{
				IOrderedQueryable<TSource> ordered;
				// First order by the first sort key assuming that it has not yet been sorted.
				SortKey<TSource> sort = sortKeys[0];
				if (sort.Direction == SortKeyDirection.Ascending)
					ordered = query.OrderBy(sort.Key);
				else
					ordered = query.OrderByDescending(sort.Key);

				// Second order by any subsequent sort keys
				for (int i = 1; i < sortKeys.Count; i++)
				{
					sort = sortKeys[i];
					if (sort.Direction == SortKeyDirection.Ascending)
						ordered = ordered.ThenBy(sort.Key);
					else
						ordered = ordered.ThenByDescending(sort.Key);
				}

				query = ordered;
			}

			return query;
		}

		public static IQueryable<TSource> GetPaged<TSource>(this IQueryable<TSource> query, int pageIndex, int pageSize)
		{
			return query.Skip(pageIndex * pageSize).Take(pageSize);
		}

		public static IQueryable<TSource> OrderByPaged<TSource>(this IQueryable<TSource> query, int pageIndex, int pageSize, SortKeyList<TSource> sortKeys)
		{
			return query.OrderBy(sortKeys).Skip(pageIndex * pageSize).Take(pageSize);
		}
		#endregion
    }
}
