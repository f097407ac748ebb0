/*
 * Presents a chain of hash sets as one set: each node holds its own Top set and an optional Bottom
 * node. Count, Contains and enumeration look at Top first and then at the Bottom chain, and skip
 * any Bottom value that Top already holds, so that value is not yielded twice.
 */
using PrivaVia.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Collections
{
    public class BinaryStackHashSet<T> : IEnumerable<T>
    {
        HashSet<T> Top;
        BinaryStackHashSet<T> Bottom;

        public BinaryStackHashSet(HashSet<T> top, BinaryStackHashSet<T> bottom)
        {
            this.Top = top ?? new HashSet<T>();
            this.Bottom = bottom;
        }
        public BinaryStackHashSet(HashSet<T> single) : this(single, null) { }
        public BinaryStackHashSet() : this((HashSet<T>)null) { }


        /// <summary>
        /// Bottom is enumerated through its own deduplicating GetValues, so only Bottom values
        /// missing from Top are added; each level walks its whole chain.
        /// </summary>
        public int Count => this.Top.Count + (this.Bottom?.Where(v => !this.Top.Contains(v)).Count() ?? 0); 
        
        public bool Contains(T item)
            => this.Top.Contains(item) || this.Bottom?.Contains(item) == true; 


        /// <summary>
        /// Top values come first, then the Bottom values not in Top, so nearer levels take
        /// precedence in enumeration order.
        /// </summary>
        private IEnumerable<T> GetValues()
        {
            foreach (var val in this.Top)
                yield return val;
            
            if (this.Bottom != null)
                foreach (var val in this.Bottom)
                    if (!this.Top.Contains(val))
                        yield return val;
        }

        public IEnumerator<T> GetEnumerator() 
            => GetValues().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() 
            => GetEnumerator();
    }
}
