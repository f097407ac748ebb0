using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace PrivaVia.Linq
{
    /// <summary>
    /// Sort keys in order of precedence: the first orders, the later ones break ties.
    /// </summary>
    public class SortKeyList<TSource> : List<SortKey<TSource>>
    {
        /// <summary>
        /// Reads a sort text in the DataView.Sort form, "Name, Created DESC": comma-separated
        /// property names of TSource, each optionally followed by ASC or DESC. Null or empty text
        /// gives an empty list; an unknown property throws ArgumentException.
        /// </summary>
        public static SortKeyList<TSource> CreateKeyList(string sortKey)
        {
            var list = new SortKeyList<TSource>();
            if (string.IsNullOrEmpty(sortKey))
                return list;
            foreach (string part in sortKey.Split(','))
            {
                string[] words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                var direction = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)
                    ? SortKeyDirection.Descending
                    : SortKeyDirection.Ascending;
                ParameterExpression item = Expression.Parameter(typeof(TSource), "item");
                Expression property = Expression.Convert(Expression.Property(item, words[0]), typeof(object));
                list.Add(new SortKey<TSource>(direction, Expression.Lambda<Func<TSource, object>>(property, item)));
            }
            return list;
        }
    }
}
