/*
 * Tracks a path as a stack of nodes with an occurrence count per node, and reports a cycle while
 * any node appears more than once on the current path. Callers push with AddPathNode and pop in
 * reverse order with PopPathNode.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server
{
    public class GraphPath<T>
    {
        private List<T> _path = new List<T>();
        public IReadOnlyList<T> Path => _path;

        /// <summary>
        /// Keys are compared with the comparer passed to the constructor; entries whose count falls
        /// to 0 stay in the dictionary.
        /// </summary>
        private readonly Dictionary<T, int> NodeCount;
        
        public bool HasCycle { get; private set; }

        public GraphPath(IEqualityComparer<T> comp )
        {
            NodeCount = new Dictionary<T, int>(comp);
        }

        public GraphPath() : this(EqualityComparer<T>.Default)
        { }

        public int NodeOccurrences( T t )
        {
            if( NodeCount.TryGetValue( t, out var occurrence ) )
                return occurrence;
            return 0;
        }

        private int AddNodeCount( T t )
        {
            if( NodeCount.TryGetValue( t, out var occurrences ) )
            {
                NodeCount[t] = ++occurrences;
                HasCycle     = HasCycle || occurrences > 1;
                return occurrences;
            }
            NodeCount.Add(t, 1 );
            return 1;
        }

        public bool AddPathNode(T t)
        {
            _path.Add(t);
            AddNodeCount(t);
            return HasCycle;
        }

        private void RemoveNodeCount(T t)
        {
            if (NodeCount.TryGetValue(t, out var occurrences))
            {
                NodeCount[t] = --occurrences;
                // Example: the path A,B,A gives A a count of 2 and sets HasCycle. Popping A drops
                // its count to 1, and the rescan finds no count above 1, so HasCycle becomes
                // false.
                if (occurrences == 1)
                {
                    // This node no longer repeats - scan whether any other node still has a count > 1 to conclude if there is still a cycle or not 
                    HasCycle = NodeCount.Values.Any(c => c > 1);
                }
            }
        }

        public void PopPathNode()
        {
            // Calling this on an empty path indexes -1 and throws ArgumentOutOfRangeException.
            var last = _path.Count - 1;
            var t = _path[last];
            _path.RemoveAt(last);
            RemoveNodeCount(t);
        }

    }
}
