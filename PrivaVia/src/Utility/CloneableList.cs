using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Utility
{
    /// <summary>
    /// A list that the caches accept: Clone gives a new list whose items are clones where the items
    /// are ICloneable, so a caller may change what it got without changing the cached list.
    /// </summary>
    public class CloneableList<T> : List<T>, ICloneable
    {
        public CloneableList()
        {
        }

        public CloneableList(IEnumerable<T> items) : base(items)
        {
        }

        public object Clone()
        {
            return new CloneableList<T>(this.Select(item => item is ICloneable cloneable ? (T)cloneable.Clone() : item));
        }
    }
}
